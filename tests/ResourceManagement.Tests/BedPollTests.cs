using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using ResourceManagement.CustomControls;
using ResourceManagement.Models;
using ResourceManagement.Renderers;
using ResourceManagement.Views;
using Xamarin.Forms;
using Xunit;

namespace ResourceManagement.Tests
{
	/// <summary>BedPoll Census: the census dashboard and the hospital and non-hospital census pages.</summary>
	public class BedPollTests
	{
		[Fact]
		public async Task DashboardListsTheHospitalsOfTheRegionThenOtherFacilityTypes()
		{
			await using var host = await AppHost.StartAsync("bill");
			var page = await host.WaitForPage<BedPollCensusDashBoardPage>();
			await Settle(host, page);
			await host.OnMain(() =>
			{
				// Picker(page, null) finds the resource type picker by its title. The defaults
				// expected are facility type Hospital, resource type ED and region Metro Region.
				Assert.Equal(new[] { "Hospital", "ED", "Metro Region" }, new[] { "FacilityTypePicker", null, "RegionPickerForHosp" }.Select(n => (string)Picker(page, n).SelectedItem));
				Assert.Equal(new[] { "Mercy General Hospital", "Riverside Hospital", "St. Anne Medical Center" }, Rows(page).Select(r => r.FindByName<Label>("LabelPrimaryText").Text));
				var mercy = Row(page, "Mercy General Hospital");
				// Adult ICU: capacity 20 + 6, census 12; ED: 30 - 22.
				Assert.Equal("Adult ICU 14 Emergency Dept 8", string.Join(" ", new[] { "LabelFirstStateBedTypeName", "LabelFirstAvailableBedsSum", "LabelSecondStateBedTypeName", "LabelSecondAvailableBedsSum" }.Select(n => mercy.FindByName<Label>(n).Text)));
				Assert.Equal(Color.FromHex("#00AA00"), mercy.FindByName<Label>("LabelFirstAvailableBedsSum").TextColor);
				// Only rows with something to expand show the icon: Riverside's is hidden, and
				// Mercy's is tapped to open its accordion.
				Assert.False(Row(page, "Riverside Hospital").FindByName<Image>("ImageExpandCollapse").IsVisible);
				AppHost.Tap(mercy.FindByName<Image>("ImageExpandCollapse"));
			});
			// WaitFor polls until the accordion's Content is no longer null, so expanded is the
			// view the tap filled in.
			var expanded = await host.WaitFor(() => Row(page, "Mercy General Hospital").FindByName<ContentView>("ContentViewAccordionContents").Content, "Mercy expanded");
			Assert.Equal("Med/Surg 5", await host.OnMain(() => Shown(expanded)));
			Assert.Equal(Color.FromHex("#CC0000"), await host.OnMain(() => AppHost.Find<Label>(expanded, l => l.Text == "5").TextColor));

			// A new region reloads the list. Waiting for a Coastal Region row proves the new list
			// has arrived, and Settle then waits for the load to finish before the rows are read.
			await host.OnMain(() => Pick(Picker(page, "RegionPickerForHosp"), "Coastal Region"));
			await host.WaitFor(() => Row(page, "Harbor View Hospital"), "Harbor View");
			await Settle(host, page);
			Assert.Equal(new[] { "Bayside Community Hospital", "Harbor View Hospital" }, await host.OnMain(() => Rows(page).Select(r => r.FindByName<Label>("LabelPrimaryText").Text).ToArray()));

			// Long Term Care switches to NonHospitalListView; NonHospitalRow gives null while that
			// list is hidden, so this waits for the switch.
			await host.OnMain(() => Pick(Picker(page, "FacilityTypePicker"), "Long Term Care"));
			await host.WaitFor(() => NonHospitalRow(page, "Oak Manor Care Center"), "Oak Manor");
			await Settle(host, page);
			// Red 2 + 1 + 0; census = in (2 + 5 + 30) + out (1 + 0 + 2) of 60 licensed beds.
			Assert.StartsWith("Oak Manor Care Center 05/01/2024 09:00:00 Available: 20 Licensed: 60 Census: 40 Pine Hills", await host.OnMain(() => Shown(page.FindByName<ListView>("NonHospitalListView"))));
			// Children[3] is the expand icon, following the child order given on NonHospitalRow.
			await host.OnMain(() => AppHost.Tap((View)NonHospitalRow(page, "Oak Manor Care Center").Children[3]));
			// Expanded, the row adds the in/out/hosting grid with its totals, for example Red 2 +
			// 1 + 0 = 3 and Green 30 + 2 + 3 = 35.
			Assert.Equal("Oak Manor Care Center 05/01/2024 09:00:00 Available: 20 Licensed: 60 Census: 40 In facility Out of facility Hosting census Total Red 2 1 0 3 Yellow 5 0 1 6 Green 30 2 3 35 Staff count: 25 Willing to host: 1",
				await host.OnMain(() => Shown(NonHospitalRow(page, "Oak Manor Care Center"))));

			// n301-40 is Oak Manor's red in-facility figure (the next test types 7 into that entry
			// and reads 7 back here). Raising it from 2 to 4 moves the census from 40 to 40 − 2 +
			// 4 = 42.
			lock (host.Server.Data)
				Census(host, "n301-40")["AvailableInFacility"] = 4;
			// Raises the list's pull-to-refresh as a person's pull would, so the app reloads from
			// the server.
			await host.OnMain(() => ((IListViewController)page.FindByName<ListView>("NonHospitalListView")).SendRefreshing());
			await host.WaitFor(() => Shown(NonHospitalRow(page, "Oak Manor Care Center")).Contains("Census: 42"), "the refreshed census");
		}

