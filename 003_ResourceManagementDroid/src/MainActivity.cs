/*
 * Hosts the Xamarin.Forms app on Android. On creation it registers crash and usage reporting,
 * initializes Forms and the UI libraries, shows a toast on unhandled exceptions, then loads the
 * shared App. It also passes activity results to ADAL so that a sign-in started from a login page
 * renderer can finish.
 */
using System;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using ResourceManagement.Views;
using Telerik.XamarinForms.Common.Android;
using Xamarin.Forms.Platform.Android;

namespace ResourceManagement.Droid
{
    /// <summary>
    /// Listing ScreenSize and Orientation keeps Android from recreating the activity on rotation,
    /// so the loaded app and any open sign-in survive.
    /// </summary>
    [Activity(Label = "Resource Management", Icon = "@drawable/android_appicon", Theme = "@style/CustomTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            HockeyApp.Android.CrashManager.Register(this);
            HockeyApp.Android.Metrics.MetricsManager.Register(Application, "YOUR_HOCKEYAPP_APP_ID");
            // Must run before LoadApplication creates any Forms page.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            TelerikForms.Init();
            UserDialogs.Init(this);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            LoadApplication(new App());


        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            // The toast only informs the user; this event cannot mark the exception handled, so
            // the process may still end.
            UserDialogs.Instance.Toast("An unhandled exception occured. App may be closed");
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // ADAL's sign-in UI reports back through this activity result, and handing it on lets
            // the pending token request complete.
            AuthenticationAgentContinuationHelper.SetAuthenticationAgentContinuationEventArgs(requestCode, resultCode, data);

        }
    }
}
