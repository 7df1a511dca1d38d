/*
 * Starts the app through AppHost with a chosen sign-in user, or null for a cancelled sign-in. It
 * then checks what follows: the printed trace of pages, toasts and sign-in steps, the main page's
 * menu, and which menu item is active. MenuOf seeds a user's application ids into the test data
 * before start and reduces the resulting menu to one string. Menu reads the items straight from
 * the main page's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Newtonsoft.Json.Linq;
using ResourceManagement.Droid;
using ResourceManagement.Models;
using ResourceManagement.NewViews;
using ResourceManagement.Views;
using Xamarin.Forms;
using Xunit;

namespace ResourceManagement.Tests
{
	/// <summary>Start: MainActivity, sign-in, the user's profile and the main menu.</summary>
	public class StartTests
	{
		[Fact]
		public async Task SignInOpensTheMenuOfTheUsersApplicationsWithTheDefaultPage()
		{
			await using var host = await AppHost.StartAsync("alice");
			var main = await host.WaitFor(() => Application.Current.MainPage as NewMainPage, "the main page");
			await host.WaitForPage<StatusUpdateDashboardPage>();

			Assert.Equal(new[] { "Status Update", "BedPoll Census", "Messaging", "Logout" }, await host.OnMain(() => Menu(main).Select(t => t.Title).ToArray()));
			var printed = host.Printed;
			var lines = new[] { "[page] LoginPage", "[toast] Authenticating ... ", "[sign-in] alice", "[loading] Loading User Profile & Setting Up Access", "[page] NewMainPage \"RM\"" };
			Assert.All(lines, line => Assert.Contains(line, printed));
			// Each line's index in the printed output, taken in the listed order, must equal the
			// same indexes sorted, so the steps appeared in this order; indexes 0, 30, 55, 70, 120
			// pass, while 0, 55, 30, 70, 120 fail.
			Assert.Equal(lines.Select(l => printed.IndexOf(l)).OrderBy(i => i), lines.Select(l => printed.IndexOf(l)));
		}

		[Fact]
		public async Task CancelledSignInStaysOnTheLoginPage()
		{
			await using var host = await AppHost.StartAsync(null);
			await host.WaitForLine("[sign-in] cancelled");
			// Leaves time for any step that would follow the cancellation to print, so the checks
			// below have something to catch.
			await Task.Delay(500);

			Assert.IsType<LoginPage>(await host.OnMain(() => AppHost.Visible));
			Assert.Null(App.Token);
			Assert.DoesNotContain("[loading]", host.Printed);
		}

		[Fact]
		public async Task AnAppRecreatedAfterACancelledSignInOpensItsOwnMainPage()
		{
			await using var host = await AppHost.StartAsync(null);
			await host.WaitForLine("[sign-in] cancelled");

			// Android recreates the activity, and with it the application, then the user signs in.
			Environment.SetEnvironmentVariable("RM_SIGNIN_USER", "alice");
			// The variable is set before this start so the recreated app's sign-in runs as that
			// user, which the next wait checks; Task.Run keeps the blocking StartActivitySync call
			// off the awaiting thread.
			await Task.Run(() => new Android.App.Instrumentation().StartActivitySync(new Intent(Android.App.Application.Context, typeof(MainActivity))));
			await host.WaitForLine("[sign-in] alice");

			await host.WaitFor(() => Application.Current.MainPage as NewMainPage, "the recreated app's main page");
		}

		[Fact]
		public async Task TheMenuFollowsTheApplicationIdsWithoutRepeatsAndPicksTheDefaultByPrecedence()
		{
			// A single application id gives one item plus Logout, which ends every menu checked
			// here, and that item is the default.
			Assert.Equal("Messaging: Messaging, Logout", await MenuOf(4));
			Assert.Equal("BedPoll Census: BedPoll Census, Logout", await MenuOf(38));
			// Messaging arrives first, yet BedPoll Census outranks it; ids 2 and 23 give both status pages once.
			Assert.Equal("BedPoll Census: BedPoll Census, Messaging, Logout", await MenuOf(4, 38, 7));
			Assert.Equal("Status Update: Status Update, BedPoll Census, Messaging, Logout", await MenuOf(38, 4, 23, 2));
		}

		/// <summary>The default item, then every item, of the menu of a user with these applications.</summary>
		static async Task<string> MenuOf(params int[] applications)
		{
			// Each call starts its own app, with the seeded user's Applications array replaced by
			// the given ids.
			await using var host = await AppHost.StartAsync("sam", data => data["Users"].First(u => (string)u["UserName"] == "sam")["Applications"] = new JArray(applications));
			var main = await host.WaitFor(() => Application.Current.MainPage as NewMainPage, "the main page");
			// The active item is read only after the WelcomePage has been replaced, so the default
			// choice has been made.
			await host.WaitFor(() => !(AppHost.Visible is WelcomePage), "the default page");
			// Single throws unless exactly one item is active; a result reads like "Messaging:
			// Messaging, Logout".
			return await host.OnMain(() => Menu(main).Single(t => t.IsActive).Title + ": " + string.Join(", ", Menu(main).Select(t => t.Title)));
		}

		internal static IEnumerable<MasterPageAppLink> Menu(NewMainPage main) => (IEnumerable<MasterPageAppLink>)main.FindByName<ListView>("listView").ItemsSource;
	}
}
