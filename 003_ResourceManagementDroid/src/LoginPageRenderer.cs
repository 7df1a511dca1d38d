using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using ResourceManagement;
using ResourceManagement.Views;
using Xamarin.Forms.Platform.Android;
using Acr.UserDialogs;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

[assembly: ExportRenderer(typeof(LoginPage), typeof(ResourceManagement.Droid.LoginPageRenderer))]
namespace ResourceManagement.Droid
{
	class LoginPageRenderer : PageRenderer
	{
		protected override async void OnElementChanged(ElementChangedEventArgs<Page> e)
		{
			base.OnElementChanged(e);

			var formsPage = e.NewElement as LoginPage;
			var activity = this.Context as Activity;

			// ADAL needs the hosting Android activity to show its sign-in UI, so the page gets it
			// here before any login call. The cast gives null when the page is torn down.
			if (formsPage != null)
				formsPage.PlatformParameters = new PlatformParameters(activity);
		}
	}
}
