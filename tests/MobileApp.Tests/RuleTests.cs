/*
 * Checks page-level rules through the text phone: the landing grid shape in each orientation, the
 * video area size in portrait, login messages, token expiry with and without a saved user, a saved
 * login that no longer matches, a member who sees no books, and the format of practice time. Each
 * test reads the screen text returned by Run or Login.
 */
using System;
using System.Threading.Tasks;
using MobileApp.Pages;
using MobileApp.Pages.ContentPages;
using MobileApp.ProfileEntities;
using Xamarin.Forms;
using Xunit;

namespace MobileApp.Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on, through the app's pages.
    /// </summary>
    public class RuleTests : PhoneTest
    {
        [Fact]
        public void FirstTileGridFollowsScreenOrientation()
        {
            // Portrait 360 by 640 expects 3 rows by 2 columns; the same size turned to landscape
            // expects 2 by 3.
            foreach (var (width, height, rows, columns) in new[] { (360.0, 640.0, 3, 2), (640.0, 360.0, 2, 3) })
            {
                (App.ScreenWidth, App.ScreenHeight) = (width, height);
                var grid = (Grid)new LandingPage().Content;
                Assert.Equal((rows, columns), (grid.RowDefinitions.Count, grid.ColumnDefinitions.Count));
            }
        }

        [Fact]
        public void VideoAreaLayoutSettlesInPortrait()
        {
            var page = new FormsNativeVideoPlayer();
            Application.Current.MainPage = page;
            // Running the resize on a worker with a 30 s limit turns a layout that never settles
            // into a failure instead of a hang.
            Assert.True(Task.Run(() => Run("size 360 640")).Wait(TimeSpan.FromSeconds(30)), "layout never settles");
            var area = ((StackLayout)page.Content).Children[0];
            // The expected 180 by 320 is exactly half the 360 by 640 screen on each side.
            Assert.Equal((180.0, 320.0), (area.WidthRequest, area.HeightRequest));
        }

        [Fact]
        public void LoginErrors()
        {
            Assert.Contains("Label: 请输入用户名和密码", Login("amy", ""));
            var screen = Login("amy", "cello");
            Assert.StartsWith("== LoginPage", screen);
            Assert.Contains("Label: 用户名或密码错误", screen);
            // A successful login without remember reaches the landing page but stores no user.
            Assert.StartsWith("== LandingPage", Login("amy", "violin", remember: false));
            Assert.Empty(Stored());
        }

        [Fact]
        public void ExpiredTokenLogsInAgainWithSavedUser()
        {
            Login("amy", "violin");
            Api.UserLogin("amy", "violin", out _);
            Assert.Contains("Row: 小提琴第一册", Run("tap 教材列表"));
        }

        [Fact]
        public void ExpiredTokenWithoutSavedUserGoesToLogin()
        {
            Login("amy", "violin", remember: false);
            Api.UserLogin("amy", "violin", out _);
            var screen = Run("tap 教材列表");
            Assert.Contains("Alert: 提示 | 未检测到有效的登录信息，请重新登录 | 关闭", screen);
            Assert.Contains("== LoginPage", screen);
        }

        [Fact]
        public void SavedLoginThatNoLongerMatchesStaysOnLogin()
        {
            App.UserDataBase.SaveItemAsync(new Mobile_User { Username = "amy", Password = "old" }).Wait();
            // Restarting with a saved user whose password no longer matches makes the start
            // attempt an automatic login.
            var screen = Phone.Start();
            Assert.Contains("Alert: 提示 | 用户名或密码错误 | 关闭", screen);
            Assert.Contains("== LoginPage", screen);
        }

        [Fact]
        public void EndedMembershipSeesNoBooks()
        {
            Login("ben", "cello");
            var screen = Run("tap 教材列表");
            Assert.StartsWith("== ListViewPageBooks", screen);
            Assert.DoesNotContain("Row:", screen);
        }

        [Fact]
        public void ProgressLeavesOutZeroHoursAndMinutes()
        {
            Login("amy", "violin");
            // Three backs return to the book list, so the second run starts there; its four backs
            // go one step further, to the page where the progress tile is tapped.
            Run("tap 教材列表", "tap 小提琴第一册", "tap 一指练习", "tap 一指练习 介绍", "end 45", "back", "back", "back");
            Run("tap 小提琴第二册", "tap 音阶", "tap 音阶 介绍", "end 3725", "back", "back", "back", "back");
            var screen = Run("tap 学习进度");
            Assert.Contains("Label: 七天内已练习： 45秒", screen);
            // 3725 s is 3600 + 120 + 5, so 1 hour 2 minutes 5 seconds; 45 s has no hours or
            // minutes, and those parts are left out.
            Assert.Contains("Label: 七天内已练习： 1小时2分钟5秒", screen);
        }
    }
}