		[Fact]
		public async Task EditedHospitalCensusIsSavedAndShownOnTheDashboard()
		{
			await using var host = await AppHost.StartAsync("bill");
			var page = await host.WaitForPage<BedPollCensusDashBoardPage>();
			// This first open is closed with Cancel, and the dashboard must come back before the
			// page is opened again.
			var edit = await OpenHospital(host, page, "Riverside Hospital");
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Cancel")));
			await host.WaitForPage<BedPollCensusDashBoardPage>();

			edit = await OpenHospital(host, page, "Riverside Hospital");
			Assert.Equal(new[] { "Emergency Dept", "Med/Surg" }, await host.OnMain(() => Headers(edit.FindByName<ListView>("ListViewAccordion")).Select(h => h.PrimaryText).ToArray()));
			var grid = await OpenBedType(host, edit, "Emergency Dept");
			// Avl is capacity minus census: 12 − 3 = 9, and after the edit 20 − 12 = 8.
			Assert.Equal("Capacity Census Avl ED - Treatment Spaces 12 3 9", await host.OnMain(() => Shown(grid)));
			// The grid's first entry is capacity and its second census.
			await host.OnMain(() => { Entries(grid)[0].Text = "20"; Entries(grid)[1].Text = "12"; });
			Assert.Equal("Capacity Census Avl ED - Treatment Spaces 20 12 8", await host.OnMain(() => Shown(grid)));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Save")));

			await host.WaitForPage<BedPollCensusDashBoardPage>();
			// Row may be null while the dashboard reloads after the save, hence the
			// null-conditional.
			await host.WaitFor(() => Row(page, "Riverside Hospital")?.FindByName<Label>("LabelFirstAvailableBedsSum").Text == "8", "8 available at Riverside");
			// c203-21 is the Emergency Dept row of facility 203, Riverside.
			var row = Census(host, "c203-21");
			Assert.Equal((20, 12), ((int)row["Capacity"], (int)row["Census"]));
			// The facility's own figures go back as loaded, with the version they were loaded at.
			var riverside = Facility(host, 203);
			Assert.Equal((140, 1, 2), ((int)riverside["StaffCount"], (int)riverside["WillingToHost"], (int)riverside["FacilityMetadataVersion"]));
		}

