/*
 * Loads the books valid for App.CurrentToken through the ICalvoVoAPI service, binds them to the
 * page, and opens the lesson list when a book is tapped. If the first fetch fails,
 * App.CheckSavedUser is tried. On success the fetch is repeated; otherwise the login page replaces
 * the main page. The chosen book reaches ListViewPageLessons only through App.CurrentBookId.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Pages.ListViews
{
	/// <summary>
	/// 课本列表
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListViewPageBooks : ContentPage
	{
		public System.Collections.ObjectModel.ObservableCollection<KnowledgeBaseEntities.Mobile_Book> Items { get; set; }

		public ListViewPageBooks ()
		{
			InitializeComponent ();
			BindBooks();
		}

		async void BindBooks()
		{		
			bool result;
			string error;

			try
			{
				ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI>();
				if (api != null)
				{
					List<KnowledgeBaseEntities.Mobile_Book> books = api.GetValidBooks(App.CurrentToken, out result, out error);

					if (!result)
					{
						//检查本地账户信息
					    App.CheckSavedUserResult saveResult = await App.CheckSavedUser();
						
						if (!saveResult.Success)
						{	  	
							await DisplayAlert("提示", saveResult.Msg, "关闭");
							
							// Replacing MainPage discards this page's navigation stack, so the list
							// is not bound.
							Application.Current.MainPage = new LoginPage();
							return;
						}
						else
						{
							// 用账户名重新登录成功，再次获取数据
							books = api.GetValidBooks(App.CurrentToken, out result, out error);
						}
					}

					// Items raises no change notification, so it must be filled before
					// BindingContext is set below, which makes the bindings read it.
					this.Items = new System.Collections.ObjectModel.ObservableCollection<KnowledgeBaseEntities.Mobile_Book>(books);
					
					this.BindingContext = this;					
				}
			}
			catch(Exception ex)
			{
				// Any exception ends here with the same network message and leaves the list
				// unbound.
				await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
			}
		}
		
		async void Handle_ItemSelected (object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			// Clearing SelectedItem after the push raises this handler again with null, which this
			// check ignores.
			if (e.SelectedItem == null) 
			{
				return;
			}

			App.CurrentBookId = ((KnowledgeBaseEntities.Mobile_Book)((ListView)sender).SelectedItem).Id;
			await this.Navigation.PushAsync(new ListViewPageLessons());

			((ListView)sender).SelectedItem = null;
		}
	}
}
