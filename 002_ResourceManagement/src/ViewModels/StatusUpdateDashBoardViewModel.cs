/*
 * Loads, over bearer-authenticated JSON POSTs, the list of subforms, the regions (views) of a
 * chosen subform, and the per-facility service statuses of a chosen view, and exposes them to
 * bindings. The constructor starts GetSubForms, which picks an initial subform and calls
 * GetRegionsAsync; that call fills RegionsDictionary, selects the first region and calls
 * LoadStatusDataAsync for it, so one construction chains all three requests. LoadStatusDataAsync
 * publishes its results by replacing FacilityDetails, GroupedFacilityDetails and
 * CollapsedFacilityDetails. The public Load and Get methods rerun parts of that chain for another
 * subform or view, and exceptions they catch are shown as a toast while IsBusy is cleared.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using ResourceManagement.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace ResourceManagement.ViewModels
{
    public class StatusUpdateDashBoardViewModel: BaseViewModel
    {
        #region Fields
        
        /// <summary>
        /// Backing fields of StatusData and Regions; they are public, so assigning them directly
        /// raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<WithoutNesting> _statusData;
        public List<string> _regions;
        private List<string> _facilityTypes;

        /// <summary>
        /// Set by GetRegionsAsync to the ViewId of its first region, or to null when that lookup
        /// misses; parameters named RegionViewId in the load methods hide it.
        /// </summary>
        public String RegionViewId;

        private string intialviewid;
        /// <summary>
        /// Out target in GetSubForms for the id of the selected subform, which is then copied into
        /// SubformId.
        /// </summary>
        private string intialsubformid;
        private string _selectedSubForm;
        private string _selectedRegion;
        private ObservableCollection<StatusUpdateDashboardModel> _facilityDetails;
        private string _regionPickerTitle;
        private ObservableCollection<DashboardModelGroup> _groupedFacilityDetails;
        private ObservableCollection<DashboardModelGroup> _collapsedFacilityDetails;
        private String _selectedFacilityId;
        #endregion

        #region Properties
        
        /// <summary>
        /// To store current subform id
        /// </summary>
        public String SubformId { get; set; }

        /// <summary>
        /// To determine if subform is being loaded for first time
        /// </summary>
        public bool IsInitialLoad { get; set; }
        /// <summary>
        /// To hold the selected sub form
        /// </summary>
        public string SelectedSubForm
        {
            get { return _selectedSubForm; }
            set
            {
                _selectedSubForm = value;
                // The string passed must match the property name exactly for bound views to
                // refresh; the same holds for every setter below.
                OnPropertyChanged("SelectedSubForm");
            }
        }
        /// <summary>
        /// To hold the selected region
        /// </summary>
        public string SelectedRegion
        {
            get { return _selectedRegion; }
            set
            {
                _selectedRegion = value;
                OnPropertyChanged("SelectedRegion");
            }
        }
        
        /// <summary>
        /// To hold the facility details
        /// </summary>
        public ObservableCollection<StatusUpdateDashboardModel> FacilityDetails
        {
            get
            {
                return _facilityDetails;
            }
            set
            {
                _facilityDetails = value;
                OnPropertyChanged("FacilityDetails");
            }
        }

        /// <summary>
        /// To hold the picker title
        /// </summary>
        public string RegionPickerTitle
        {
            get { return _regionPickerTitle; }
            set
            {
                _regionPickerTitle = value;
                OnPropertyChanged("RegionPickerTitle");
            }
        }

        /// <summary>
        /// To hold the GroupedFacilityDetails details
        /// </summary>
        public ObservableCollection<DashboardModelGroup> GroupedFacilityDetails
        {
            get { return _groupedFacilityDetails; }
            set
            {
                _groupedFacilityDetails = value;
                OnPropertyChanged("GroupedFacilityDetails");
            }
        }

        /// <summary>
        /// To hold the CollapsedFacilityDetails details
        /// </summary>
        public ObservableCollection<DashboardModelGroup> CollapsedFacilityDetails
        {
            get { return _collapsedFacilityDetails; }
            set
            {
                _collapsedFacilityDetails = value;
                OnPropertyChanged("CollapsedFacilityDetails");
            }
        }

        /// <summary>
        /// To hold the dashboard details
        /// </summary>
        public ObservableCollection<WithoutNesting> StatusData
        {
            get
            {
                return _statusData;
            }
            set
            {
                _statusData = value;
                OnPropertyChanged("StatusData");
            }
        }

        public List<string> Regions
        {
            get { return _regions; }
            set
            {
                _regions = value;
                OnPropertyChanged("Regions");
            }
        }

        public String SelectedFacilityId
        {
            get
            {
                return _selectedFacilityId;
            }
            set
            {
                _selectedFacilityId = value;
                OnPropertyChanged("SelectedFacilityId");
            }
        }

        public List<string> FacilityTypes
        {
            get { return _facilityTypes; }
            set
            {
                _facilityTypes = value;
                OnPropertyChanged("FacilityTypes");
            }
        }

        /// <summary>
        /// Maps region ViewName to ViewId; GetRegionsAsync clears and refills it on each call, so
        /// it holds only the views of the latest subform requested.
        /// </summary>
        public Dictionary<string, string> RegionsDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Maps SubFormName to SubFormId; GetSubForms adds to it without clearing, and
        /// SelectedSubForm is looked up here to find SubformId.
        /// </summary>
        public Dictionary<string, string> FacilityTypeDictionary = new Dictionary<string, string>();

        #endregion
        public StatusUpdateDashBoardViewModel()
        {
            // GetSubForms is async void and is not awaited, so the constructor returns before any
            // data arrives.
            IsInitialLoad = true;
            // IsBusy stays true until a load path clears it, either at the end of
            // LoadStatusDataAsync or in one of the catch blocks.
            IsBusy = true;
            ActivityDescription = "Loading...";
            GetSubForms();
        }

        /// <summary>
        /// GetRegionsAsync already loads statuses for the first region on its own, so the second
        /// request replaces those results with the ones for the given view. Exceptions from either
        /// request end in the toast.
        /// </summary>
        public async Task LoadRegionsAndStatusesAsync(String RegionViewId, String SubformId)
        {
     
            try
            {
                Regions = await GetRegionsAsync(SubformId);

                StatusData = await LoadStatusDataAsync(RegionViewId);
                IsBusy = false;
                ActivityDescription = "Done";
     
            }
            catch (Exception)
            {
                IsBusy = false;
                UserDialogs.Instance.Toast("An exception occured while loading data", null);
            }
        }

        /// <summary>
        /// Reloads statuses for one view without refetching regions; a network or JSON exception
        /// from the request is caught and shown as a toast.
        /// </summary>
        public async Task LoadRegionStatusesAsync(String RegionViewId)
        {
            try
            {
                StatusData = await LoadStatusDataAsync(RegionViewId);
                IsBusy = false;
                ActivityDescription = "Done";
            }
            catch (Exception)
            {
                IsBusy = false;
                UserDialogs.Instance.Toast("An exception occured while loading data", null);
            }
        }

        /// <summary>
        /// GetRegionsAsync has already selected the first region and loaded its statuses, so
        /// setting SelectedRegion again here assigns the same value.
        /// </summary>
        public async Task GetRegionAndViews(String subformId)
        {
            try
            {
                Regions = await GetRegionsAsync(subformId);
                SelectedRegion = Regions.FirstOrDefault();
                IsBusy = false;
                ActivityDescription = "Done";
            }
            catch (Exception)
            {
                IsBusy = false;
                UserDialogs.Instance.Toast("An exception occured while loading data", null);
            }
        }

        /// <summary>
        /// Rebuilds the three facility collections from the reply; on a non-success status or
        /// acknowledgement they keep their previous contents. There is no try block here, so
        /// network and JSON exceptions reach the caller's catch.
        /// </summary>
        public async Task<ObservableCollection<WithoutNesting>> LoadStatusDataAsync(string regionViewId)
	    {
            ObservableCollection<WithoutNesting> statusDataDataNew = new ObservableCollection<WithoutNesting>();
            var finalJson = new GetViewDetailsReqObject
            {
                ClientTag = Constants.ClientTag,
                Data = new GetViewDetailsData
                {
                    ViewId = regionViewId
                }
            };
            var content = new StringContent(JsonConvert.SerializeObject(finalJson));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpClient client = new HttpClient();
            // The header reads App.Token at call time, so a token changed after construction is
            // sent by later loads.
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);

            var serviceUrl = Constants.ServiceBaseUrl + Constants.GetViewResourceUrl;
            var response = await client.PostAsync(serviceUrl, content);

            if (response.IsSuccessStatusCode)
            {
                var serverResponse = await response.Content.ReadAsStringAsync();
                var resultToReturn = JsonConvert.DeserializeObject<GetViewDetailsRespObject>(serverResponse);
                // Only an acknowledgement exactly equal to "Success" (case-sensitive) rebuilds the
                // collections.
                if (resultToReturn.AcknowledgeType == "Success")
                {
                    FacilityDetails = new ObservableCollection<StatusUpdateDashboardModel>();
                    int index = 0;
                    // Facilities are sorted by name here, and Index numbers them 0, 1, 2 and so on
                    // in that sorted order; the grouped collections below use the server's order
                    // instead.
                    foreach (var modeldata in resultToReturn.Data.OrderBy(t => t.FacilityName))
                    {
                        // Three or more statuses turn the expand icon on; with two or fewer, Set1
                        // and Set2 between them already hold every status.
                        bool isExpandIconVisible = modeldata.VwDBReadServiceStatusLites.Count > 2;
                        // IsExpanded starts false on every rebuild, and a null LastUpdatedDate
                        // becomes an empty string.
                        var newFacility = new StatusUpdateDashboardModel()
                        {
                            FacilityId = modeldata.FacilityId,
                            FacilityName = modeldata.FacilityName,
                            Comments = modeldata.Comments,
                            CanEdit = modeldata.CanEdit,
                            LastUpdatedDateTime = modeldata.LastUpdatedDate == null ? string.Empty : modeldata.LastUpdatedDate.ToString(),
                            DashboardServiceStatuses = new ObservableCollection<DashboardServiceStatus>(),
                            Set1DashboardServiceStatuses = new ObservableCollection<DashboardServiceStatus>(),
                            Set2DashboardServiceStatuses = new ObservableCollection<DashboardServiceStatus>(),
                            IsExpanded = false,
                            Index = index++,
                            IsExpandIconVisible = isExpandIconVisible
                        };
                        var i = 0;
                        foreach (var subModelData in modeldata.VwDBReadServiceStatusLites)
                        {
                            // CurrentStatus and CurrentStatusValue both receive the same server
                            // value.
                            DashboardServiceStatus newDServiceStatus = new DashboardServiceStatus()
                            {
                                CurrentStatus = subModelData.CurrentStatusValue,
                                ServiceName = subModelData.ServiceName,
                                ServiceId = subModelData.ServiceId,
                                CurrentStatusColor = subModelData.CurrentStatusColor,
                                CurrentStatusValue = subModelData.CurrentStatusValue
                            };
                            newFacility.DashboardServiceStatuses.Add(newDServiceStatus);
                            // Set1 receives the first even-positioned status and Set2 the first
                            // odd-positioned one, because the Count checks block later ones; for
                            // statuses A, B, C, D, Set1 = {A}, Set2 = {B}, and all four stay in
                            // DashboardServiceStatuses.
                            if (i % 2 == 0)
                            {
                                if (newFacility.Set1DashboardServiceStatuses.Count == 0)
                                    newFacility.Set1DashboardServiceStatuses.Add(newDServiceStatus);
                            }
                            else
                            {
                                if (newFacility.Set2DashboardServiceStatuses.Count == 0)
                                    newFacility.Set2DashboardServiceStatuses.Add(newDServiceStatus);
                            }
                            i++;
                        }

                        FacilityDetails.Add(newFacility);
                    }
                    // Flat rows, one per facility and service pair, built from the unsorted Data;
                    // every row gets CanEdit false regardless of the facility's own CanEdit.
                    GroupedFacilityDetails = new ObservableCollection<DashboardModelGroup>();
                    CollapsedFacilityDetails = new ObservableCollection<DashboardModelGroup>();
                    foreach (var modeldata in resultToReturn.Data)
                    {
                        int j = 0;
                        foreach (var subModelData in modeldata.VwDBReadServiceStatusLites)
                        {
                            // j advances only when a row is added, so it caps collapsed rows at
                            // two per facility: services X, Y, Z add X and Y to
                            // CollapsedFacilityDetails and X, Y, Z to GroupedFacilityDetails.
                            if (j <= 1)
                            {
                                CollapsedFacilityDetails.Add(new DashboardModelGroup()
                                {
                                    FacilityId = modeldata.FacilityId,
                                    FacilityName = modeldata.FacilityName,
                                    CurrentStatusValue = subModelData.CurrentStatusValue,
                                    ServiceName = subModelData.ServiceName,
                                    CurrentStatusColor = subModelData.CurrentStatusColor,
                                    CanEdit = false
                                });
                                j++;
                            }
                            GroupedFacilityDetails.Add(new DashboardModelGroup()
                            {
                                FacilityId = modeldata.FacilityId,
                                FacilityName = modeldata.FacilityName,
                                CurrentStatusValue = subModelData.CurrentStatusValue,
                                ServiceName = subModelData.ServiceName,
                                CurrentStatusColor = subModelData.CurrentStatusColor,
                                CanEdit = false
                            });
                        }
                    }
                }
            }

            // Runs after every completed request, acknowledged or not, so a rejected reply still
            // clears the busy state.
            IsBusy = false;
            ActivityDescription = "Done";
            // Nothing is added to statusDataDataNew, so callers that assign the result to
            // StatusData get an empty collection; the loaded data lives in the three properties
            // set above.
            return statusDataDataNew;
        }

        /// <summary>
        /// Fetches the views of a subform, records their names and ids, loads statuses for the
        /// first view and selects the first region. The request itself is outside any try, so its
        /// exceptions propagate to the caller; only the dictionary fill and the status load are
        /// caught here.
        /// </summary>
        public async Task<List<string>> GetRegionsAsync(string subformId)
        {
            var regions = new List<string>();
            var finalJson = new RegionRequestObject
            {
                ClientTag = Constants.ClientTag,
                data = new RegionData
                {
                    SubFormId = subformId
                }
            };
            var content = new StringContent(JsonConvert.SerializeObject(finalJson));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);

            var serviceUrl = Constants.ServiceBaseUrl + Constants.GetViewsResourceUrl;
            var response = await client.PostAsync(serviceUrl, content);

            if (response.IsSuccessStatusCode)
            {
                var serverResponse = await response.Content.ReadAsStringAsync();
                var resultToReturn = JsonConvert.DeserializeObject<RegionResponseObject>(serverResponse);
                if (resultToReturn.AcknowledgeType == "Success")
                {
                    try
                    {
                        // Clearing first keeps the views of a previously requested subform out of
                        // the map.
                        RegionsDictionary.Clear();

                        foreach (var regionobject in resultToReturn.Data)
                        {
                            regions.Add(regionobject.ViewName);
                            // A repeated ViewName makes Add throw, which the surrounding catch
                            // reports; the status data load is skipped and regions stays partly
                            // filled.
                            RegionsDictionary.Add(regionobject.ViewName, regionobject.ViewId);
                        }

                        // Statuses load for the first view returned, which matches the region
                        // selected below, since both take position 0 of the same list.
                        StatusData = await LoadStatusDataAsync(resultToReturn.Data[0].ViewId);
                    }
                    catch (Exception)
                    {
                        IsBusy = false;
                        UserDialogs.Instance.Toast("An exception occured while loading data", null);
                    }
                }
            }
            // Runs even when the request failed or was not acknowledged; regions is then empty and
            // no region is selected.
            SelectedRegion = regions.FirstOrDefault();
            // Dictionary.TryGetValue throws on a null key, hence the fallback; a failed lookup
            // sets RegionViewId to null through the out argument.
            RegionsDictionary.TryGetValue(SelectedRegion ?? string.Empty, out RegionViewId);
            intialviewid = RegionViewId;
            return regions;
        }
        /// <summary>
        /// Fetches the subform list, fills FacilityTypes and FacilityTypeDictionary, picks the
        /// initial subform and loads its regions, which in turn loads statuses. Being async void,
        /// it must catch its own exceptions; the try covers everything except the final id lookup.
        /// </summary>
        public async void GetSubForms()
        {
            List<string> facilityTypes = null;

            TypeRequestObject requestObject = new TypeRequestObject
            {
                ClientTag = Constants.ClientTag,
                Data = "Test"
            };
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(requestObject));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);

                var serviceUrl = Constants.ServiceBaseUrl + Constants.SubFormsResourceUrl;
                var response = await client.PostAsync(serviceUrl, content);

                if (response.IsSuccessStatusCode)
                {
                    var serverResponse = await response.Content.ReadAsStringAsync();
                    var list = JsonConvert.DeserializeObject<TypeResponseObject>(serverResponse);
                    if (list.AcknowledgeType == "Success")
                    {
                        // A null or empty list leaves FacilityTypes, SelectedSubForm and Regions
                        // unset, and the id lookup at the end is then skipped.
                        if (list.Data != null && list.Data.Count > 0)
                        {
                            facilityTypes = new List<string>();
                            foreach (var c in list.Data)
                            {
                                facilityTypes.Add(c.SubFormName);
                                // Dictionary.Add throws on a repeated SubFormName; the catch below
                                // then reports it, leaving the types and dictionary partly filled.
                                FacilityTypeDictionary.Add(c.SubFormName, c.SubFormId);
                            }
                            FacilityTypes = facilityTypes;
                            // A subform named exactly "ED" is preferred as the initial selection;
                            // otherwise the first one in server order is used.
                            if (FacilityTypeDictionary.ContainsKey("ED"))
                            {
                                SelectedSubForm = FacilityTypeDictionary.FirstOrDefault(x => x.Key == "ED").Key;
                                Regions = await GetRegionsAsync(FacilityTypeDictionary["ED"]);
                            }
                            else
                            {
                                SelectedSubForm = list.Data[0].SubFormName;
                                Regions = await GetRegionsAsync(list.Data[0].SubFormId);
                            }
                        }
                    }
                }
                // Reached only when the body finishes without an exception, so a failure leaves
                // IsInitialLoad true.
                IsInitialLoad = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                UserDialogs.Instance.Toast("An exception occured while loading data", null);
            }

            // SubformId is assigned only here, after GetRegionsAsync has been awaited, so it is
            // still unset while the first regions and statuses load.
            if (SelectedSubForm != null)
            {
                // The id of the subform selected above.
                FacilityTypeDictionary.TryGetValue(SelectedSubForm, out intialsubformid);
                SubformId = intialsubformid;
            }
        }
    }
}
