/*
 * Replaces the app's main page according to the saved login: CheckLandingPage awaits
 * App.CheckSavedUser and shows a NavigationPage rooted at LandingPage on success, or LoginPage
 * otherwise.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileApp.Pages;
using MobileApp.CustomControls;
using MobileApp.ProfileEntities;
using MobileApp.KnowledgeBaseEntities;
using MobileApp.Data;


namespace MobileApp
{
	public partial class MainPage : ContentPage
	{
		public MainPage ()
		{
			InitializeComponent ();
		}

		protected async void CheckLandingPage()
		{
			App.CheckSavedUserResult result = await App.CheckSavedUser ();

			if (result.Success)
				Application.Current.MainPage = new NavigationPage (new LandingPage ());
			else
				Application.Current.MainPage = new LoginPage ();

		}

	}
}
