/*
 * A SQLite lesson record keyed by Id and carrying a BookId. Name is split on "|||" the same way as
 * for books: Name_En takes the first part and Name_Cn the second.
 */
using System;
using System.Linq;

namespace MobileApp.KnowledgeBaseEntities
{
    public class Mobile_Lesson
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public int BookId { get; set; }
        public string Name { get; set; }
        public string Name_En {
            get
            {
                if (Name.Length > 0)
                {
                    // RemoveEmptyEntries drops blank parts, so "Alpha|||" gives ["Alpha"] and
                    // "Alpha" is returned.
                    string[] Names = Name.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
                    return Names[0];
                }
                else
                    return "";
            }
        }
        public string Name_Cn
        {
            get
            {
                if (Name.Length > 0)
                {
                    string[] Names = Name.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
                    // Falls back to the first part when Name has no second part, so a one-part
                    // Name returns the same text from both properties.
                    if (Names.Count() > 1)
                        return Names[1];
                    else
                        return Names[0];
                }
                else
                    return "";
            }
        }
    }
}
