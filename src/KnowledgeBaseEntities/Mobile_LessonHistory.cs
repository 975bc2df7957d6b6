/*
 * A plain playback-progress record: lesson id and name, seconds played and the last play time.
 */
using System;

namespace MobileApp.KnowledgeBaseEntities
{
    public class Mobile_LessonHistory
    {
        public int LessonId { get; set; }
        public string LessonName { get; set; }
        public decimal PlayedSeconds { get; set; }
        public DateTime LastPlayTime { get; set; }
    }
}