		[Fact]
		public async Task CensusChecksShowTheirMessagesAndBlockTheSaveUntilCorrected()
		{
			await using var host = await AppHost.StartAsync("bill");
			var page = await host.WaitForPage<BedPollCensusDashBoardPage>();
			var edit = await OpenHospital(host, page, "Riverside Hospital");
			var grid = await OpenBedType(host, edit, "Emergency Dept");
			MyEntry capacity = null, census = null;
			// The two entries are captured once on the main thread and reused by every Type call
			// below.
			await host.OnMain(() => { capacity = Entries(grid)[0]; census = Entries(grid)[1]; });

			// What the row then shows: capacity, census, available, message.
			Task<string> Type(MyEntry entry, string text) => host.OnMain(() => { entry.Text = text; return Shown(grid).Split("Avl ED - Treatment Spaces ")[1]; });
			await Type(capacity, "20");
			// A census over capacity is refused with a message, and Avl keeps its last valid
			// figure, 20 − 3 = 17, instead of being recomputed from 25.
			Assert.Equal("20 25 17 Value should not be greater than 20", await Type(census, "25"));
			// The red summary label on the page repeats the refusal.
			Assert.Equal("Enter valid numeric values to proceed.", await host.OnMain(() => AppHost.Find<Label>(edit, l => l.TextColor == Color.Red).Text));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Save")));
			await host.WaitForLine("[toast] Enter valid numeric values to proceed");
			// Text that is not a number gets its own message, and Avl again stays at 17.
			Assert.Equal("20 abc 17 Enter any valid numeric value", await Type(census, "abc"));
			await Type(census, "3");
			// Capacity below the census (3) is refused, and Avl still shows 17 from the last valid
			// pair.
			Assert.Equal("1 3 17 Value should not be less than 3", await Type(capacity, "1"));
			// With capacity 12, Avl becomes 12 − 3 = 9.
			await Type(capacity, "12");
			// A negative census is refused with Avl left at 9, and the save that follows must be
			// refused as well.
			Assert.Equal("12 -1 9 Census value should be greater than or equal to 0", await Type(census, "-1"));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Save")));
			// Splitting on the toast text gives three parts once it has been printed twice.
			await host.WaitFor(() => host.Printed.Split("[toast] Enter valid numeric values to proceed").Length == 3, "the second refusal");

			Assert.Same(edit, await host.OnMain(() => AppHost.Visible));
			var row = Census(host, "c203-21");
			// After both refused saves the server still holds the loaded row, version 1.
			Assert.Equal((12, 3, 1), ((int)row["Capacity"], (int)row["Census"], (int)row["Version"]));

			// Capacity is checked against the census as edited (1), not as loaded (3).
			await Type(census, "1");
			// With census 1, capacity 2 passes: available is 2 − 1 = 1 and no message follows.
			Assert.Equal("2 1 1", await Type(capacity, "2"));
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Save")));
			await host.WaitForPage<BedPollCensusDashBoardPage>();
			row = Census(host, "c203-21");
			Assert.Equal((2, 1), ((int)row["Capacity"], (int)row["Census"]));
		}

		[Fact]
		public async Task AStaleOrFailedSaveIsReportedAndYesReloadsTheCensus()
		{
			await using var host = await AppHost.StartAsync("bill");
			var page = await host.WaitForPage<BedPollCensusDashBoardPage>();
			var edit = await OpenHospital(host, page, "Riverside Hospital");
			var grid = await OpenBedType(host, edit, "Emergency Dept");
			await host.OnMain(() => Entries(grid)[1].Text = "5");
			lock (host.Server.Data)
			{
				// Someone else saves the same row meanwhile.
				Census(host, "c203-21")["Census"] = 6;
				Census(host, "c203-21")["Version"] = 2;
			}
			// The app's save now meets the row after the other save; the server keeps its 6, and
			// the app offers to reload.
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Save")));
			await host.WaitForLine("[confirm] Error: Version conflict detected. Do you want to reload the data and try again? [Yes/No]");
			Assert.Equal(6, (int)Census(host, "c203-21")["Census"]);

			// Answers Yes to the pending confirm.
			Assert.True(UserDialogs.AnswerConfirm(true));
			// The reload brings new headers. Asking for one whose Content is still null skips the
			// old, already opened header.
			grid = await OpenBedType(host, edit, "Emergency Dept", h => h.Content == null);
			// The reloaded row shows the other save's figures: capacity 12, census 6, available 12
			// − 6 = 6.
			Assert.Equal("12 6 6", await host.OnMain(() => Shown(grid).Split("Avl ED - Treatment Spaces ")[1]));
			Assert.Same(edit, await host.OnMain(() => AppHost.Visible));

			// The server cannot be reached, then it refuses bill's session: each save is reported
			// as failed, and No keeps the page with its edit.
			const string failed = "[confirm] Error: An error occured while saving data. Do you want to reload the data and try again? [Yes/No]";
			await host.OnMain(() => Entries(grid)[1].Text = "4");
			// Points the app at a closed port, so this save cannot reach the server at all.
			await host.Unreachable(true);
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Save")));
			await host.WaitForLine(failed);
			Assert.True(UserDialogs.AnswerConfirm(false));
			await host.Unreachable(false);
			// Renaming bill's record on the server makes the next save fail once the server is
			// reachable again.
			lock (host.Server.Data)
				host.Server.Data["Users"].First(u => (string)u["UserName"] == "bill")["UserName"] = "former bill";
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Save")));
			// The failed-save confirm must have been printed twice: one part before each print and
			// one after.
			await host.WaitFor(() => host.Printed.Split(failed).Length == 3, "the second failed save");
			Assert.True(UserDialogs.AnswerConfirm(false));
			// No keeps the edit on screen: census 4 and available 12 − 4 = 8.
			Assert.Equal("12 4 8", await host.OnMain(() => Shown(grid).Split("Avl ED - Treatment Spaces ")[1]));
			Assert.Same(edit, await host.OnMain(() => AppHost.Visible));
			// Neither failed save changed the server, which still holds 6.
			Assert.Equal(6, (int)Census(host, "c203-21")["Census"]);
			Assert.DoesNotContain("[crash]", host.Printed);
		}

