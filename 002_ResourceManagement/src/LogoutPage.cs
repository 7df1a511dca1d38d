/*
 * Ends the session when the page appears. It clears the ADAL sign-in and the session values kept
 * on App. It then replaces the app's main page with a new LoginPage, so signing in starts again.
 */
using System;
using Xamarin.Forms;
using WelbeZa.Mobile.Infrastructure.SecurityAdal;
using ResourceManagement.Extensions;
using Acr.UserDialogs;

namespace ResourceManagement
{
	public class LogoutPage : ContentPage
	{
        protected  override async void OnAppearing()
        {
            base.OnAppearing();
            // Both steps change dialogs and the main page. When ThreadHelper reports another
            // thread, they are queued to the main thread in the same order.
            if (ThreadHelper.IsOnMainThread)
            {
                NullifySessionData();
                NavigateToLoginPage();
            }
            else  
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NullifySessionData();
                    NavigateToLoginPage();
                });
            }
        
        }
        public LogoutPage()
		{
           
        }
        
        private void NullifySessionData()
        {
            // The loading dialog is disposed at the end of the using block, so it closes after
            // every value is cleared and before navigation begins.
            using (UserDialogs.Instance.Loading("Logging out", null, null, true, Constants.DefaultMaskType))
            {
                ADALAuthentication.LogOut();
                App.Token = null;
                App.UserIdentityData = null;
                App.IsSubscribedToAuthenticationChanged = false;
                // Cleared along with the token, so App keeps no identity or menu from the last
                // user.
                App.MenuItems = null;
            }  
        }
        private async void NavigateToLoginPage()
        {
            UserDialogs.Instance.Toast("Redirecting to login page");
           
            // On iOS the stack is popped first; on every platform LoginPage replaces MainPage, so
            // no signed-in page stays below it.
            if (Device.OS == TargetPlatform.iOS)
            {
                await Navigation.PopToRootAsync();
                Application.Current.MainPage = new LoginPage();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }
    }
}
