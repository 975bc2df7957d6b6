/*
 * A SQLite book record keyed by Id. Name holds up to two titles joined by "|||", and the two
 * read-only properties split it on demand. They are computed from Name on each read.
 */
using System;
using System.Linq;

namespace MobileApp.KnowledgeBaseEntities
{
    public class Mobile_Book
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Name_En
        {
            get
            {
                if (Name.Length > 0)
                {
                    // Example: for "Alpha|||Beta" the split gives ["Alpha", "Beta"] and this
                    // returns "Alpha".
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
                    // When Name has no "|||", as in "Alpha", only one part exists, so both
                    // properties return the whole Name.
                    if (Names.Count() > 1)
                        return Names[1];
                    else
                        return Names[0];
                }
                else
                    return "";
            }
        }
        public bool isUsing { get; set; }
    }
}
