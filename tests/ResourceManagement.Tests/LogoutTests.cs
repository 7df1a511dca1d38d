/*
 * Starts the app through AppHost to test logout and two Android renderers. The logout test records
 * what the session holds the first time the login page appears. It sets RM_SIGNIN_USER before
 * tapping Logout, then checks the new token, the new menu and the order of the printed trace. The
 * other tests read the native controls: an entry's background and error as its text changes, and
 * every picker's style on one dashboard.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Webkit;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using ResourceManagement.Droid;
using ResourceManagement.NewViews;
using ResourceManagement.Renderers;
using ResourceManagement.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ResourceManagement.Tests
{
	/// <summary>Logout, and the Android renderers' jobs: the required-field check, the styled Picker.</summary>
	public class LogoutTests
	{
		[Fact]
		public async Task LogoutClearsTheSessionAndSignsInTheUserNowNamedAgain()
		{
			await using var host = await AppHost.StartAsync("alice");
			var main = await host.WaitFor(() => Application.Current.MainPage as NewMainPage, "the main page");
			await host.WaitForPage<StatusUpdateDashboardPage>();
			string session = null;
			// What the session holds once logout has shown the login page: token, profile, menu, cookies, cached tokens.
			await host.OnMain(() => Application.Current.PageAppearing += (s, page) =>
			{
				// The null check keeps only the first LoginPage appearance, so a later sign-in
				// cannot overwrite the snapshot taken right after logout.
				if (page is LoginPage && session == null)
					session = $"{App.Token}|{App.UserIdentityData}|{App.MenuItems}|{CookieManager.Instance.HasCookies()}|{TokenCache.DefaultShared.Count}";
			});

			// This is set before the Logout tap, and the test gives no more input until the next
			// main page appears, so App.Token is expected to equal this value.
			Environment.SetEnvironmentVariable("RM_SIGNIN_USER", "bill");
			await host.OnMain(() => main.FindByName<ListView>("listView").SelectedItem = StartTests.Menu(main).Single(t => t.Title == "Logout"));
			// The new main page is told apart from the old one by instance, not by type.
			var again = await host.WaitFor(() => Application.Current.MainPage is NewMainPage page && page != main ? page : null, "the main page again");
			await host.WaitForPage<BedPollCensusDashBoardPage>();

			// The expected snapshot is an empty token, profile and menu, no cookies and zero
			// cached tokens, joined by '|'.
			Assert.Equal("|||False|0", session);
			Assert.Equal("bill", App.Token);
			Assert.Equal(new[] { "BedPoll Census", "Logout" }, await host.OnMain(() => StartTests.Menu(again).Select(t => t.Title).ToArray()));
			// The trace is cut at the logout page so that lines printed during the first sign-in
			// cannot match.
			var printed = host.Printed.Substring(host.Printed.IndexOf("[page] LogoutPage"));
			var lines = new[] { "[page] LogoutPage", "[loading] Logging out", "[toast] Redirecting to login page", "[page] LoginPage", "[sign-in] bill", "[page] NewMainPage \"RM\"", "[page] BedPollCensusDashBoardPage" };
			Assert.All(lines, line => Assert.Contains(line, printed));
			// The first index of each expected line must already be in ascending order, which
			// proves the steps happened in this sequence.
			Assert.Equal(lines.Select(l => printed.IndexOf(l)).OrderBy(i => i), lines.Select(l => printed.IndexOf(l)));
		}

		[Fact]
		public async Task EmptyingARequiredFieldShowsItsErrorAndTypingRestoresIt()
		{
			await using var host = await AppHost.StartAsync("mona");
			var list = await host.WaitForPage<NotificationDashBoard>();
			var update = await host.WaitFor(() => AppHost.Find<Image>(list, i => i.GestureRecognizers.Any()), "a notification row");
			await host.OnMain(() => AppHost.Tap(update));
			var page = await host.WaitForPage<NotificationUpdate>();
			var entry = await host.WaitFor(() => AppHost.Find<MyEntry>(page), "the message entry");
			// The renderer may not exist until the platform creates it, hence the null-conditional
			// and the wait.
			var control = await host.WaitFor(() => ((MyEntryRenderer)Platform.GetRenderer(entry))?.Control, "the entry's renderer");

			async Task<string> Type(string text) => await host.OnMain(() =>
			{
				entry.Text = text;
				// The text is set and the control is read in one main-thread call, so the result
				// shows the renderer's reaction to this text, as "validationBackground|error".
				return $"{control.BackgroundResourceId == Resource.Drawable.entryValidation}|{control.Error}";
			});
			Assert.Equal(Resource.Drawable.entry, control.BackgroundResourceId);
			Assert.Equal("False|", await Type("Drill"));
			Assert.Equal("True|Please enter Message to update", await Type(""));
			Assert.Equal("False|", await Type("D"));
		}

		[Fact]
		public async Task EveryPickerShownIsStyled()
		{
			await using var host = await AppHost.StartAsync("bill");
			var page = await host.WaitForPage<BedPollCensusDashBoardPage>();

			var controls = await host.OnMain(() => AppHost.Descendants(page).OfType<Picker>().Select(p => ((PickerRenderer)Platform.GetRenderer(p))?.Control).ToList());
			// Four pickers are expected, each with the picker drawable, 15 dip text and a black
			// hint.
			Assert.Equal(4, controls.Count);
			Assert.All(controls, c => Assert.Equal($"{Resource.Drawable.picker}|15|Dip|{Android.Graphics.Color.Black}", $"{c.BackgroundResourceId}|{c.TextSize}|{c.TextSizeUnit}|{c.HintTextColor}"));
		}
	}
}
