/*
 * Builds the learning-progress page in code. It fetches the user's video play history through a
 * dependency-service API and, if that call fails, retries once after a saved-login check, sending
 * the user to the login page when the check fails. The page stacks a logo, a header band, a
 * scrollable list of lessons ordered by most recent play, and a footer band. The constructor
 * starts this work without awaiting it, so the content appears only once the asynchronous steps
 * finish, and any exception ends in a generic network alert.
 */
using MobileApp.KnowledgeBaseEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Pages.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageLearningProgress : ContentPage
	{
		public PageLearningProgress ()
		{            
			InitializeComponent ();

            // GenerateForm is async void and is not awaited, so the constructor returns at its
            // first await and Content is set later on the same page instance.
            GenerateForm();
		}

        private async void GenerateForm()
        {   
            // Built up locally and assigned to Content only at the end, so a failure partway keeps
            // whatever children were already added.
            StackLayout stackWrapper = new StackLayout() { Spacing = 20 };
            try
            {
                ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI>();
                // When no implementation is registered, nothing is added and the page gets an
                // empty layout with no alert.
                if (api != null)
                {
                    bool success;
                    string msg;

                    List<Mobile_LessonHistory> histories = api.GetVideoPlayHistory(App.CurrentToken, out success, out msg);
                    if (!success)
                    {   // 尝试重新登录
                        // Only one retry is made: after a successful check the history call runs
                        // once more, and its success flag is not looked at before the list is
                        // built.
                        var result = await App.CheckSavedUser();
                        if (!result.Success)
                        {
                            await DisplayAlert("提示", result.Msg, "关闭");
                            // The page is left, so the layout below is not built.
                            Application.Current.MainPage = new LoginPage();
                            return;
                        }
                        else
                        {
                            // Reads App.CurrentToken again rather than reusing an earlier value.
                            histories = api.GetVideoPlayHistory(App.CurrentToken, out success, out msg);
                        }
                    }
                        Image im = new Image() { Source = "logo.png" };
                        im.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        im.VerticalOptions = LayoutOptions.Start;
                        stackWrapper.Children.Add(im);
                        

                        StackLayout stackTitle = new StackLayout() { Spacing = 20 };
                        stackTitle.BackgroundColor = Color.FromHex("5d9496"); 
                        stackTitle.Padding = 20;
                        stackTitle.HorizontalOptions = LayoutOptions.Fill;
                        stackTitle.VerticalOptions = LayoutOptions.Start;
                        Label lblTitle = new Label() { Text = "我的练琴轨迹", FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)), TextColor = Color.White };
                        lblTitle.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        lblTitle.VerticalOptions = LayoutOptions.Center;
                        stackTitle.Children.Add(lblTitle);                        
                        stackWrapper.Children.Add(stackTitle);

                        var scroll = new ScrollView();
                        scroll.Padding = 10;
                        scroll.HorizontalOptions = LayoutOptions.FillAndExpand;
                        scroll.VerticalOptions = LayoutOptions.StartAndExpand;
                        var stack = new StackLayout() { Spacing = 20 };

                        // Most recently played lessons come first.
                        histories = histories.OrderByDescending(ec => ec.LastPlayTime).ToList();
                        foreach (Mobile_LessonHistory h in histories)
                        {
                            // The cast applies to PlayedSeconds before dividing, so any fraction
                            // is dropped. For example, 3725 gives hours 1, minutes 2 and seconds
                            // 5.
                            int hours = (int)h.PlayedSeconds / 3600;
                            int minutes = ((int)h.PlayedSeconds - hours * 3600) / 60;
                            int seconds = (int)h.PlayedSeconds - hours * 3600 - minutes * 60;

                            StackLayout stkInner = new StackLayout() { Orientation = StackOrientation.Horizontal };

                            stkInner.Children.Add(new Label() {Text=h.LessonName, HorizontalOptions=LayoutOptions.Start, VerticalOptions=LayoutOptions.Center, FontSize=16});
                            // Zero hours and zero minutes are left out, but seconds are always
                            // shown, so 3725 reads 1小时2分钟5秒, 59 reads 59秒 and 3600 reads 1小时0秒.
                            stkInner.Children.Add(new Label() {Text = "七天内已练习： " + (hours>0 ? hours + "小时" : "") + (minutes>0 ? minutes + "分钟" : "") + seconds + "秒", HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, FontSize = 16 });
                            stkInner.Children.Add(new Label() { Text = "最后练习时间： " + h.LastPlayTime.ToString(), HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, FontSize = 16 });
                            stack.Children.Add(stkInner);
                        }

                        scroll.Content = stack; 
                        stackWrapper.Children.Add(scroll);

                                                
                        StackLayout stackBottomTitle = new StackLayout() { Spacing = 20 };
                        stackBottomTitle.BackgroundColor = Color.FromHex("5d9496");
                        stackBottomTitle.Padding = 10;
                        stackBottomTitle.HorizontalOptions = LayoutOptions.Fill;
                        // End places this band after the scroll area inside the wrapper stack.
                        stackBottomTitle.VerticalOptions = LayoutOptions.End;
                        Label lblWebSite = new Label() { Text = "www.lessons.example", TextColor = Color.White };
                        lblWebSite.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        lblWebSite.VerticalOptions = LayoutOptions.CenterAndExpand;
                        stackBottomTitle.Children.Add(lblWebSite);
                        stackWrapper.Children.Add(stackBottomTitle);
                }
            }
            catch (Exception ex)
            {
                // Every exception from the fetch, the re-login or the layout building lands here
                // with the same network message, and the caught exception is not used further.
                await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");			
            }

            // Set in every path but the move to the login page, so the page gets whatever was
            // built, possibly an empty layout.
            Content = stackWrapper;
        }
	}
}
