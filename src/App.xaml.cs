/*
 * Holds app-wide session state in static properties and starts the app on the login page.
 * CheckSavedUser reads the first user stored in the local UserDatabase and checks its saved
 * credentials through the platform ICalvoVoAPI service. On success it copies the returned account,
 * contact and token into both the static properties and the stored record. OnSleep reads those
 * same static IDs to log out through the API.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileApp.Pages;
using MobileApp.KnowledgeBaseEntities;
using MobileApp.Data;
using MobileApp.ProfileEntities;
using System.Threading.Tasks;
using MobileApp.Interfaces;
using System.Linq;
using System.Collections.Generic;

namespace MobileApp
{
	public partial class App : Application
	{
		public static double ScreenWidth;
		public static double ScreenHeight;
		public static int AccountId { get; set; }
		public static int ContactId { get; set; }
		public static Guid CurrentToken { get; set; }
		public static int CurrentBookId { get; set; }
		public static int CurrentLessonId { get; set; }
		public static List<Mobile_Video> CurrentVideoList { get; set; }
		public static int CurrentVideoId { get; set; }
		public static string CurrentVideoUrl { get; set; }
		public static int CurrentVideoRecordId { get; set; }
		/// <summary>
		/// Backing field for UserDataBase; it stays null until that property is first read.
		/// </summary>
		private static UserDatabase userdb;
		

		public App ()
		{
			InitializeComponent();
			AccountId = 0;
			ContactId = 0;
			MainPage = new LoginPage();
		}

		public enum CheckSavedUserResultType {
			Success = 1,
			NoSavedLogin = 1,
			InvalidLogin = 2,
			APIFail = 3,
			OtherFail = 99
		}

		public class CheckSavedUserResult {
			public bool Success { get; set; }
			public CheckSavedUserResultType Type { get; set; }
			public string Msg { get; set; }
		}

		public static UserDatabase UserDataBase {
			get { 

				if (userdb == null)
				{
					// Created on first access at a path the platform's IFileHelper supplies; later
					// reads reuse the same instance.
					userdb = new UserDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("UserDBSQLite.db3"));
				}

				return userdb; 
			}
		}

		public static async Task<CheckSavedUserResult> CheckSavedUser() {
			CheckSavedUserResult result = new CheckSavedUserResult ();

			bool valid = false;
			string msg = "";


			ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI> ();
			CheckSavedUserResultType type;

			if (api != null) {

				List<Mobile_User> Mobile_Users = await UserDataBase.GetItemsAsync();


				if (Mobile_Users.Count > 0) {

					Mobile_User user = Mobile_Users.FirstOrDefault ();


					// CheckLogin and the later UserLogin both write msg, so the returned Msg is
					// whatever the last call set.
					valid = api.CheckLogin (user.Username, user.Password, out msg);


					if (valid) {

						type = CheckSavedUserResultType.Success;


						Mobile_User result_user = api.UserLogin (user.Username, user.Password, out msg);

						// The server's IDs and token go into both the stored record and the static
						// properties. The record is then saved back, so the database holds the
						// newest token.
						user.AccountId = result_user.AccountId;
						AccountId = result_user.AccountId;

						user.ContactId = result_user.ContactId;
						ContactId = result_user.ContactId;

						user.CurrentToken = result_user.CurrentToken;
						CurrentToken = result_user.CurrentToken;

						await UserDataBase.SaveItemAsync(user);

					} else {
						type = CheckSavedUserResultType.InvalidLogin;

					}

				} else {
					type = CheckSavedUserResultType.Success;
					msg = "未检测到有效的登录信息，请重新登录";
				}

			} else {
				type = CheckSavedUserResultType.APIFail;
				msg = "您的网络连接存在问题，请稍后重试";
			}

			// Success reflects only the credential check, so a missing stored user or a missing
			// API service leaves it false.
			result.Success = valid;
			result.Type = type;
			result.Msg = msg;


			return result;
		}

		protected override void OnStart ()
		{
		}

		protected override void OnSleep ()
		{
			// Logout is attempted only once a login has raised both IDs above zero, the value the
			// constructor gives them.
			if (AccountId > 0 && ContactId > 0) {
				ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI> ();

				if(api!=null)
					api.UserLogout(AccountId, ContactId);
			}
		}

		protected override void OnResume ()
		{
		}
	}
}
