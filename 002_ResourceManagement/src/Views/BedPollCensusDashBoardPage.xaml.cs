/*
 * Lets the user pick a facility type and a region, then loads bed poll census data through a view
 * model that is also the page's binding context. Picker events move work onto the main thread and
 * resolve ids from the picker text through the view model's dictionaries, falling back to the view
 * model's selected ids. The hospital facility type takes the sub form and hospital census path,
 * and every other type takes the region and non-hospital path. Rows open edit or detail pages, and
 * MessagingCenter messages from those pages make this page reload using the view model's selected
 * ids. UnsubscribeFromMessages removes those subscriptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ResourceManagement.CustomControls;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ResourceManagement.Views
{
    public partial class BedPollCensusDashBoardPage : ContentPage, IPageHook
    {
        /// <summary>
        /// Created once in the constructor and shared by every handler and message callback as the
        /// source of dictionaries, selected ids and busy state.
        /// </summary>
        public NewBedPollDashboardViewModel BedPollVm { get; set; }

        public BedPollCensusDashBoardPage()
        {
            InitializeComponent();
            BedPollVm = new NewBedPollDashboardViewModel();
            BindingContext = BedPollVm;

            // Both region pickers share one handler, and the handler decides which picker to read
            // from the view model's picker visibility flags.
            RegionPickerForNH.SelectedIndexChanged += RegionPicker_SelectedIndexChanged;
            RegionPickerForHosp.SelectedIndexChanged += RegionPicker_SelectedIndexChanged;
            FacilityTypePicker.SelectedIndexChanged += FacilityTypePicker_SelectedIndexChanged;
            // Subscriptions start here rather than in OnAppearing, so they last until
            // UnsubscribeFromMessages is called.
            SubscribeToHospitalEdit();
            SubscribeToNonHospitalEdit();
            // Not awaited, so the constructor returns before the initial load finishes.
            BedPollVm.InitLoadAsync();
        }

       

        /// <summary>
        /// async void because it is an event handler. The try only covers the direct await; a
        /// failure inside the BeginInvokeOnMainThread lambda happens later and is not caught here.
        /// A caught failure is shown as a toast, as the view model shows its load errors.
        /// </summary>
        public async void FacilityTypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (ThreadHelper.IsOnMainThread)
                {
                    // ConfigureAwait(false) lets the continuation resume off the main thread;
                    // nothing after the await touches the UI.
                    await OnFacilityTypeSelectionChanged(sender, e).ConfigureAwait(false);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await OnFacilityTypeSelectionChanged(sender, e).ConfigureAwait(false);
                    });
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("An exception occured while loading data");
            }
        }

        async Task OnFacilityTypeSelectionChanged(object sender, EventArgs e)
        {
            // -1 means no type was resolved. Only a positive id triggers a load, so if the picker
            // has no selection and SelectedFacilityTypeId is 0, nothing is loaded.
            int facilityTypeId = -1;
            if (FacilityTypePicker != null && FacilityTypePicker.SelectedIndex >= 0 && BedPollVm != null && BedPollVm.FacilityTypeDictionary != null && BedPollVm.FacilityTypeDictionary.Any())
            {
                // The picker's display text is the dictionary key. If that text is not a key, the
                // lookup throws KeyNotFoundException, which reaches the caller's try only on the
                // direct-await path.
                facilityTypeId =
                    BedPollVm.FacilityTypeDictionary[
                        FacilityTypePicker.Items[FacilityTypePicker.SelectedIndex]];
            }
            else if (BedPollVm != null && BedPollVm.SelectedFacilityTypeId >= 0)
            {
                facilityTypeId = BedPollVm.SelectedFacilityTypeId;
            }
            if (facilityTypeId > 0)
            {
                // A hospital type loads sub forms, and any other positive type loads the regions
                // for that type.
                if (facilityTypeId == Constants.FacilityTypeIdHospital)
                {
                    await BedPollVm.NewGetSubFormsAsync().ConfigureAwait(false);
                }
                else
                {
                    await BedPollVm.NewGetRegionsAsync(facilityTypeId).ConfigureAwait(false);
                }
                 
            }
        }

        /// <summary>
        /// Follows the same marshal-and-toast pattern as the facility type handler and serves both
        /// region pickers.
        /// </summary>
        public async void RegionPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (ThreadHelper.IsOnMainThread)
                {
                    await OnRegionSelectionChanged(sender, e).ConfigureAwait(false);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await OnRegionSelectionChanged(sender, e).ConfigureAwait(false);
                    });
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("An exception occured while loading data");
            }
        }


        private async Task OnRegionSelectionChanged(object sender, EventArgs e)
        {
            // Both ids default to 0, and unlike the facility path there is no positivity check, so
            // a census load is requested even when neither id resolves.
            int facTypeID = 0;
            int regionID = 0;
            if (FacilityTypePicker != null && FacilityTypePicker.SelectedIndex >= 0 && BedPollVm != null && BedPollVm.FacilityTypeDictionary != null && BedPollVm.FacilityTypeDictionary.Any())
            {
                facTypeID =
                    BedPollVm.FacilityTypeDictionary[
                        FacilityTypePicker.Items[FacilityTypePicker.SelectedIndex]];
            }
            else if (BedPollVm != null && BedPollVm.SelectedFacilityTypeId >= 0)
            {
                facTypeID = BedPollVm.SelectedFacilityTypeId;
            }

            // Hidden resource picker means the non-hospital region picker is read, and a shown one
            // means the hospital picker is read. If neither flag is true, regionID stays 0.
            if (BedPollVm.HideResourceTypePicker)
            {
                if (RegionPickerForNH != null && RegionPickerForNH.SelectedIndex >= 0 && BedPollVm != null && BedPollVm.RegionsDictionary != null && BedPollVm.RegionsDictionary.Any())
                {
                    regionID =
                        BedPollVm.RegionsDictionary[
                            RegionPickerForNH.Items[RegionPickerForNH.SelectedIndex]];
                }
                else if (BedPollVm != null && BedPollVm.SelectedRegionId >= 0)
                {
                    regionID = BedPollVm.SelectedRegionId;
                }
            }
            else if(BedPollVm.ShowResourceTypePicker)
            {
                if (RegionPickerForHosp != null && RegionPickerForHosp.SelectedIndex >= 0 && BedPollVm != null && BedPollVm.RegionsDictionary != null && BedPollVm.RegionsDictionary.Any())
                {
                    regionID = BedPollVm.RegionsDictionary[
                            RegionPickerForHosp.Items[RegionPickerForHosp.SelectedIndex]];
                }
                else if (BedPollVm != null && BedPollVm.SelectedRegionId >= 0)
                {
                    regionID = BedPollVm.SelectedRegionId;
                }
            }
            
            
            // Type resolution is repeated here instead of reusing the facility handler's result,
            // so a region change always reads the current facility picker state.
            await LoadCensusDataAsync(facTypeID, regionID).ConfigureAwait(false);

        }

        async Task LoadCensusDataAsync(int facTypeId, int regionId)
        {

            
            // Only an exact match with the hospital constant takes the hospital path; any other
            // value, including 0, goes to the non-hospital load. Both calls take the region id
            // first.
            if (facTypeId == Constants.FacilityTypeIdHospital)
            {
                await BedPollVm.NewGetCensusDataForHospitalsAsync(regionId, facTypeId).ConfigureAwait(false);

            }
            else
            {
                await BedPollVm.NewGetCensusDataForNonHospitalsAsync(regionId, facTypeId).ConfigureAwait(false);

            }
        }


        /// <summary>
        /// Only calls the base; message subscriptions are not tied to appearing or disappearing.
        /// </summary>
        protected override void OnAppearing()
        {

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            
            base.OnDisappearing();
        }

        /// <summary>
        /// The IsBusy check stops a second tap from pushing another page while a push is in
        /// progress. Busy is cleared once PushAsync completes, not when the pushed page closes. The
        /// row's data source, which is null if the cell's context is not that type, is passed on
        /// together with the view model's selected region and type ids.
        /// </summary>
        async void DashboardViewCell_OnOnEditClicked(object sender, EventArgs e)
        {
            if (!BedPollVm.IsBusy)
            {
                BedPollVm.IsBusy = true;
                BedPollVm.ActivityDescription = "Loading...";

                var dashCell = (BedPollDashBoardViewCell)sender;
                var item = dashCell?.BindingContext as AccordionBedPollCensusDataSource;
                await Navigation.PushAsync(new NewBedPollCensusAccordion(item, BedPollVm.SelectedRegionId, BedPollVm.SelectedFacilityTypeId));
                BedPollVm.IsBusy = false;
                BedPollVm.ActivityDescription = null;
            }
        }

        /// <summary>
        /// Navigation has to run on the main thread, so the work is queued there when the tap
        /// arrives on another thread.
        /// </summary>
        void OnUpdateiconTap(object sender, EventArgs e)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                HandleOnUpdateiconTap(sender, e);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { HandleOnUpdateiconTap(sender, e); });
            }
        }

        /// <summary>
        /// The tapped Image's parent Grid carries a NonHospitalsDisplayModel. Its census record is
        /// matched on both Id and FacilityName, and FirstOrDefault gives null when nothing matches,
        /// which is passed to the detail page as it is. PushAsync is not awaited.
        /// </summary>
        private void HandleOnUpdateiconTap(object sender, EventArgs e)
        {
            if (sender != null)
            {
                var icon = (Image)sender;
                if (icon != null)
                {
                    var grid = icon.Parent as Grid;
                    var item = grid?.BindingContext as NonHospitalsDisplayModel;
                    if (item != null)
                    {
                        var model =
                            BedPollVm.CensusDataForFacility.FirstOrDefault(
                                x => x.Id == item.Id && x.FacilityName == item.FacilityName);
                        Navigation.PushAsync(new BedPollNonHospitalDetailPage(model));
                    }
                }
            }

        }

        /// <summary>
        /// Works as an accordion that keeps at most one row expanded. The grid layout must put the
        /// collapsed view at child index 4 and the expanded view at index 5, and the grid's
        /// grandparent must be the ViewCell.
        /// </summary>
        void OnDetailiconTap(object sender, EventArgs e)
        {
            if (!BedPollVm.IsBusy)
            {
                var icon = (Image)sender;
                var grid = icon.Parent as Grid;
                var item = grid?.BindingContext as NonHospitalsDisplayModel;
                var cell = grid.Parent.Parent as ViewCell;
                if (item != null)
                {
                    var expandedView = grid.Children[5];
                    var collapsedView = grid.Children[4];
                    if (item.IsTap == false)
                    {
                        // For other expanded rows, only the IsTap flag and icon source are reset
                        // here.
                        foreach (var other in BedPollVm.NonHospitalsDisplayModelList)
                        {
                            if (other.IsTap)
                            {
                                other.IsTap = false;
                                other.source = "expand_n.png";
                            }
                        }
                        expandedView.IsVisible = true;
                        item.source = "expand_f.png";
                        collapsedView.IsVisible = false;
                        item.IsTap = true;
                        // ForceUpdateSize makes the ListView remeasure the row after the
                        // visibility change, and ScrollTo then brings the expanded row to the top.
                        cell.ForceUpdateSize();
                        NonHospitalListView.ScrollTo(item, ScrollToPosition.Start, true);
                    }
                    else
                    {
                        expandedView.IsVisible = false;
                        item.source = "expand_n.png";
                        collapsedView.IsVisible = true;
                        item.IsTap = false;
                        cell.ForceUpdateSize();
                    }
                }
            }



        }

        /// <summary>
        /// Any edit message from the hospital accordion page reloads the census data with the view
        /// model's current ids; the message payload is ignored.
        /// </summary>
        private void SubscribeToHospitalEdit()
        {
            MessagingCenter.Subscribe<NewBedPollCensusAccordion, AccordionBedPollCensusDataSource>(this, "BedPollHospitalCensusEdit", async (sender, info) =>
            {
                if (BedPollVm != null)
                {
                    await LoadCensusDataAsync(BedPollVm.SelectedFacilityTypeId, BedPollVm.SelectedRegionId).ConfigureAwait(false);
                }
            });
        }

        private void UnSubscribeFromHospitalEdit()
        {
            MessagingCenter.Unsubscribe<NewBedPollCensusAccordion, AccordionBedPollCensusDataSource>(this, "BedPollHospitalCensusEdit");
        }


        /// <summary>
        /// Subscribes to two messages, an edit from the detail page and a close notification, and
        /// both reload the census data in the same way as the hospital edit.
        /// </summary>
        private void SubscribeToNonHospitalEdit()
        {
            MessagingCenter.Subscribe<BedPollNonHospitalDetailPage, object>(this, "BedPollNonHospitalCensusEdit", async (sender, info) =>
            {
                if (BedPollVm != null)
                {
                    await LoadCensusDataAsync(BedPollVm.SelectedFacilityTypeId, BedPollVm.SelectedRegionId).ConfigureAwait(false);
                }
            });

            MessagingCenter.Subscribe<NonHospitalCensusClosed>(this, "BedPollNonHospitalCensusClosed", async (sender) =>
            {
                if (BedPollVm != null)
                {
                    await LoadCensusDataAsync(BedPollVm.SelectedFacilityTypeId, BedPollVm.SelectedRegionId).ConfigureAwait(false);
                }
            });
        }

        private void UnSubscribeFromNonHospitalEdit()
        {
            MessagingCenter.Unsubscribe<BedPollNonHospitalDetailPage, object>(this, "BedPollNonHospitalCensusEdit");
            MessagingCenter.Unsubscribe<NonHospitalCensusClosed>(this, "BedPollNonHospitalCensusClosed");
        }


        /// <summary>
        /// Clearing the selection removes the row highlight and lets the same row raise
        /// ItemSelected again. The null assignment raises the event once more, and that call only
        /// sets null again.
        /// </summary>
        private void HospitalListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }


        /// <summary>
        /// Removes all three message subscriptions made in the constructor; until it runs, the page
        /// keeps reloading on edit messages.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            UnSubscribeFromNonHospitalEdit();
            UnSubscribeFromHospitalEdit();
        }


    }
}
