/*
 * Builds the signed-in user's profile screen in code at runtime and handles logging out. The
 * constructor starts GenerateForm, which fetches the account and its memberships through the
 * ICalvoVoAPI service from DependencyService, lays them out in one vertical StackLayout, and sets
 * that layout as the page content at the end. When the first account fetch fails, it re-checks the
 * saved login and then either retries with App.CurrentToken or replaces the main page with
 * LoginPage. The logout button's handler calls the service, resets the shared static fields on
 * App, deletes the locally stored users and returns to LoginPage.
 */
using MobileApp.Data;
using MobileApp.ProfileEntities;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Pages.ContentPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageUserProfile : ContentPage
	{
		/// <summary>
		/// When GetStudent succeeds, GenerateForm reaches no await, so the whole form is built
		/// before the constructor returns. Otherwise the constructor returns at the first await and
		/// Content is set later.
		/// </summary>
		public PageUserProfile()
		{
			InitializeComponent();
            GenerateForm();
		}

        /// <summary>
        /// Builds every control into stackWrapper and assigns it to Content only at the end. An
        /// exception from the service calls or from reading their results lands in the catch, which
        /// shows an alert. Content is still set afterwards to whatever was added before the
        /// exception. If DependencyService returns no ICalvoVoAPI, Content becomes an empty layout.
        /// </summary>
        private async void GenerateForm()
        {
            StackLayout stackWrapper = new StackLayout
            {
                Spacing = 20
            };

            // Both are out parameters that each API call overwrites. errorMsg is not shown to the
            // user anywhere in this method.
            var isSuccess = false;
            var errorMsg = "";

            try
            {
                ICalvoVoAPI api = DependencyService.Get<ICalvoVoAPI>();
                if (api != null)
                {
                    // Success is reported through isSuccess, which is checked before the account
                    // is used.
                    var account = api.GetStudent(App.CurrentToken, out isSuccess, out errorMsg);
                    if (!isSuccess)
                    {
                        // The token may have expired. On success, re-checking the saved login is
                        // expected to refresh App.CurrentToken, which the retry below depends on.
                        // On failure, the user is told why and sent to the login page, and the
                        // page is not built.
                        var checkResult = await App.CheckSavedUser();
                        if (!checkResult.Success)
                        {
                            await DisplayAlert("提示", checkResult.Msg, "关闭");

                            // Replacing MainPage removes this page from view, so the user
                            // continues from the login screen.
                            Application.Current.MainPage = new LoginPage();
                            return;
                        }
                        else
                        {
                            account = api.GetStudent(App.CurrentToken, out isSuccess, out errorMsg);
                        }
                    }

                    // Uses App.CurrentToken, so after a refreshed login it uses the new token too.
                    // Its isSuccess overwrites the value from GetStudent. Each entry supplies
                    // MemberTypeName, StartDate and ExpiryDate for the rows below.
                    var allMemberships = api.GetValidMembersIncludeFutureByAccount(App.CurrentToken, out isSuccess, out errorMsg);

                    // The order of the Children.Add calls on stackWrapper sets the top-to-bottom
                    // order. It runs: logo, membership title band, name, email and mobile rows,
                    // current-membership band, scrolling list, logout button, footer band.
                    var image = new Image
                    {
                        Source = "logo.png",
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Start
                    };

                    stackWrapper.Children.Add(image);

                    // The three header bands share the hex colour 5d9496 and white text, so
                    // changing the colour means updating all three.
                    var stackContainerMembershipTitle = new StackLayout
                    {
                        BackgroundColor = Color.FromHex("5d9496"),
                        Padding = 20,
                        Spacing = 20,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start
                    };

                    var txtMembershipTitle = new Label
                    {
                        Text = "会员信息",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };

                    stackContainerMembershipTitle.Children.Add(txtMembershipTitle);
                    stackWrapper.Children.Add(stackContainerMembershipTitle);

                    // Each detail row is a horizontal StackLayout. The caption is held at the
                    // start, and EndAndExpand lets the value label take the remaining width and
                    // sit at the right edge.
                    var stackContainerName = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start
                    };

                    stackContainerName.Children.Add(new Label
                    {
                        Text = "姓名",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    });

                    stackContainerName.Children.Add(new Label
                    {
                        Text = account.ContactName,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    });

                    var stackContainerEmail = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start
                    };

                    stackContainerEmail.Children.Add(new Label
                    {
                        Text = "电子邮件",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    });

                    stackContainerEmail.Children.Add(new Label
                    {
                        Text = account.ContactEmail,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    });

                    var stackContainerMobile = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start
                    };

                    stackContainerMobile.Children.Add(new Label
                    {
                        Text = "手机号码",
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    });

                    stackContainerMobile.Children.Add(new Label
                    {
                        Text = account.ContactMobile,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    });

                    // The three rows are built first and added together here, after the title
                    // band, which keeps them directly below it.
                    stackWrapper.Children.Add(stackContainerName);
                    stackWrapper.Children.Add(stackContainerEmail);
                    stackWrapper.Children.Add(stackContainerMobile);

                    var stackContainerCurrentMemberTitle = new StackLayout
                    {
                        BackgroundColor = Color.FromHex("5d9496"),
                        Padding = 10,
                        Spacing = 20,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Start
                    };

                    var txtCurrentMemberTitle = new Label
                    {
                        Text = "当前会员信息",
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };

                    stackContainerCurrentMemberTitle.Children.Add(txtCurrentMemberTitle);
                    stackWrapper.Children.Add(stackContainerCurrentMemberTitle);

                    // Only the membership list sits in a ScrollView, so a long list scrolls within
                    // its own area rather than moving the whole layout.
                    var scrollMembership = new ScrollView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand
                    };

                    var stackContainerMembership = new StackLayout
                    {
                        Spacing = 20,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    // Adds one horizontal row per membership, in the order the service returns
                    // them. An empty collection leaves the scroll area empty.
                    foreach (var mem in allMemberships)
                    {
                        var stackContainerSingleMembership = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal
                        };

                        stackContainerSingleMembership.Children.Add(new Label
                        {
                            Text = mem.MemberTypeName,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        });
                        stackContainerSingleMembership.Children.Add(new Label
                        {
                            Text = "有效期： " + mem.StartDate.ToString("yyyy-MM-dd") + " 至 " + mem.ExpiryDate.ToString("yyyy-MM-dd"),
                            FontSize = 16,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            VerticalOptions = LayoutOptions.Center
                        });

                        stackContainerMembership.Children.Add(stackContainerSingleMembership);
                    }

                    scrollMembership.Content = stackContainerMembership;

                    stackWrapper.Children.Add(scrollMembership);

                    var logoutButton = new Button
                    {
                        Text = "登出",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.End
                    };

                    // GenerateForm runs only from the constructor, so each page instance
                    // subscribes this handler to one button.
                    logoutButton.Clicked += LogoutButton_Click;

                    stackWrapper.Children.Add(logoutButton);

                    // VerticalOptions End on this band and on the logout button places them after
                    // the expanding scroll area, at the bottom of the layout.
                    var stackContainerWebsite = new StackLayout
                    {
                        BackgroundColor = Color.FromHex("5d9496"),
                        Padding = 10,
                        Spacing = 20,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.End
                    };

                    var txtWebsite = new Label
                    {
                        Text = "www.musicschool.example",
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };

                    stackContainerWebsite.Children.Add(txtWebsite);
                    stackWrapper.Children.Add(stackContainerWebsite);
                }
            }
            catch(Exception ex)
            {
                // Any exception stops building at that point. Execution then continues to the
                // Content assignment below.
                await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
            }
            

            // Reached after a successful build, when no ICalvoVoAPI is registered, and after the
            // catch. Only the failed re-login path returns before this line.
            Content = stackWrapper;
        }

        /// <summary>
        /// The server logout reads App.AccountId and App.ContactId, so it has to run before the
        /// lines below zero them.
        /// </summary>
        protected async void LogoutButton_Click(object sender, EventArgs e)
        {
            try
            {
                ICalvoVoAPI service = DependencyService.Get<ICalvoVoAPI>();
                if (service != null)
                {
                    // The server logout runs before the local state is cleared. If it throws, the
                    // user is still signed out on the device below.
                    try
                    {
                        service.UserLogout(App.AccountId, App.ContactId);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Returns each App-level session value this handler touches to zero, Guid.Empty or
                // null. That includes the IDs, the token and the current book, lesson and video
                // state.
                App.AccountId = 0;
                App.ContactId = 0;
                App.CurrentBookId = 0;
                App.CurrentLessonId = 0;
                App.CurrentVideoId = 0;
                App.CurrentVideoRecordId = 0;
                App.CurrentToken = Guid.Empty;
                App.CurrentVideoList = null;
                App.CurrentVideoUrl = null;

                // Deletes each saved user record one at a time, which removes the stored login
                // from the device.
                var users = await App.UserDataBase.GetItemsAsync();
                foreach (var user in users)
                    await App.UserDataBase.DeleteItemAsync(user);

                // The main page is replaced only after the database is cleared. If a database call
                // throws, the catch shows the alert, and the user stays on this page with the App
                // fields already reset.
                Application.Current.MainPage = new LoginPage();
            }
            catch (Exception ex)
            {
                await DisplayAlert("提示", "您的网络连接存在问题，请稍后重试", "关闭");
            }
        }
	}
}
