/*
 * Lists the videos of the lesson whose id is in App.CurrentLessonId and keeps the same list in
 * App.CurrentVideoList. On a tap, it stores the chosen video's id in App.CurrentVideoId before
 * pushing PageVideo. Loading runs from the constructor, so the lesson id has to be set before this
 * page is created.
 */
using System;
using System.Collections.ObjectModel;
using MobileApp.Pages.ContentPages;
using MobileApp.KnowledgeBaseEntities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Pages.ListViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListViewPageVideos : ContentPage
	{
		public ObservableCollection<MobileApp.KnowledgeBaseEntities.Mobile_Video> Items { get; set; }
		public ListViewPageVideos ()
		{
			InitializeComponent ();
            GenerateForm();
        }

        protected async void GenerateForm()
        {
            try
            {
                var API = DependencyService.Get<ICalvoVoAPI>();

                if (API != null)
                {
                    var responses = API.GetVideosByLesson(App.CurrentLessonId);

                    // The whole fetched list is kept app-wide next to the selected video's id. It
                    // is replaced each time this page is built.
                    App.CurrentVideoList = responses;

                    Items = new ObservableCollection<MobileApp.KnowledgeBaseEntities.Mobile_Video>(responses);

                    // This is bound only after Items is filled. On failure, an alert is shown
                    // instead and the list stays empty.
                    this.BindingContext = this;
                }
            }
            catch (Exception e)
            {
                await this.DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
            }

        }

        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection after navigation fires this handler again with null, which is
            // ignored here.
            if (e.SelectedItem == null)
                return;

            Mobile_Video selectedVideo = (Mobile_Video)((ListView)sender).SelectedItem;

            // This is set before PageVideo is constructed, so the id is already in place when that
            // page is built.
            App.CurrentVideoId = selectedVideo.Id;

            await Navigation.PushAsync(new PageVideo());

            // Deselect Item
            ((ListView)sender).SelectedItem = null;
        }
    }
}