		[Fact]
		public async Task NonHospitalCensusIsSavedAndShownInItsTotals()
		{
			await using var host = await AppHost.StartAsync("bill");
			var page = await host.WaitForPage<BedPollCensusDashBoardPage>();
			await Settle(host, page);
			await host.OnMain(() => Pick(Picker(page, "FacilityTypePicker"), "Long Term Care"));
			// OpenNonHospital taps Children[2], the row's update icon.
			var detail = await OpenNonHospital(host, page, "Pine Hills Nursing Home");
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(detail, b => b.Text == "Cancel")));
			await host.WaitForPage<BedPollCensusDashBoardPage>();

			// A double tap opens Oak Manor twice; Cancel closes the copy on top.
			await host.WaitFor(() => Tapped(NonHospitalRow(page, "Oak Manor Care Center"), g => (View)g.Children[2]) && Tapped(NonHospitalRow(page, "Oak Manor Care Center"), g => (View)g.Children[2]), "Oak Manor");
			// Three pages on the stack means both copies of the census page sit above the
			// dashboard.
			var top = await host.WaitFor(() => AppHost.Visible.Navigation.NavigationStack.Count == 3 ? AppHost.Visible as BedPollNonHospitalDetailPage : null, "two census pages");
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(top, b => b.Text == "Cancel")));
			// Waits for the census page left showing, which must not be the copy just closed.
			detail = await host.WaitFor(() => AppHost.Visible is BedPollNonHospitalDetailPage p && p != top ? p : null, "the census page below");
			Assert.StartsWith("Oak Manor Care Center 05/01/2024 09:00:00 In facility Out of facility Hosting census Total Red 2 1 0 3 Yellow 5 0 1 6 Green 30 2 3 35 Willing to host 1 Staff count 25", await host.OnMain(() => Shown(detail)));
			// The red in-facility figure goes from 2 to 7, so the red total becomes 7 + 1 + 0 = 8.
			await host.OnMain(() => { detail.FindByName<MyEntry>("InFacilityRedEntry").Text = "7"; detail.FindByName<MyEntry>("StaffCountEntry").Text = "30"; });
			Assert.Contains("Red 7 1 0 8 Yellow", await host.OnMain(() => Shown(detail)));
			// A save while the server cannot be reached is reported, and the page stays.
			await host.Unreachable(true);
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(detail, b => b.Text == "Save")));
			await host.WaitForLine("[toast] An error occured while saving data.");
			Assert.Same(detail, await host.OnMain(() => AppHost.Visible));
			await host.Unreachable(false);
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(detail, b => b.Text == "Save")));

			await host.WaitForPage<BedPollCensusDashBoardPage>();
			// The census becomes 40 − 2 + 7 = 45, and available becomes 60 − 45 = 15.
			await host.WaitFor(() => Shown(NonHospitalRow(page, "Oak Manor Care Center")).Contains("Census: 45"), "Oak Manor's new census");
			await host.OnMain(() => AppHost.Tap((View)NonHospitalRow(page, "Oak Manor Care Center").Children[3]));
			Assert.Contains("Available: 15 Licensed: 60 Census: 45 In facility Out of facility Hosting census Total Red 7 1 0 8 Yellow", await host.OnMain(() => Shown(NonHospitalRow(page, "Oak Manor Care Center"))));
			Assert.Equal((7, 30), ((int)Census(host, "n301-40")["AvailableInFacility"], (int)Facility(host, 301)["StaffCount"]));
			Assert.DoesNotContain("[crash]", host.Printed);
		}

		[Fact]
		public async Task ADashboardLeftThroughTheMenuNoLongerReloads()
		{
			await using var host = await AppHost.StartAsync("bill");
			var first = await host.WaitForPage<BedPollCensusDashBoardPage>();
			await Settle(host, first);
			var main = (NewMainPage)await host.OnMain(() => Application.Current.MainPage);
			// Picking the BedPoll Census menu entry opens a second dashboard. The first one is
			// left behind.
			await host.OnMain(() => main.FindByName<ListView>("listView").SelectedItem = ((IEnumerable<MasterPageAppLink>)main.FindByName<ListView>("listView").ItemsSource).First(l => l.Title == "BedPoll Census"));
			var page = await host.WaitFor(() => AppHost.Visible is BedPollCensusDashBoardPage p && p != first ? p : null, "the new dashboard");

			var edit = await OpenHospital(host, page, "Riverside Hospital");
			var grid = await OpenBedType(host, edit, "Emergency Dept");
			await host.OnMain(() => Entries(grid)[1].Text = "4");
			// Marks where the output stands, so that only lines printed after the save are
			// counted.
			var before = host.Printed.Length;
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(edit, b => b.Text == "Save")));
			await host.WaitFor(() => Row(page, "Riverside Hospital")?.FindByName<Label>("LabelFirstAvailableBedsSum").Text == "8", "8 available at Riverside");
			// Leaves time for a reload started by the left dashboard to print its line too.
			await Task.Delay(500);
			// Exactly one loading line means only the visible dashboard reloaded after the save.
			Assert.Single(host.Printed.Substring(before).Split('\n'), l => l == "[loading] Loading Census Data");
		}

		/// <summary>
		/// A null name stands for the resource type picker, which is found by its title, not by
		/// name.
		/// </summary>
		static Picker Picker(Page page, string name) => name == null
			? AppHost.Find<Picker>(page, p => p.Title == "Resource Type")
			: page.FindByName<Picker>(name);

		/// <summary>
		/// An item not in the list gives IndexOf −1, which leaves the picker with no selection.
		/// </summary>
		static void Pick(Picker picker, string item) => picker.SelectedIndex = picker.Items.IndexOf(item);

		/// <summary>
		/// The rows come through AppHost.Descendants, which walks list rows as well as logical
		/// children.
		/// </summary>
		static BedPollDashBoardViewCell[] Rows(Page page) => AppHost.Descendants(page).OfType<BedPollDashBoardViewCell>().ToArray();

		static BedPollDashBoardViewCell Row(Page page, string facility) =>
			Rows(page).FirstOrDefault(c => c.FindByName<Label>("LabelPrimaryText").Text == facility);

		/// <summary>The Grid of a non-hospital row: name, date, update icon, expand icon, collapsed and expanded figures.</summary>
		static Grid NonHospitalRow(Page page, string facility)
		{
			var list = page.FindByName<ListView>("NonHospitalListView");
			// Gives null while the list is hidden, as under the hospital facility type. A
			// facility's name label sits directly in its row Grid.
			return list.IsVisible ? AppHost.Find<Label>(list, l => l.Text == facility)?.Parent as Grid : null;
		}

		/// <summary>What the element shows: its visible labels' and entries' texts, in order.</summary>
		static string Shown(Element root) => string.Join(" ", AppHost.Descendants(root)
			.Where(e => !(e is VisualElement v) || IsShown(v))
			.Select(e => e is Label l ? l.Text : e is Entry en ? en.Text : null).Where(t => !string.IsNullOrEmpty(t)));

		/// <summary>
		/// Walks up the parents: one hidden ancestor hides the element.
		/// </summary>
		static bool IsShown(VisualElement v) => v.IsVisible && (!(v.Parent is VisualElement p) || IsShown(p));

		/// <summary>
		/// Null while the page has not loaded its bed types; callers use ?. on it.
		/// </summary>
		static IList<AccordionDataSource> Headers(ListView list) => (IList<AccordionDataSource>)list.ItemsSource;

		/// <summary>
		/// In grid order, so index 0 is capacity and index 1 is census.
		/// </summary>
		static MyEntry[] Entries(Element grid) => AppHost.Descendants(grid).OfType<MyEntry>().ToArray();

		static async Task<NewBedPollCensusAccordion> OpenHospital(AppHost host, BedPollCensusDashBoardPage page, string facility)
		{
			// The edit icon does nothing while the dashboard loads.
			await Settle(host, page);
			// The first Image in the row is its edit icon. Tapped returns false while the row is
			// missing, so WaitFor retries.
			await host.WaitFor(() => Tapped(Row(page, facility)?.View, v => AppHost.Find<Image>(v)), facility);
			var edit = await host.WaitForPage<NewBedPollCensusAccordion>();
			// The page is only usable once its bed type headers are set.
			await host.WaitFor(() => edit.FindByName<ListView>("ListViewAccordion").ItemsSource, "the bed types");
			return edit;
		}

		/// <summary>Taps the bed type's header (once the headers match) and returns the grid it opens.</summary>
		static async Task<Element> OpenBedType(AppHost host, NewBedPollCensusAccordion edit, string bedType, Func<AccordionDataSource, bool> ready = null)
		{
			var list = edit.FindByName<ListView>("ListViewAccordion");
			// The optional ready test lets a caller wait for a header from a reloaded list.
			var header = await host.WaitFor(() => Headers(list)?.FirstOrDefault(h => h.PrimaryText == bedType && (ready == null || ready(h))), bedType);
			// Raises the tap on the header's row by its index, as a person's tap would.
			await host.OnMain(() => list.NotifyRowTapped(Headers(list).IndexOf(header), null));
			// Returns header.Content only once entries have appeared in the list, so the grid is
			// filled in.
			return await host.WaitFor(() => Entries(list).Any() ? (Element)header.Content : null, "the " + bedType + " grid");
		}

		static async Task<BedPollNonHospitalDetailPage> OpenNonHospital(AppHost host, BedPollCensusDashBoardPage page, string facility)
		{
			// Retries until the row exists, then taps its update icon, Children[2].
			await host.WaitFor(() => Tapped(NonHospitalRow(page, facility), g => (View)g.Children[2]), facility);
			return await host.WaitForPage<BedPollNonHospitalDetailPage>();
		}

		/// <summary>Taps the icon of a row found in the list as it is now (a reload replaces the rows).</summary>
		static bool Tapped<T>(T row, Func<T, View> icon) where T : View
		{
			// A missing row is not tapped, and false makes WaitFor try again with the list as it
			// is then.
			if (row != null)
				AppHost.Tap(icon(row));
			return row != null;
		}

		/// <summary>Waits until no load is running and the lists have stayed the same for half a second.</summary>
		static async Task Settle(AppHost host, BedPollCensusDashBoardPage page)
		{
			object last = null;
			var same = 0;
			await host.WaitFor(() =>
			{
				var vm = page.BedPollVm;
				// Null while busy or before either list exists. Otherwise it is the pair of the
				// two current list objects.
				var now = vm.IsBusy || (vm.FacilityDetails == null && vm.NonHospitalsDisplayModelList == null) ? null : (object)(vm.FacilityDetails, vm.NonHospitalsDisplayModelList);
				// The pair is compared with its items' Equals. Any change, or a null snapshot,
				// resets the count.
				same = now != null && now.Equals(last) ? same + 1 : 0;
				last = now;
				// Ten equal polls in a row, about 50 ms apart, make up the half second.
				return same >= 10;
			}, "the dashboard to settle");
		}

		static JObject Facility(AppHost host, int id)
		{
			// The lock keeps the lookup clear of the server's own work on the same data.
			lock (host.Server.Data)
				return (JObject)host.Server.Data["Facilities"].First(f => (int)f["FacilityId"] == id);
		}

		static JObject Census(AppHost host, string id)
		{
			// Census Ids are searched across every facility's Census array, so the Id alone finds
			// the row.
			lock (host.Server.Data)
				return (JObject)host.Server.Data["Facilities"].SelectMany(f => f["Census"]).First(r => (string)r["Id"] == id);
		}
	}
}
