/*
 * Runs the login screen: it first tries a saved user through App.CheckSavedUser, and otherwise
 * logs in with the typed username and password. Any successful login replaces the app's MainPage
 * with a NavigationPage around LandingPage. A button login stores the account, contact and token
 * on App, and saves the user locally when remember-me is on.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileApp.ProfileEntities;

namespace MobileApp.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();

            // CheckSavedUser is async void, so the constructor does not wait for it and the form
            // can appear before navigation happens.
            CheckSavedUser();            
        }

        protected async void CheckSavedUser()
        {
            App.CheckSavedUserResult result = await App.CheckSavedUser();
            if (result.Success)
            {
                this.IsVisible = false;

                Application.Current.MainPage = new NavigationPage(new LandingPage());
            }
            else
            {
                // An alert is shown only for an invalid login or an API failure; any other failure
                // leaves the form silently.
                if (result.Type == App.CheckSavedUserResultType.InvalidLogin || result.Type == App.CheckSavedUserResultType.APIFail)
                {
                    await this.DisplayAlert("提示", result.Msg, "关闭");
                }
            }
        }

        protected async void ButtonLogin_Click(object sender, EventArgs e)
        {
            try
            {
                ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI>();
                // If no ICalvoVoAPI implementation is registered, the click does nothing.
                if (api != null)
                {
                    string msg;
                    Mobile_User result = api.UserLogin(EntryUsername.Text, EntryPassword.Text, out msg);

                    // A login counts as successful only when both ids are positive; otherwise the
                    // message from UserLogin is shown.
                    if (result.AccountId > 0 && result.ContactId > 0)
                    {
                        App.AccountId = result.AccountId;
                        App.ContactId = result.ContactId;
                        App.CurrentToken = result.CurrentToken;

                        LabelMessage.Text = msg;
                        if (SwitchRememberMe.IsToggled)
                        {
                            //在本地库中，保存原始密码
                            result.Password = EntryPassword.Text;
                            // A save result of 0 does not block navigation.
                            int dbResult = await App.UserDataBase.SaveItemAsync(result);
                            if (dbResult > 0)
                            {
                                LabelMessage.Text = msg;
                            }
                        }
                        Application.Current.MainPage = new NavigationPage(new LandingPage());
                    }
                    else
                    {
                        LabelMessage.Text = msg;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the API call or the database save, is reported as a network
                // problem.
                await this.DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
            }
        }

        protected void ButtonJoinMember_Click(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("http://violin-school.example/Membership/HowtoJoin"));
        }
    }
}
