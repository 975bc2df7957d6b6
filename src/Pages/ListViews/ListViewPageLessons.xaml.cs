/*
 * Lists the lessons of the book whose id is in App.CurrentBookId. On a tap, it stores the chosen
 * lesson's id in App.CurrentLessonId and then opens the videos page, whose constructor reads that
 * id to load its list.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Pages.ListViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListViewPageLessons : ContentPage
	{
		public ObservableCollection<MobileApp.KnowledgeBaseEntities.Mobile_Lesson> Items { get; set; }
		public ListViewPageLessons ()
		{
            InitializeComponent();
            GenerateForm();
        }

        protected async void GenerateForm()
        {
            try
            {
                var API = DependencyService.Get<ICalvoVoAPI>();

                if (API != null)
                {
                    var responses = API.GetLessonsByBook(App.CurrentBookId); 

                    Items = new ObservableCollection<MobileApp.KnowledgeBaseEntities.Mobile_Lesson>(responses);

                    // This is set only after Items holds the loaded lessons, so the bindings see a
                    // filled list. If the service is not resolved or the call throws, no context
                    // is set and Items stays null.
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
            // Resetting SelectedItem to null at the end fires this handler again with no item, so
            // it returns here.
            if (e.SelectedItem == null)
                return;

            // This must be set before the push, because the next page's constructor fetches videos
            // by this id.
            App.CurrentLessonId = ((MobileApp.KnowledgeBaseEntities.Mobile_Lesson)((ListView)sender).SelectedItem).Id;

            await Navigation.PushAsync(new MobileApp.Pages.ListViews.ListViewPageVideos());

            // Deselect Item
            ((ListView)sender).SelectedItem = null;
        }
	}
}
