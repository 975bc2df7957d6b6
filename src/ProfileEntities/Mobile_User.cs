/*
 * A locally stored user record keyed by Username. It holds login details, a token, contact data
 * and the last played book, lesson, video and URL, which PageVideo writes each time playback
 * enters the Playing state.
 */
using System;

namespace MobileApp.ProfileEntities
{
    public class Mobile_User
    {
        /// <summary>
        /// UserDatabase.SaveItemAsync matches on this key to decide between update and insert.
        /// </summary>
        [SQLite.PrimaryKey]
        public string Username { get; set; }
        public string Password { get; set; }
        public Guid CurrentToken { get; set; }
        public int AccountId { get; set; }
        public int ContactId { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string ContactMobile { get; set; }
        public int LastPlayedBookId { get; set; }
        public int LastPlayedLessonId { get; set; }
        public int LastPlayedVideoId { get; set; }
        public string LastPlayedVideoUrl { get; set; }
    }
}
