/*
 * Drives the app end to end through TextPhone. Tests send commands such as tap, back, size, end
 * and sleep, then assert on the printed screen text, on the users the app saves, and on
 * SchoolApi's sessions and play history. Assertions match printed lines such as "Button: …", "Row:
 * …", grid positions and "Alert: …" lines.
 */
using System;
using System.Linq;
using Xunit;

namespace MobileApp.Tests
{
    /// <summary>
    /// One test a job, through the app's pages as a user's taps reach them.
    /// </summary>
    public class JobTests : PhoneTest
    {
        /// <summary>
        /// Every printed screen starts with "== " and the top page's type name, so this prefix
        /// shows the tile page is on top.
        /// </summary>
        const string Tiles = "== LandingPage";

        [Fact]
        public void LoginShowsTilesStoresUserAndNextStartSkipsLogin()
        {
            Assert.StartsWith("== LoginPage", Screen);
            Assert.StartsWith(Tiles, Login("amy", "violin"));
            foreach (var tile in new[] { "继续上次课程", "教材列表", "会员信息", "学习进度", "近期更新", "联系我们" })
                Assert.Contains("Button: " + tile, Screen);
            // Exactly one user is saved after login; the restart below reaches the tiles without a
            // login page, which shows that saved user was used.
            var user = Stored().Single();
            Assert.Equal(("amy", "violin", 1, 101), (user.Username, user.Password, user.AccountId, user.ContactId));
            Assert.StartsWith(Tiles, Phone.Start());
        }

        [Fact]
        public void JoinButtonOpensMembershipPage()
        {
            Assert.Contains("Open: http://violin-school.example/Membership/HowtoJoin", Run("tap 如果您还不是会员，请点击这里注册会员"));
        }

        [Fact]
        public void TilesFollowOrientation()
        {
            Login("amy", "violin");
            // Tiles fill row by row in the order checked above, so row = index / columns and col =
            // index % columns: 联系我们 is index 5, giving (2, 1) with two columns on the 360 x 640
            // screen, and 会员信息, index 2, gives (1, 0).
            Assert.Contains("Button: 联系我们 (row 2, col 1)", Screen);
            Assert.Contains("Button: 会员信息 (row 1, col 0)", Screen);
            // At 640 by 360 the screen is wider than tall; with three columns, index 5 gives (1,
            // 2) and index 2 gives (0, 2).
            Run("size 640 360");
            Assert.Contains("Button: 联系我们 (row 1, col 2)", Screen);
            Assert.Contains("Button: 会员信息 (row 0, col 2)", Screen);
        }

        [Fact]
        public void BrowseBooksLessonsVideosAndPlay()
        {
            Login("amy", "violin");
            Assert.Contains("Row: 小提琴第二册", Run("tap 教材列表"));
            Assert.DoesNotContain("旧版教材", Screen);
            Assert.Contains("Row: 一指练习", Run("tap 小提琴第一册"));
            Assert.Contains("Row: 空弦练习 钢琴伴奏", Run("tap 空弦练习"));
            // Opening a video both plays it and saves its book, lesson, video and URL on the
            // stored user, as the tuple below checks.
            Assert.Contains("Video: https://video.music-school.example/v/111.mp4 Playing", Run("tap 空弦练习 介绍"));
            var user = Stored().Single();
            Assert.Equal((1, 11, 111, "https://video.music-school.example/v/111.mp4"),
                (user.LastPlayedBookId, user.LastPlayedLessonId, user.LastPlayedVideoId, user.LastPlayedVideoUrl));
        }

        [Fact]
        public void PreviousAndNextFollowSequence()
        {
            Login("amy", "violin");
            Run("tap 教材列表", "tap 小提琴第一册", "tap 空弦练习", "tap 空弦练习 介绍");
            // This lesson's videos run 111 to 114 in Sequence order: previous at 111 and next at
            // 114 give alerts, and two nexts from 112 reach 114.
            Assert.Contains("Alert: 提示 | 已经是第一首 | 关闭", Run("tap 上一曲"));
            Assert.Contains("v/112.mp4 Playing", Run("tap 下一曲"));
            Assert.Contains("v/114.mp4 Playing", Run("tap 下一曲", "tap 下一曲"));
            Assert.Contains("Alert: 提示 | 已经是最后一首 | 关闭", Run("tap 下一曲"));
            Assert.Contains("v/113.mp4 Playing", Run("tap 上一曲"));
        }

