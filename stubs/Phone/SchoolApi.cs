// Stand-in for the school's remote lesson service: its accounts, books, lessons and videos come from
// school.json beside it; sessions and play records are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MobileApp;
using MobileApp.KnowledgeBaseEntities;
using MobileApp.ProfileEntities;
using Xamarin.Forms;

[assembly: Dependency(typeof(Phone.SchoolApi))]
namespace Phone
{
    public class SchoolApi : ICalvoVoAPI
    {
        const string Expired = "登录已过期，请重新登录";
        readonly School school = JsonSerializer.Deserialize<School>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "school.json")));
        readonly Dictionary<int, Guid> sessions = new Dictionary<int, Guid>();
        readonly List<PlayRecord> records = new List<PlayRecord>();

        public bool IsOtherLogin(int accountId, int contactId)
        {
            lock (sessions)
                return school.Accounts.Any(a => a.AccountId == accountId && a.ContactId == contactId && sessions.ContainsKey(accountId));
        }

        public bool CheckLogin(string username, string password, out string msg)
        {
            return FindAccount(username, password, out msg) != null;
        }

        public Mobile_User UserLogin(string username, string password, out string msg)
        {
            var account = FindAccount(username, password, out msg);
            if (account == null)
                return new Mobile_User { Username = username };
            var token = Guid.NewGuid();
            lock (sessions)
                sessions[account.AccountId] = token;
            msg = "登录成功";
            return account.ToUser(token);
        }

        public void UserLogout(int accountId, int contactId)
        {
            lock (sessions)
                if (school.Accounts.Any(a => a.AccountId == accountId && a.ContactId == contactId))
                    sessions.Remove(accountId);
        }

        public bool CheckToken(Guid tokenId, out string msg)
        {
            return FindSession(tokenId, out msg) != null;
        }

        public Mobile_User GetStudent(Guid tokenId, out bool validToken, out string msg)
        {
            var account = FindSession(tokenId, out validToken, out msg);
            return account?.ToUser(tokenId);
        }

        public List<Mobile_Membership> GetValidMembersIncludeFutureByAccount(Guid tokenId, out bool validToken, out string msg)
        {
            var account = FindSession(tokenId, out validToken, out msg);
            return account?.Memberships.Where(m => m.ExpiryDate >= DateTime.Today).OrderBy(m => m.StartDate).ToList();
        }

        public List<Mobile_Book> GetValidBooks(Guid tokenId, out bool validToken, out string msg)
        {
            var account = FindSession(tokenId, out validToken, out msg);
            if (account == null)
                return null;
            if (!account.Memberships.Any(m => m.StartDate <= DateTime.Today && m.ExpiryDate >= DateTime.Today))
                return new List<Mobile_Book>();
            return school.Books.Where(b => b.isUsing).OrderBy(b => b.Id).ToList();
        }

        public List<Mobile_Lesson> GetLessonsByBook(int bookId)
        {
            return school.Lessons.Where(l => l.BookId == bookId).OrderBy(l => l.Id).ToList<Mobile_Lesson>();
        }

        public List<Mobile_Video> GetVideosByLesson(int lessonId)
        {
            return school.Videos.Where(v => v.LessonId == lessonId).OrderBy(v => v.Sequence).ToList<Mobile_Video>();
        }

        public string GetVideosUrlByVideoId(int videoId, Guid tokenId, out bool validToken, out string msg)
        {
            if (FindSession(tokenId, out validToken, out msg) == null)
                return "";
            return school.Videos.FirstOrDefault(v => v.Id == videoId)?.Url ?? "";
        }

        public List<Mobile_LessonHistory> GetVideoPlayHistory(Guid tokenId, out bool validToken, out string msg)
        {
            var account = FindSession(tokenId, out validToken, out msg);
            if (account == null)
                return null;
            lock (records)
                return records.Where(r => r.AccountId == account.AccountId && r.Time >= DateTime.Now.AddDays(-7))
                    .GroupBy(r => school.Videos.First(v => v.Id == r.VideoId).LessonId)
                    .Select(g => new Mobile_LessonHistory
                    {
                        LessonId = g.Key,
                        LessonName = school.Lessons.First(l => l.Id == g.Key).Name_Cn,
                        PlayedSeconds = g.Sum(r => r.Seconds),
                        LastPlayTime = g.Max(r => r.Time)
                    }).ToList();
        }

        /// <summary>
        /// A record id this account doesn't hold (0 included) starts a new record; one of its own
        /// takes the new seconds and time.
        /// </summary>
        public string RecordVideoTime(int videoId, int recordId, decimal seconds, Guid tokenId, out bool validToken, out string msg)
        {
            var account = FindSession(tokenId, out validToken, out msg);
            if (account == null)
                return "";
            lock (records)
            {
                var record = records.FirstOrDefault(r => r.Id == recordId && r.AccountId == account.AccountId);
                if (record == null)
                {
                    record = new PlayRecord { Id = records.Count + 1, AccountId = account.AccountId, VideoId = videoId };
                    records.Add(record);
                }
                record.Seconds = seconds;
                record.Time = DateTime.Now;
                return record.Id.ToString();
            }
        }

        public List<Mobile_Lesson> GetRecentUpdatedLessons()
        {
            return school.Lessons.OrderByDescending(l => l.Updated).Take(10).ToList<Mobile_Lesson>();
        }

        Account FindAccount(string username, string password, out string msg)
        {
            msg = "";
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                msg = "请输入用户名和密码";
                return null;
            }
            var account = school.Accounts.FirstOrDefault(a => a.Username == username && a.Password == password);
            if (account == null)
                msg = "用户名或密码错误";
            return account;
        }

        Account FindSession(Guid tokenId, out string msg)
        {
            Account account;
            lock (sessions)
                account = school.Accounts.FirstOrDefault(a => sessions.TryGetValue(a.AccountId, out var token) && token == tokenId);
            msg = account == null ? Expired : "";
            return account;
        }

        Account FindSession(Guid tokenId, out bool validToken, out string msg)
        {
            var account = FindSession(tokenId, out msg);
            validToken = account != null;
            return account;
        }

        class School
        {
            public List<Account> Accounts { get; set; }
            public List<Mobile_Book> Books { get; set; }
            public List<Lesson> Lessons { get; set; }
            public List<Video> Videos { get; set; }
        }

        class Account
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public int AccountId { get; set; }
            public int ContactId { get; set; }
            public string ContactName { get; set; }
            public string ContactEmail { get; set; }
            public string ContactMobile { get; set; }
            public List<Mobile_Membership> Memberships { get; set; }

            public Mobile_User ToUser(Guid token)
            {
                return new Mobile_User
                {
                    Username = Username,
                    AccountId = AccountId,
                    ContactId = ContactId,
                    ContactName = ContactName,
                    ContactEmail = ContactEmail,
                    ContactMobile = ContactMobile,
                    CurrentToken = token
                };
            }
        }

        class Lesson : Mobile_Lesson
        {
            public DateTime Updated { get; set; }
        }

        class Video : Mobile_Video
        {
            public int LessonId { get; set; }
            public string Url { get; set; }
        }

        class PlayRecord
        {
            public int Id;
            public int AccountId;
            public int VideoId;
            public decimal Seconds;
            public DateTime Time;
        }
    }
}
