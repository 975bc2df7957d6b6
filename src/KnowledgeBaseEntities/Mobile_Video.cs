/*
 * A SQLite video record keyed by Id. Sequence gives its position in a list, and VideoType is shown
 * through a derived text label.
 */
namespace MobileApp.KnowledgeBaseEntities
{
    public class Mobile_Video
    {
        [SQLite.PrimaryKey]
        public int Id
        {
            get;
            set;
        }
        public int VideoType
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        /// <summary>
        /// PageVideo sorts App.CurrentVideoList by this value to find the previous and next video.
        /// </summary>
        public int Sequence
        {
            get;
            set;
        }
        public string VideoTypeName
        {
            get
            {
                var result = "";
                // Maps VideoType 1 to 4 onto a display label. Any other value, such as 0 or 5,
                // leaves the result as an empty string.
                switch (this.VideoType)
                {
                    case 1:
                        result = "Introduction";
                        break;
                    case 2:
                        result = "Segmented";
                        break;
                    case 3:
                        result = "Slow Speed";
                        break;
                    case 4:
                        result = "With Piano";
                        break;
                }
                return result;
            }
        }
    }
}
