/*
 * Fetches the recently updated lessons from the ICalvoVoAPI service and binds them to the page.
 * When a lesson is tapped, it stores the lesson's Id in App.CurrentLessonId and opens
 * ListViewPageVideos.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Pages.ListViews
{
	/// <summary>
	/// 视频更新列表
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListViewPageRecentUpdates : ContentPage
	{
		public System.Collections.ObjectModel.ObservableCollection<KnowledgeBaseEntities.Mobile_Lesson> Items { get; set; }

		public ListViewPageRecentUpdates()
		{
			InitializeComponent();
			GenerateForm();
		}

		protected async void GenerateForm()
		{		
			try
			{
				ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI>();
				if (api != null)
				{
					List<KnowledgeBaseEntities.Mobile_Lesson> lessons = api.GetRecentUpdatedLessons();
				
					// Items is filled before BindingContext is set, since the auto-property raises
					// no change notification.
					this.Items = new System.Collections.ObjectModel.ObservableCollection<KnowledgeBaseEntities.Mobile_Lesson>(lessons);
					
					this.BindingContext = this;
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
			}
		}

		async void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null)
			{
				return;
			}

			// Clearing SelectedItem after the push lets the same lesson be tapped again. It also
			// re-raises this handler with null, which the check above ignores.
			App.CurrentLessonId = ((KnowledgeBaseEntities.Mobile_Lesson)((ListView)sender).SelectedItem).Id;

			await this.Navigation.PushAsync(new ListViewPageVideos());
			
			((ListView)sender).SelectedItem = null;
		}			
	}
}
