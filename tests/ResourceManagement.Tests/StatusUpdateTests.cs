/*
 * Drives the Status Update dashboard and its facility edit page inside an app started by AppHost,
 * touching controls only through host.OnMain and polling with host.WaitFor. A test waits for the
 * dashboard's facility rows, opens a facility with Edit, taps services and status tiles, types
 * values and saves. It then compares the dashboard's label texts and colors and the server's
 * stored JSON with expected values. Some tests change host.Server.Data under a lock, or make the
 * server unreachable while the app runs, to reach refused, stale and failed loads and saves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ResourceManagement.CustomControls;
using ResourceManagement.Views;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ResourceManagement.Tests
{
	/// <summary>Status Update: the facilities' service statuses, and editing them.</summary>
	public class StatusUpdateTests
	{
		[Fact]
		public async Task TheDashboardListsTheFacilitiesOfTheChosenViewWithTheirStatuses()
		{
			await using var host = await AppHost.StartAsync("alice");
			var page = await host.WaitForPage<StatusUpdateDashboardPage>();
			var rows = await WaitForRows(host, page, 3);

			// Each row is its labels' texts joined by '|', so the first field is the facility
			// name.
			Assert.Equal(new[] { "Mercy General Hospital", "Riverside Hospital", "St. Anne Medical Center" }, rows.Select(r => r.Split('|')[0]));
			// The expected time goes through DateTime's default ToString, so the expected text
			// follows the current culture's date format.
			Assert.Equal("Mercy General Hospital|" + new System.DateTime(2024, 5, 1, 8, 30, 0) + "|Emergency Department|Open|Trauma Center|Advisory", rows[0]);
			// The pickers' choices are polled rather than read once, since they need not be set
			// when the rows appear.
			await host.WaitFor(() => (string)page.FindByName<Picker>("FacilityTypePicker").SelectedItem == "ED" && (string)page.FindByName<Picker>("RegionPicker").SelectedItem == "Metro Hospitals", "ED and Metro Hospitals chosen");
			var cell = await host.OnMain(() => Cells(page).First());
			// The first row's first two status labels take their colors from their statuses, Open
			// then Advisory.
			Assert.Equal(new[] { Color.FromHex("#00AA00"), Color.FromHex("#E6B800") }, await host.OnMain(() => new[] { cell.FindByName<Label>("LabelFirstServiceStatus").TextColor, cell.FindByName<Label>("LabelSecondServiceStatus").TextColor }));

			// Expanding the row shows the services after the first two.
			await host.OnMain(() => AppHost.Tap(cell.FindByName<Image>("ImageExpandCollapse")));
			// Once expanded, the row string also carries the third and fourth services' names and
			// values.
			Assert.EndsWith("|Helipad|Available|ICU Beds Available|6", (await WaitForRows(host, page, 3))[0]);

			await host.OnMain(() => page.FindByName<Picker>("RegionPicker").SelectedIndex = 1);
			Assert.Equal(new[] { "Bayside Community Hospital", "Harbor View Hospital" }, (await WaitForRows(host, page, 2, "Bayside")).Select(r => r.Split('|')[0]));

			await host.OnMain(() => page.FindByName<Picker>("FacilityTypePicker").SelectedIndex = 1);
			// The facility type change keeps two rows, so waiting for a row containing Mercy is
			// what tells the new list from the previous region's.
			Assert.Equal(new[] { "Harbor View Hospital", "Mercy General Hospital" }, (await WaitForRows(host, page, 2, "Mercy")).Select(r => r.Split('|')[0]));
			// Changing the facility type also reselects the region picker, here to ICU Watch.
			Assert.Equal("ICU Watch", await host.OnMain(() => page.FindByName<Picker>("RegionPicker").SelectedItem));
		}

		[Fact]
		public async Task ASavedEditIsStoredAndShownOnTheDashboard()
		{
			await using var host = await AppHost.StartAsync("alice");
			var dashboard = await host.WaitForPage<StatusUpdateDashboardPage>();
			await WaitForRows(host, dashboard, 3);
			var editor = await Edit(host, dashboard, "Mercy General Hospital");

			// A multi-status service: its tiles, a comment and, for "Closed", a reason.
			await host.OnMain(() =>
			{
				TapService(editor, "Emergency Department");
				var tiles = AppHost.Find<RadListView>(editor);
				Assert.Equal(new[] { "Open", "Advisory", "Closed" }, tiles.ItemsSource.Cast<Models.VwDBViewServiceStatusLite>().Select(s => s.StatusName));
				// Tapping the Closed tile brings up a reason picker, found as a visible picker
				// that has items.
				tiles.TapItem(tiles.ItemsSource.Cast<Models.VwDBViewServiceStatusLite>().Single(s => s.StatusName == "Closed"));
				var reasons = AppHost.Find<Picker>(editor, p => p.IsVisible && p.ItemsSource != null);
				Assert.Equal(new[] { "No beds available", "Internal disaster" }, reasons.ItemsSource.Cast<string>());
				// Index 1 picks "Internal disaster", which the reopened editor must show at the
				// end of this test.
				reasons.SelectedIndex = 1;
				var comment = AppHost.Find<Editor>(editor);
				comment.Text = "Power cut";
				// The comment box is styled by MyEditorRenderer.
				var box = ((EditorRenderer)Platform.GetRenderer(comment)).Control;
				// Reads the native Android control behind the Editor and expects the entry
				// drawable as its background and at most 20 lines.
				Assert.Equal($"{Droid.Resource.Drawable.entry}|20", $"{box.BackgroundResourceId}|{box.MaxLines}");
			});
			// A numeric service: its value entry.
			await host.OnMain(() =>
			{
				TapService(editor, "ICU Beds Available");
				var entry = AppHost.Find<Entry>(editor);
				// The entry starts with the service's current value, 6, as shown on the expanded
				// dashboard row.
				Assert.Equal("6", entry.Text);
				// Leave focuses, types and unfocuses, so a value taken on focus loss is in place
				// before Save.
				Leave(entry, "9");
				AppHost.Click(AppHost.Find<Button>(editor, b => b.Text == "Save"));
			});

			// Waiting for the Closed status in the row confirms the dashboard shows the saved
			// data.
			var rows = await WaitForRows(host, dashboard, 3, "|Emergency Department|Closed|Trauma Center|");
			Assert.Equal(dashboard, await host.OnMain(() => AppHost.Visible));
			Assert.StartsWith("Mercy General Hospital|", rows[0]);
			Assert.EndsWith("|Emergency Department|Closed|Trauma Center|Advisory", rows[0]);
			Assert.Equal(Color.FromHex("#CC0000"), await host.OnMain(() => Cells(dashboard)[0].FindByName<Label>("LabelFirstServiceStatus").TextColor));
			await host.OnMain(() => AppHost.Tap(Cells(dashboard)[0].FindByName<Image>("ImageExpandCollapse")));
			Assert.EndsWith("|ICU Beds Available|9", (await WaitForRows(host, dashboard, 3, "|9"))[0]);
			var services = host.Server.Data["Facilities"].First(f => (int)f["FacilityId"] == 201)["Services"];
			// The saved emergency department service holds the chosen status, reason and comment
			// in the server's JSON.
			Assert.Equal(new[] { "3", "Closed", "4", "Power cut" }, new[] { "StatusId", "Value", "ReasonId", "Comment" }.Select(k => (string)services[0][k]));
			Assert.Equal("9", (string)services[3]["Value"]);

			// Opened again, the service shows its saved reason.
			editor = await Edit(host, dashboard, "Mercy General Hospital");
			Assert.Equal("Internal disaster", await host.OnMain(() =>
			{
				TapService(editor, "Emergency Department");
				return AppHost.Find<Picker>(editor, p => p.IsVisible && p.ItemsSource != null).SelectedItem;
			}));
		}

		[Fact]
		public async Task AFailedLoadAndASaveOfAStaleStatusShowTheirMessages()
		{
			await using var host = await AppHost.StartAsync("alice");
			var dashboard = await host.WaitForPage<StatusUpdateDashboardPage>();
			await WaitForRows(host, dashboard, 3);
			// Meanwhile St. Anne leaves the view.
			lock (host.Server.Data)
				host.Server.Data["Views"][0]["FacilityIds"].First(f => (int)f == 202).Remove();

			// loads is false because this facility's services never arrive; the error line is
			// awaited instead.
			var editor = await Edit(host, dashboard, "St. Anne Medical Center", false);
			await host.WaitForLine("[error] Facility 202 is not in view Metro Hospitals");
			await host.OnMain(() => AppHost.Click(AppHost.Find<Button>(editor, b => b.Text == "Cancel")));
			await host.WaitForPage<StatusUpdateDashboardPage>();

			editor = await Edit(host, dashboard, "Mercy General Hospital");
			// Someone else saves its emergency department after it was loaded here.
			lock (host.Server.Data)
				host.Server.Data["Facilities"][0]["Services"][0]["Version"] = 2;
			await host.OnMain(() =>
			{
				TapService(editor, "Emergency Department");
				var tiles = AppHost.Find<RadListView>(editor);
				tiles.TapItem(tiles.ItemsSource.Cast<Models.VwDBViewServiceStatusLite>().Single(s => s.StatusName == "Closed"));
				AppHost.Click(AppHost.Find<Button>(editor, b => b.Text == "Save"));
			});
			await host.WaitForLine("[error] Unable to save data. Please try again.");
			// A refused save leaves the editor open and the stored status id unchanged.
			Assert.Equal(editor, await host.OnMain(() => AppHost.Visible));
			Assert.Equal("1", (string)host.Server.Data["Facilities"][0]["Services"][0]["StatusId"]);
		}

		[Fact]
		public async Task ASaveRefusedOrCutOffCanBeMadeAgain()
		{
			await using var host = await AppHost.StartAsync("alice");
			var dashboard = await host.WaitForPage<StatusUpdateDashboardPage>();
			await WaitForRows(host, dashboard, 3);
			var editor = await Edit(host, dashboard, "Mercy General Hospital");
			var entry = await host.OnMain(() => { TapService(editor, "ICU Beds Available"); return AppHost.Find<Entry>(editor); });
			var save = await host.OnMain(() => AppHost.Find<Button>(editor, b => b.Text == "Save"));
			// A negative value is refused with the same message as a stale save.
			await host.OnMain(() => { Leave(entry, "-1"); AppHost.Click(save); });
			await host.WaitForLine("[error] Unable to save data. Please try again.");

			// The connection is lost during the next save.
			await host.Unreachable(true);
			// With the server unreachable, the save ends in the exception message instead.
			await host.OnMain(() => { Leave(entry, "9"); AppHost.Click(save); });
			await host.WaitForLine("[error] An exception occured while saving data. Please try again");
			await host.Unreachable(false);
			// Save is clicked again without retyping, so the entry still holds 9 from the cut-off
			// attempt.
			await host.OnMain(() => AppHost.Click(save));

			await host.WaitForPage<StatusUpdateDashboardPage>();
			Assert.Equal("9", (string)host.Server.Data["Facilities"][0]["Services"][3]["Value"]);
			// Neither failure may print a crash line.
			Assert.DoesNotContain("[crash]", host.Printed);
		}

		[Fact]
		public async Task TheReasonPickerOffersTheReasonsOfTheStatusBeingSet()
		{
			await using var host = await AppHost.StartAsync("alice");
			var dashboard = await host.WaitForPage<StatusUpdateDashboardPage>();
			await WaitForRows(host, dashboard, 3);
			var editor = await Edit(host, dashboard, "Mercy General Hospital");
			await host.OnMain(() =>
			{
				// Trauma Center is on Advisory for a staffing shortage.
				TapService(editor, "Trauma Center");
				// Reasons gives "picked|offered": the Advisory reasons, with the saved one picked.
				Assert.Equal("Staffing shortage|Staffing shortage,Equipment failure", Reasons(editor, "Trauma Center"));
				TapService(editor, "Emergency Department");
				TapStatus(editor, "Emergency Department", "Closed");
				TapService(editor, "Trauma Center");
				TapStatus(editor, "Trauma Center", "Closed");
				// After choosing Closed, no reason is picked yet and Closed's two reasons are
				// offered.
				Assert.Equal("|No beds available,Internal disaster", Reasons(editor, "Trauma Center"));
				// Expanded again, it offers its saved status's reasons; one of them is picked.
				TapService(editor, "Trauma Center");
				// The first tap collapses the service, the second expands it again.
				TapService(editor, "Trauma Center");
				AppHost.Find<Picker>(Content(editor, "Trauma Center")).SelectedIndex = 1;
			});
		}

		[Fact]
		public async Task DashboardLoadsThatFailAreReportedAndAFacilityTypeWithoutRegionsListsNone()
		{
			// Two facility types, and ICU has no regions.
			await using var host = await AppHost.StartAsync("alice", data =>
			{
				data["SubForms"].Last.Remove();
				data["SubForms"][1]["ViewIds"] = new JArray();
			});
			var dashboard = await host.WaitForPage<StatusUpdateDashboardPage>();
			await WaitForRows(host, dashboard, 3);
			var types = dashboard.FindByName<Picker>("FacilityTypePicker");
			var regions = dashboard.FindByName<Picker>("RegionPicker");
			const string failed = "[toast] An exception occured while loading data";

			// The connection is lost while another region, then another facility type loads.
			await host.Unreachable(true);
			await host.OnMain(() => regions.SelectedIndex = 1);
			// Splitting on the toast text gives one more piece than its count, so 2 pieces means
			// one failure report and 3, at the next wait, means two.
			await host.WaitFor(() => host.Printed.Split(failed).Length == 2, "the failed region load reported");
			await host.OnMain(() => types.SelectedIndex = 1);
			await host.WaitFor(() => host.Printed.Split(failed).Length == 3, "the failed facility type load reported");

			await host.Unreachable(false);
			await host.OnMain(() => types.SelectedIndex = 0);
			await host.WaitFor(() => (string)regions.SelectedItem == "Metro Hospitals", "ED's first region");
			await host.OnMain(() => types.SelectedIndex = 1);
			// An empty ViewIds list yields an empty region picker and no crash.
			await host.WaitFor(() => regions.Items.Count == 0, "no regions for ICU");
			Assert.DoesNotContain("[crash]", host.Printed);
		}

		[Fact]
		public async Task ARepeatedFacilityTypeIsReported()
		{
			// A deep copy of the first SubForm is appended, so the same facility type appears
			// twice.
			await using var host = await AppHost.StartAsync("alice", data => ((JArray)data["SubForms"]).Add(data["SubForms"][0].DeepClone()));
			await host.WaitForPage<StatusUpdateDashboardPage>();
			await host.WaitForLine("[toast] An exception occured while loading data");
		}

		/// <summary>Taps the facility's edit icon and waits for the edit page's services.</summary>
		static async Task<NewStatusUpdateAccordion> Edit(AppHost host, StatusUpdateDashboardPage dashboard, string facility, bool loads = true)
		{
			// Finds the row whose primary label is the facility, then the image in it whose file
			// source is "edit_n", and taps it; Single throws if the name matches no row or
			// several.
			await host.OnMain(() => AppHost.Tap(AppHost.Find<Image>(Cells(dashboard).Single(c => c.FindByName<Label>("LabelPrimaryText").Text == facility), i => (i.Source as FileImageSource)?.File == "edit_n")));
			var editor = await host.WaitForPage<NewStatusUpdateAccordion>();
			if (loads)
				await host.WaitFor(() => editor.FindByName<ListView>("ListViewAccordion").ItemsSource?.Cast<object>().Any(), "the services of " + facility);
			return editor;
		}

		/// <summary>A tap on the service's row of the edit page.</summary>
		static void TapService(NewStatusUpdateAccordion editor, string service)
		{
			var list = editor.FindByName<ListView>("ListViewAccordion");
			// The tap goes by the service's position among the accordion's items, and no cell is
			// passed.
			list.NotifyRowTapped(list.ItemsSource.Cast<AccordionDataSource>().ToList().FindIndex(a => a.PrimaryText == service), null);
		}

		/// <summary>What the service's expanded content shows.</summary>
		static View Content(NewStatusUpdateAccordion editor, string service) =>
			editor.FindByName<ListView>("ListViewAccordion").ItemsSource.Cast<AccordionDataSource>().Single(a => a.PrimaryText == service).Content;

		/// <summary>A tap on one of the service's status tiles.</summary>
		static void TapStatus(NewStatusUpdateAccordion editor, string service, string status)
		{
			var tiles = AppHost.Find<RadListView>(Content(editor, service));
			tiles.TapItem(tiles.ItemsSource.Cast<Models.VwDBViewServiceStatusLite>().Single(s => s.StatusName == status));
		}

		/// <summary>The reason picked, then the reasons offered, of the service.</summary>
		static string Reasons(NewStatusUpdateAccordion editor, string service)
		{
			var picker = AppHost.Find<Picker>(Content(editor, service));
			// SelectedItem is null when nothing is picked, giving an empty first field, as in "|No
			// beds available,Internal disaster".
			return picker.SelectedItem + "|" + string.Join(",", picker.ItemsSource.Cast<string>());
		}

		/// <summary>Types the text into the entry and leaves it, as its renderer reports focus.</summary>
		static void Leave(Entry entry, string text)
		{
			((IVisualElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
			// Setting IsFocused through the controller, as a renderer does, raises Focused before
			// the text change and Unfocused after it.
			entry.Text = text;
			((IVisualElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
		}

		/// <summary>The texts each facility row shows, joined by '|', once the list has count rows (and contains the text).</summary>
		static Task<List<string>> WaitForRows(AppHost host, StatusUpdateDashboardPage page, int count, string containing = "") =>
			host.WaitFor(() =>
			{
				// Labels with no text are left out, so hidden or empty labels add no fields to the
				// row string.
				var rows = Cells(page).Select(c => string.Join("|", AppHost.Descendants(c).OfType<Label>().Where(l => !string.IsNullOrEmpty(l.Text)).Select(l => l.Text))).ToList();
				// Returns null until the condition holds; with containing empty any row matches,
				// but a count of 0 never does, since Any is false on no rows.
				return rows.Count == count && rows.Any(r => r.Contains(containing)) ? rows : null;
			}, count + " facility rows");

		static List<DashboardViewCell> Cells(StatusUpdateDashboardPage page) =>
			AppHost.Descendants(page.FindByName<ListView>("FacilityListView")).OfType<DashboardViewCell>().ToList();
	}
}
