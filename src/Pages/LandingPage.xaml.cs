/*
 * Builds the home screen as a grid of six coloured buttons, each opening a section page on the
 * navigation stack. GenerateGrid creates fresh buttons and picks a layout by orientation. The
 * constructor calls it with the stored screen size, and LayoutChildren calls it again whenever the
 * size it receives differs from the last one, so rotating swaps in a new grid. The continue-lesson
 * handler restores the last played book, lesson and video from the stored user into App's static
 * properties, then rebuilds the list pages beneath the video page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileApp.Data;
using MobileApp.ProfileEntities;
using MobileApp.KnowledgeBaseEntities;
using MobileApp.CustomControls;
using MobileApp.Pages.ContentPages;
using MobileApp.Pages.ListViews;

namespace MobileApp.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LandingPage : ContentPage
	{
		/// <summary>
		/// Last size a grid was built for; both start at zero, so the first layout pass with a
		/// nonzero size rebuilds.
		/// </summary>
		private double currentWidth { get; set; }
		private double currentHeight { get; set; }

		public LandingPage()
		{
			// The first grid follows the screen size; LayoutChildren rebuilds it with the real size.
			Grid grid = GenerateGrid (App.ScreenWidth, App.ScreenHeight);

			Content = grid;



			// Hides the navigation bar while this page is shown.
			NavigationPage.SetHasNavigationBar(this, false);
		}

		/// <summary>
		/// Every call makes new buttons with new Clicked handlers, so the old grid's buttons are
		/// dropped rather than moved.
		/// </summary>
		protected Grid GenerateGrid (double width, double height) {
			NoBorderButton btn_show_books = new NoBorderButton () {
				Text = "教材列表",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				Margin = new Thickness (0),
				BorderWidth = (0),
				BorderRadius = (0),
				TextColor = Color.White,
				BackgroundColor = Color.FromHex ("72a441"),
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			btn_show_books.Clicked += books_Clicked;



			NoBorderButton btn_continue_last_lesson = new NoBorderButton () {
				Text = "继续上次课程",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				Margin = new Thickness (0),
				BorderWidth = (0),
				BorderRadius = (0),
				TextColor = Color.White,
				BackgroundColor = Color.FromHex ("5F968E"),
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			btn_continue_last_lesson.Clicked += continueLesson_Clicked;

			NoBorderButton btn_user_center = new NoBorderButton () {
				Text = "会员信息",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				Margin = new Thickness (0),
				BorderWidth = (0),
				BorderRadius = (0),
				TextColor = Color.White,
				BackgroundColor = Color.FromHex ("f3cc0d"),
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			btn_user_center.Clicked += membership_Clicked;

			NoBorderButton btn_show_progress = new NoBorderButton () {
				Text = "学习进度",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				Margin = new Thickness (0),
				BorderWidth = (0),
				BorderRadius = (0),
				TextColor = Color.White,
				BackgroundColor = Color.FromHex ("16b2be"),
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			btn_show_progress.Clicked += progress_Clicked;

			NoBorderButton btn_recent_updated = new NoBorderButton () {
				Text = "近期更新",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				Margin = new Thickness (0),
				BorderWidth = (0),
				BorderRadius = (0),
				TextColor = Color.White,
				BackgroundColor = Color.FromHex ("92AAC7"),
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			btn_recent_updated.Clicked += recentUpdated_Clicked;

			NoBorderButton btn_teacher_comments = new NoBorderButton () {
				Text = "教师评语",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				Margin = new Thickness (0),
				BorderWidth = (0),
				BorderRadius = (0),
				TextColor = Color.White,
				BackgroundColor = Color.FromHex ("92AAC7"),
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			NoBorderButton btn_contact_us = new NoBorderButton () {
				Text = "联系我们",
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Label)),
				Margin = new Thickness (0),
				BorderWidth = (0),
				BorderRadius = (0),
				TextColor = Color.White,
				BackgroundColor = Color.FromHex ("c11f50"),
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			btn_contact_us.Clicked += contactUs_Clicked;


			// Padding and spacing of 2 over a white background show as thin white lines between
			// the coloured tiles.
			Grid gd = new Grid () {
				Padding = new Thickness(2),
				ColumnSpacing = 2,
				RowSpacing = 2,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Portrait is width less than height: 400 by 800 gives three equal rows of two
			// columns, while a square or wider size takes the else branch with two rows of three.
			if (width < height) {
				gd.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (1, GridUnitType.Star)});
				gd.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (1, GridUnitType.Star)});
				gd.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (1, GridUnitType.Star)});
				gd.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength (1, GridUnitType.Star) });
				gd.ColumnDefinitions.Add (new ColumnDefinition (){ Width = new GridLength (1, GridUnitType.Star) });


				// Children.Add takes the column first and then the row, so this button fills the
				// left cell of the top row.
				gd.Children.Add (btn_continue_last_lesson, 0, 0);
				gd.Children.Add (btn_show_books, 1, 0);
				gd.Children.Add (btn_user_center, 0, 1);
				gd.Children.Add (btn_show_progress, 1, 1);

				gd.Children.Add (btn_recent_updated, 0, 2);
				gd.Children.Add (btn_contact_us, 1, 2);
			} else {
				gd.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (1, GridUnitType.Star)});
				gd.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (1, GridUnitType.Star)});

				gd.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
				gd.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
				gd.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });

				gd.Children.Add (btn_continue_last_lesson, 0, 0);
				gd.Children.Add (btn_show_books, 1, 0);
				gd.Children.Add (btn_user_center, 2, 0);
				gd.Children.Add (btn_show_progress, 0, 1);
				gd.Children.Add (btn_recent_updated, 1, 1);
				gd.Children.Add (btn_contact_us, 2, 1);
			}

			return gd;
		}



		protected override void LayoutChildren (double x, double y, double width, double height)
		{
			//Better to check if the new width and height are different since this method can be called when the widths and heights are the same! 

			if (width != currentWidth || height != currentHeight)
			{
				currentWidth = width; 
				currentHeight = height;

				// Replacing Content before base.LayoutChildren lets the base pass lay out the new
				// grid at the size just received.
				Grid grid = GenerateGrid (currentWidth, currentHeight);

				Content = grid;
			}

			base.LayoutChildren (x, y, width, height);
		}

		/// <summary>
		/// Navigation.PushAsync needs LandingPage to sit inside a NavigationPage, as
		/// CheckLandingPage sets up.
		/// </summary>
		protected async void books_Clicked(object sender, EventArgs e){
			await Navigation.PushAsync (new ListViewPageBooks());
		}

		protected async void continueLesson_Clicked(object sender, EventArgs e){
			// Only the first stored user is read; with none stored, the App video fields keep
			// whatever values they held before.
			List<Mobile_User> Mobile_Users = await App.UserDataBase.GetItemsAsync();


			if (Mobile_Users.Count > 0) {

				Mobile_User user = Mobile_Users.FirstOrDefault ();

				// Copied before the API call, so the lesson ID passed to GetVideosByLesson is the
				// stored one.
				App.CurrentBookId = user.LastPlayedBookId;
				App.CurrentLessonId = user.LastPlayedLessonId;
				App.CurrentVideoId = user.LastPlayedVideoId;
				App.CurrentVideoUrl = user.LastPlayedVideoUrl;

				// A failure fetching the video list only shows an alert; the code still goes on to
				// the URL check below and may open the video page with the previous
				// CurrentVideoList.
				try{
					ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI> ();

					if(api!=null)
						App.CurrentVideoList=api.GetVideosByLesson(App.CurrentLessonId);

				}catch (Exception ex){
					await DisplayAlert ("提示", "您的网络连接存在问题，请稍后重试", "关闭");
				}
			}


			// A null URL stops here with an alert and pushes nothing.
			if (App.CurrentVideoUrl == null) {
				await DisplayAlert ("提示", "未检测到上次播放信息.", "关闭");
				return;
			} else {
				// The three list pages are pushed without animation and with IsVisible false
				// before the animated video push, so going back from the video page walks through
				// videos, lessons and books.
				await Navigation.PushAsync(new ListViewPageBooks {IsVisible = false}, false);
				await Navigation.PushAsync(new ListViewPageLessons{IsVisible=false}, false);
				await Navigation.PushAsync (new ListViewPageVideos{IsVisible=false}, false);
				await Navigation.PushAsync (new PageVideo ());
			}
		}

		protected async void membership_Clicked(object sender, EventArgs e){
			await Navigation.PushAsync (new PageUserProfile());
		}

		protected async void progress_Clicked(object sender, EventArgs e){
			await Navigation.PushAsync (new PageLearningProgress());
		}

		protected async void recentUpdated_Clicked(object sender, EventArgs e){
			await Navigation.PushAsync (new ListViewPageRecentUpdates());
		}

		protected async void contactUs_Clicked(object sender, EventArgs e){
			await Navigation.PushAsync (new PageContactUs());
		}

	}
}
