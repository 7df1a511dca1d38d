/*
 * Clears the Android WebView cookie store each time a logout page gets its renderer, so no cookie
 * set by earlier web pages carries over to the next one.
 */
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
using Android.Webkit;

[assembly: ExportRenderer(typeof(LogoutPage), typeof(ResourceManagement.Droid.LogoutPageRenderer))]
namespace ResourceManagement.Droid
{
	class LogoutPageRenderer : PageRenderer
	{
		protected override async void OnElementChanged(ElementChangedEventArgs<Page> e)
		{
			base.OnElementChanged(e);


			// Lollipop and later offer the callback overload, and null means nothing is notified
			// when removal ends; older versions only have the synchronous call.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				CookieManager.Instance.RemoveAllCookies(null);
			}
			else
			{
				CookieManager.Instance.RemoveAllCookie();
			}
		}
	}
}
