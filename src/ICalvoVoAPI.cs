/*
 * Declares service calls for login, logout, token checks and learning content: memberships, books,
 * lessons, videos, play history and recording watch time. Token-based calls also report through
 * out parameters whether the token was valid, plus a message. The lesson and video lookups by id,
 * and the recent lessons list, take no token.
 */
using System;
using System.Collections.Generic;
using MobileApp.KnowledgeBaseEntities;
using MobileApp.ProfileEntities;

namespace MobileApp
{
  public interface ICalvoVoAPI
  {

    bool IsOtherLogin(int accountId, int contactId);
    bool CheckLogin(string username, string password, out string msg);
    Mobile_User UserLogin(string username, string password, out string msg);
    void UserLogout(int accountId, int contactId);
    bool CheckToken(Guid tokenId, out string msg);

    Mobile_User GetStudent(Guid tokenId, out bool validToken, out string msg);
    List<Mobile_Membership> GetValidMembersIncludeFutureByAccount(Guid tokenId, out bool validToken, out string msg);
    List<Mobile_Book> GetValidBooks(Guid tokenId, out bool validToken, out string msg);
    List<Mobile_Lesson> GetLessonsByBook(int bookId);
    List<Mobile_Video> GetVideosByLesson(int lessonId);
    string GetVideosUrlByVideoId(int videoId, Guid tokenId, out bool validToken, out string msg);
    List<Mobile_LessonHistory> GetVideoPlayHistory(Guid tokenId, out bool validToken, out string msg);
    string RecordVideoTime(int videoId, int recordId, decimal seconds, Guid tokenId, out bool validToken, out string msg);

    List<Mobile_Lesson> GetRecentUpdatedLessons();

  }
}
