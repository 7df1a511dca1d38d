/*
 * Shows a busy login page that, each time it appears, awaits authentication with the platform
 * parameters and, on a non-empty result, stores it as the app token and replaces the main page.
 */
using Xamarin.Forms;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using WelbeZa.Mobile.Infrastructure.SecurityAdal;
using System;
using Acr.UserDialogs;

namespace ResourceManagement.Views
{
	public partial class NewLoginPage : ContentPage
	{
        public IPlatformParameters PlatformParameters { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var authResult = await ADALAuthentication.Authenticate(PlatformParameters);

            if (!string.IsNullOrEmpty(authResult))
            {
                App.Token = authResult;
                Application.Current.MainPage = new NewMainPage();
            }
        }
		
		public NewLoginPage ()
		{
			InitializeComponent ();
            // The busy state is set at construction and not cleared here, since a successful login
            // swaps the page out.
            IsBusy = true;
		}
	}
}
