using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ResourceManagement.CustomControls;
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using Xamarin.Forms;

namespace ResourceManagement.Views
{
	public partial class StatusUpdateDashboardPage : ContentPage, IPageHook
	{
		/// <summary>
		/// The page owns this view model and uses it as the binding context. Its constructor starts
		/// the first load: sub-forms, the regions of the default one, then the first region's
		/// facilities.
		/// </summary>
		public StatusUpdateDashBoardViewModel StatusVm { get; set; }

		/// <summary>
		/// The view model's facility list the rows were last built from; a load that fails keeps
		/// the list, and the rows stay as they are.
		/// </summary>
		private ObservableCollection<StatusUpdateDashboardModel> shownFacilities;

		public StatusUpdateDashboardPage()
		{
			InitializeComponent();
			StatusVm = new StatusUpdateDashBoardViewModel();
			BindingContext = StatusVm;

			StatusVm.PropertyChanged += StatusVm_PropertyChanged;
			FacilityTypePicker.SelectedIndexChanged += FacilityTypePicker_SelectedIndexChanged;
			RegionPicker.SelectedIndexChanged += RegionPicker_SelectedIndexChanged;
			SubscribeToStatusUpdateEdit();
		}

		/// <summary>
		/// What the view model chose and loaded is shown on the main thread, after the work that changed it.
		/// </summary>
		private void StatusVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(StatusVm.FacilityTypes):
				case nameof(StatusVm.SelectedSubForm):
				case nameof(StatusVm.Regions):
				case nameof(StatusVm.SelectedRegion):
				case nameof(StatusVm.IsBusy):
					Device.BeginInvokeOnMainThread(ShowDashboard);
					break;
			}
		}

		/// <summary>
		/// The pickers show the view model's choices; they are not bound to them, because a new
		/// item list clears a picker's selection, and the first load sets the region before its
		/// list. Each load ends with IsBusy false, and a new facility list becomes the rows.
		/// </summary>
		private void ShowDashboard()
		{
			FacilityTypePicker.SelectedItem = StatusVm.SelectedSubForm;
			RegionPicker.SelectedItem = StatusVm.SelectedRegion;

			var facilities = StatusVm.FacilityDetails;
			if (!StatusVm.IsBusy && facilities != null && facilities != shownFacilities)
			{
				shownFacilities = facilities;
				// DashboardViewCell finds its rows through this collection type when one expands.
				FacilityListView.ItemsSource = new TrulyObservableCollection<AccordionDashboardDataSource>(facilities.Select(ToRow));
			}
		}

		/// <summary>
		/// The row DashboardViewCell shows, and NewStatusUpdateAccordion edits: the first two
		/// services in the header, all of them in ServiceAndStatuses.
		/// </summary>
		private static AccordionDashboardDataSource ToRow(StatusUpdateDashboardModel facility)
		{
			var first = facility.Set1DashboardServiceStatuses.FirstOrDefault();
			var second = facility.Set2DashboardServiceStatuses.FirstOrDefault();
			return new AccordionDashboardDataSource
			{
				PrimaryTextId = facility.FacilityId,
				PrimaryText = facility.FacilityName,
				SecondaryText = facility.LastUpdatedDateTime,
				CanEdit = facility.CanEdit,
				IsExpandable = facility.IsExpandIconVisible,
				FirstServiceName = first?.ServiceName,
				FirstServiceStatus = first?.CurrentStatus,
				FirstServiceStatuscolor = first?.CurrentStatusColor,
				SecondServiceName = second?.ServiceName,
				SecondServiceStatus = second?.CurrentStatus,
				SecondServiceStatuscolor = second?.CurrentStatusColor,
				EditImage = "expand_n.png",
				Comments = facility.Comments,
				ServiceAndStatuses = new ObservableCollection<ServiceAndStatus>(facility.DashboardServiceStatuses.Select(s => new ServiceAndStatus
				{
					ServiceName = s.ServiceName,
					CurrentStatus = s.CurrentStatus,
					ServiceId = s.ServiceId,
					CurrentStatusColor = s.CurrentStatusColor,
					CurrentStatusValue = s.CurrentStatusValue
				}))
			};
		}

		/// <summary>
		/// A facility type other than the view model's loads its regions and the first region's
		/// facilities; the view model's own choice is already loaded.
		/// </summary>
		private async void FacilityTypePicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			var subForm = FacilityTypePicker.SelectedItem as string;
			if (subForm != null && subForm != StatusVm.SelectedSubForm)
			{
				StatusVm.SelectedSubForm = subForm;
				await StatusVm.GetRegionAndViews(StatusVm.FacilityTypeDictionary[subForm]);
			}
		}

		/// <summary>
		/// A region other than the view model's loads its facilities, and its view becomes the one
		/// an edit is made in.
		/// </summary>
		private async void RegionPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			var region = RegionPicker.SelectedItem as string;
			if (region != null && region != StatusVm.SelectedRegion)
			{
				StatusVm.SelectedRegion = region;
				StatusVm.RegionViewId = StatusVm.RegionsDictionary[region];
				await StatusVm.LoadRegionStatusesAsync(StatusVm.RegionViewId);
			}
		}

		/// <summary>
		/// IsBusy guards against a double tap pushing two editor pages, and against editing before
		/// a load has ended.
		/// </summary>
		private async void DashboardViewCell_OnOnEditClicked(object sender, EventArgs e)
		{
			if (!StatusVm.IsBusy)
			{
				StatusVm.IsBusy = true;
				var dashCell = (DashboardViewCell)sender;
				var item = dashCell?.BindingContext as AccordionDashboardDataSource;
				await Navigation.PushAsync(new NewStatusUpdateAccordion(item, StatusVm.RegionViewId));
				StatusVm.IsBusy = false;
			}
		}

		/// <summary>
		/// Clearing the selection stops rows from staying highlighted.
		/// </summary>
		private void FacilityListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}

		private void SubscribeToStatusUpdateEdit()
		{
			// A saved edit sends the view id it was made in; the list reloads from it.
			MessagingCenter.Subscribe<NewStatusUpdateAccordion, string>(this, "StatusUpdateEdit", async (sender, viewId) =>
			{
				await StatusVm.LoadRegionStatusesAsync(viewId);
			});
		}

		public void UnsubscribeFromMessages()
		{
			MessagingCenter.Unsubscribe<NewStatusUpdateAccordion, string>(this, "StatusUpdateEdit");
		}
	}
}
