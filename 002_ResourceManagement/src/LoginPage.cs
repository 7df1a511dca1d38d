/*
 * Signs the user in when the page appears. If App.Token is empty, it shows a toast and asks
 * ADALAuthentication for a token using PlatformParameters. It then broadcasts an
 * AuthenticationChanged message telling listeners whether a token is now held.
 */
using System;

using Xamarin.Forms;

using WelbeZa.Mobile.Infrastructure.SecurityAdal;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using ResourceManagement.Models;

namespace ResourceManagement
{

	public class LoginPage : ContentPage
	{
        /// <summary>
        /// Passed to ADALAuthentication.Authenticate on each sign-in attempt.
        /// </summary>
        public IPlatformParameters PlatformParameters { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await EnsureAuthenticated().ConfigureAwait(false);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        public LoginPage()
        {
        }
        private async void NavigateToMainPage()
        {
            if (string.IsNullOrEmpty(App.Token))
            {
                App.Token = await ADALAuthentication.Authenticate(PlatformParameters);
            }
            if (!string.IsNullOrEmpty(App.Token))
            {
                await Navigation.PushModalAsync(new Views.NewMainPage());
            }
         }
        async Task EnsureAuthenticated()
        {
            if (String.IsNullOrEmpty(App.Token))
            {
                UserDialogs.Instance.Toast("Authenticating ... ", TimeSpan.FromSeconds(5));
                try
                {
                    App.Token = await ADALAuthentication.Authenticate(PlatformParameters);
                }
                catch (Exception)
                {
                }
            }
            // The message is sent on every appearance, including when a token already existed.
            MessagingCenter.Send<AuthenticationChanged>(new AuthenticationChanged { IsAuthenticated = !string.IsNullOrEmpty(App.Token) }, "AuthenticationChanged");
        }
    }
}