        [Fact]
        public void ClipEndRecordsTimeShownInProgress()
        {
            Login("amy", "violin");
            // end 65 reports the clip finished after 65 seconds; the screen then shows 112
            // playing, so a clip's end moves on to the next video.
            Run("tap 教材列表", "tap 小提琴第一册", "tap 空弦练习", "tap 空弦练习 分段", "end 65");
            Assert.Contains("v/112.mp4 Playing", Screen);
            var history = Api.GetVideoPlayHistory(App.CurrentToken, out _, out _).Single(h => h.LessonId == 11);
            Assert.Equal(65m, history.PlayedSeconds);
            // Each video played after next or previous gets its own record and its own total.
            foreach (var (tap, seconds) in new[] { ("tap 下一曲", "end 30"), ("tap 上一曲", "end 10") })
            {
                var record = App.CurrentVideoRecordId;
                Run(tap, seconds);
                // SchoolApi reuses a record only when its own id is passed back, so a changed id
                // means a new record was started.
                Assert.NotEqual(record, App.CurrentVideoRecordId);
            }
            history = Api.GetVideoPlayHistory(App.CurrentToken, out _, out _).Single(h => h.LessonId == 11);
            // 65 + 30 + 10 = 105 seconds summed over this lesson's records from the last seven
            // days, which the progress page prints as 1分钟45秒 (60 + 45).
            Assert.Equal(105m, history.PlayedSeconds);
            Run("back", "back", "back", "back");
            Assert.Contains("Label: 七天内已练习： 1分钟45秒", Run("tap 学习进度"));
            Assert.Contains("Label: 空弦练习", Screen);
        }

        [Fact]
        public void ContinueLastLessonAfterRestart()
        {
            // With remember off, no last-played data exists to resume, and the next start returns
            // to the login page.
            Login("amy", "violin", remember: false);
            Assert.Contains("Alert: 提示 | 未检测到上次播放信息. | 关闭", Run("tap 继续上次课程"));
            Assert.StartsWith("== LoginPage", Phone.Start());
            Login("amy", "violin");
            Run("tap 教材列表", "tap 小提琴第一册", "tap 一指练习", "tap 一指练习 分段");
            // Cleared before the restart, so the resumed video, 122, has to come from the stored
            // user rather than from this value.
            App.CurrentVideoUrl = null;
            Assert.StartsWith(Tiles, Phone.Start());
            Assert.Contains("Video: https://video.music-school.example/v/122.mp4 Playing", Run("tap 继续上次课程"));
            // Resuming builds the stack under the player, so each back steps through the lesson's
            // videos, the book's lessons and the book list to the tiles.
            Assert.Contains("Row: 一指练习 介绍", Run("back"));
            Assert.Contains("Row: 空弦练习", Run("back"));
            Assert.Contains("Row: 小提琴第一册", Run("back"));
            Assert.StartsWith(Tiles, Run("back"));
        }

        [Fact]
        public void ProfileShowsMembershipsAndLogoutEndsSession()
        {
            Login("amy", "violin");
            Run("tap 会员信息");
            // The 2100 renewal is listed though not yet begun, because SchoolApi keeps memberships
            // whose expiry is not yet past.
            foreach (var text in new[] { "Amy Chen", "amy@music-school.example", "13800000001", "年度会员", "有效期： 2026-01-01 至 2099-12-31", "续费会员", "有效期： 2100-01-01 至 2100-12-31" })
                Assert.Contains("Label: " + text, Screen);
            Assert.DoesNotContain("体验会员", Screen);
            Assert.StartsWith("== LoginPage", Run("tap 登出"));
            Assert.False(Api.IsOtherLogin(1, 101));
            Assert.Equal((0, 0, Guid.Empty), (App.AccountId, App.ContactId, App.CurrentToken));
            Assert.Empty(Stored());
        }

        [Fact]
        public void RecentUpdatesNewestFirstOpenVideos()
        {
            Login("amy", "violin");
            var rows = Run("tap 近期更新").Split('\n').Where(l => l.Contains("Row:")).Select(l => l.Trim()).ToArray();
            // SchoolApi sorts lessons by Updated, newest first, and keeps at most ten.
            Assert.Equal(new[] { "Row: 音阶", "Row: 一指练习", "Row: 空弦练习", "Row: 旧课" }, rows);
            Assert.Contains("Row: 音阶 介绍", Run("tap 音阶"));
        }

        [Fact]
        public void ContactUsShowsContactPage()
        {
            Login("amy", "violin");
            Assert.StartsWith("== PageContactUs", Run("tap 联系我们"));
            Assert.Contains("Label: 电子邮箱: info@music-school.example", Screen);
        }

        [Fact]
        public void SleepEndsSessionOnlyWhenSignedIn()
        {
            // Signs in straight at SchoolApi, so a session exists that the app does not know of;
            // sleeping while the app is signed out leaves it, but sleeping after a login through
            // the app ends it.
            Api.UserLogin("amy", "violin", out _);
            Run("sleep");
            Assert.True(Api.IsOtherLogin(1, 101));
            Login("amy", "violin");
            Run("sleep");
            Assert.False(Api.IsOtherLogin(1, 101));
        }
    }
}
