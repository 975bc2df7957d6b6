/*
 * Base class for the page-level tests. Once per process, the static constructor points
 * XDG_DATA_HOME at a temp folder named after the process id. Each test instance then installs its
 * TextPhone as the Xamarin.Forms platform services, deletes every stored user, clears the current
 * video URL and starts the app, keeping the rendered screen text. Run feeds command lines and
 * returns the last screen; Login builds on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MobileApp;
using MobileApp.ProfileEntities;
using Phone;
using Xamarin.Forms;
using Xunit;

// The tests share the app's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileApp.Tests
{
    /// <summary>
    /// Starts the app in the phone stand-in with an empty local store in a temporary folder.
    /// </summary>
    public abstract class PhoneTest
    {
        static PhoneTest()
        {
            var data = Path.Combine(Path.GetTempPath(), "MobileApp.Tests." + Environment.ProcessId);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        protected readonly TextPhone Phone = new TextPhone();
        protected string Screen;

        protected PhoneTest()
        {
            // This must happen before Phone.Start so the app's pages run on this phone.
            Device.PlatformServices = Phone;
            foreach (var user in Stored())
                App.UserDataBase.DeleteItemAsync(user).Wait();
            App.CurrentVideoUrl = null;
            Screen = Phone.Start();
        }

        protected static SchoolApi Api => (SchoolApi)DependencyService.Get<ICalvoVoAPI>();

        protected static List<Mobile_User> Stored() => App.UserDataBase.GetItemsAsync().Result;

        protected string Run(params string[] lines)
        {
            foreach (var line in lines)
                Screen = Phone.Run(line);
            return Screen;
        }

        protected string Login(string username, string password, bool remember = true)
        {
            Run("type EntryUsername " + username, "type EntryPassword " + password);
            if (!remember)
                Run("toggle SwitchRememberMe");
            return Run("tap 登录");
        }
    }
}
