/*
 * Shows one facility's bed census as an accordion of state bed types, lets the user edit capacity
 * and census per bed type, checks each entry, and saves everything in one request. The constructor
 * runs SetInitLoad on the main thread. SetInitLoad fetches census lists into the dashboard item,
 * then fills StateBedTypeData (the header list) and StatebedTypeData (the model collection whose
 * rows it watches). Tapping a header builds that section's entry grid once, and each entry writes
 * checked values straight into the shared CensusData rows. OnSaveClick posts those rows, then
 * leaves the page, shows a toast or offers a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using static ResourceManagement.Constants;
using ResourceManagement.Models;
using System.Security.Cryptography.X509Certificates;
using ResourceManagement.Behaviors;
using ResourceManagement.Renderers;
using Acr.UserDialogs;
using ResourceManagement.Extensions;
using Xamarin.Forms.Internals;
using System.Net.Http.Headers;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ResourceManagement.Views
{
    public partial class NewBedPollCensusAccordion : ContentPage, INotifyPropertyChanged, IPageHook
    {
        /// <summary>
        /// Backing fields for the four bound properties below. Assign through the properties so
        /// that PropertyChanged is raised.
        /// </summary>
        private bool _isBusy;
        private string _activityDescription;
        private bool _HasError;
        private string _ErrorMessage;

        /// <summary>
        /// This class's own busy flag, raised under the name "IsBusy". Only OnSaveClick_old and
        /// GetCensusData_old set it. The current load and save show a masked UserDialogs loading
        /// overlay instead.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Status text paired with IsBusy. The busy paths set it to "Processing ..." or
        /// "Loading...", and a save through OnSaveClick_old clears it to null when it finishes.
        /// </summary>
        public string ActivityDescription
        {
            get
            {
                return _activityDescription;
            }
            set
            {
                _activityDescription = value;
                OnPropertyChanged("ActivityDescription");
            }
        }


        /// <summary>
        /// Page-level error flag, exposed to XAML because SetInitLoad makes the page its own
        /// BindingContext. CensusData_PropertyChanged recomputes it from every row, and each save
        /// method overwrites it with its own outcome, so whichever runs last decides what is shown.
        /// </summary>
        public bool HasError
        {
            get
            {
                return _HasError;
            }
            set
            {
                _HasError = value;
                OnPropertyChanged("HasError");
            }
        }

        /// <summary>
        /// Text that goes with HasError. Inside PopulateAccordoinContent a local Label is also
        /// named ErrorMessage and hides this property there, so code in that method never writes
        /// this value.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Raised by OnPropertyChanged for the properties above. Because the class lists
        /// INotifyPropertyChanged again, the interface's event maps to this declaration, so
        /// subscribers that use the interface receive these notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Facility item whose census is shown and saved. NewPopulateCensusData assigns it after
        /// each fetch. Every save builds its payload from it, cancel and save send it through
        /// MessagingCenter, and a reload passes it back into SetInitLoad. Its CensusData rows are
        /// the same objects the entry grids edit.
        /// </summary>
        public AccordionBedPollCensusDataSource DashBoardSelecteditem;

        /// <summary>
        /// Region and facility type of the last load. They are kept so that a reload after a failed
        /// save repeats the same fetch, and FacilityTypeId also goes into each saved BedPollData.
        /// </summary>
        public int RegionViewId;
        public int FacilityTypeId;
        public string Regionname;
        /// <summary>
        /// Model collection of state bed types. NewPopulateCensusData points it at the dashboard
        /// item's own collection rather than a copy. It differs from the next field only in the
        /// case of one letter: this one drives the row error subscriptions, and the next one drives
        /// the list.
        /// </summary>
        public ObservableCollection<StateBedTypesAndAvailableBedSum> StatebedTypeData = new ObservableCollection<StateBedTypesAndAvailableBedSum>();
        /// <summary>
        /// Header rows bound to ListViewAccordion, one per state bed type, matched to the models by
        /// PrimaryText equal to StateBedTypeName. It stays null until a load builds it, and each
        /// load replaces it.
        /// </summary>
        public TrulyObservableCollection<AccordionDataSource> StateBedTypeData;
        public int Availabedssum;

        private List<CensusData> _censusdatalist = new List<CensusData>();
        /// <summary>
        /// Row behind the last capacity entry that raised Completed. It is null when that entry's
        /// BindingContext is not a CensusData.
        /// </summary>
        public CensusData Selectedentry;

        /// <summary>
        /// Header from the last tap, set even when the tap carried no AccordionDataSource.
        /// PopulateAccordoinContent and the focus, unfocus and completion handlers read it, so a
        /// tap must set it before they run.
        /// </summary>
        public AccordionDataSource SelectedAccordionItem { get; set; }

        /// <summary>
        /// Holds the available-beds label of the row that PopulateAccordoinContent built most
        /// recently. Each new row replaces it.
        /// </summary>
        public Label AvailableBedsDisplay;

        /// <summary>
        /// Grid that PopulateAccordoinContent built most recently. The finished grid is also stored
        /// as the tapped header's Content.
        /// </summary>
        public Grid InputFieldGrid;

        /// <summary>
        /// Next free grid row while a section is being built. It is reset to 0 for each new grid
        /// and advances by one per grid row added.
        /// </summary>
        public int RowNumber;

        /// <summary>
        /// Constructor with no facility. StateBedTypeData has not been assigned yet, so the list
        /// starts with no items and no load is started.
        /// </summary>
        public NewBedPollCensusAccordion()
        {
            InitializeComponent();

            // Set the content
            ListViewAccordion.ItemsSource = StateBedTypeData;
        }

        /// <summary>
        /// Main constructor. InitializeComponent must run first because SetInitLoad writes to
        /// facilitylabel and ListViewAccordion. SetInitLoad touches UI state, so it runs directly
        /// on the main thread or is queued there. When it is queued, the constructor returns before
        /// loading begins.
        /// </summary>
        public NewBedPollCensusAccordion(
          AccordionBedPollCensusDataSource selecteditem,
          int regionViewId, int facilityTypeId)
        {
            InitializeComponent();

            if (ThreadHelper.IsOnMainThread)
            {
                SetInitLoad(selecteditem, regionViewId, facilityTypeId);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetInitLoad(selecteditem, regionViewId, facilityTypeId);
                });
            }

        }

        /// <summary>
        /// Recomputes the page error from all watched rows whenever any property of any row
        /// changes, not only HasError. Example: with three state bed types where one row of the
        /// second has HasError true, the page gets HasError true and the numeric-values message.
        /// Once no row reports an error, both are cleared. A null StatebedTypeData counts as no
        /// error.
        /// </summary>
        private void CensusData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HasError = StatebedTypeData != null && StatebedTypeData.Any(t => t.CensusData != null && t.CensusData.Any(tt => tt.HasError)) ? true : false;
            ErrorMessage = HasError ? "Enter valid numeric values to proceed." : null;
        }

        /// <summary>
        /// Only calls the base page. The row handlers stay attached here and are detached by
        /// UnsubscribeFromMessages.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Attaches CensusData_PropertyChanged to every row reachable through StatebedTypeData,
        /// skipping null or empty collections. It must run after StatebedTypeData and the fetched
        /// CensusData lists are in place, because rows swapped in later are not watched.
        /// </summary>
        private void SubscribeToCensusDataChanges()
        {
            if (StatebedTypeData != null && StatebedTypeData.Any())
            {
                foreach (var item in StatebedTypeData)
                {
                    if (item.CensusData != null && item.CensusData.Any())
                    {
                        foreach (var subItem in item.CensusData)
                        {
                            subItem.PropertyChanged += CensusData_PropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handler from the rows reachable now. A row that has left StatebedTypeData
        /// or its CensusData list since it was subscribed keeps its handler.
        /// </summary>
        private void UnsubscribeFromCensusDataChanges()
        {
            if (StatebedTypeData != null && StatebedTypeData.Any())
            {
                foreach (var item in StatebedTypeData)
                {
                    if (item.CensusData != null && item.CensusData.Any())
                    {
                        foreach (var subItem in item.CensusData)
                        {
                            subItem.PropertyChanged -= CensusData_PropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name. With no argument, the compiler supplies the
        /// calling member's name. The setters above pass literal strings, so renaming a property
        /// means changing its string as well.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Save variant that posts one request per state bed type through UpdateCensus_old. The
        /// IsBusy check ignores a tap while this handler still marks the page busy. The first block
        /// marks the page busy, disables it and recolours the tapped control, which must be a
        /// Button.
        /// </summary>
        public async void OnSaveClick_old(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = true;
                    ActivityDescription = "Processing ...";
                    IsEnabled = !IsBusy;

                    Button button = (Button)sender;
                    button.BackgroundColor = Color.FromHex("#1b9e9e");
                    button.TextColor = Color.White;
                });

                // The returned flag alone decides whether the page is left. Error text has already
                // been placed in HasError and ErrorMessage.
                var saved = await UpdateCensus_old();

                // On success the page pops first and then sends "BedPollCensusEdit" with the
                // dashboard item. Busy state and the disabled page are restored whether or not the
                // save succeeded.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (saved)
                    {
                        await Navigation.PopAsync();

                        MessagingCenter.Send<NewBedPollCensusAccordion, AccordionBedPollCensusDataSource>(this, "BedPollCensusEdit", DashBoardSelecteditem);
                    }

                    IsBusy = false;
                    ActivityDescription = null;
                    IsEnabled = !IsBusy;
                });
            }

        }

        /// <summary>
        /// Cancel variant with the same steps as HandleOnCancelClick: recolour the Button, pop the
        /// page, then send "BedPollCensusEdit" with the dashboard item.
        /// </summary>
        public void OnCancelClick_old(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            button.BackgroundColor = Color.FromHex("#1b9e9e");
            button.TextColor = Color.White;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // After PopAsync with ConfigureAwait(false), the Send that follows may run on a
                // background thread.
                await Navigation.PopAsync().ConfigureAwait(false);

                MessagingCenter.Send<NewBedPollCensusAccordion, AccordionBedPollCensusDataSource>(this, "BedPollCensusEdit", DashBoardSelecteditem);
            });
        }

        /// <summary>
        /// Builds the header rows from DashBoardSelecteditem in its own order, unsorted, so that
        /// field must already be set. The selectedItem argument only goes to the fetch. The headers
        /// are not assigned to ListViewAccordion here.
        /// </summary>
        public async void GetCensusData_old(
    AccordionBedPollCensusDataSource selectedItem,
    int regionId, int facilityTypeId)
        {
            IsBusy = true;
            ActivityDescription = "Loading...";
            StateBedTypeData = new TrulyObservableCollection<AccordionDataSource>();
            foreach (var item in DashBoardSelecteditem.StateBedTypesAndAvailableBedSum)
            {
                StateBedTypeData.Add(new AccordionDataSource
                {
                    PrimaryText = item.StateBedTypeName,
                    IsSelected = false,
                    ImageVisible = false,
                    ContentType = AccordionContentType.InputField,
                    PrimaryTextColor = Color.Teal,
                    SecondaryAccordionTextColor = Color.FromHex(item.Color)
                }
                );
            }
            // Fills selectedItem's census lists. IsBusy is cleared afterwards whatever the fetch
            // did.
            await GetBedPollDataForSelectedFacility_old(selectedItem, regionId, facilityTypeId);

            IsBusy = false;
        }

        /// <summary>
        /// Posts the region, facility and facility type ids as strings to
        /// GetBedPollCensusResourceUrl, using a new HttpClient and a bearer token from App.Token.
        /// On a success status, each returned CensusData list replaces the list on the entry with
        /// the same BedTypeStateId. Any other status leaves everything unchanged and reports
        /// nothing.
        /// </summary>
        private async Task GetBedPollDataForSelectedFacility_old(
            AccordionBedPollCensusDataSource selectedItem,
            int region, int facilityType)
        {
            var bedPollCensusData = new ObservableCollection<CensusDataList>();

            var requestObj = new CensusRequestObject
            {
                ClientTag = Constants.ClientTag,
                RequestId = Guid.NewGuid().ToString(),
                Data = new RequestObjectData
                {
                    RegionId = region.ToString(),
                    FacilityId = selectedItem.PrimaryTextId.ToString(),
                    FacilityTypeId = facilityType.ToString(),
                },


            };
            var strContent = new StringContent(JsonConvert.SerializeObject(requestObj));
            strContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
            var serviceUrl = Constants.ServiceBaseUrl + Constants.GetBedPollCensusResourceUrl;
            var response = await httpClient.PostAsync(serviceUrl, strContent).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var res = JsonConvert.DeserializeObject<CensusResponseObject>(content);

                foreach (var item in res.Data)
                {
                    foreach (var subItem in item.StateBedTypeData)
                    {
                        selectedItem.StateBedTypesAndAvailableBedSum.FirstOrDefault(t => t.BedTypeStateId == subItem.BedTypeStateId).CensusData = subItem.CensusData;

                    }
                }
            }
        }
        /// <summary>
        /// Maps a state bed type's summed census over summed capacity to a traffic-light colour.
        /// CensusData must not be null, because Sum is called on it directly.
        /// </summary>
        public Color PopulateAccordionSecondaryTextColor(StateBedTypesAndAvailableBedSum stateBedTypeitem)
        {
            // Calculate the capacity and census sums
            int capacitySum = stateBedTypeitem.CensusData.Sum(totalcapacity => totalcapacity.Capacity);
            int censusSum = stateBedTypeitem.CensusData.Sum(totalcensus => totalcensus.Census);


            // Integer division truncates the ratio. Census 17 of capacity 20 gives 85, which is
            // yellow. 169 of 200 gives 84, which is green. 199 of 200 gives 99, which is red.
            // Zero capacity gives 0 and so green.
            int percentage = capacitySum == 0 ? 0 : censusSum * 100 / capacitySum;

            // Determine the color based on the calculated percentage
            if (percentage < 85)
            {
                return Color.Green;
            }
            else if (percentage < 99)
            {
                return Color.Yellow;
            }
            else if (percentage >= 99)
            {

                return Color.Red;
            }
            else
            {
                return Color.Default;
            }
        }

        /// <summary>
        /// Tap handler for the accordion. It toggles the tapped header. When the header opens, its
        /// grid is built on first use, other open headers are closed so at most one stays open, and
        /// the list scrolls to it. Closing a header only clears IsSelected and keeps its built
        /// Content for the next opening.
        /// </summary>
        public void ListViewAccordion_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selectedItem = e.Item as AccordionDataSource;
            // Must be set before PopulateAccordoinContent runs, because that method finds the
            // model through SelectedAccordionItem rather than through its argument.
            SelectedAccordionItem = selectedItem;
            if (selectedItem != null)
            {
                // Toggle the IsSelected property
                selectedItem.IsSelected = !selectedItem.IsSelected;

                if (selectedItem.IsSelected)
                {
                    PopulateAccordoinContent(selectedItem);

                    // Looks the header up again by PrimaryText and copies its state. With distinct
                    // names this is the tapped object itself. ItemsSource is then set to the same
                    // collection again.
                    StateBedTypeData.FirstOrDefault(x => x.PrimaryText == selectedItem.PrimaryText).IsSelected = selectedItem.IsSelected;
                    ListViewAccordion.ItemsSource = StateBedTypeData;

                    // Closes every other open header. Example: with "A" open, tapping "B" opens B,
                    // builds its grid if needed, and then flips A's IsSelected to false.
                    if (StateBedTypeData != null && StateBedTypeData.Count() > 0 && StateBedTypeData.Any(t => t.IsSelected && t.PrimaryText != selectedItem.PrimaryText))
                    {
                        foreach (var eachItem in StateBedTypeData.Where(t => t.IsSelected && t.PrimaryText != selectedItem.PrimaryText))
                        {
                            eachItem.IsSelected = !eachItem.IsSelected;
                        }

                    }
                    ListViewAccordion.ScrollTo(selectedItem, ScrollToPosition.MakeVisible, true);
                }
            }
        }

        /// <summary>
        /// Save variant that builds one BedPollData per state bed type from rows without HasError
        /// and posts each one separately to SaveCensusDataResourceUrl. hasErrors is never reset
        /// inside the loop, so after the first row with an error no further state bed type is added
        /// and nothing is posted.
        /// </summary>
        public async Task<bool> UpdateCensus_old()
        {
            var saved = false;
            var hasErrors = false;
            if (DashBoardSelecteditem != null
                && DashBoardSelecteditem.StateBedTypesAndAvailableBedSum != null
                && DashBoardSelecteditem.StateBedTypesAndAvailableBedSum.Any())
            {
                List<BedPollData> data = new List<BedPollData>();
                foreach (var item in DashBoardSelecteditem.StateBedTypesAndAvailableBedSum)
                {
                    if (item != null && item.CensusData != null && item.CensusData.Any())
                    {
                        List<BedPollCensusData> bedpoolData = new List<BedPollCensusData>();

                        foreach (var subItem in item.CensusData)
                        {
                            if (!subItem.HasError)
                            {
                                // The edited CapacityModified, CensusModified and
                                // AvailableBedsModified are sent as Capacity, Census and
                                // AvailableBeds. The row's Id, Version and audit fields are copied
                                // unchanged.
                                var newItem = new BedPollCensusData
                                {

                                    FacilityId = DashBoardSelecteditem.PrimaryTextId,
                                    BedTypeId = subItem.BedTypeId,
                                    Capacity = subItem.CapacityModified,
                                    Census = subItem.CensusModified,
                                    Available24 = subItem.Available24,
                                    Available72 = subItem.Available72,
                                    BedTypeName = subItem.BedTypeName,
                                    BedTypeStateId = item.BedTypeStateId,
                                    StateBedTypeName = item.StateBedTypeName,
                                    FacilityName = DashBoardSelecteditem.FacilityName,
                                    BedTypeDisplayOrder = subItem.BedTypeDisplayOrder,
                                    StateBedTypeDisplayOrder = item.StateBedTypeDisplayOrder,
                                    AvailableCapacity = subItem.AvailableCapacity,
                                    AvailableCensus = subItem.AvailableCensus,
                                    AvailableBeds = subItem.AvailableBedsModified,
                                    Id = subItem.Id,
                                    CreatedBy = subItem.CreatedBy,
                                    CreatedOn = subItem.CreatedOn,
                                    UpdatedBy = subItem.UpdatedBy,
                                    UpdatedOn = subItem.UpdatedOn,
                                    Version = subItem.Version,
                                    Deleted = subItem.Deleted,
                                    UpdatedByUserName = "",
                                    UpdatedOnValue = subItem.UpdatedOnValue
                                };

                                bedpoolData.Add(newItem);
                            }
                            else
                            {
                                hasErrors = true;
                            }
                        }

                        if (!hasErrors)
                        {
                            // Facility-level values come from DashBoardSelecteditem and repeat in
                            // every BedPollData. FacilityTypeId comes from this page.
                            var bedpoolCensusData = new BedPollData
                            {
                                FacilityId = DashBoardSelecteditem.PrimaryTextId,
                                FacilityTypeId = FacilityTypeId,
                                LastUpdatedValue = DashBoardSelecteditem.LastUpdatedOn.ToString(),
                                CensusData = bedpoolData,
                                LicenseBeds = DashBoardSelecteditem.LicenseBeds,
                                WillingToHost = DashBoardSelecteditem.WillingToHost,
                                StaffCount = DashBoardSelecteditem.StaffCount,
                                FacilityMetadataId = DashBoardSelecteditem.FacilityMetadataId,
                                FacilityMetadataVersion = DashBoardSelecteditem.FacilityMetadataVersion,
                                FacilityCommentId = DashBoardSelecteditem.FacilityCommentId,
                                FacilityComment = "Updated from ESF8 mobile app",
                                FacilityCommentVersion = DashBoardSelecteditem.FacilityCommentVersion,
                                IsNewRow = DashBoardSelecteditem.IsNewRow
                            };
                            data.Add(bedpoolCensusData);
                        }
                    }
                    else
                    {
                        HasError = true;
                        ErrorMessage = "Enter valid numeric values to proceed";
                    }
                }

                if (!hasErrors)
                {
                    HasError = false;
                    ErrorMessage = null;
                    if (data != null && data.Any())
                    {
                        foreach (var item in data)
                        {

                            // Each BedPollData gets its own request with a fresh RequestId and its
                            // own HttpClient.
                            var requestObj = new BedPollReqObject
                            {
                                ClientTag = Constants.ClientTag,
                                RequestId = Guid.NewGuid().ToString(),
                                SessionToken = new List<object>(),
                                Data = item
                            };
                            var strContent = new StringContent(JsonConvert.SerializeObject(requestObj));
                            strContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                            HttpClient httpClient = new HttpClient();
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
                            var serviceUrl = Constants.ServiceBaseUrl + Constants.SaveCensusDataResourceUrl;
                            // Awaited without ConfigureAwait(false), so the HasError and
                            // ErrorMessage writes below continue on the context that called the
                            // method.
                            var response = await httpClient.PostAsync(serviceUrl, strContent);

                            if (response.IsSuccessStatusCode)
                            {
                                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                                var res = JsonConvert.DeserializeObject<BedPollResponseObject>(content);
                                // Only an exact "Success" acknowledgement counts as saved. saved
                                // is never set back to false, so one acknowledged post makes the
                                // method return true even if a later post fails.
                                if (res.AcknowledgeType == "Success")
                                {
                                    saved = true;
                                    HasError = false;
                                    ErrorMessage = null;
                                }
                                else
                                {
                                    HasError = true;
                                    ErrorMessage = "Unable to save data. Please try again.";
                                }
                                  
                            }
                            else
                            {
                                HasError = true;
                                ErrorMessage = "An error occured while saving data. Please try again.";
                            }

                        }
                    }
                }
                else
                {
                    HasError = true;
                    ErrorMessage = "Enter valid numeric values to proceed";
                }
            }

            return saved;
        }

        /// <summary>
        /// Saves only the section named by SelectedAccordionItem, found by StateBedTypeName equal
        /// to its PrimaryText. If any row in that section has HasError, nothing is posted and the
        /// numeric-values message is set. With no selection, no matching entry or no rows, it
        /// returns false and leaves the page error as it was.
        /// </summary>
        public async Task<bool> UpdateCensus2()
        {
            var saved = false;

            if (SelectedAccordionItem != null)
            {
                var newItem = DashBoardSelecteditem.StateBedTypesAndAvailableBedSum.FirstOrDefault(x => x.StateBedTypeName == SelectedAccordionItem.PrimaryText);

                if (newItem != null && newItem.CensusData != null && newItem.CensusData.Any())
                {
                    var hasErrors = newItem.CensusData.Any(t => t.HasError) ? true : false;

                    if (!hasErrors)
                    {
                        List<BedPollCensusData> bedpoolData = new List<BedPollCensusData>();

                        foreach (var subItem in newItem.CensusData.Where(t => !t.HasError))
                        {
                            if (!subItem.HasError)
                            {
                                var bedpollcensusItem = new BedPollCensusData
                                {
                                    FacilityId = DashBoardSelecteditem.PrimaryTextId,
                                    BedTypeId = subItem.BedTypeId,
                                    Capacity = subItem.CapacityModified,
                                    Census = subItem.CensusModified,
                                    Available24 = subItem.Available24,
                                    Available72 = subItem.Available72,
                                    BedTypeName = subItem.BedTypeName,
                                    BedTypeStateId = newItem.BedTypeStateId,
                                    StateBedTypeName = newItem.StateBedTypeName,
                                    FacilityName = DashBoardSelecteditem.FacilityName,
                                    BedTypeDisplayOrder = subItem.BedTypeDisplayOrder,
                                    StateBedTypeDisplayOrder = newItem.StateBedTypeDisplayOrder,
                                    AvailableCapacity = subItem.AvailableCapacity,
                                    AvailableCensus = subItem.AvailableCensus,
                                    AvailableBeds = subItem.AvailableBedsModified,
                                    Id = subItem.Id,
                                    CreatedBy = subItem.CreatedBy,
                                    CreatedOn = subItem.CreatedOn,
                                    UpdatedBy = subItem.UpdatedBy,
                                    UpdatedOn = subItem.UpdatedOn,
                                    Version = subItem.Version,
                                    Deleted = subItem.Deleted,
                                    UpdatedByUserName = "",
                                    UpdatedOnValue = subItem.UpdatedOnValue
                                };

                                bedpoolData.Add(bedpollcensusItem);
                            }
                        }
                        var bedpoolCensusData = new BedPollData
                        {
                            FacilityId = DashBoardSelecteditem.PrimaryTextId,
                            FacilityTypeId = FacilityTypeId,
                            LastUpdatedValue = DashBoardSelecteditem.LastUpdatedOn.ToString(),
                            CensusData = bedpoolData,
                            LicenseBeds = DashBoardSelecteditem.LicenseBeds,
                            WillingToHost = DashBoardSelecteditem.WillingToHost,
                            StaffCount = DashBoardSelecteditem.StaffCount,
                            FacilityMetadataId = DashBoardSelecteditem.FacilityMetadataId,
                            FacilityMetadataVersion = DashBoardSelecteditem.FacilityMetadataVersion,
                            FacilityCommentId = DashBoardSelecteditem.FacilityCommentId,
                            FacilityComment = "Updated from ESF8 mobile app",
                            FacilityCommentVersion = DashBoardSelecteditem.FacilityCommentVersion,
                            IsNewRow = DashBoardSelecteditem.IsNewRow
                        };

                        // One request carries that section's single BedPollData, with a new
                        // RequestId.
                        var requestObj = new BedPollReqObject
                        {
                            ClientTag = Constants.ClientTag,
                            RequestId = Guid.NewGuid().ToString(),
                            SessionToken = new List<object>(),
                            Data = bedpoolCensusData
                        };
                        var strContent = new StringContent(JsonConvert.SerializeObject(requestObj));
                        strContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                        HttpClient httpClient = new HttpClient();
                        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
                        var serviceUrl = Constants.ServiceBaseUrl + Constants.SaveCensusDataResourceUrl;
                        var response = await httpClient.PostAsync(serviceUrl, strContent).ConfigureAwait(false);

                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            var res = JsonConvert.DeserializeObject<BedPollResponseObject>(content);
                            // Same rule as the other saves: only an exact "Success"
                            // acknowledgement sets saved. A non-success status sets the generic
                            // save message.
                            if (res.AcknowledgeType == "Success")
                            {
                                saved = true;
                              
                                    HasError = false;
                                    ErrorMessage = null;
                            }
                            else
                            {
                                HasError = true;
                                ErrorMessage = "Unable to save data. Please try again.";
                            }

                        }
                        else
                        {
                            HasError = true;
                            ErrorMessage = "An error occured while saving data. Please try again.";
                        }
                    }
                    else
                    {
                        HasError = true;
                        ErrorMessage = "Enter valid numeric values to proceed";
                    }
                }
            }

            return saved;
        }

        /// <summary>
        /// Posts every row without HasError from every state bed type as one BedPollData, and
        /// reports the outcome with DisplayAlert instead of the page error. Rows with errors are
        /// left out rather than blocking the post, and a non-success status shows nothing.
        /// DashBoardSelecteditem and each CensusData list are iterated directly, so none may be
        /// null.
        /// </summary>
        public async void UpdateCensus1()
        {
            List<BedPollCensusData> data = new List<BedPollCensusData>();
            foreach (var item in DashBoardSelecteditem.StateBedTypesAndAvailableBedSum)
            {
                foreach (var subItem in item.CensusData)
                {
                    if (!subItem.HasError)
                    {
                        var newItem = new BedPollCensusData
                        {
                            FacilityId = DashBoardSelecteditem.PrimaryTextId,
                            BedTypeId = subItem.BedTypeId,
                            Capacity = subItem.CapacityModified,
                            Census = subItem.CensusModified,
                            Available24 = subItem.Available24,
                            Available72 = subItem.Available72,
                            BedTypeName = subItem.BedTypeName,
                            BedTypeStateId = item.BedTypeStateId,
                            StateBedTypeName = item.StateBedTypeName,
                            FacilityName = DashBoardSelecteditem.FacilityName,
                            BedTypeDisplayOrder = subItem.BedTypeDisplayOrder,
                            StateBedTypeDisplayOrder = item.StateBedTypeDisplayOrder,
                            AvailableCapacity = subItem.AvailableCapacity,
                            AvailableCensus = subItem.AvailableCensus,
                            AvailableBeds = subItem.AvailableBedsModified,
                            Id = subItem.Id,
                            CreatedBy = subItem.CreatedBy,
                            CreatedOn = subItem.CreatedOn,
                            UpdatedBy = subItem.UpdatedBy,
                            UpdatedOn = subItem.UpdatedOn,
                            Version = subItem.Version,
                            Deleted = subItem.Deleted,
                            UpdatedByUserName = "",
                            UpdatedOnValue = subItem.UpdatedOnValue
                        };

                        data.Add(newItem);
                    }
                }
            }

            var bedpoolCensusData = new BedPollData
            {
                FacilityId = DashBoardSelecteditem.PrimaryTextId,
                FacilityTypeId = FacilityTypeId,
                LastUpdatedValue = DashBoardSelecteditem.LastUpdatedOn.ToString(),
                CensusData = data,
                LicenseBeds = DashBoardSelecteditem.LicenseBeds,
                WillingToHost = DashBoardSelecteditem.WillingToHost,
                StaffCount = DashBoardSelecteditem.StaffCount,
                FacilityMetadataId = DashBoardSelecteditem.FacilityMetadataId,
                FacilityMetadataVersion = DashBoardSelecteditem.FacilityMetadataVersion,
                FacilityCommentId = DashBoardSelecteditem.FacilityCommentId,
                FacilityComment = "Tested by Alex Sample",
                FacilityCommentVersion = DashBoardSelecteditem.FacilityCommentVersion,
                IsNewRow = DashBoardSelecteditem.IsNewRow
            };

            var requestObj = new BedPollReqObject
            {
                ClientTag = Constants.ClientTag,
                RequestId = "b0674e85-9b7c-4e23-9a82-a84f56184d99",
                SessionToken = new List<object>(),
                Data = bedpoolCensusData
            };
            var strContent = new StringContent(JsonConvert.SerializeObject(requestObj));
            strContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
            var serviceUrl = Constants.ServiceBaseUrl + Constants.SaveCensusDataResourceUrl;
            var response = await httpClient.PostAsync(serviceUrl, strContent).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var res = JsonConvert.DeserializeObject<BedPollResponseObject>(content);
                if (res.AcknowledgeType == "Success")
                {
                    await DisplayAlert("Alert", "Data  updated successfully", "ok");
                }
                else
                {
                    await DisplayAlert("Alert", "Data Not Saved..!!! ", "Try Again");
                }
            }
        }

        /// <summary>
        /// Builds the entry grid for one state bed type the first time its header opens, and stores
        /// it as the header's Content. The model is found through
        /// SelectedAccordionItem.PrimaryText, so the caller must have set SelectedAccordionItem to
        /// this header. Only InputField headers are built.
        /// </summary>
        public void PopulateAccordoinContent(AccordionDataSource selectedItem)
        {
            if (selectedItem.ContentType == AccordionContentType.InputField)
            {
                var stateBedTypeData = DashBoardSelecteditem.StateBedTypesAndAvailableBedSum.FirstOrDefault(x => x.StateBedTypeName == SelectedAccordionItem.PrimaryText);

                // Content is also the built-once marker. Once a header has Content, this returns
                // before any controls are made, so later openings reuse the same grid and
                // bindings.
                if (StateBedTypeData.FirstOrDefault(x => x.PrimaryText == stateBedTypeData.StateBedTypeName).Content != null)
                {
                    return;
                }
                InputFieldGrid = new Grid();
                InputFieldGrid.VerticalOptions = LayoutOptions.FillAndExpand;
                InputFieldGrid.Padding = new Thickness(5);
                InputFieldGrid.BackgroundColor = Color.FromHex("#F5F3F2");
                InputFieldGrid.RowDefinitions = new RowDefinitionCollection();
                // The star widths 2.6, 0.9, 0.9 and 0.6 sum to 5.0. The name column therefore gets
                // 2.6/5.0 = 52 percent of the width, capacity and census get 18 percent each, and
                // available beds get 12 percent.
                InputFieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.6, GridUnitType.Star) });
                InputFieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) }); //Capacity
                InputFieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) }); //Census
                InputFieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) }); //Available


                // Row 0 holds the three column headings. Column 0 of that row stays empty above
                // the bed type names.
                RowNumber = 0;
                InputFieldGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var CapacityLabel = new Label
                {
                    TextColor = Color.FromHex("#333333"),
                    Text = "Capacity"
                };
                CapacityLabel.Style = (Style)Application.Current.Resources["AccordionHeaderLabel"];

                var CensusLabel = new Label
                {
                    TextColor = Color.FromHex("#333333"),
                    Text = "Census"
                };
                CensusLabel.Style = (Style)Application.Current.Resources["AccordionHeaderLabel"];

                var AvailableLabel = new Label
                {
                    TextColor = Color.FromHex("#333333"),
                    Text = "Avl"
                };
                AvailableLabel.Style = (Style)Application.Current.Resources["AccordionHeaderLabel"];
                InputFieldGrid.Children.Add(CapacityLabel, 1, RowNumber);
                InputFieldGrid.Children.Add(CensusLabel, 2, RowNumber);
                InputFieldGrid.Children.Add(AvailableLabel, 3, RowNumber);

                // Each census row then takes two grid rows: one for entries and one for an error
                // line. Example: three rows use row 0 for headings and rows 1-2, 3-4 and 5-6,
                // which is seven row definitions in all, and RowNumber ends at 7.
                RowNumber = RowNumber + 1;

                if (stateBedTypeData.CensusData != null && stateBedTypeData.CensusData.Any())
                {
                    foreach (var item in stateBedTypeData.CensusData)
                    {
                        InputFieldGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        var bedTypeNameLabel = new Label
                        {

                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(5, 0, 0, 0),
                            TextColor = Color.FromHex("#333333"),
                        };
                        // Every control in this row binds to the same CensusData object, which is
                        // also in DashBoardSelecteditem. Edits and error state therefore land on
                        // the dashboard item directly.
                        bedTypeNameLabel.BindingContext = item;
                        bedTypeNameLabel.Style = (Style)Application.Current.Resources["BedtypeNameLabel"];


                        bedTypeNameLabel.SetBinding(Label.TextProperty, "BedTypeName");

                        if (item != null)
                        {

                            #region Census Entry controls
                            // Text starts from CapacityModified and is then bound to it. IsValid
                            // starts from the unedited Capacity and Census, so a row loaded with
                            // census above capacity starts with IsValid false.
                            var CapacityEntry = new MyEntry
                            {
                                Keyboard = Keyboard.Numeric,
                                TextColor = Color.FromHex("#a5a5a5"),
                                IsValid = item.Capacity >= item.Census,
                                HorizontalTextAlignment = TextAlignment.Center,
                                Text = item.CapacityModified.ToString(),
                            };
                            CapacityEntry.Style = (Style)Application.Current.Resources["Entrystyle"];

                            NumericValidationBehavior behavior = new NumericValidationBehavior();
                            CapacityEntry.Behaviors.Add(behavior);
                            CapacityEntry.BindingContext = item;
                            CapacityEntry.SetBinding(MyEntry.TextProperty, new Binding("CapacityModified"));
                            CapacityEntry.SetBinding(VisualElement.BackgroundColorProperty, new Binding("CapacityErrorColor"));
                            // MinValue first takes the loaded Census, not below 0. The binding to
                            // CensusModified then keeps the lower bound following the census
                            // entry. A MaxValue of null leaves capacity unbounded above.
                            CapacityEntry.MinValue = item.Census > 0 ? item.Census : 0;
                            CapacityEntry.MaxValue = null;
                            CapacityEntry.SetBinding(MyEntry.MinValueProperty, new Binding("CensusModified"));
                            // Every text change runs ValidateCapacity for this row.
                            CapacityEntry.TextChanged += CapacityEntry_TextChanged;

                            var CensusEntry = new MyEntry
                            {
                                Keyboard = Keyboard.Numeric,
                                TextColor = Color.FromHex("#a5a5a5"),
                                IsValid = item.Census <= item.Capacity,
                                Text = item.CensusModified.ToString(),
                                HorizontalTextAlignment = TextAlignment.Center
                            };
                            CensusEntry.Style = (Style)Application.Current.Resources["Entrystyle"];
                            NumericValidationBehavior behavior1 = new NumericValidationBehavior();
                            CensusEntry.Behaviors.Add(behavior1);
                            CensusEntry.BindingContext = item;
                            CensusEntry.SetBinding(MyEntry.TextProperty, new Binding("CensusModified"));
                            CensusEntry.SetBinding(VisualElement.BackgroundColorProperty, new Binding("CensusErrorColor"));
                            CensusEntry.MinValue = 0;
                            // MaxValue starts at the loaded Capacity, not below 0, and the
                            // CapacityModified binding keeps it following the capacity entry.
                            // MinValue is fixed at 0.
                            CensusEntry.MaxValue = item.Capacity > 0 ? item.Capacity : 0;
                            CensusEntry.SetBinding(MyEntry.MaxValueProperty, new Binding("CapacityModified"));
                            // Every text change runs ValidateCensus for this row.
                            CensusEntry.TextChanged += CensusEntry_TextChanged;

                            // Available beds are only displayed, bound to AvailableBedsModified.
                            // No input in this grid writes them.
                            AvailableBedsDisplay = new Label
                            {
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.Black,
                                Text = item.AvailableBedsModified.ToString()
                            };
                            AvailableBedsDisplay.BindingContext = item;
                            AvailableBedsDisplay.Style = (Style)Application.Current.Resources["AvailableBedsDisplay"];

                            AvailableBedsDisplay.SetBinding(Label.TextProperty, "AvailableBedsModified");

                            #endregion
                            InputFieldGrid.Children.Add(bedTypeNameLabel, 0, RowNumber);
                            InputFieldGrid.Children.Add(CapacityEntry, 1, RowNumber);
                            InputFieldGrid.Children.Add(CensusEntry, 2, RowNumber);
                        }

                        InputFieldGrid.Children.Add(AvailableBedsDisplay, 3, RowNumber);
                        RowNumber = RowNumber + 1;


                        // Second grid row for this census row, which holds its error text.
                        InputFieldGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        if (item != null)
                        {
                            // This local Label named ErrorMessage hides the page property of the
                            // same name inside this block. Its text is bound to the row's
                            // ErrorMessage, not to the page's.
                            var ErrorMessage = new Label
                            {
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#FF0000"),
                                Text = item.ErrorMessage
                            };
                            ErrorMessage.BindingContext = item;
                            ErrorMessage.Style = (Style)Application.Current.Resources["BedPollCensusError"];


                            ErrorMessage.SetBinding(Label.TextProperty, "ErrorMessage");
                            InputFieldGrid.Children.Add(ErrorMessage, 0, RowNumber);
                            // Spans all four columns so the message can use the full width of the
                            // grid.
                            Grid.SetColumnSpan(ErrorMessage, 4);
                        }

                        RowNumber = RowNumber + 1;

                    }
                }

                // Storing the grid marks this header as built, which triggers the early return
                // above on later taps.
                selectedItem.Content = InputFieldGrid;
            }
        }

        /// <summary>
        /// Shows the image on the open header when any entry of
        /// DashBoardSelecteditem.StateBedTypeData has a StateBedTypeName equal to that header's
        /// text. Nothing in this page sets ImageVisible back to false once the headers are built.
        /// </summary>
        public void CapacityEntry_Focused(object sender, FocusEventArgs e)
        {
            foreach (var item in DashBoardSelecteditem.StateBedTypeData)
            {
                if (item.StateBedTypeName == SelectedAccordionItem.PrimaryText)
                {
                    SelectedAccordionItem.ImageVisible = true;

                }
            }
        }
        /// <summary>
        /// Applies the same header image rule as CapacityEntry_Focused, for census entries.
        /// </summary>
        public void CensusEntry_Focused(object sender, FocusEventArgs e)
        {
            foreach (var item in DashBoardSelecteditem.StateBedTypeData)
            {
                if (item.StateBedTypeName == SelectedAccordionItem.PrimaryText)
                {
                    SelectedAccordionItem.ImageVisible = true;

                }
            }
        }
        /// <summary>
        /// Sends capacity text changes to ValidateCapacity with the row the entry is bound to. The
        /// sender must be a MyEntry.
        /// </summary>
        public void CapacityEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var source = (MyEntry)sender;
            var bindingData = source?.BindingContext as CensusData;
            ValidateCapacity(source, bindingData);
        }
        /// <summary>
        /// Sends census text changes to ValidateCensus in the same way. Each entry checks only
        /// itself, so changing census does not re-run the capacity check.
        /// </summary>
        public void CensusEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var source = (MyEntry)sender;
            var bindingData = source?.BindingContext as CensusData;
            ValidateCensus(source, bindingData);
        }

        /// <summary>
        /// Checks a census entry: the text must parse as an int and must not exceed the row's
        /// CapacityModified. A valid value is written to CensusModified and resets both error
        /// colours.
        /// </summary>
        private void ValidateCensus(MyEntry source, CensusData bindingData)
        {
            if (source != null && bindingData != null)
            {
                string errMsg = null;

                int enteredValue = 0;
                if (!string.IsNullOrEmpty(source.Text))
                {
                    if (int.TryParse(source.Text, out enteredValue))
                    {
                        // Example: with CapacityModified 20, "25" fails with "Value should not be
                        // greater than 20", "20" passes, and "abc" or an empty box gets the
                        // numeric message.
                        if (enteredValue > bindingData.CapacityModified)
                        {
                            errMsg = $"Value should not be greater than {bindingData.CapacityModified}";
                        }
                    }
                    else
                    {
                        errMsg = $"Enter any valid numeric value";
                    }
                }
                else
                {
                    errMsg = $"Enter any valid numeric value";
                }

                // On failure the row is flagged and both error colours copy the entry's current
                // background. CensusModified keeps its last valid value, so the capacity entry's
                // MinValue binding does not move.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    source.ErrorMessage = errMsg;
                    source.IsValid = false;
                    bindingData.HasError = true;
                    bindingData.ErrorMessage = errMsg;
                    bindingData.CensusErrorColor = source.BackgroundColor;
                    bindingData.CapacityErrorColor = source.BackgroundColor;
                }
                else
                {
                    // On success the background is reset and the value is written to the row.
                    // Through the MinValue binding, that value becomes the capacity entry's new
                    // lower bound.
                    source.BackgroundColor = Color.Default;
                    source.ErrorMessage = null;
                    source.IsValid = true;
                    bindingData.CensusModified = enteredValue;
                    bindingData.CensusErrorColor = Color.Default;
                    bindingData.CapacityErrorColor = Color.Default;
                }
            }
        }

        /// <summary>
        /// Capacity must be a whole number. It may not fall below the row's current CensusModified,
        /// and that lower bound applies only when it is positive. A valid entry is copied into
        /// CapacityModified and resets the row's error colours.
        /// </summary>
        private void ValidateCapacity(MyEntry source, CensusData bindingData)
        {
            if (source != null && bindingData != null)
            {

                string errMsg = null;

                int enteredValue = 0;
                if (!string.IsNullOrEmpty(source.Text))
                {
                    // TryParse also rejects values outside the int range, such as "99999999999",
                    // and those get the numeric message.
                    if (int.TryParse(source.Text, out enteredValue))
                    {
                        // Example: with CensusModified 12, "10" fails with "Value should not be
                        // less than 12" and "12" passes. With CensusModified 0, no lower bound is
                        // checked.
                        if (bindingData.CensusModified > 0 && enteredValue < bindingData.CensusModified)
                        {
                            errMsg = $"Value should not be less than {bindingData.CensusModified}";
                        }
                    }
                    else
                    {
                        errMsg = $"Enter any valid numeric value";
                    }
                }
                else
                {
                    errMsg = $"Enter any valid numeric value";
                }

                // Failure flags the row and copies the entry's background into both colours.
                // CapacityModified, and so the census entry's MaxValue, stays at its last valid
                // value.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    source.ErrorMessage = errMsg;
                    source.IsValid = false;
                    bindingData.HasError = true;
                    bindingData.ErrorMessage = errMsg;
                    bindingData.CensusErrorColor = source.BackgroundColor;
                    bindingData.CapacityErrorColor = source.BackgroundColor;
                }
                else
                {
                    source.BackgroundColor = Color.Default;
                    source.ErrorMessage = null;
                    source.IsValid = true;
                    // A valid capacity becomes the census entry's new MaxValue through its
                    // binding. The census text itself is only checked again when it changes.
                    bindingData.CapacityModified = enteredValue;
                    bindingData.CensusErrorColor = Color.Default;
                    bindingData.CapacityErrorColor = Color.Default;
                }
            }
        }

        /// <summary>
        /// Completion handler for capacity entries; the sender must be an Entry. It records the row
        /// in Selectedentry and then applies the same header image rule as the focus handlers.
        /// </summary>
        public void CapacityEntry_Completed(object sender, EventArgs e)
        {
            var entry = (Entry)sender;
            Selectedentry = entry?.BindingContext as CensusData;
            if (Selectedentry != null)
            {
                int availableBeds = Selectedentry.Capacity - Selectedentry.Census;
                var available = availableBeds.ToString();
            }
            foreach (var item in DashBoardSelecteditem.StateBedTypeData)
            {
                foreach (var subItem in item.CensusData)
                {
                    if (Selectedentry != null) 
                    {
                        var bed = subItem.BedTypeName == Selectedentry.BedTypeName;
                    }
                }
            }

            foreach (var item in DashBoardSelecteditem.StateBedTypeData)
            {
                if (item.StateBedTypeName == SelectedAccordionItem.PrimaryText)
                {
                    SelectedAccordionItem.ImageVisible = true;
                }
            }

        }
        /// <summary>
        /// Completion handler for census entries. Unlike the capacity version it does not record
        /// the row, and it ends with the same header image rule.
        /// </summary>
        public void CensusEntry_Completed(object sender, EventArgs e)
        {
            var entry = (Entry)sender;
            var sourceData = entry?.BindingContext as CensusData;
            if (sourceData != null)
            {
                int availableBeds = sourceData.Capacity - sourceData.Census;
                var available = availableBeds.ToString();
            }
            foreach (var item in DashBoardSelecteditem.StateBedTypeData)
            {
                foreach (var subItem in item.CensusData)
                {
                    if (sourceData != null)
                    {
                        var bed = subItem.BedTypeName == sourceData.BedTypeName;
                    }
                }
            }
            foreach (var item in DashBoardSelecteditem.StateBedTypeData)
            {
                if (item.StateBedTypeName == SelectedAccordionItem.PrimaryText)
                {
                    SelectedAccordionItem.ImageVisible = true;
                }
            }
        }
        /// <summary>
        /// Census unfocus applies the same header image rule.
        /// </summary>
        public void CensusEntry_Unfocused(object sender, FocusEventArgs e)
        {
            foreach (var item in DashBoardSelecteditem.StateBedTypeData)
            {
                if (item.StateBedTypeName == SelectedAccordionItem.PrimaryText)
                {
                    SelectedAccordionItem.ImageVisible = true;
                }
            }
        }
        /// <summary>
        /// Capacity unfocus applies the same header image rule. The sender must be an Entry.
        /// </summary>
        public void CapacityEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;

            foreach (var item in DashBoardSelecteditem.StateBedTypeData)
            {
                if (item.StateBedTypeName == SelectedAccordionItem.PrimaryText)
                {
                    SelectedAccordionItem.ImageVisible = true;
                }
            }
        }


        /// <summary>
        /// Teardown for this page: detaches the row handlers added by SubscribeToCensusDataChanges.
        /// It does not touch MessagingCenter or clear any data.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            UnsubscribeFromCensusDataChanges();
        }

        /// <summary>
        /// Starting point of every load, used by the constructor and by the reload after a failed
        /// save, and it must run on the main thread. Making the page its own BindingContext lets
        /// the XAML bind to HasError, ErrorMessage and the other page properties. The load is
        /// started without being awaited, so this returns before any data arrives.
        /// </summary>
        private void SetInitLoad(
            AccordionBedPollCensusDataSource selecteditem,
            int regionViewId, int facilityTypeId)
        {
            BindingContext = this;
            Title = "Census Details";
            HasError = false;
            ErrorMessage = null;

            NewGetCensusData(selecteditem, regionViewId, facilityTypeId);
        }

        /// <summary>
        /// Runs the fetch under a masked UserDialogs loading dialog and shows any returned message
        /// as a toast. The dialog closes when the using block ends, whether or not a message came
        /// back.
        /// </summary>
        private async void NewGetCensusData(
    AccordionBedPollCensusDataSource selecteditem,
    int regionViewId, int facilityTypeId)
        {
            var loaderMessage = string.Format(Constants.DefaultLoading, "");


            string errorMsg = null;

            using (UserDialogs.Instance.Loading(loaderMessage, null, null, true, Constants.DefaultMaskType))
            {
                errorMsg = await NewGetCensusDataAsync(selecteditem, regionViewId, facilityTypeId).ConfigureAwait(false);
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                UserDialogs.Instance.Toast(errorMsg);
            }
        }

        /// <summary>
        /// Builds the headers, fetches census lists into selectedItem, and then populates the page
        /// on the main thread. It returns the fetch's error text, or null on success. The page is
        /// populated even when the fetch reports an error, so the headers still appear with
        /// whatever CensusData the item already held.
        /// </summary>
        public async Task<string> NewGetCensusDataAsync(
    AccordionBedPollCensusDataSource selectedItem,
    int regionId, int facilityTypeId)
        {

            // Stays null when selectedItem has no state bed types. NewPopulateCensusData then
            // clears the list.
            List<AccordionDataSource> stateBedTypes = null;

            if (selectedItem != null
                && selectedItem.StateBedTypesAndAvailableBedSum != null
                && selectedItem.StateBedTypesAndAvailableBedSum.Any())
            {

                stateBedTypes = new List<AccordionDataSource>();

                // Headers are sorted by StateBedTypeName with the default string comparer, so
                // "Adult ICU" comes before "PICU" whatever the collection's order. Each header's
                // secondary colour is parsed from the model's Color hex string.
                foreach (var item in selectedItem.StateBedTypesAndAvailableBedSum.OrderBy(t => t.StateBedTypeName))
                {
                    stateBedTypes.Add(new AccordionDataSource
                    {
                        PrimaryText = item.StateBedTypeName,
                        IsSelected = false,
                        ImageVisible = false,
                        ContentType = AccordionContentType.InputField,
                        PrimaryTextColor = Color.Teal,
                        SecondaryAccordionTextColor = Color.FromHex(item.Color)
                    }
                       );
                }
            }

            // The fetch replaces CensusData lists on selectedItem's entries in place. The headers
            // built above need no change, because grids read CensusData only when a header is
            // first opened.
            var errorMsg = await NewGetBedPollDataForSelectedFacilityAsync(selectedItem, regionId, facilityTypeId);


            // The fetch resumes with ConfigureAwait(false), so this code may be on a background
            // thread. Populating touches controls, hence the main-thread check.
            if (ThreadHelper.IsOnMainThread)
            {
                NewPopulateCensusData(selectedItem, stateBedTypes, regionId, facilityTypeId);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    NewPopulateCensusData(selectedItem, stateBedTypes, regionId, facilityTypeId);

                });

            }

            return errorMsg;
        }

        /// <summary>
        /// Commits a load to the page. It stores the item and ids for save and reload, replaces the
        /// header list with new collapsed headers that have no Content, and subscribes to the rows
        /// last, after StatebedTypeData is in place. After a reload, every section is therefore
        /// rebuilt the next time it opens.
        /// </summary>
        private void NewPopulateCensusData(AccordionBedPollCensusDataSource selectedItem, List<AccordionDataSource> stateBedTypes, int regionId, int facilityTypeId) 
        {
            DashBoardSelecteditem = selectedItem;
            RegionViewId = regionId;
            FacilityTypeId = facilityTypeId;

            if (selectedItem != null)
            {
                facilitylabel.Text = selectedItem.PrimaryText;
                // Assigned by reference, so StatebedTypeData and the dashboard item share one
                // collection. Subscriptions therefore reach the rows the fetch placed there.
                StatebedTypeData = selectedItem.StateBedTypesAndAvailableBedSum;
            }
            else
            {
                facilitylabel.Text = "";
                StatebedTypeData = null;
            }

            if (stateBedTypes != null && stateBedTypes.Any())
            {
                StateBedTypeData = new TrulyObservableCollection<AccordionDataSource>(stateBedTypes);
                ListViewAccordion.ItemsSource = StateBedTypeData;
            }
            else
            {
                StateBedTypeData = null;
                ListViewAccordion.ItemsSource = null;
            }

            SubscribeToCensusDataChanges();
        }

        /// <summary>
        /// Fetches census data for the facility and copies each returned list onto the matching
        /// entry of selectedItem. Returns null on success, or an error text otherwise. "Cannot
        /// fetch census data" means selectedItem is null, its PrimaryText is empty, or region or
        /// facilityType is not positive; no request is made in that case.
        /// </summary>
        private async Task<string> NewGetBedPollDataForSelectedFacilityAsync(
    AccordionBedPollCensusDataSource selectedItem,
    int region, int facilityType)
        {
            string errorMsg = null;

            if (selectedItem != null && !string.IsNullOrEmpty(selectedItem.PrimaryText) 
                && region > 0 && facilityType > 0)
            {

                var result = await new CensusRequestObject
                {
                    ClientTag = Constants.ClientTag,
                    RequestId = Guid.NewGuid().ToString(),
                    Data = new RequestObjectData
                    {
                        RegionId = region.ToString(),
                        FacilityId = selectedItem.PrimaryTextId.ToString(),
                        FacilityTypeId = facilityType.ToString(),
                    },
                }.PostAsync<CensusRequestObject, CensusResponseObject>(Constants.GetBedPollCensusResourceUrl)
                .ConfigureAwait(false);

               

                // Only an exact "Success" acknowledgement counts. A success with no Data still
                // returns "There are no records configured".
                if (result != null && result.AcknowledgeType == "Success")
                {
                    if (result.Data != null && result.Data.Any())
                    {

                        foreach (var item in result.Data)
                        {
                            if (item != null && item.StateBedTypeData != null
                                && item.StateBedTypeData.Any())
                            {

                                // Returned state bed types with no census rows are skipped, so
                                // their current lists on selectedItem stay. The others replace the
                                // whole list by reference, matched on BedTypeStateId. Ids not
                                // present on selectedItem are ignored.
                                foreach (var subItem in item.StateBedTypeData.Where(t => t.CensusData != null && t.CensusData.Any()))
                                {
                                    if (selectedItem.StateBedTypesAndAvailableBedSum != null
                                        && selectedItem.StateBedTypesAndAvailableBedSum.Any(t => t.BedTypeStateId == subItem.BedTypeStateId))
                                    {
                                        selectedItem.StateBedTypesAndAvailableBedSum.FirstOrDefault(t => t.BedTypeStateId == subItem.BedTypeStateId).CensusData = subItem.CensusData;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        errorMsg = "There are no records configured";
                    }

                }
                else
                {
                    // A failed or missing response uses the service's Message, passed through
                    // StripHtmlCharsFromString, when there is one. Otherwise it uses the generic
                    // text.
                    if (result != null && !string.IsNullOrEmpty(Convert.ToString(result.Message)))
                    {
                        errorMsg = Extensions.Extensions.StripHtmlCharsFromString(Convert.ToString(result.Message));
                    }
                    else 
                    {
                        errorMsg = "An error occured while loading census data";
                    }
                }
            }
            else
            {
                errorMsg = "Cannot fetch census data";
            }



            return errorMsg;
        }
        /// <summary>
        /// Cancel handler that runs HandleOnCancelClick on the main thread, either directly or
        /// queued.
        /// </summary>
        public void OnCancelClick(object sender, EventArgs e)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                HandleOnCancelClick(sender, e);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HandleOnCancelClick(sender, e);
                });
            }
        }

        /// <summary>
        /// Recolours the tapped control, which must be a Button, then queues the pop and the
        /// "BedPollCensusEdit" message. Values already written into DashBoardSelecteditem's rows
        /// during editing are not undone, so receivers get the edited but unsaved values.
        /// </summary>
        private void HandleOnCancelClick(object sender, EventArgs e) 
        {
            Button button = (Button)sender;
            button.BackgroundColor = Color.FromHex("#1b9e9e");
            button.TextColor = Color.White;


            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync().ConfigureAwait(false);

                MessagingCenter.Send<NewBedPollCensusAccordion, AccordionBedPollCensusDataSource>(this, "BedPollCensusEdit", DashBoardSelecteditem);
            });
        }

        /// <summary>
        /// Current save handler. It runs NewUpdateCensusAsync under a masked loading dialog and
        /// acts on the (saved, errorMsg, reload) result. An error without reload shows a toast, an
        /// error with reload asks Yes or No, and a save with no error leaves the page. With
        /// neither, for example when the dashboard item has no state bed types, nothing further
        /// happens.
        /// </summary>
        public async void OnSaveClick(object sender, EventArgs e)
        {

            var loaderMessage = Constants.DefaultProcessing;
            if (ThreadHelper.IsOnMainThread)
            {
                PreHandleOnSaveClick(sender, e);

            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PreHandleOnSaveClick(sender, e);
                });

            }

            var saved = false;
            bool reload = false;
            string errorMsg = null;

            using (UserDialogs.Instance.Loading(loaderMessage, null, null, true, Constants.DefaultMaskType))
            {
                // ConfigureAwait(false) lets the code after the dialog closes run off the main
                // thread, which is why the UI steps below check which thread they are on.
                var result = await NewUpdateCensusAsync().ConfigureAwait(false);
                if (result != null)
                {
                    saved = result.Item1;
                    errorMsg = result.Item2;
                    reload = result.Item3;
                }
            }

            // The error check comes first, so an error text takes precedence over saved.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                if (!reload)
                {
                    UserDialogs.Instance.Toast(errorMsg);
                }
                else
                {
                    // Yes reloads through SetInitLoad with the stored item and ids, which rebuilds
                    // the headers and discards the built grids. No leaves the edited values in
                    // place for another try.
                    var isReload = await UserDialogs.Instance.ConfirmAsync(errorMsg, "Error", "Yes", "No");

                    if (isReload)
                    {
                        if (ThreadHelper.IsOnMainThread)
                        {
                            SetInitLoad(DashBoardSelecteditem, RegionViewId, FacilityTypeId);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SetInitLoad(DashBoardSelecteditem, RegionViewId, FacilityTypeId);
                            });
                        }
                    }
                }
            }
            else if (saved)
            {
                if (ThreadHelper.IsOnMainThread)
                {
                    await PostHandleOnSaveClick(saved).ConfigureAwait(false);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PostHandleOnSaveClick(saved).ConfigureAwait(false);
                    });
                }
            }
        }

        private void PreHandleOnSaveClick(object sender, EventArgs e) 
        {
            Button button = (Button)sender;
            button.BackgroundColor = Color.FromHex("#1b9e9e");
            button.TextColor = Color.White;
        }

        /// <summary>
        /// Pops the page and then sends "BedPollHospitalCensusEdit" with the dashboard item. This
        /// key differs from the "BedPollCensusEdit" key that cancel sends.
        /// </summary>
        private async Task PostHandleOnSaveClick(bool saved) 
        {
            if (saved)
            {
                await Navigation.PopAsync().ConfigureAwait(false);

                MessagingCenter.Send<NewBedPollCensusAccordion, AccordionBedPollCensusDataSource>(this, "BedPollHospitalCensusEdit", DashBoardSelecteditem);
            }
        }

        /// <summary>
        /// Builds the save payload and posts it once. It returns (saved, errorMsg, reload): saved
        /// is true only after a completed post that is not counted as failed below, errorMsg is the
        /// text for the user, and reload asks OnSaveClick to offer a fresh load. Input problems
        /// give reload false, and post problems give reload true.
        /// </summary>
        public async Task<Tuple<bool, string, bool>> NewUpdateCensusAsync()
        {
            var saved = false;
            var hasErrors = false;
            bool reload = false;
            string errorMsg = null;

            if (DashBoardSelecteditem != null
                && DashBoardSelecteditem.StateBedTypesAndAvailableBedSum != null
                && DashBoardSelecteditem.StateBedTypesAndAvailableBedSum.Any())
            {
                List<BedPollData> data = new List<BedPollData>();
                // Example: with three state bed types where one row of the second has HasError,
                // hasErrors turns true there and is never reset. Neither the second nor the third
                // BedPollData is added and nothing is posted. The result is (false, "Enter valid
                // numeric values to proceed", false), which OnSaveClick shows as a toast.
                foreach (var item in DashBoardSelecteditem.StateBedTypesAndAvailableBedSum)
                {
                    if (item != null && item.CensusData != null && item.CensusData.Any())
                    {
                        List<BedPollCensusData> bedpoolData = new List<BedPollCensusData>();

                        foreach (var subItem in item.CensusData)
                        {
                            if (!subItem.HasError)
                            {
                                // Row fields are built as in the other save paths. Edited values
                                // go out as Capacity, Census and AvailableBeds, and the row's Id,
                                // Version and audit fields are copied unchanged.
                                var newItem = new BedPollCensusData
                                {

                                    FacilityId = DashBoardSelecteditem.PrimaryTextId,
                                    BedTypeId = subItem.BedTypeId,
                                    Capacity = subItem.CapacityModified,
                                    Census = subItem.CensusModified,
                                    Available24 = subItem.Available24,
                                    Available72 = subItem.Available72,
                                    BedTypeName = subItem.BedTypeName,
                                    BedTypeStateId = item.BedTypeStateId,
                                    StateBedTypeName = item.StateBedTypeName,
                                    FacilityName = DashBoardSelecteditem.FacilityName,
                                    BedTypeDisplayOrder = subItem.BedTypeDisplayOrder,
                                    StateBedTypeDisplayOrder = item.StateBedTypeDisplayOrder,
                                    AvailableCapacity = subItem.AvailableCapacity,
                                    AvailableCensus = subItem.AvailableCensus,
                                    AvailableBeds = subItem.AvailableBedsModified,
                                    Id = subItem.Id,
                                    CreatedBy = subItem.CreatedBy,
                                    CreatedOn = subItem.CreatedOn,
                                    UpdatedBy = subItem.UpdatedBy,
                                    UpdatedOn = subItem.UpdatedOn,
                                    Version = subItem.Version,
                                    Deleted = subItem.Deleted,
                                    UpdatedByUserName = "",
                                    UpdatedOnValue = subItem.UpdatedOnValue
                                };

                                bedpoolData.Add(newItem);
                            }
                            else
                            {
                                hasErrors = true;
                            }
                        }

                        if (!hasErrors)
                        {
                            var bedpoolCensusData = new BedPollData
                            {
                                FacilityId = DashBoardSelecteditem.PrimaryTextId,
                                FacilityTypeId = FacilityTypeId,
                                LastUpdatedValue = DashBoardSelecteditem.LastUpdatedOn.ToString(),
                                CensusData = bedpoolData,
                                LicenseBeds = DashBoardSelecteditem.LicenseBeds,
                                WillingToHost = DashBoardSelecteditem.WillingToHost,
                                StaffCount = DashBoardSelecteditem.StaffCount,
                                FacilityMetadataId = DashBoardSelecteditem.FacilityMetadataId,
                                FacilityMetadataVersion = DashBoardSelecteditem.FacilityMetadataVersion,
                                FacilityCommentId = DashBoardSelecteditem.FacilityCommentId,
                                FacilityComment = "Updated from ESF8 mobile app",
                                FacilityCommentVersion = DashBoardSelecteditem.FacilityCommentVersion,
                                IsNewRow = DashBoardSelecteditem.IsNewRow
                            };
                            data.Add(bedpoolCensusData);
                        }
                    }
                    else
                    {
                        // A state bed type with no census rows blocks the whole save with the
                        // numeric-values message, setting the page error and hasErrors together.
                        HasError = hasErrors = true;
                        ErrorMessage = errorMsg = "Enter valid numeric values to proceed";
                    }
                }

                if (!hasErrors)
                {
                    // The page error is cleared before posting, so an earlier input message is not
                    // left showing during the request.
                    HasError = false;
                    ErrorMessage = null;
                    if (data != null && data.Any())
                    {
                        // The list holds the single request task, and the status checks below run
                        // over that list.
                        List<Task<BedPollResponseObjectNew>> tasks = new List<Task<BedPollResponseObjectNew>>();

                        // All BedPollData objects, one per state bed type, go in one request to
                        // SaveFacilityCensusDataResourceUrl with a new RequestId.
                        var requestObj = new BedPollReqObjectNew
                        {
                            ClientTag = Constants.ClientTag,
                            RequestId = Guid.NewGuid().ToString(),
                            SessionToken = new List<object>(),
                            Data = data
                        };

                        tasks.Add(requestObj.PostAsync<BedPollReqObjectNew, BedPollResponseObjectNew>(Constants.SaveFacilityCensusDataResourceUrl));

                        if (tasks != null && tasks.Any())
                        {
                            // A failed request faults its task, which is reported below rather
                            // than thrown. Awaited without ConfigureAwait(false), so the bound
                            // HasError and ErrorMessage below change on the main thread.
                            try
                            {
                                await Task.WhenAll(tasks);
                            }
                            catch (Exception)
                            {
                            }

                            // A faulted task gives the generic save error and offers a reload.
                            if (tasks.Any(t => t.Status == TaskStatus.Faulted))
                            {
                                HasError = hasErrors = true;
                                errorMsg = "An error occured while saving data. Do you want to reload the data and try again?";
                                ErrorMessage = "An error occured while saving data";
                                reload = true;
                            }
                            else
                            {
                                // A "Failure" acknowledgement or no reply at all (a request the
                                // service refused) is a failed save. Any other value reaches the
                                // branch that sets saved.
                                if (tasks.Any(t => t.Status == TaskStatus.RanToCompletion && (t.Result == null || t.Result.AcknowledgeType == "Failure")))
                                {
                                    // The Message is compared in lower case, so "Conflict" or
                                    // "VERSION CONFLICT" both pick the version-conflict prompt.
                                    // Any other failure gets the generic prompt, and both offer a
                                    // reload.
                                    if (tasks.Any(t => !string.IsNullOrEmpty(t.Result?.Message) && t.Result.Message.ToLower().Contains("conflict")))
                                    {
                                        HasError = hasErrors = true;
                                        errorMsg = "Version conflict detected. Do you want to reload the data and try again?";
                                        ErrorMessage = "Version conflict detected";
                                        reload = true;
                                    }
                                    else
                                    {
                                        HasError = hasErrors = true;
                                        errorMsg = "An error occured while saving data. Do you want to reload the data and try again?";
                                        ErrorMessage = "An error occured while saving data";
                                        reload = true;
                                    }
                                }
                                else
                                {
                                    HasError = hasErrors = false;
                                    errorMsg = null;
                                    ErrorMessage = null;
                                    reload = false;
                                    saved = true;
                                }
                            }

                        }
                    }
                }
                else
                {
                    HasError = hasErrors = true;
                    ErrorMessage = errorMsg = "Enter valid numeric values to proceed";
                }
            }

            return Tuple.Create(saved, errorMsg, reload);
        }
    }
}
