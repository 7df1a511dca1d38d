/*
 * Runs the Messaging screens against the test server's notification data, which a test may seed
 * through the StartAsync callback, and checks both what the pages show and what the server stores.
 * Each step acts on the main thread through host.OnMain and then waits with host.WaitFor for the
 * visible result, because loads and navigation finish later. After startup, the tests read or
 * change host.Server.Data only inside lock(host.Server.Data). The helpers at the end walk the
 * visual tree to find rows, labels, images and list contents by text or file name. The JObject
 * builder adds notifications that carry a single update each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ResourceManagement.MessagingViews;
using ResourceManagement.NewViews;
using ResourceManagement.Renderers;
using Xamarin.Forms;
using Xunit;

namespace ResourceManagement.Tests
{
	/// <summary>Messaging (mona, application 4): list, detail, update, create, member and group search, history.</summary>
	public class MessagingTests
	{
		[Fact]
		public async Task TheListShowsTheNewest15AndPullToRefreshReloadsIt()
		{
			// 13 newer notifications make 16: the oldest, the drill, drops out.
			await using var host = await AppHost.StartAsync("mona", data =>
			{
				// The ids run from 6001 to 6013 and the timestamps are one day apart, so "Note 13"
				// is the newest; {i:00} pads the day to two digits.
				for (var i = 1; i <= 13; i++)
					((JArray)data["Notifications"]).Add(Notification(6000 + i, "Note " + i, $"2024-06-{i:00}T09:00:00"));
			});
			var board = await Board(host);

			// Rows come back top to bottom, and element 0 of each row is its title label.
			var titles = await host.OnMain(() => Rows(board).Select(r => r[0]).ToList());
			Assert.Equal(15, titles.Count);
			// The list is newest first: the two latest notes lead, and rows 14 and 15 are two of
			// the three seeded notifications, because the 15-row limit drops the oldest.
			Assert.Equal(new[] { "Note 13", "Note 12" }, titles.Take(2));
			Assert.Equal(new[] { "ICU capacity alert", "Generator test" }, titles.Skip(13));
			var icu = await host.OnMain(() => Rows(board).Single(r => r[0] == "ICU capacity alert"));
			// Index 4, the date, is skipped here and checked on the next line; the event label
			// shows its prefix with nothing after it.
			Assert.Equal(new[] { "Event: ", "Type: Alert", "Status: Sent", "Adult ICU at 90% across Metro Region." }, new[] { icu[1], icu[2], icu[3], icu[5] });
			// Both sides use the current culture's "g" format, so the check holds whatever the
			// culture of the test machine.
			Assert.Equal(new DateTime(2024, 5, 3, 7, 0, 0).ToString("g"), icu[4]);

			// Adding to the server data after the first load stands in for a notification that
			// arrives later; the list shows it only after a refresh.
			lock (host.Server.Data)
				((JArray)host.Server.Data["Notifications"]).Add(Notification(6100, "Fresh news", "2024-07-01T09:00:00"));
			// SendRefreshing starts the list's refresh just as a pull gesture would.
			await host.OnMain(() => ((IListViewController)List(board)).SendRefreshing());
			await host.WaitFor(() => Rows(board)[0][0] == "Fresh news", "the refreshed list");
			// The list is still 15 rows after the refresh: the newer item pushes another out
			// rather than growing the list.
			Assert.Equal(15, await host.OnMain(() => Rows(board).Count));
		}

		[Fact]
		public async Task TheDetailShowsSenderMembersGroupsAndDeliveryAndDoneClosesIt()
		{
			await using var host = await AppHost.StartAsync("mona");
			var board = await Board(host);

			// The loop runs twice to check that the detail page opens again after Done and shows
			// the same data the second time.
			for (var time = 0; time < 2; time++)
			{
				await host.OnMain(() => AppHost.Tap(RowImage(board, "Mass casualty drill", "info_n_messa.png")));
				var detail = await host.WaitForPage<NotificationDetail>();
				// The sender label appears once the detail's data has loaded, so it is the cue to
				// read the rest.
				await host.WaitFor(() => Texts(detail).Contains("Sender: 101"), "the sender");
				var texts = await host.OnMain(() => Texts(detail));
				Assert.Contains("Sender email: alice@hospital.example", texts);
				Assert.Contains("Ann Lee, Jordan Lee", texts);
				Assert.Contains("welbeza ICU Nurses", texts);
				Assert.Contains("Drill ended; debrief at 14:00.", texts);
				// "_f_" marks a delivery method the notification uses and "_n_" one it does not,
				// as the create test shows when a tap on the email icon flips it from "_n_" to
				// "_f_".
				Assert.Equal(new[] { "email_f_deliv.png", "call_n_deliv.png", "phone_n_deliv.png", "sms_f_deliv.png" }, await host.OnMain(() => Images(detail)));

				await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(detail, b => b.Text == "Done")));
				await host.WaitForPage<NotificationDashBoard>();
			}
			// The pause lets any late navigation settle before the check that the original
			// dashboard instance, not a new one, is the visible page.
			await Task.Delay(300);
			Assert.Same(board, await host.OnMain(() => AppHost.Visible));
		}

		[Fact]
		public async Task AnUpdateIsSentAddedToTheHistoryAndTheListRefreshes()
		{
			await using var host = await AppHost.StartAsync("mona");
			var board = await Board(host);

			await host.OnMain(() => AppHost.Tap(RowImage(board, "Generator test", "upload_n_messa.png")));
			var update = await host.WaitForPage<NotificationUpdate>();
			// The order of the member names is not fixed, so two orders are accepted.
			await host.WaitFor(() => Texts(update).Contains("Carla Diaz, Dev Patel, Jordan Pratt") || Texts(update).Contains("Jordan Pratt, Carla Diaz, Dev Patel"), "the members");
			Assert.Contains("Category: Information", await host.OnMain(() => Texts(update)));
			await host.OnMain(() => AppHost.Find<MyEntry>(update).Text = "Moved to Saturday 06:00.");
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(update, b => b.Text == "Update")));

			await host.WaitForPage<NotificationDashBoard>();
			// The updated notification is expected to move to the top, and its row shows the new
			// message at index 5.
			await host.WaitFor(() => Rows(board)[0][0] == "Generator test", "the refreshed list");
			Assert.Equal("Moved to Saturday 06:00.", await host.OnMain(() => Rows(board)[0][5]));
			lock (host.Server.Data)
			{
				// The stored history keeps the earlier message and appends the new one, credited
				// to the signed-in user.
				var updates = Notification(host, "5003")["Updates"];
				Assert.Equal(new[] { "Backup generator test Friday 06:00.", "Moved to Saturday 06:00." }, updates.Select(u => (string)u["Message"]));
				Assert.Equal("Mona Reyes", (string)updates.Last()["CreatedByName"]);
			}
		}

		[Fact]
		public async Task ANewNotificationWithPickedMembersGroupAndEmailIsSavedAndListed()
		{
			await using var host = await AppHost.StartAsync("mona");
			var board = await Board(host);
			// OpenCreate returns only once the category picker is filled, so the fields can be
			// typed into at once.
			var create = await OpenCreate(host, board);

			await host.OnMain(() =>
			{
				AppHost.Find<MyEntry>(create, e => e.Placeholder == "Title").Text = "Water outage";
				AppHost.Find<MyEntry>(create, e => e.Placeholder == "Message").Text = "No water in wing B until 15:00.";
			});
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(create, b => b.Text == "Search members")));
			var members = await host.WaitForPage<SearchMembersPage>();
			// The member page searches before any typing; waiting for those two results keeps the
			// later searches from racing it.
			await host.WaitFor(() => Names(members, "AvailableMembers") == "Jordan Lee, Jordan Pratt", "the first search");
			await Search(host, members, "Ann", "Ann Lee");
			// Each pick follows its own search, so the first pick must survive the second search.
			await host.OnMain(() => AppHost.Tap(Tick(members, "Ann Lee")));
			await Search(host, members, "Bob", "Bob Ray");
			await host.OnMain(() => AppHost.Tap(Tick(members, "Bob Ray")));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(members, b => b.Text == "Done")));
			// Done returns to the create page, which joins the picked names with "; ".
			await host.WaitFor(() => AppHost.Visible == create && Entry(create, "MembersEntry").Text == "Ann Lee; Bob Ray", "the members on the create page");

			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(create, b => b.Text == "Search groups")));
			var groups = await host.WaitForPage<SearchGroupsPage>();
			await host.WaitFor(() => Tick(groups, "welbeza ICU Nurses"), "the groups");
			await host.OnMain(() => AppHost.Tap(Tick(groups, "welbeza ICU Nurses")));
			// A search that finds only the picked group leaves no list; removing the group puts it back there.
			await host.OnMain(() => groups.FindByName<SearchBar>("SearchFor").Text = "ICU");
			await host.WaitFor(() => Names(groups, "GroupslistView") == "", "the search for ICU");
			await host.OnMain(() => AppHost.Tap(Untick(groups, "SelectedGroupslistView", "welbeza ICU Nurses")));
			// After the untick, the group is back in the results and the picks list is empty,
			// which shows as "name|".
			Assert.Equal("welbeza ICU Nurses|", await host.OnMain(() => Names(groups, "GroupslistView") + "|" + Names(groups, "SelectedGroupslistView")));
			await host.OnMain(() => AppHost.Tap(Tick(groups, "welbeza ICU Nurses")));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(groups, b => b.Text == "Done")));
			await host.WaitFor(() => AppHost.Visible == create && Entry(create, "GroupsEntry").Text == "welbeza ICU Nurses", "the group on the create page");

			// Only the tapped icon changes state; the other three keep theirs, as the next
			// assertion checks.
			await host.OnMain(() => AppHost.Tap(AppHost.Find<Image>(create, i => File(i) == "email_n_deliv.png")));
			Assert.Equal(new[] { "email_f_deliv.png", "call_n_deliv.png", "phone_n_deliv.png", "sms_n_deliv.png" }, await host.OnMain(() => Images(create)));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(create, b => b.Text == "Create")));

			await host.WaitForPage<NotificationDashBoard>();
			await host.WaitFor(() => Rows(board)[0][0] == "Water outage", "the new notification on top");
			lock (host.Server.Data)
			{
				// The test expects a new notification to be appended, so Last() is the one just
				// created.
				var saved = ((JArray)host.Server.Data["Notifications"]).Last();
				// The sender id and email come from the signed-in user, the member ids from the
				// two picks and the group id from the one group, and there is one delivery method
				// because only one icon was switched on.
				Assert.Equal("102|mona@hospital.example|1001,1002|7001|20001", string.Join("|", saved["SenderId"], saved["SenderEmail"], string.Join(",", saved["MemberIds"]), string.Join(",", saved["GroupIds"]), string.Join(",", saved["DeliveryMethods"])));
			}

			// Opening the saved notification's detail checks that the picks read back from the
			// server.
			await host.OnMain(() => AppHost.Tap(RowImage(board, "Water outage", "info_n_messa.png")));
			var detail = await host.WaitForPage<NotificationDetail>();
			await host.WaitFor(() => Texts(detail).Contains("Ann Lee, Bob Ray"), "the members in the detail");
			Assert.Contains("welbeza ICU Nurses", await host.OnMain(() => Texts(detail)));
			Assert.Contains("Sender email: mona@hospital.example", await host.OnMain(() => Texts(detail)));
			Assert.Equal("email_f_deliv.png", (await host.OnMain(() => Images(detail)))[0]);
		}

		[Fact]
		public async Task MemberSearchTicksRemovesKeepsTheListOnAnEmptySearchAndDoneReturnsTheSelection()
		{
			await using var host = await AppHost.StartAsync("mona");
			var create = await OpenCreate(host, await Board(host));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(create, b => b.Text == "Search members")));
			var members = await host.WaitForPage<SearchMembersPage>();

			await host.WaitFor(() => Names(members, "AvailableMembers") == "Jordan Lee, Jordan Pratt", "the first search");
			// A lower-case "jo" finds three capitalised names, so the search is expected to ignore
			// case.
			await Search(host, members, "jo", "Joanne Kim, Jordan Lee, Jordan Pratt");
			await host.OnMain(() => AppHost.Tap(Tick(members, "Jordan Lee")));
			await host.OnMain(() => AppHost.Tap(Tick(members, "Joanne Kim")));
			// Ticked members leave the results and join the picks; the expected order puts the
			// member ticked second ahead of the first.
			Assert.Equal("Jordan Pratt|Joanne Kim, Jordan Lee", await host.OnMain(() => Names(members, "AvailableMembers") + "|" + Names(members, "SelectedMemberslistView")));
			await host.OnMain(() => AppHost.Tap(Untick(members, "SelectedMemberslistView", "Jordan Lee")));
			// Unticking returns the member to the results, ahead of the one still there.
			Assert.Equal("Jordan Lee, Jordan Pratt|Joanne Kim", await host.OnMain(() => Names(members, "AvailableMembers") + "|" + Names(members, "SelectedMemberslistView")));

			// An empty search sends nothing, so the results stay (the server would list everyone).
			await host.OnMain(() => members.FindByName<SearchBar>("SearchFor").Text = "");
			// There is no change to wait for here, so a fixed half second gives any stray search
			// time to land before the check.
			await Task.Delay(500);
			Assert.Equal("Jordan Lee, Jordan Pratt", await host.OnMain(() => Names(members, "AvailableMembers")));
			// A search that finds only picked members leaves no list; removing one puts it back there.
			await Search(host, members, "Joanne", "");
			await host.OnMain(() => AppHost.Tap(Untick(members, "SelectedMemberslistView", "Joanne Kim")));
			Assert.Equal("Joanne Kim|", await host.OnMain(() => Names(members, "AvailableMembers") + "|" + Names(members, "SelectedMemberslistView")));
			// This member is ticked again so that Done returns exactly this one pick.
			await host.OnMain(() => AppHost.Tap(Tick(members, "Joanne Kim")));

			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(members, b => b.Text == "Done")));
			await host.WaitFor(() => AppHost.Visible == create && Entry(create, "MembersEntry").Text == "Joanne Kim", "the selection on the create page");
		}

		[Fact]
		public async Task TheHistoryListsTheUpdatesNewestFirst()
		{
			await using var host = await AppHost.StartAsync("mona");
			var board = await Board(host);

			await host.OnMain(() => AppHost.Tap(RowImage(board, "Mass casualty drill", "history_n_messa.png")));
			var history = await host.WaitForPage<NotificationHistoryUpdates>();
			// The history rows load after the page appears, so the test waits for both cells
			// before reading them.
			await host.WaitFor(() => AppHost.Descendants(history).OfType<ViewCell>().Count() == 2, "the history");
			var rows = await host.OnMain(() => AppHost.Descendants(history).OfType<ViewCell>().Select(c => string.Join(" | ", Labels(c))).ToList());
			// Each row joins the title, message, author, status and raw timestamp, newest update
			// first.
			Assert.Equal(new[]
			{
				"Mass casualty drill | Drill ended; debrief at 14:00. | By: Alice Grant | Status: Sent | 2024-05-01T11:15:00",
				"Mass casualty drill | Drill starts at 10:00 in the ED. | By: Alice Grant | Status: Sent | 2024-05-01T08:30:00",
			}, rows);
		}

		[Fact]
		public async Task AnEmptyUpdateOrAnEmptyTitleOrMessageIsRefusedAndCancelReturnsWithoutSaving()
		{
			await using var host = await AppHost.StartAsync("mona");
			var board = await Board(host);

			await host.OnMain(() => AppHost.Tap(RowImage(board, "ICU capacity alert", "upload_n_messa.png")));
			var update = await host.WaitForPage<NotificationUpdate>();
			await host.WaitFor(() => Texts(update).Contains("Bob Ray"), "the members");
			// An Update with the message left empty is refused with a toast, and the page stays
			// open.
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(update, b => b.Text == "Update")));
			await host.WaitForLine("[toast] Please enter Message to update");
			Assert.Same(update, await host.OnMain(() => AppHost.Visible));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(update, b => b.Text == "Cancel")));
			await host.WaitForPage<NotificationDashBoard>();

			var create = await OpenCreate(host, board);
			// The title is checked before the message: the title toast comes first, and the
			// message toast comes once a title is set.
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(create, b => b.Text == "Create")));
			await host.WaitForLine("[toast] Please enter Title");
			await host.OnMain(() => AppHost.Find<MyEntry>(create, e => e.Placeholder == "Title").Text = "No message");
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(create, b => b.Text == "Create")));
			await host.WaitForLine("[toast] Please enter Message");
			// The server refuses a notification nobody receives; its message is shown.
			await host.OnMain(() => AppHost.Find<MyEntry>(create, e => e.Placeholder == "Message").Text = "To nobody");
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(create, b => b.Text == "Create")));
			await host.WaitForLine("[toast] Please pick at least one member or group");
			Assert.Same(create, await host.OnMain(() => AppHost.Visible));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(create, b => b.Text == "Cancel")));
			await host.WaitForPage<NotificationDashBoard>();

			lock (host.Server.Data)
			{
				// There are still the three seeded notifications and one update on the alert, so
				// neither the refused actions nor the cancels stored anything.
				Assert.Equal(3, host.Server.Data["Notifications"].Count());
				Assert.Single(Notification(host, "5002")["Updates"]);
			}
		}

		/// <summary>
		/// Builds a notification in the stored JSON shape with one update, whose id is the
		/// notification id plus "-1" and whose message is the title plus " text"; updatedOn sets
		/// its place in the newest-first list.
		/// </summary>
		static JObject Notification(int id, string title, string updatedOn) => new JObject
		{
			["Id"] = id.ToString(), ["Title"] = title, ["EventId"] = null, ["NotificationTypeId"] = 2, ["CategoryId"] = 2,
			["SenderId"] = "102", ["SenderEmail"] = "mona@hospital.example", ["MemberIds"] = new JArray(1001), ["GroupIds"] = new JArray(), ["DeliveryMethods"] = new JArray(20001),
			["Updates"] = new JArray(new JObject { ["Id"] = id + "-1", ["Message"] = title + " text", ["CreatedByName"] = "Mona Reyes", ["BroadcastStatusId"] = 2, ["UpdatedOn"] = updatedOn }),
		};

		/// <summary>
		/// Single throws when the id is missing or appears twice, which fails the test.
		/// </summary>
		static JToken Notification(AppHost host, string id) => host.Server.Data["Notifications"].Single(n => (string)n["Id"] == id);

		/// <summary>The Messaging page once its list is loaded.</summary>
		static async Task<NotificationDashBoard> Board(AppHost host)
		{
			var board = await host.WaitForPage<NotificationDashBoard>();
			// At least one row means the first load has finished rendering.
			await host.WaitFor(() => Rows(board).Count > 0, "the notifications");
			return board;
		}

		/// <summary>
		/// Opens the create page through its toolbar item and waits until the picker holds three
		/// categories, the sign that the page's data has loaded.
		/// </summary>
		static async Task<NotificationCreate> OpenCreate(AppHost host, NotificationDashBoard board)
		{
			await host.OnMain(() => ((IMenuItemController)board.ToolbarItems.Single(t => t.Text == "Create")).Activate());
			var create = await host.WaitForPage<NotificationCreate>();
			await host.WaitFor(() => AppHost.Find<Picker>(create).Items.Count == 3, "the categories");
			return create;
		}

		static ListView List(NotificationDashBoard board) => board.FindByName<ListView>("Notificationlistview");

		/// <summary>The labels of each row: title, event, type, status, date, message.</summary>
		static List<string[]> Rows(NotificationDashBoard board) =>
			AppHost.Descendants(List(board)).OfType<ViewCell>().Select(c => Labels(c).ToArray()).ToList();

		/// <summary>
		/// Finds the row whose first label is the title and then the image with that file inside
		/// it; First throws if no row matches.
		/// </summary>
		static Image RowImage(NotificationDashBoard board, string title, string file) =>
			AppHost.Descendants(List(board)).OfType<ViewCell>().Where(c => Labels(c).First() == title)
				.Select(c => AppHost.Find<Image>(c, i => File(i) == file)).First();

		/// <summary>
		/// Labels come in visual-tree order, and the fixed row indexes used with Rows depend on
		/// that order.
		/// </summary>
		static IEnumerable<string> Labels(Element root) => AppHost.Descendants(root).OfType<Label>().Select(l => l.Text);

		static List<string> Texts(Element root) => Labels(root).ToList();

		/// <summary>
		/// The result is null for an image not loaded from a file, so such an image never matches a
		/// file name.
		/// </summary>
		static string File(Image image) => (image.Source as FileImageSource)?.File;

		static string[] Images(Page page) => AppHost.Descendants(page).OfType<Image>().Select(File).ToArray();

		static MyEntry Entry(Page page, string name) => page.FindByName<MyEntry>(name);

		/// <summary>Types the text in the search box and waits for the members found.</summary>
		static async Task Search(AppHost host, SearchMembersPage page, string text, string found)
		{
			await host.OnMain(() => page.FindByName<SearchBar>("SearchFor").Text = text);
			await host.WaitFor(() => Names(page, "AvailableMembers") == found, "the results for " + text);
		}

		/// <summary>
		/// Joins a list's label texts with ", "; an empty list gives "", which the tests take to
		/// mean no results.
		/// </summary>
		static string Names(Page page, string list) => string.Join(", ", AppHost.Descendants(page.FindByName<ListView>(list)).OfType<Label>().Select(l => l.Text));

		/// <summary>The checkbox image of the row showing this name.</summary>
		static Image Tick(Page page, string name) =>
			AppHost.Descendants(page).OfType<Grid>().Where(g => Labels(g).FirstOrDefault() == name).Select(g => AppHost.Find<Image>(g)).FirstOrDefault();

		/// <summary>The remove image of the row showing this name in the list of picks.</summary>
		static Image Untick(Page page, string list, string name) => AppHost.Find<Image>(page.FindByName<ListView>(list), i => Labels(i.Parent).FirstOrDefault() == name);
	}
}
