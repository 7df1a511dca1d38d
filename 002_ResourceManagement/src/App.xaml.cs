using System.Collections.Generic;
using Acr.UserDialogs;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using ResourceManagement.Views;
using Xamarin.Forms;
using System.Linq;

namespace ResourceManagement
{
	public partial class App : Application
	{
		#region Public Properties

		public static string Token { get; set; }

		public static UserIdentityResponse UserIdentityData { get; set; }

		public static bool IsSubscribedToAuthenticationChanged { get; set; }

		public static IEnumerable<MasterPageAppLink> MenuItems { get; set; }

		#endregion

		#region Business Methods

		public App()
		{
			InitializeComponent();

			// Initialize before any calls to ThreadHelper.IsOnMainThread
			ThreadHelper.Initialize(System.Environment.CurrentManagedThreadId);

			EnsureAuthentication();
		}

		protected override void OnStart()
		{
			// Handle when your app starts
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume()
		{
			// Handle when your app resumes
		}

		void EnsureAuthentication()
		{
			// The flag is static, so the sign-in message is subscribed once for the process; the
			// subscription acts on the current App, also when the platform recreates it.
			if (!IsSubscribedToAuthenticationChanged)
			{
				SubscribeToAuthenticationChanged();
				IsSubscribedToAuthenticationChanged = true;
			}

			if (string.IsNullOrEmpty(Token))
			{
				// With no token, the app starts at login. A later AuthenticationChanged message
				// with IsAuthenticated set calls NavigateToMainPage.
				MainPage = new NavigationPage(new LoginPage());
			}
			else
			{
				NavigateToMainPage();
			}
		}

		async void NavigateToMainPage()
		{
			// The profile and menu are loaded only once while a token exists. If the load returns
			// nothing or an empty menu, both stay null and MainPage is left unchanged.
			if (!string.IsNullOrEmpty(Token) && UserIdentityData == null)
			{
				using (UserDialogs.Instance.Loading("Loading User Profile & Setting Up Access", maskType: Constants.DefaultMaskType))
				{
					// ConfigureAwait(false) lets the rest of this method run off the UI thread.
					// That is why MainPage is set through the main-thread check below.
					var tuple = await UserIdentityExtensions.LoadUserIdentityAsync().ConfigureAwait(false);

					if (tuple != null && tuple.Item1 != null && tuple.Item2 != null && tuple.Item2.Any())
					{
						UserIdentityData = tuple.Item1;

						MenuItems = tuple.Item2;
					}
				}
			}

			if (UserIdentityData != null && MenuItems != null && MenuItems.Any())
			{
				if (ThreadHelper.IsOnMainThread)
				{
					MainPage = new NewMainPage(MenuItems) { Title = "RM" };
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						MainPage = new NewMainPage(MenuItems) { Title = "RM" };
					});
				}
			}
		}

		void SubscribeToAuthenticationChanged()
		{
			// Logout resets the flag, so a later App drops the earlier subscription before making its own.
			UnsubscribeFromAuthenticationChanged();
			MessagingCenter.Subscribe<AuthenticationChanged>(typeof(App), "AuthenticationChanged", (AuthenticationChanged sender) =>
			{
				if (sender != null && sender.IsAuthenticated)
				{
					((App)Current).NavigateToMainPage();
				}
			});
		}

		void UnsubscribeFromAuthenticationChanged()
		{
			MessagingCenter.Unsubscribe<AuthenticationChanged>(typeof(App), "AuthenticationChanged");
		}

		#endregion
	}
}
