/*
 * A video page that plays the video chosen in App's shared state and reports watch time to a
 * remote API. The constructor starts fetching the stream URL. After that, player state events
 * drive the page: Prepared starts playback, Playing saves the last played book, lesson and video
 * to the local user record, and Completed adds the position to a running total, reports it and
 * sets the source again. The previous and next buttons step through App.CurrentVideoList by
 * Sequence. If an API call fails, the page calls App.CheckSavedUser and then either retries once
 * or switches to the login page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileApp.KnowledgeBaseEntities;
using MobileApp.ProfileEntities;
using Octane.Xam.VideoPlayer;
using Octane.Xam.VideoPlayer.Constants;
using Octane.Xam.VideoPlayer.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Pages.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageVideo : ContentPage
    {
        /// <summary>
        /// Accumulated seconds watched of the current video; each completed playback adds its
        /// final position before the total is reported.
        /// </summary>
        protected int totalPlayTime { get; set; }

        public PageVideo()
        {
            InitializeComponent();
            // GenerateForm is async void and is not awaited, so the constructor returns before the
            // URL arrives and the source is set later.
            GenerateForm();
        }

        protected override void OnAppearing()
        {
            // Marks every page on the navigation stack visible each time this page appears.
            foreach (Page page in Navigation.NavigationStack)
            {
                page.IsVisible = true;
            }
            base.OnAppearing();
        }

        protected async void GenerateForm()
        {
            // Resets the record id so the first report for this video is sent with 0.
            // RecordPlayHistory then stores the id that the server returns.
            App.CurrentVideoRecordId = 0;
            App.CurrentVideoUrl = await GetVideoUrl();
            XamVideoPlayer.Source = App.CurrentVideoUrl;
        }

        /// <summary>
        /// Returns an empty string when no API service is registered, when the saved user check
        /// fails, or when any exception is caught. After a failed first call and a passing check,
        /// the second call's result is returned whatever its success flag.
        /// </summary>
        private async Task<string> GetVideoUrl()
        {
            string videoUrl = "";
            try
            {
                ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI>();
                if (api != null)
                {
                    bool success;
                    string message;
                    videoUrl = api.GetVideosUrlByVideoId(App.CurrentVideoId, App.CurrentToken, out success, out message);
                    if (!success)
                    {
                        var checkResult = await App.CheckSavedUser();
                        if (!checkResult.Success)
                        {
                            await DisplayAlert("提示", checkResult.Msg, "关闭");
                            // Replacing MainPage leaves this page, and the still-empty URL is
                            // returned.
                            Application.Current.MainPage = new LoginPage();
                            return videoUrl;
                        }
                        videoUrl = api.GetVideosUrlByVideoId(App.CurrentVideoId, App.CurrentToken, out success, out message);
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
            }
            return videoUrl;
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // On Android only, the player is sized to the largest 16:9 box that fits the page and
            // is centred. Other platforms keep the default layout.
            if (Device.RuntimePlatform == Device.Android)
            {
                double videoHeight = height;
                double videoWidth = width;
                // Comparing cross products avoids dividing. Width 360 and height 640 give 16·640 >
                // 360·9, so height becomes 360·9/16 = 202.5. Width 800 and height 400 give 6400 <
                // 7200, so width becomes 400·16/9 ≈ 711.1. An exact 16:9 area keeps both values.
                if (16d * videoHeight > videoWidth * 9d)
                {
                    videoHeight = videoWidth * 9d / 16d;
                }
                else if (16d * videoHeight < videoWidth * 9d)
                {
                    videoWidth = videoHeight * 16d / 9d;
                }
                XamVideoPlayer.HeightRequest = videoHeight;
                XamVideoPlayer.WidthRequest = videoWidth;
                XamVideoPlayer.HorizontalOptions = LayoutOptions.CenterAndExpand;
                XamVideoPlayer.VerticalOptions = LayoutOptions.CenterAndExpand;
            }
            base.LayoutChildren(x, y, width, height);
        }

        private async void SaveLastPlayedVideoInfo()
        {
            // Copies the current book, lesson and video ids and URL into the first stored user and
            // saves it. Nothing is written when no user is stored.
            List<Mobile_User> users = await App.UserDataBase.GetItemsAsync();
            if (users.Count > 0)
            {
                Mobile_User user = users.FirstOrDefault();
                user.LastPlayedBookId = App.CurrentBookId;
                user.LastPlayedLessonId = App.CurrentLessonId;
                user.LastPlayedVideoId = App.CurrentVideoId;
                user.LastPlayedVideoUrl = App.CurrentVideoUrl;
                await App.UserDataBase.SaveItemAsync(user);
            }
        }

        private async void RecordPlayHistory(int time)
        {
            try
            {
                ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI>();
                if (api != null)
                {
                    bool success;
                    string message;
                    // Sends the running total in seconds together with the current record id. A
                    // failed call gets the same check and single retry as GetVideoUrl.
                    string recordReply = api.RecordVideoTime(App.CurrentVideoId, App.CurrentVideoRecordId, time, App.CurrentToken, out success, out message);
                    if (!success)
                    {
                        var checkResult = await App.CheckSavedUser();
                        if (!checkResult.Success)
                        {
                            await DisplayAlert("提示", checkResult.Msg, "关闭");
                            Application.Current.MainPage = new LoginPage();
                        }
                        else
                        {
                            recordReply = api.RecordVideoTime(App.CurrentVideoId, App.CurrentVideoRecordId, time, App.CurrentToken, out success, out message);
                        }
                    }
                    int recordId = 0;
                    // A reply that is not an integer leaves App.CurrentVideoRecordId unchanged, so
                    // later reports reuse the previous id.
                    if (int.TryParse(recordReply, out recordId))
                    {
                        App.CurrentVideoRecordId = recordId;
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
            }
        }

        private void XamVideoPlayer_PlayerStateChanged(object sender, VideoPlayerStateChangedEventArgs e)
        {
            VideoPlayer player = (VideoPlayer)sender;
            switch (player.State)
            {
                case PlayerState.Completed:
                    // The cast drops the fraction. Example: a playback ending at 185.7 s adds 185,
                    // for a total of 185, and a second full playback raises the total to 370,
                    // which is the value reported.
                    totalPlayTime = totalPlayTime + (int)player.CurrentTime.TotalSeconds;
                    RecordPlayHistory(totalPlayTime);
                    // Sets the same URL again to reload the video. When the player then reports
                    // Prepared, the case below starts playing it.
                    XamVideoPlayer.Source = App.CurrentVideoUrl;
                    break;
                case PlayerState.Prepared:
                    player.Play();
                    break;
                case PlayerState.Playing:
                    // Runs on every change into Playing, so the last played info is saved each
                    // time playback starts or resumes.
                    SaveLastPlayedVideoInfo();
                    break;
                case PlayerState.Paused:
                    break;
            }
        }

        private async void PlayLast_Clicked(object sender, EventArgs e)
        {
            try
            {
                List<Mobile_Video> sortedVideos = App.CurrentVideoList.OrderBy(v => v.Sequence).ToList();
                Mobile_Video currentVideo = App.CurrentVideoList.Where(v => v.Id == App.CurrentVideoId).FirstOrDefault();
                // Because the list is sorted, LastOrDefault picks the nearest smaller Sequence.
                // Example: with sequences 1, 3 and 5 and the current video at 3, the previous
                // video is the one at 1.
                Mobile_Video previousVideo = sortedVideos.Where(v => v.Sequence < currentVideo.Sequence).LastOrDefault();
                if (previousVideo != null)
                {
                    App.CurrentVideoId = previousVideo.Id;
                    // A new video starts its own play record and total.
                    App.CurrentVideoRecordId = 0;
                    totalPlayTime = 0;
                    App.CurrentVideoUrl = await GetVideoUrl();
                    XamVideoPlayer.Source = App.CurrentVideoUrl;
                    return;
                }
                // Reached only when no video has a smaller Sequence than the current one.
                await DisplayAlert("提示", "已经是第一首", "关闭");
            }
            catch (Exception)
            {
                await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
            }
        }

        private async void PlayNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                List<Mobile_Video> sortedVideos = App.CurrentVideoList.OrderBy(v => v.Sequence).ToList();
                Mobile_Video currentVideo = App.CurrentVideoList.Where(v => v.Id == App.CurrentVideoId).FirstOrDefault();
                // FirstOrDefault on the sorted list picks the smallest Sequence above the current
                // one. With sequences 1, 3 and 5 and the current video at 3, that is the video at
                // 5.
                Mobile_Video nextVideo = sortedVideos.Where(v => v.Sequence > currentVideo.Sequence).FirstOrDefault();
                if (nextVideo != null)
                {
                    App.CurrentVideoId = nextVideo.Id;
                    // A new video starts its own play record and total.
                    App.CurrentVideoRecordId = 0;
                    totalPlayTime = 0;
                    App.CurrentVideoUrl = await GetVideoUrl();
                    XamVideoPlayer.Source = App.CurrentVideoUrl;
                    return;
                }
                // Reached only when no video has a larger Sequence than the current one.
                await DisplayAlert("提示", "已经是最后一首", "关闭");
            }
            catch (Exception)
            {
                await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
            }
        }
    }
}
