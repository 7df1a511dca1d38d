/*
 * Loads facility types, regions, resource types and bed census data from a web service and exposes
 * them as bindable properties for a bed poll dashboard. The methods ending in _old post through
 * their own HttpClient with a bearer token and report problems through HasError and ErrorMessage.
 * The New-prefixed methods post through the PostAsync extension, show a loading mask, return error
 * text that is shown as a toast, and push property updates onto the main thread. Selections
 * cascade: a picked name becomes an id through a name-to-id dictionary, the facility type id picks
 * the hospital or non-hospital path, and picking a resource type while the hospital type is
 * selected reloads regions. Hospital census becomes accordion rows in FacilityDetails,
 * non-hospital census becomes flattened rows plus per-facility summaries, and the ShowHospitalData
 * and ShowNonHospitalData flags switch between the two views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace ResourceManagement.ViewModels
{
	/// <summary>
	/// Both load paths write the same bindable state (FacilityDetails, CensusDataForFacility,
	/// RegionsDictionary and the selection properties), so when both run on one instance the load
	/// that finishes last decides what is shown.
	/// </summary>
	public class NewBedPollDashboardViewModel : BaseViewModel
	{
		
		/// <summary>
		/// Backing field for TapCommand; the constructor binds it to OnTapped.
		/// </summary>
		public ICommand tapCommand;

		#region Properties

		/// <summary>
		/// Bound to NewRefreshList in the constructor; it reloads census data for the current
		/// facility type and region selection.
		/// </summary>
		public ICommand RefreshListCommand { get; set; }

		/// <summary>
		/// LoadCensusDataForHospitalsAsyncNew_old reuses this property for the row it is building,
		/// so after that load it refers to the last facility row created.
		/// </summary>
		public AccordionBedPollCensusDataSource model { get; set; }

		public TrulyObservableCollection<AccordionBedPollCensusDataSource> _facilityDetails;
		/// <summary>
		/// Accordion rows for hospital facilities; each hospital load replaces the whole
		/// collection, and NewPopulateCensusDataForHospitals sets it to null when there are no
		/// rows, so bindings must cope with null.
		/// </summary>
		public TrulyObservableCollection<AccordionBedPollCensusDataSource> FacilityDetails
		{
			get { return _facilityDetails; }
			set
			{
				if (_facilityDetails != value)
				{
					_facilityDetails = value;
					OnPropertyChanged(nameof(FacilityDetails));
				}
			}
		}

		public ObservableCollection<BedPollDashboardModelGroup> _groupedFacilityDetails;
		public ObservableCollection<BedPollDashboardModelGroup> GroupedFacilityDetails
		{
			get { return _groupedFacilityDetails; }
			set
			{
				if (_groupedFacilityDetails != value)
				{
					_groupedFacilityDetails = value;
					OnPropertyChanged(nameof(GroupedFacilityDetails));
				}
			}
		}
		public ObservableCollection<BedPollDashboardModelGroup> _collapsedFacilityDetails;
		public ObservableCollection<BedPollDashboardModelGroup> CollapsedFacilityDetails
		{
			get { return _collapsedFacilityDetails; }
			set
			{
				if (_collapsedFacilityDetails != value)
				{
					_collapsedFacilityDetails = value;
					OnPropertyChanged(nameof(CollapsedFacilityDetails));
				}
			}
		}

		public ObservableCollection<CensusDataList> _censusData;
		public ObservableCollection<CensusDataListForNonHospital> _censusDataForFacilty;
		public TrulyObservableCollection<NonHospitalsDisplayModel> _nonHospitalsDisplayModelList;
        public List<string> _regions;
        public List<string> _facilityTypes;
        public int IntialRegionViewId;
        public int InitialFacilityTypeId;
		/// <summary>
		/// Maps region display name to region id; the SelectedRegion setter looks names up here, so
		/// it must be filled before a region name is selected, otherwise SelectedRegionId falls to
		/// -1.
		/// </summary>
		public Dictionary<string, int> RegionsDictionary;
		public NonHospitalsDisplayModel obj;
		public int _selectedFacilityTypeId;
		public int DefaultRegionSelectedIndex = 0;
		public int DefaultFacilityTypeSelectedIndex = 0;
		/// <summary>
		/// Holds the display row being built in LoadCensusDataForNonHospitals_old; each pass
		/// assigns a new instance before adding it, so earlier rows are not overwritten.
		/// </summary>
		public NonHospitalsDisplayModel obj1;
		#region Facility Types Page and Region List

		private string _SelectedRegion;

		/// <summary>
		/// The setter stores the name and raises a change even when the value is the same, then
		/// derives SelectedRegionId again: a name found in RegionsDictionary gives its id, while
		/// null, empty, an unknown name, or a missing or empty dictionary gives -1, which the
		/// census loaders reject as not positive.
		/// </summary>
		public string SelectedRegion
		{
			get { return _SelectedRegion; }
			set
			{
				this._SelectedRegion = value;
				OnPropertyChanged(nameof(SelectedRegion));

				if (!string.IsNullOrEmpty(value) && RegionsDictionary != null && RegionsDictionary.Any() && RegionsDictionary.ContainsKey(value))
				{
					SelectedRegionId = RegionsDictionary[value];
				}
				else
				{
					SelectedRegionId = -1;
				}
			}
		}

		private string _SelectedFacilityType;
		
		/// <summary>
		/// Works like SelectedRegion but against FacilityTypeDictionary; for example, if the
		/// dictionary maps a name to 4, selecting that name sets SelectedFacilityTypeId to 4, and
		/// any name not in it sets the id to -1.
		/// </summary>
		public string SelectedFacilityType
		{
			get
			{
				return _SelectedFacilityType;
			}
			set
			{
				_SelectedFacilityType = value;
				OnPropertyChanged(nameof(SelectedFacilityType));

				if (!string.IsNullOrEmpty(value) && FacilityTypeDictionary != null && FacilityTypeDictionary.Any() && FacilityTypeDictionary.ContainsKey(value))
				{
					SelectedFacilityTypeId = FacilityTypeDictionary[value];
				}
				else
				{
					SelectedFacilityTypeId = -1;
				}
			}
		}

		private bool _showHospitalData;
		/// <summary>
		/// NewPopulateCensusDataForHospitals and NewPopulateCensusDataForNonHospitals set this flag
		/// and ShowNonHospitalData as an opposite pair, so once a New census load finishes, exactly
		/// one of the two views is on.
		/// </summary>
		public bool ShowHospitalData
		{
			get
			{
				return _showHospitalData;
			}
			set
			{
				if (_showHospitalData != value)
				{
					_showHospitalData = value;
					OnPropertyChanged(nameof(ShowHospitalData));
				}
			}
		}

		private bool _showNonHospitalData;
		public bool ShowNonHospitalData
		{
			get
			{
				return _showNonHospitalData;
			}
			set
			{
				if (_showNonHospitalData != value)
				{
					_showNonHospitalData = value;
					OnPropertyChanged(nameof(ShowNonHospitalData));
				}
			}
		}

		private string _facilityTypePickerTitle;
		public string FacilityTypePickerTitle
		{
			get { return _facilityTypePickerTitle; }
			set
			{
				if (_facilityTypePickerTitle != value)
				{
					_facilityTypePickerTitle = value;
					OnPropertyChanged(nameof(FacilityTypePickerTitle));
				}
			}
		}

		private string _regionPickerTitle;
		public string RegionPickerTitle
		{
			get { return _regionPickerTitle; }
			set
			{
				if (_regionPickerTitle != value)
				{
					_regionPickerTitle = value;
					OnPropertyChanged(nameof(RegionPickerTitle));
				}
			}
		}

		/// <summary>
		/// Only GetFacilityTypes_old clears this, once its request has been handled; an exception
		/// in that method leaves it unchanged.
		/// </summary>
		public bool IsInitialLoad { get; set; }

		#endregion Facility Types Page and Region List

		
		/// <summary>
		/// The picker flags are computed again on every set, even when the id is unchanged, so
		/// ShowResourceTypePicker is true only for the hospital facility type id and
		/// HideResourceTypePicker is always its opposite.
		/// </summary>
		public int SelectedFacilityTypeId
		{
			get
			{
				return _selectedFacilityTypeId;
			}
			set
			{
				if (_selectedFacilityTypeId != value)
				{
					_selectedFacilityTypeId = value;
					OnPropertyChanged(nameof(SelectedFacilityTypeId));
				}

				ShowResourceTypePicker = value == Constants.FacilityTypeIdHospital;
				HideResourceTypePicker = (value != Constants.FacilityTypeIdHospital);
			}
		}

		private int _selectedRegionId { get; set; }
		/// <summary>
		/// Holds -1 when the selected region name is unknown or no regions are loaded; the census
		/// loaders refuse any id of 0 or less.
		/// </summary>
		public int SelectedRegionId
		{
			get
			{
				return _selectedRegionId;
			}
			set
			{
				if (_selectedRegionId != value)
				{
					_selectedRegionId = value;
					OnPropertyChanged(nameof(SelectedRegionId));
				}
			}
		}		

		/// <summary>
		/// Only the _old hospital path writes this, and it assigns the empty collection that
		/// LoadCensusDataForHospitalsAsyncNew_old returns.
		/// </summary>
		public ObservableCollection<CensusDataList> CensusData
		{
			get
			{
				return _censusData;
			}
			set
			{
				if (_censusData != value)
				{
					_censusData = value;
					OnPropertyChanged(nameof(CensusData));
				}
			}
		}

		/// <summary>
		/// Flattened non-hospital rows, one per facility per state bed type that has census
		/// entries; set to null after a failed New load.
		/// </summary>
		public ObservableCollection<CensusDataListForNonHospital> CensusDataForFacility
		{
			get
			{
				return _censusDataForFacilty;
			}
			set
			{
				if (_censusDataForFacilty != value)
				{
					_censusDataForFacilty = value;
					OnPropertyChanged(nameof(CensusDataForFacility));
				}
			}
		}

		/// <summary>
		/// Per-facility summary rows with the red, yellow and green breakdown, built from the same
		/// census response as CensusDataForFacility.
		/// </summary>
		public TrulyObservableCollection<NonHospitalsDisplayModel> NonHospitalsDisplayModelList
		{
			get
			{
				return _nonHospitalsDisplayModelList;
			}
			set
			{
				if (_nonHospitalsDisplayModelList != value)
				{
					_nonHospitalsDisplayModelList = value;
					OnPropertyChanged(nameof(NonHospitalsDisplayModelList));
				}
			}
		}

		/// <summary>
		/// Region names in the order the source dictionary yields them; the populate methods select
		/// the first one as the default.
		/// </summary>
		public List<string> Regions
		{
			get
			{
				return _regions;
			}
			set
			{
				if (_regions != value)
				{
					_regions = value;
					OnPropertyChanged(nameof(Regions));
				}
			}
		}

		public List<string> FacilityTypes
		{
			get
			{
				return _facilityTypes;
			}
			set
			{
				if (_facilityTypes != value)
				{
					_facilityTypes = value;
					OnPropertyChanged(nameof(FacilityTypes));
				}
			}
		}

		#region For Resource Type

		private bool _showReourceTypePicker;
		/// <summary>
		/// The SelectedFacilityTypeId setter is the only place that assigns this, together with
		/// HideResourceTypePicker.
		/// </summary>
		public bool ShowResourceTypePicker
		{
			get
			{
				return _showReourceTypePicker;
			}
			set
			{
				if (_showReourceTypePicker != value)
				{
					_showReourceTypePicker = value;
					OnPropertyChanged(nameof(ShowResourceTypePicker));
				}
			}
		}

		private bool _hideReourceTypePicker;
		public bool HideResourceTypePicker
		{
			get
			{
				return _hideReourceTypePicker;
			}
			set
			{
				if (_hideReourceTypePicker != value)
				{
					_hideReourceTypePicker = value;
					OnPropertyChanged(nameof(HideResourceTypePicker));
				}
			}
		}

		/// <summary>
		/// Maps resource type (subform) name to its resource type id string; NewPopulateSubForms
		/// fills it before making a selection, so the SelectedResourceType setter can resolve the
		/// id.
		/// </summary>
		private IDictionary<string, string> _resourceTypeDictionary;
		private string _selectedResourceType;
		/// <summary>
		/// Setting this resolves SelectedResourceTypeId from _resourceTypeDictionary, giving null
		/// for a null or unknown name. Then, when the hospital facility type is selected, it starts
		/// a region reload without awaiting it. The reload runs on every set, including a repeat of
		/// the same value and null.
		/// </summary>
		public string SelectedResourceType
		{
			get { return _selectedResourceType; }
			set
			{
				if (_selectedResourceType != value)
				{
					_selectedResourceType = value;
					OnPropertyChanged(nameof(SelectedResourceType));
				}

				//set selected subformId
				if (value != null)
				{
					// ContainsKey guarantees that the FirstOrDefault below finds the pair, so the
					// id is the dictionary's value for this name and not a default.
					if (_resourceTypeDictionary != null && _resourceTypeDictionary.ContainsKey(value))
					{
						SelectedResourceTypeId = _resourceTypeDictionary
							.FirstOrDefault(t => t.Key == value).Value;
					}
					else
					{
						SelectedResourceTypeId = null;
					}
				}
				else
				{
					SelectedResourceTypeId = null;
				}

				// get resources based on subforms id selected
				if (SelectedFacilityTypeId == Constants.FacilityTypeIdHospital)
				{
					// This call is not awaited: the setter returns at once, NewGetRegionsAsync
					// reports its own failures by toast, and the region list and SelectedRegionId
					// change later.
					NewGetRegionsAsync(SelectedFacilityTypeId);
				}
			}
		}

		/// <summary>
		/// Sent as ResourceTypeId in the hospital census request; when it is null or empty,
		/// NewGetCensusDataForHospitalsAsync refuses to load.
		/// </summary>
		private string _selectedResourceTypeId;
		public string SelectedResourceTypeId
		{
			get { return _selectedResourceTypeId; }
			set
			{
				if (_selectedResourceTypeId != value)
				{
					_selectedResourceTypeId = value;
					OnPropertyChanged(nameof(SelectedResourceTypeId));
				}
			}
		}


		private List<string> _resourceTypes;
		public List<string> ResourceTypes
		{
			get
			{
				return _resourceTypes;
			}
			set
			{
				if (_resourceTypes != value)
				{
					_resourceTypes = value;
					OnPropertyChanged(nameof(ResourceTypes));
				}
			}
		}

		#endregion For Resource Type

		#endregion
		/// <summary>
		/// Name-to-id map for facility types. GetFacilityTypes_old adds to this instance, while
		/// NewPopulateFacilityTypes replaces it and may set it to null, which the
		/// SelectedFacilityType setter tolerates.
		/// </summary>
		public Dictionary<string, int> FacilityTypeDictionary = new Dictionary<string, int>();

	
		/// <summary>
		/// Only wires up the commands; no data is fetched until InitLoadAsync or one of the load
		/// methods is called.
		/// </summary>
		public NewBedPollDashboardViewModel()
		{
			tapCommand = new Command(OnTapped);
			RefreshListCommand = new Command(NewRefreshList);
		}

		public ICommand TapCommand
		{
			get { return tapCommand; }
		}
		
		/// <summary>
		/// Virtual so that a subclass can handle TapCommand; this base version does nothing with
		/// the parameter.
		/// </summary>
		protected virtual void OnTapped(object s)
		{
		}
				
		
		/// <summary>
		/// Runs the whole _old startup chain (facility types, then regions, then census for the
		/// first region) and then clears IsBusy; any exception is swallowed, which leaves IsBusy
		/// and the error state as they were.
		/// </summary>
		public async Task LoadInitialData_old()
		{
			try
			{				
				await GetFacilityTypes_old();
				IsBusy = false;
				ActivityDescription = "Done";
			}
			catch (Exception)
			{
			}
		}

		
		/// <summary>
		/// LoadCensusDataForHospitalsAsyncNew_old publishes the facility rows through
		/// FacilityDetails and returns an empty collection, so CensusData ends up empty here; the
		/// rows the dashboard shows come from that FacilityDetails side effect.
		/// </summary>
		public async Task LoadCensusDataForHospitals_old(int regionViewId, int facilityId)
		{
			try
			{
				CensusData = await LoadCensusDataForHospitalsAsyncNew_old(regionViewId, facilityId);
				IsBusy = false;
				ActivityDescription = "Done";

			}
			catch (Exception)
			{
				IsBusy = false;
				SetError(true, "An exception occured while loading data");
			}
		}

		
		/// <summary>
		/// Fetches the flattened rows and turns each one into a summary display row, in facility
		/// name order. The list is recreated before the check, so an empty response leaves it empty
		/// instead of holding the previous rows.
		/// </summary>
		public async Task LoadCensusDataForNonHospitals_old(int regionViewId, int facilityId)
		{
			SetError(false);
			try
			{
				CensusDataForFacility = await LoadCensusDataForNonHospitalsAsync_old(regionViewId, facilityId);
				NonHospitalsDisplayModelList = new TrulyObservableCollection<NonHospitalsDisplayModel>();
				if (CensusDataForFacility != null && CensusDataForFacility.Any())
				{
					foreach (var fac in CensusDataForFacility.OrderBy(t => t.FacilityName))
					{
						// Totals across all of this row's CensusData entries: sum is the
						// in-facility count and hostingCensus is the out-of-facility count. With
						// LicenseBeds 50, in-facility 20 and out-of-facility 5, Census is 25 and
						// AvailableBeds is 50 - 25 = 25; AvailableBeds goes negative when the
						// census exceeds the licensed beds.
						int sum = fac.CensusData.Sum(x => x.AvailableInFacility);
						int hostingCensus = fac.CensusData.Sum(x => x.AvailableOutOfFacility);

						// Each colour takes the first entry whose upper-cased BedTypeName equals
						// the matching constant; a colour with no entry stays null, and its fields
						// below become 0.
						var redNumbers = fac.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.RedBedTypeName);
						var yellowNumbers = fac.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.YellowBedTypeName);
						var greenNumbers = fac.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.GreenBedTypeName);
						obj1 = new NonHospitalsDisplayModel
						{
							BedTypeDisplayOrder = fac.BedTypeDisplayOrder,
							FacilityName = fac.FacilityName,
							IsTap = false,
							source = "expand_n.png",
							Updateiconsource = "edit_n",
							Id = fac.Id,
							StaffCount = fac.StaffCount,
							WillingToHost = fac.WillingToHost,
							LastUpdatedOn = fac.LastUpdatedOn,
							LicenseBeds = fac.LicenseBeds,
							Census = sum + hostingCensus,
							AvailableBeds = fac.LicenseBeds - (sum + hostingCensus),
							AvailableInFacility = sum,
							AvailableOutOfFacility = hostingCensus,
							AvailableHostingCensus = fac.CensusData.Sum(x => x.AvailableHostingCensus)
						};
						obj1.InFacilityForYellow = yellowNumbers?.AvailableInFacility ?? 0;
						obj1.OutFacilityForYellow = yellowNumbers?.AvailableOutOfFacility ?? 0;
						obj1.HostingCensusForYellow = yellowNumbers?.AvailableHostingCensus ?? 0;
						// For a yellow entry with 3 in facility, 1 out of facility and 2 hosting,
						// TotalForYellow is 6. The facility-wide Census above adds only the
						// in-facility and out-of-facility counts, while each colour total also
						// adds AvailableHostingCensus.
						obj1.TotalForYellow = obj1.InFacilityForYellow + obj1.OutFacilityForYellow + obj1.HostingCensusForYellow;

						obj1.OutFacilityForGreen = greenNumbers?.AvailableOutOfFacility ?? 0;
						obj1.InFacilityForGreen = greenNumbers?.AvailableInFacility ?? 0;
						obj1.HostingCensusForGreen = greenNumbers?.AvailableHostingCensus ?? 0;
						obj1.TotalForGreen = obj1.OutFacilityForGreen + obj1.InFacilityForGreen + obj1.HostingCensusForGreen;

						obj1.InFacilityForRed = redNumbers?.AvailableInFacility ?? 0;
						obj1.OutFacilityForRed = redNumbers?.AvailableOutOfFacility ?? 0;
						obj1.HostingCensusForRed = redNumbers?.AvailableHostingCensus ?? 0;
						obj1.TotalForRed = obj1.InFacilityForRed + obj1.OutFacilityForRed + obj1.HostingCensusForRed;

						NonHospitalsDisplayModelList.Add(obj1);
					}

					SetError(false);
				}
				else
				{
					SetError(true);
				}

				IsBusy = false;
				ActivityDescription = "Done";
			}
			catch (Exception)
			{
				SetError(true, "An exception occured while loading data");
			}
		}

		/// <summary>
		/// Sets HasError and ErrorMessage together; an error with no message text falls back to the
		/// no-facilities text, and clearing the error also clears the message.
		/// </summary>
		void SetError(bool hasError, string msg = null)
		{
			if (hasError)
			{
				HasError = true;
				ErrorMessage = (!string.IsNullOrEmpty(msg)) ? msg : "There are no facilities configured";
			}
			else
			{
				HasError = false;
				ErrorMessage = null;
			}
		}

		
		/// <summary>
		/// Posts one census request with its own HttpClient and the bearer token from App.Token,
		/// and flattens the response into rows in facility name order. It has no try/catch, so
		/// network and parse exceptions go to the caller. On a failed status or a non-success
		/// acknowledgement it sets the error state and returns the empty collection.
		/// </summary>
		public async Task<ObservableCollection<CensusDataListForNonHospital>> LoadCensusDataForNonHospitalsAsync_old(int regionViewId, int facilityId)
		{
			SetError(false);
			var censusDataNew = new ObservableCollection<CensusDataListForNonHospital>();

			StringContent content = new StringContent(JsonConvert.SerializeObject(new CensusRequestObject
			{
				ClientTag = Constants.ClientTag,
				RequestId = "3269b408-8ec5-4f21-a312-7786360ea510",
				Data = new RequestObjectData
				{
					RegionId = regionViewId.ToString(),
					FacilityId = string.Empty,
					FacilityTypeId = facilityId.ToString()
				}
			}));

			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			HttpClient client = new HttpClient();
			client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
			var url = Constants.ServiceBaseUrl + Constants.GetBedPollCensusResourceUrl;
			var resp = await client.PostAsync(url, content);
			if (resp != null && resp.IsSuccessStatusCode)
			{
				var result = await resp.Content.ReadAsStringAsync();

				var obj = JsonConvert.DeserializeObject<RespObjectForFacility>(result);

				// Success needs a non-null body, a Success acknowledgement and at least one
				// facility; otherwise SetError(true) shows its default no-facilities message.
				if (obj != null && obj.AcknowledgeType == "Success" && obj.Data.Count > 0)
				{
					foreach (var item in obj.Data.OrderBy(t => t.FacilityName))
					{
						// Only state bed types with census entries become rows; the first entry
						// supplies the bed-level fields, so a facility without any entries gives
						// no row at all.
						foreach (var stateBedType in item.StateBedTypeData.Where(t => t.CensusData != null && t.CensusData.Any()))
						{
							var cList = new CensusDataListForNonHospital
							{
								FacilityId = item.FacilityId,
								FacilityTypeId = item.FacilityTypeId,
								FacilityName = item.FacilityName,
								LastUpdatedOn = (item.LastUpdatedOn != null) ? item.LastUpdatedOn?.ToString() : string.Empty,
								StateBedTypeData = item.StateBedTypeData,
								LicenseBeds = item.LicenseBeds,
								WillingToHost = item.WillingToHost,
								StaffCount = item.StaffCount,
								FacilityMetadataId = item.FacilityMetadataId,
								FacilityMetadataVersion = item.FacilityMetadataVersion,
								FacilityCommentId = item.FacilityCommentId,
								FacilityCommentVersion = item.FacilityCommentVersion,
								FacilityComment = item.FacilityComment,
								IsNewRow = item.IsNewRow,
								StateBedTypeName = stateBedType.StateBedTypeName,
								BedTypeStateId = stateBedType.BedTypeStateId,
								StateBedTypeDisplayOrder = stateBedType.StateBedTypeDisplayOrder,
								CensusData = stateBedType.CensusData,
								//Add data from CensusData manually						
								//get the first values since all values should be the same
								BedTypeName = stateBedType.CensusData.FirstOrDefault().BedTypeName,
								BedTypeId = stateBedType.CensusData.FirstOrDefault().BedTypeId,
								ClientId = stateBedType.CensusData.FirstOrDefault().ClientId,
								BedTypeDisplayOrder = stateBedType.CensusData.FirstOrDefault().BedTypeDisplayOrder,
								AvailableInFacility = stateBedType.CensusData.FirstOrDefault().AvailableInFacility,
								AvailableOutOfFacility = stateBedType.CensusData.FirstOrDefault().AvailableOutOfFacility,
								AvailableHostingCensus = stateBedType.CensusData.FirstOrDefault().AvailableHostingCensus,
								Id = stateBedType.CensusData.FirstOrDefault().Id,
								CreatedBy = stateBedType.CensusData.FirstOrDefault().CreatedBy,
								CreatedOn = stateBedType.CensusData.FirstOrDefault().CreatedOn,
								UpdatedBy = stateBedType.CensusData.FirstOrDefault().UpdatedBy,
								UpdatedOn = stateBedType.CensusData.FirstOrDefault().UpdatedOn,
								Version = stateBedType.CensusData.FirstOrDefault().Version,
								Deleted = stateBedType.CensusData.FirstOrDefault().Deleted,
								UpdatedByUserName = stateBedType.CensusData.FirstOrDefault().UpdatedByUserName,
								UpdatedOnValue = stateBedType.CensusData.FirstOrDefault().UpdatedOnValue,
								CreatedOnValue = stateBedType.CensusData.FirstOrDefault().CreatedOnValue
							};

							censusDataNew.Add(cList);
						}
					}
				}
				else
				{
					SetError(true);
				}
			}
			else
			{
				SetError(true, "An error occured while loading data");
			}

			// Reached on every outcome that does not throw, so the busy state is cleared even when
			// an error was set.
			IsBusy = false;
			ActivityDescription = "Done";

			return censusDataNew;
		}

		
		/// <summary>
		/// Get Regions For Facility Type, Hospital vs Non hospital
		/// </summary>
		/// <param name="facilityTypeId"></param>
		/// <returns></returns>
		public async Task<List<string>> GetRegionsAsync_old(int facilityTypeId)
		{
			// Besides returning the region names, this fills RegionsDictionary, selects the first
			// region and loads census data for it, so callers get the whole region-then-census
			// step in one await. It returns null on every failure path.
			SetError(false);

			List<string> regions = null;
			var data = new RegionRequestData
			{
				InputParams = new Dictionary<string, object>
				{
					{"FacilityTypeId", facilityTypeId}
				}
			};

			var requestObject = new RegionReqObject
			{
				ClientTag = Constants.ClientTag,
				Data = data
			};

			try
			{
				StringContent content = new StringContent(JsonConvert.SerializeObject(requestObject));
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var client = new HttpClient();
				client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
				var url = Constants.ServiceBaseUrl + Constants.GetRegionsForBedPollResourceUrl;
				var resp = await client.PostAsync(url, content);
				if (resp.IsSuccessStatusCode)
				{
					var result = await resp.Content.ReadAsStringAsync();
					var list = JsonConvert.DeserializeObject<RegionResponsObject>(result);
					// Regions keep the service order here, without sorting; a repeated region name
					// makes RegionsDictionary.Add throw, and the catch below reports that as an
					// exception.
					if (list != null && list.Data.Count > 0 && list.AcknowledgeType == "Success")
					{
						regions = new List<string>();
						RegionsDictionary = new Dictionary<string, int>();
						foreach (var reg in list.Data)
						{
							regions.Add(reg.Value);
							RegionsDictionary.Add(reg.Value, reg.Key);
						}

						

						// The first region returned becomes both the picker title and the
						// selection; the SelectedRegion setter already derives the same id that
						// the line after it assigns.
						RegionPickerTitle = list.Data[0].Value;
						SelectedRegion = regions[0];
						SelectedRegionId = RegionsDictionary[regions[0]];										

						// Branches on the id passed in and not on SelectedFacilityTypeId, because
						// GetFacilityTypes_old sets the selection only after this method returns.
						if (facilityTypeId == Constants.FacilityTypeIdHospital)
						{
							CensusData = await LoadCensusDataForHospitalsAsyncNew_old(list.Data[0].Key, facilityTypeId);
						}
						else
						{
							await LoadCensusDataForNonHospitals_old(list.Data[0].Key, facilityTypeId);
						}
					}
					else
					{
						SetError(true, "There are no regions configured");
					}
				}
				else
				{
					SetError(true, "An error occured while loading data");
				}
			}
			catch (Exception)
			{
				SetError(true, "An exception occured while loading data");
			}

			return regions;
		}

		/// <summary>
		/// Fetches the facility types, fills FacilityTypes and FacilityTypeDictionary and picks the
		/// default. It then awaits GetRegionsAsync_old for that default, which in turn loads census
		/// data, and sets the selection properties last.
		/// </summary>
		public async Task<List<string>> GetFacilityTypes_old()
		{
			SetError(false);

			List<string> facilityTypes = null;
			var reqObj = new FacilityTypeRequestObject
			{
				ClientTag = Constants.ClientTag,
				RequestId = string.Empty,
				Data = new FacilityTypeRequestObjectData()
			};

			try
			{
				StringContent content = new StringContent(JsonConvert.SerializeObject(reqObj));
				content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var client = new HttpClient();
				client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
				var url = Constants.ServiceBaseUrl + Constants.GetFacilityTypesForBedPollResourceUrl;
				var resp = await client.PostAsync(url, content);
				if (resp.IsSuccessStatusCode)
				{
					var result = await resp.Content.ReadAsStringAsync();

					var list = JsonConvert.DeserializeObject<FacilityTypeResponseObject>(result);
					if (list != null && list.AcknowledgeType == "Success" && list.Data.Count > 0)
					{
						facilityTypes = new List<string>();
						// Filter accordingly
						foreach (var fac in list.Data.OrderBy(t => t.Value))
						{
							// A key of -1 is skipped, so it never becomes a selectable facility
							// type; the other types are added in name order.
							if (fac.Key != -1)
							{
								facilityTypes.Add(fac.Value);
								FacilityTypeDictionary.Add(fac.Value, fac.Key);
							}
						}

						FacilityTypes = facilityTypes;

						/*Check if the expected default exists in the list
						 * if not just use the first item and locate its ID
						 */
						string defaultFacilityType;
						int defaultFacilityTypeId;

						// The configured default name is used when present; otherwise the default
						// is whichever entry the dictionary yields first.
						if (FacilityTypeDictionary.ContainsKey(Constants.DefaultBedPollFacilityType))
						{
							defaultFacilityType = FacilityTypeDictionary.FirstOrDefault(x => x.Key == Constants.DefaultBedPollFacilityType).Key;
							defaultFacilityTypeId = FacilityTypeDictionary.FirstOrDefault(x => x.Key == Constants.DefaultBedPollFacilityType).Value;
						}
						else
						{
							defaultFacilityType = FacilityTypeDictionary.FirstOrDefault().Key;
							defaultFacilityTypeId = FacilityTypeDictionary.FirstOrDefault().Value;
						}

						FacilityTypePickerTitle = defaultFacilityType;
						
						Regions = await GetRegionsAsync_old(defaultFacilityTypeId);
					
						// The SelectedFacilityType setter already resolves the id through
						// FacilityTypeDictionary; the next line sets the same id explicitly, which
						// also updates the resource type picker flags.
						SelectedFacilityType = defaultFacilityType;
						SelectedFacilityTypeId = defaultFacilityTypeId;
					}
					else
					{
						SetError(true, "There are no facility types configured");
					}
				}
				else
				{
					SetError(true, "An error occured while loading data");
				}

				IsInitialLoad = false;
			}
			catch (Exception)
			{
				SetError(true, "An exception occured while loading data");
			}

			return facilityTypes;
		}

		
		/// <summary>
		/// Loads the hospital dashboard for a region and builds one accordion row per facility, in
		/// name order, assigning them to FacilityDetails as a side effect. The CensusDataList
		/// collection it returns is created empty and nothing is added to it.
		/// </summary>
		public async Task<ObservableCollection<CensusDataList>> LoadCensusDataForHospitalsAsyncNew_old(int regionViewId, int facilityId)
		{
            SetError(false);
            List<AccordionBedPollCensusDataSource> facDetails = null;
			var censusDataNew = new ObservableCollection<CensusDataList>();

			StringContent content = new StringContent(JsonConvert.SerializeObject(new CensusRequestObject
			{
				ClientTag = Constants.ClientTag,
				RequestId = Guid.NewGuid().ToString(),
				Data = new RequestObjectData
				{
					RegionId = regionViewId.ToString(),
					FacilityId = string.Empty,
					FacilityTypeId = facilityId.ToString()
				}
			}));

			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			HttpClient client = new HttpClient();
			client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
			var url = Constants.ServiceBaseUrl + Constants.GetBedPollCensusDashboardResourceUrl;
			var resp = await client.PostAsync(url, content);
			if (resp != null && resp.IsSuccessStatusCode)
			{
				var result = await resp.Content.ReadAsStringAsync();

				var obj = JsonConvert.DeserializeObject<ServiceResponse<HospitalBedPollCensusModel>>(result);

				// A non-success acknowledgement gets the generic load error, while a success with
				// no facilities gets the no-facilities default from SetError(true).
				if (obj != null && obj.AcknowledgeType == "Success")
				{
					if (obj != null && obj.Data != null && obj.Data.BedPollFacilities != null && obj.Data.BedPollFacilities.Any())
					{
						facDetails = new List<AccordionBedPollCensusDataSource>();
						foreach (var itm in obj.Data.BedPollFacilities.OrderBy(t => t.FacilityName))
						{
							if (itm != null)
							{
								// IsExpandable is true only when more than two entries have census
								// data, because the first two are already shown on the collapsed
								// row; with three such entries it is true, with two it is false.
								model = new AccordionBedPollCensusDataSource
								{
									PrimaryTextId = itm.FacilityId,
									PrimaryText = itm.FacilityName,
									CanEdit = itm.CanEdit,
									SecondaryText = itm.LastUpdatedOn.ToString(),
									StateBedTypesAndAvailableBedSum = new ObservableCollection<StateBedTypesAndAvailableBedSum>(),
									IsExpandable = itm.BedPollFacilityCensus.Any() && itm.BedPollFacilityCensus.Count(t => t.IsCensusDataExists) > 2,
									IsSelected = false,
									RegionName = itm.RegionName,
									EditImage = "expand_n.png"
								};

								// i counts only the entries that have census data. For entries [no
								// data, A, B, C], A fills the First fields, B fills the Second
								// fields, and A, B and C all go into
								// StateBedTypesAndAvailableBedSum.
								var i = 0;
								foreach(var cdata in itm.BedPollFacilityCensus)
								{
									if (cdata.IsCensusDataExists)
									{
										if (i < 1)
										{
											model.FirstStateBedTypeName = cdata.BedTypeHHSName;
											model.FirstAvailableBedsSum = cdata.AvailableBedsDisplay;
											model.FirstStateBedTypeNameTextColor = cdata.Color;
										}
										else if (i < 2)
										{
											model.SecondStateBedTypeName = cdata.BedTypeHHSName;
											model.SecondAvailableBedsSum = cdata.AvailableBedsDisplay;
											model.SecondStateBedTypeNameTextColor = cdata.Color;
										}

										var objstatebedsum = new StateBedTypesAndAvailableBedSum
										{
											StateBedTypeName = cdata.BedTypeHHSName,
											AvailableBedsSum = cdata.AvailableBedsDisplay,
											TotalCensus = cdata.Census,
											TotalCapacity = cdata.Capacity,
											Color = cdata.Color,
											BedTypeStateId = cdata.BedTypeHHSId,
											AvailableBedRatio = cdata.CensusToCapacityRatio
										};

										model.StateBedTypesAndAvailableBedSum.Add(objstatebedsum);

										i++;
									}

								}
								facDetails.Add(model);
							}
						}

						SetError(false);
						
					}
					else
					{
                        SetError(true);
                    }
				}
				else // bad service response
				{
					SetError(true, "An error occured while loading data");
				}
			}
			else
			{
				SetError(true, "An error occured while loading data");
			}

			IsBusy = false;
			ActivityDescription = "Done";

			// Runs on every path that does not throw; on the error paths facDetails is still null
			// and is passed to the collection constructor as it is.
			FacilityDetails = new TrulyObservableCollection<AccordionBedPollCensusDataSource>(facDetails);

			return censusDataNew;
		}
		
		/// <summary>
		/// Starts the facility type load without awaiting it, so this returns before any data
		/// arrives; NewGetFacilityTypesAsync reports its own errors by toast.
		/// </summary>
		public void InitLoadAsync()
		{			
			NewGetFacilityTypesAsync();
		}

		/// <summary>
		/// Shows a loading mask while NewLoadFacilityTypesAsync runs, and leaving the using block
		/// disposes the mask. Because of ConfigureAwait(false), the code after the await may run
		/// off the main thread, which is why the loader moves its property updates to the main
		/// thread itself.
		/// </summary>
		public async Task NewGetFacilityTypesAsync()
		{
			string errorMsg = null;
			var loadingMsg = string.Format(Constants.DefaultLoading, "Facility Types");

			using (UserDialogs.Instance.Loading(loadingMsg, null, null, true, Constants.DefaultMaskType))
			{
				try
				{
					errorMsg = await NewLoadFacilityTypesAsync().ConfigureAwait(false);					
				}
				catch (Exception)
				{ }
			}

			// A null or empty message means success; any other message is shown as a toast.
			if (!string.IsNullOrEmpty(errorMsg))
			{
				UserDialogs.Instance.Toast(errorMsg,null);
			}
		}

		/// <summary>
		/// Returns an error message or null. It always hands the resulting dictionary, which is
		/// null on any failure, to NewPopulateFacilityTypes on the main thread, so a failed load
		/// clears the facility type selection instead of keeping the old values.
		/// </summary>
		public async Task<string> NewLoadFacilityTypesAsync()
		{
			string errorMsg = null;
			Dictionary<string, int> facilityTypeDictionary = null;

			var reqObj = new FacilityTypeRequestObject
			{
				ClientTag = Constants.ClientTag,
				RequestId = string.Empty,
				Data = new FacilityTypeRequestObjectData()
			};

			try
			{
				var response = await reqObj.PostAsync<FacilityTypeRequestObject, FacilityTypeResponseObject>(Constants.GetFacilityTypesForBedPollResourceUrl).ConfigureAwait(false);

				// Message precedence: an empty list gives the no-facility-types text, a
				// non-success reply with a Message gives that message with the HTML stripped, and
				// anything else gives the generic text.
				if (response != null && response.AcknowledgeType == "Success")
				{
					if (response.Data != null && response.Data.Any())
					{
						facilityTypeDictionary = new Dictionary<string, int>();
						// Filter accordingly
						foreach (var fac in response.Data.OrderBy(t => t.Value))
						{
							if (fac.Key != -1)
							{
								facilityTypeDictionary.Add(fac.Value, fac.Key);
							}
						}
					}
					else
					{
						errorMsg = "There are no facility types configured";
					}
				}
				else if (response != null && !string.IsNullOrEmpty(Convert.ToString(response.Message)))
				{
					errorMsg = Convert.ToString(response.Message).StripHtmlCharsFromString();
				}
				else
				{
					errorMsg = "An error occured while loading data";
				}
			}
			catch (Exception)
			{
				errorMsg = "An exception occured while loading data";
			}

			//Populate the facility types and update
			if (ThreadHelper.IsOnMainThread)
			{
				NewPopulateFacilityTypes(facilityTypeDictionary);
			}
			else
			{
				// BeginInvokeOnMainThread queues the update and returns, so this method can return
				// before the bound properties change.
				Device.BeginInvokeOnMainThread(() =>
				{
					NewPopulateFacilityTypes(facilityTypeDictionary);
				});
			}

			return errorMsg;
		}

		/// <summary>
		/// The dictionary is assigned before SelectedFacilityType, because that setter looks the
		/// name up in it. SelectedFacilityTypeId is then set explicitly to the same id, which also
		/// refreshes the resource type picker flags.
		/// </summary>
		void NewPopulateFacilityTypes(Dictionary<string, int> facilityTypeDictionary)
		{
			if (facilityTypeDictionary != null && facilityTypeDictionary.Any())
			{
				// The default is the configured default name when present, else the first entry
				// yielded; the entries were added in name order.
				var defaultItem = facilityTypeDictionary.ContainsKey(Constants.DefaultBedPollFacilityType) ?
					facilityTypeDictionary.FirstOrDefault(x => x.Key == Constants.DefaultBedPollFacilityType) : facilityTypeDictionary.FirstOrDefault();

				FacilityTypeDictionary = facilityTypeDictionary;
				FacilityTypes = facilityTypeDictionary.Select(t => t.Key).ToList();
				FacilityTypePickerTitle = defaultItem.Key;
				SelectedFacilityType = defaultItem.Key;
				SelectedFacilityTypeId = defaultItem.Value;
			}
			else
			{
				// After a failed or empty load every facility type property is cleared and the id
				// becomes -1, which the later loads reject as not positive.
				FacilityTypeDictionary = null;
				FacilityTypes = null;
				FacilityTypePickerTitle = null;
				SelectedFacilityType = null;
				SelectedFacilityTypeId = -1;
			}
		}

		/// <summary>
		/// Rejects a non-positive id with a toast before making any request. Otherwise it shows a
		/// loading mask, runs NewLoadRegionsAsync and toasts any error that comes back. The
		/// SelectedResourceType setter calls this without awaiting it.
		/// </summary>
		public async Task NewGetRegionsAsync(int facilityTypeId)
		{
			string errorMsg = null;

			if (facilityTypeId <= 0)
			{
				errorMsg = "Cannot fetch regions";
				UserDialogs.Instance.Toast(errorMsg, null);
				return;
			}

			var loadingMsg = string.Format(Constants.DefaultLoading, "Regions");

			using (UserDialogs.Instance.Loading(loadingMsg, null, null, true, Constants.DefaultMaskType))
			{
				try
				{
					errorMsg = await NewLoadRegionsAsync(facilityTypeId).ConfigureAwait(false);
				}
				catch (Exception)
				{ }
			}

			if (!string.IsNullOrEmpty(errorMsg))
			{
				UserDialogs.Instance.Toast(errorMsg,null);
			}
		}

		/// <summary>
		/// Has the same shape as NewLoadFacilityTypesAsync, but posts the facility type id as an
		/// input parameter and builds a region name-to-id map in ascending id order. The map, or
		/// null, always goes to NewPopulateRegions on the main thread.
		/// </summary>
		public async Task<string> NewLoadRegionsAsync(int facilityTypeId)
		{
			string errorMsg = null;
			Dictionary<string, int> regionDictionary = null;
			var data = new RegionRequestData
			{
				InputParams = new Dictionary<string, object>
				{
					{ "FacilityTypeId", facilityTypeId }
				}
			};

			var requestObject = new RegionReqObject
			{
				ClientTag = Constants.ClientTag,
				Data = data
			};

			try
			{
				// PostAsync comes from ResourceManagement.Extensions and takes the resource url;
				// the checks below treat a null reply as a failure.
				var response = await requestObject.PostAsync<RegionReqObject, RegionResponsObject>(Constants.GetRegionsForBedPollResourceUrl).ConfigureAwait(false);

				if (response != null && response.AcknowledgeType == "Success")
				{
					if (response.Data != null && response.Data.Any())
					{
						regionDictionary = new Dictionary<string, int>();
						// A repeated region name makes Add throw; the catch then reports the
						// exception text, while the partly built dictionary is still passed to
						// NewPopulateRegions.
						foreach (var reg in response.Data.OrderBy(t => t.Key))
						{
							regionDictionary.Add(reg.Value, reg.Key);
						}
					}
					else
					{
						errorMsg = "There are no regions configured";
					}
				}
				else if (response != null && !string.IsNullOrEmpty(Convert.ToString(response.Message)))
				{
					errorMsg = Convert.ToString(response.Message).StripHtmlCharsFromString();
				}
				else
				{
					errorMsg = "An error occured while loading regions";
				}
			}
			catch (Exception)
			{
				errorMsg = "An exception occured while loading data";
			}

			if (ThreadHelper.IsOnMainThread)
			{
				NewPopulateRegions(regionDictionary);
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					NewPopulateRegions(regionDictionary);
				});
			}

			return errorMsg;
		}

		/// <summary>
		/// Selects the first entry the dictionary yields, and the entries were added in ascending
		/// id order. RegionsDictionary is assigned first so that the SelectedRegion setter can
		/// resolve the id.
		/// </summary>
		void NewPopulateRegions(Dictionary<string, int> regionDictionary)
		{
			if (regionDictionary != null && regionDictionary.Any())
			{
				var defaultItem = regionDictionary.FirstOrDefault();				

				RegionsDictionary = regionDictionary;
				Regions = regionDictionary.Select(t => t.Key).ToList();
				RegionPickerTitle = defaultItem.Key;
				SelectedRegion = defaultItem.Key;
				SelectedRegionId = defaultItem.Value;
			}
			else
			{
				// Clearing sets SelectedRegionId to -1, so NewRefreshList toasts instead of
				// requesting census data until a region is loaded.
				RegionsDictionary = null;
				Regions = null;
				RegionPickerTitle = null;
				SelectedRegion = null;
				SelectedRegionId = -1;
			}
		}

		/// <summary>
		/// Rejects non-positive ids with a toast. Otherwise it sets IsBusy, runs the loader under a
		/// loading mask, clears IsBusy and toasts any error that comes back. IsBusy goes through
		/// the main thread because after the ConfigureAwait(false) await this code may be on a
		/// worker thread.
		/// </summary>
		public async Task NewGetCensusDataForNonHospitalsAsync(int regionViewId, int facilityTypeId)
		{
			string errorMsg = null;

			if (facilityTypeId <= 0 || regionViewId <= 0)
			{
				errorMsg = "Cannot fetch census data";
				UserDialogs.Instance.Toast(errorMsg, null);
				return;
			}

			var loadingMsg = string.Format(Constants.DefaultLoading, "Census Data");            

            if (ThreadHelper.IsOnMainThread)
            {
                IsBusy = true;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = true;
                });
            }
            // The mask stays up until the awaited loader finishes; exceptions are swallowed here
            // because the loader already turns its own failures into messages.
            using (UserDialogs.Instance.Loading(loadingMsg, null, null, true, Constants.DefaultMaskType))
			{
				try
				{
					errorMsg = await NewLoadCensusDataForNonHospitalsAsync(regionViewId, facilityTypeId).ConfigureAwait(false);
				}
				catch (Exception)
				{ }
			}

            if (ThreadHelper.IsOnMainThread)
            {
                IsBusy = false;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = false;
                });
            }

            if (!string.IsNullOrEmpty(errorMsg))
			{
				UserDialogs.Instance.Toast(errorMsg,null);
			}
		}

		/// <summary>
		/// Builds the summary rows off the main thread from the flattened list and publishes both
		/// lists together on the main thread. On any error it publishes nulls instead, which also
		/// switches the dashboard to the non-hospital view.
		/// </summary>
		async Task<string> NewLoadCensusDataForNonHospitalsAsync(int regionViewId, int facilityId)
		{
			string errorMsg = null;

			try
			{
				var response = await NewLoadCensusDataListForNonHospitalsAsync(regionViewId, facilityId).ConfigureAwait(false);

				// Success needs no error text and a non-empty list; a null tuple, or an empty list
				// without text, leads to the unknown-error message.
				if (response != null && string.IsNullOrEmpty(response.Item1) && response.Item2 != null && response.Item2.Any())
				{
					var censusData = response.Item2;
					var items = new List<NonHospitalsDisplayModel>();

					foreach (var fac in censusData.Where(t => t.CensusData != null))
					{
						// Unlike LoadCensusDataForNonHospitals_old, these rows are not sorted by
						// facility name and CanEdit is carried over. The arithmetic is the same:
						// Census is the in-facility plus the out-of-facility count, and
						// AvailableBeds is LicenseBeds minus Census.
						int sum = fac.CensusData.Sum(x => x.AvailableInFacility);
						int hostingCensus = fac.CensusData.Sum(x => x.AvailableOutOfFacility);
						var redNumbers = fac.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.RedBedTypeName);
						var yellowNumbers = fac.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.YellowBedTypeName);
						var greenNumbers = fac.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.GreenBedTypeName);

						var displayObj = new NonHospitalsDisplayModel
						{
							BedTypeDisplayOrder = fac.BedTypeDisplayOrder,
							FacilityName = fac.FacilityName,
							IsTap = false,
							source = "expand_n.png",
							Updateiconsource = "edit_n",
							CanEdit = fac.CanEdit,
							Id = fac.Id,
							StaffCount = fac.StaffCount,
							WillingToHost = fac.WillingToHost,
							LastUpdatedOn = fac.LastUpdatedOn,
							LicenseBeds = fac.LicenseBeds,
							Census = sum + hostingCensus,
							AvailableBeds = fac.LicenseBeds - (sum + hostingCensus),
							AvailableInFacility = sum,
							AvailableOutOfFacility = hostingCensus,
							AvailableHostingCensus = fac.CensusData.Sum(x => x.AvailableHostingCensus)
						};

						displayObj.InFacilityForYellow = yellowNumbers?.AvailableInFacility ?? 0;
						displayObj.OutFacilityForYellow = yellowNumbers?.AvailableOutOfFacility ?? 0;
						displayObj.HostingCensusForYellow = yellowNumbers?.AvailableHostingCensus ?? 0;
						displayObj.TotalForYellow = displayObj.InFacilityForYellow + displayObj.OutFacilityForYellow + displayObj.HostingCensusForYellow;

						displayObj.OutFacilityForGreen = greenNumbers?.AvailableOutOfFacility ?? 0;
						displayObj.InFacilityForGreen = greenNumbers?.AvailableInFacility ?? 0;
						displayObj.HostingCensusForGreen = greenNumbers?.AvailableHostingCensus ?? 0;
						displayObj.TotalForGreen = displayObj.OutFacilityForGreen + displayObj.InFacilityForGreen + displayObj.HostingCensusForGreen;

						displayObj.InFacilityForRed = redNumbers?.AvailableInFacility ?? 0;
						displayObj.OutFacilityForRed = redNumbers?.AvailableOutOfFacility ?? 0;
						displayObj.HostingCensusForRed = redNumbers?.AvailableHostingCensus ?? 0;
						displayObj.TotalForRed = displayObj.InFacilityForRed + displayObj.OutFacilityForRed + displayObj.HostingCensusForRed;

						items.Add(displayObj);
					}

					if (ThreadHelper.IsOnMainThread)
					{
						NewPopulateCensusDataForNonHospitals(censusData, items);
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							NewPopulateCensusDataForNonHospitals(censusData, items);
						});
					}
				}
				else
				{
					if (response != null && !string.IsNullOrEmpty(response.Item1))
					{
						errorMsg = response.Item1;
					}
					else
					{
						errorMsg = "An unknown error occured while loading census data";
					}
				}
			}
			catch (Exception)
			{
				errorMsg = "An exception occured while loading data";
			}

			// The error path publishes nulls, so a failed refresh does not leave the previous
			// region's rows on screen.
			if (!string.IsNullOrEmpty(errorMsg))
			{
				if (ThreadHelper.IsOnMainThread)
				{
					NewPopulateCensusDataForNonHospitals(null, null);
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						NewPopulateCensusDataForNonHospitals(null, null);
					});

				}
			}
			
			return errorMsg;
		}

		/// <summary>
		/// Returns a pair: Item1 is an error message or null, and Item2 is the flattened rows or
		/// null. If the facilities in a successful reply have no census entries, the result is an
		/// empty list with no message, which NewLoadCensusDataForNonHospitalsAsync reports as an
		/// unknown error.
		/// </summary>
		public async Task<Tuple<string, List<CensusDataListForNonHospital>>> NewLoadCensusDataListForNonHospitalsAsync(int regionViewId, int facilityId)
		{
			string errorMsg = null;
			List<CensusDataListForNonHospital> censusDataNew = null;

			// The facility type id goes in FacilityTypeId and FacilityId is left empty; both ids
			// are sent as strings.
			var reqObject = new CensusRequestObject
			{
				ClientTag = Constants.ClientTag,
				RequestId = "3269b408-8ec5-4f21-a312-7786360ea510",
				Data = new RequestObjectData
				{
					RegionId = regionViewId.ToString(),
					FacilityId = string.Empty,
					FacilityTypeId = facilityId.ToString()
				}
			};

			try
			{
				var response = await reqObject.PostAsync<CensusRequestObject, RespObjectForFacility>(Constants.GetBedPollCensusResourceUrl).ConfigureAwait(false);

				if (response != null && response.AcknowledgeType == "Success")
				{
					if (response.Data != null && response.Data.Any())
					{
						censusDataNew = new List<CensusDataListForNonHospital>();

						foreach (var item in response.Data)
						{
							// The rows are flattened into one per facility per state bed type. The
							// bed-level fields are copied from the first CensusData entry of that
							// state bed type, so a state bed type without census rows gives no row.
							foreach (var stateBedType in item.StateBedTypeData.Where(t => t.CensusData != null && t.CensusData.Any()))
							{
								var cList = new CensusDataListForNonHospital
								{
									FacilityId = item.FacilityId,
									FacilityTypeId = item.FacilityTypeId,
									FacilityName = item.FacilityName,	
									LastUpdatedOn = (item.LastUpdatedOn != null) ? item.LastUpdatedOn?.ToString() : string.Empty,
									StateBedTypeData = item.StateBedTypeData,
									CanEdit = item.CanEdit,
									LicenseBeds = item.LicenseBeds,
									WillingToHost = item.WillingToHost,
									StaffCount = item.StaffCount,
									FacilityMetadataId = item.FacilityMetadataId,
									FacilityMetadataVersion = item.FacilityMetadataVersion,
									FacilityCommentId = item.FacilityCommentId,
									FacilityCommentVersion = item.FacilityCommentVersion,
									FacilityComment = item.FacilityComment,
									IsNewRow = item.IsNewRow,
									StateBedTypeName = stateBedType.StateBedTypeName,
									BedTypeStateId = stateBedType.BedTypeStateId,
									StateBedTypeDisplayOrder = stateBedType.StateBedTypeDisplayOrder,
									CensusData = stateBedType.CensusData,
									//Add data from CensusData manually						
									//get the first values since all values should be the same
									BedTypeName = stateBedType.CensusData.FirstOrDefault().BedTypeName,
									BedTypeId = stateBedType.CensusData.FirstOrDefault().BedTypeId,
									ClientId = stateBedType.CensusData.FirstOrDefault().ClientId,
									BedTypeDisplayOrder = stateBedType.CensusData.FirstOrDefault().BedTypeDisplayOrder,
									AvailableInFacility = stateBedType.CensusData.FirstOrDefault().AvailableInFacility,
									AvailableOutOfFacility = stateBedType.CensusData.FirstOrDefault().AvailableOutOfFacility,
									AvailableHostingCensus = stateBedType.CensusData.FirstOrDefault().AvailableHostingCensus,
									Id = stateBedType.CensusData.FirstOrDefault().Id,
									CreatedBy = stateBedType.CensusData.FirstOrDefault().CreatedBy,
									CreatedOn = stateBedType.CensusData.FirstOrDefault().CreatedOn,
									UpdatedBy = stateBedType.CensusData.FirstOrDefault().UpdatedBy,
									UpdatedOn = stateBedType.CensusData.FirstOrDefault().UpdatedOn,
									Version = stateBedType.CensusData.FirstOrDefault().Version,
									Deleted = stateBedType.CensusData.FirstOrDefault().Deleted,
									UpdatedByUserName = stateBedType.CensusData.FirstOrDefault().UpdatedByUserName,
									UpdatedOnValue = stateBedType.CensusData.FirstOrDefault().UpdatedOnValue,
									CreatedOnValue = stateBedType.CensusData.FirstOrDefault().CreatedOnValue
								};

								censusDataNew.Add(cList);
							}

						}						
					}
					else
					{
						errorMsg = "There are no facilities configured";
					}
				}
				else if (response != null && !string.IsNullOrEmpty(Convert.ToString(response.Message)))
				{
					errorMsg = Convert.ToString(response.Message).StripHtmlCharsFromString();
				}
				else
				{
					errorMsg = "An error occured while loading census data for non hospitals";
				}
			}
			catch (Exception)
			{
				errorMsg = "An exception occured while loading census data for non hospitals";
			}

			return Tuple.Create(errorMsg, censusDataNew);
		}

		/// <summary>
		/// Null or empty inputs set the bound lists to null, not to empty collections; in both
		/// cases the view switches to non-hospital data.
		/// </summary>
		void NewPopulateCensusDataForNonHospitals(List<CensusDataListForNonHospital> censusData,List<NonHospitalsDisplayModel> items)
		{
			if (censusData != null && censusData.Any())
			{
				CensusDataForFacility = new ObservableCollection<CensusDataListForNonHospital>(censusData);
			}
			else
			{
				CensusDataForFacility = null;
			}

			if (items != null && items.Any())
			{
				NonHospitalsDisplayModelList = new TrulyObservableCollection<NonHospitalsDisplayModel>(items);
			}
			else
			{
				NonHospitalsDisplayModelList = null;
			}

			ShowHospitalData = false;
			ShowNonHospitalData = true;
		}

		/// <summary>
		/// Also requires a resource type id, because the hospital request is filtered by it;
		/// without one the call toasts and returns before showing any loading mask.
		/// </summary>
		public async Task NewGetCensusDataForHospitalsAsync(int regionViewId, int facilityTypeId)
		{
			string errorMsg = null;

			if (facilityTypeId <= 0 || regionViewId <= 0 || string.IsNullOrEmpty(SelectedResourceTypeId))
			{
				errorMsg = "Cannot fetch census data";
				UserDialogs.Instance.Toast(errorMsg, null);
				return;
			}

			var loadingMsg = string.Format(Constants.DefaultLoading, "Census Data");

			if (ThreadHelper.IsOnMainThread)
			{
				IsBusy = true;
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					IsBusy = true;
				});
			}
			using (UserDialogs.Instance.Loading(loadingMsg, null, null, true, Constants.DefaultMaskType))
			{
				try
				{
					errorMsg = await NewLoadCensusDataForHospitalsAsync(regionViewId, facilityTypeId).ConfigureAwait(false);
				}
				catch (Exception)
				{ }
			}

			if (ThreadHelper.IsOnMainThread)
			{
				IsBusy = false;
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					IsBusy = false;
				});
			}

			if (!string.IsNullOrEmpty(errorMsg))
			{
				UserDialogs.Instance.Toast(errorMsg,null);
			}
		}

		/// <summary>
		/// Mirrors the non-hospital loader: on success the rows are published on the main thread,
		/// on any error nulls are published, and the message is returned for the caller to toast.
		/// </summary>
		public async Task<string> NewLoadCensusDataForHospitalsAsync(int regionViewId, int facilityId)
		{
			string errorMsg = null;

			try
			{
				var resp = await NewLoadCensusDataListForHospitalsAsync(regionViewId, facilityId).ConfigureAwait(false);
				if (resp != null && string.IsNullOrEmpty(resp.Item1) && resp.Item2 != null && resp.Item2.Any())
				{
					if (ThreadHelper.IsOnMainThread)
					{
						NewPopulateCensusDataForHospitals(resp.Item2);
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							NewPopulateCensusDataForHospitals(resp.Item2);
						});
					}
					
				}
				else
				{
					if (resp != null && !string.IsNullOrEmpty(resp.Item1))
					{
						errorMsg = resp.Item1;
					}
					else
					{
						errorMsg = "An unknown error occured while loading census data";
					}
				}
			}
			catch (Exception)
			{
				errorMsg = "An exception occured while loading census data";
			}
			
			if (!string.IsNullOrEmpty(errorMsg))
			{
				if (ThreadHelper.IsOnMainThread)
				{
					NewPopulateCensusDataForHospitals(null);
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						NewPopulateCensusDataForHospitals(null);
					});
				}
			}
			
			return errorMsg;
		}

		public async Task<Tuple<string, List<AccordionBedPollCensusDataSource>>> NewLoadCensusDataListForHospitalsAsync(int regionViewId, int facilityId)
		{
			string errorMsg = null;
			List<AccordionBedPollCensusDataSource> facDetails = null;
			// Each load builds its own rows: the dashboard can run two loads at once.
			AccordionBedPollCensusDataSource model = null;

			// ResourceTypeId is read from SelectedResourceTypeId when the request is built, so
			// changing the resource type during the await does not affect this request.
			var reqObject = new CensusRequestObject
			{
				ClientTag = Constants.ClientTag,
				RequestId = Guid.NewGuid().ToString(),
				Data = new RequestObjectData
				{
					RegionId = regionViewId.ToString(),
					FacilityTypeId = facilityId.ToString(),
					ResourceTypeId = SelectedResourceTypeId
				}
			};

			try
			{
				var response = await reqObject.PostAsync<CensusRequestObject, ServiceResponse<HospitalBedPollCensusModel>>(Constants.GetBedPollCensusDashboardByResourceTypeIdResourceUrl).ConfigureAwait(false);

				if (response != null && response.AcknowledgeType == "Success")
				{
					if (response.Data != null && response.Data.BedPollFacilities != null && response.Data.BedPollFacilities.Any())
					{
						facDetails = new List<AccordionBedPollCensusDataSource>();
						foreach (var itm in response.Data.BedPollFacilities)
						{
							if (itm != null)
							{
								// Unlike the _old loader, this copies the facility metadata into
								// the row and keeps the service order instead of sorting by name;
								// IsExpandable still needs more than two entries with census data.
								model = new AccordionBedPollCensusDataSource
								{
									PrimaryTextId = itm.FacilityId,
									PrimaryText = itm.FacilityName,
									CanEdit = itm.CanEdit,
									SecondaryText = itm.LastUpdatedOn.ToString(),
									StateBedTypesAndAvailableBedSum = new ObservableCollection<StateBedTypesAndAvailableBedSum>(),
									IsExpandable = itm.BedPollFacilityCensus.Any() && itm.BedPollFacilityCensus.Count(t => t.IsCensusDataExists) > 2,
									IsSelected = false,
									RegionName = itm.RegionName,
									FacilityName = itm.FacilityName,
									LastUpdatedOn = itm.LastUpdatedOn,
									LicenseBeds = itm.LicenseBeds,
									WillingToHost = itm.WillingToHost,
									StaffCount = itm.StaffCount,
									FacilityMetadataId = itm.FacilityMetadataId,
									FacilityMetadataVersion = itm.FacilityMetadataVersion,
									FacilityCommentId = itm.FacilityCommentId,
									FacilityCommentVersion = itm.FacilityCommentVersion,
									IsNewRow = itm.IsNewRow,
									EditImage = "expand_n.png"
								};

								// The first two entries with census data fill the collapsed-row
								// First and Second fields, and every such entry, those two
								// included, is listed in StateBedTypesAndAvailableBedSum.
								var i = 0;
								foreach (var cdata in itm.BedPollFacilityCensus)
								{
									if (cdata.IsCensusDataExists)
									{
										if (i < 1)
										{
											model.FirstStateBedTypeName = cdata.BedTypeHHSName;
											model.FirstAvailableBedsSum = cdata.AvailableBedsDisplay;
											model.FirstStateBedTypeNameTextColor = cdata.Color;
										}
										else if (i < 2)
										{
											model.SecondStateBedTypeName = cdata.BedTypeHHSName;
											model.SecondAvailableBedsSum = cdata.AvailableBedsDisplay;
											model.SecondStateBedTypeNameTextColor = cdata.Color;
										}

										var objstatebedsum = new StateBedTypesAndAvailableBedSum
										{
											StateBedTypeName = cdata.BedTypeHHSName,
											AvailableBedsSum = cdata.AvailableBedsDisplay,
											TotalCensus = cdata.Census,
											TotalCapacity = cdata.Capacity,
											Color = cdata.Color,
											BedTypeStateId = cdata.BedTypeHHSId,
											AvailableBedRatio = cdata.CensusToCapacityRatio
										};

										model.StateBedTypesAndAvailableBedSum.Add(objstatebedsum);

										i++;
									}

								}
								facDetails.Add(model);
							}
						}
					}
					else
					{
						errorMsg = "There are no facilities configured";
					}
				}
				else if (response != null && !string.IsNullOrEmpty(Convert.ToString(response.Message)))
				{
					errorMsg = Convert.ToString(response.Message).StripHtmlCharsFromString();
				}
				else
				{
					errorMsg = "An error occured while loading census data";
				}
			}
			catch (Exception)
			{
				errorMsg = "An exception occured while loading census data";
			}

			return Tuple.Create(errorMsg, facDetails);
		}

		/// <summary>
		/// Publishes the accordion rows, or null when there are none, and switches the dashboard to
		/// the hospital view.
		/// </summary>
		void NewPopulateCensusDataForHospitals(List<AccordionBedPollCensusDataSource> items)
		{
			if (items != null && items.Any())
			{
				FacilityDetails = new TrulyObservableCollection<AccordionBedPollCensusDataSource>(items);
			}
			else
			{
				FacilityDetails = null;
			}

			ShowHospitalData = true;
			ShowNonHospitalData = false;
		}



		/// <summary>
		/// Declared async void because a Command runs it. It branches on the current facility type
		/// and passes the current region id, so a -1 left by a failed region load ends in the
		/// "Cannot fetch census data" toast.
		/// </summary>
		private async void NewRefreshList()
		{
			if (SelectedFacilityTypeId == Constants.FacilityTypeIdHospital)
			{
				await NewGetCensusDataForHospitalsAsync(SelectedRegionId, SelectedFacilityTypeId).ConfigureAwait(false);
			}
			else
			{
				await NewGetCensusDataForNonHospitalsAsync(SelectedRegionId, SelectedFacilityTypeId).ConfigureAwait(false);
			}
		}

		#region For Resource Type
		/// <summary>
		/// Loads the resource types under a loading mask and populates them on the main thread.
		/// Populating selects a default, and that selection starts the hospital region reload
		/// through the SelectedResourceType setter. Unlike the other loaders, a failure only toasts
		/// and leaves the previous resource types in place.
		/// </summary>
		public async Task NewGetSubFormsAsync()
		{
			string errorMsg = null;
			IDictionary<string, string> resourceTypeDictionary = null;

			var loadingMsg = string.Format(Constants.DefaultLoading, "Resource Types");
			Tuple<IDictionary<string, string>, string> result = null;
			using (UserDialogs.Instance.Loading(loadingMsg, null, null, true, Constants.DefaultMaskType))
			{
				try
				{
					result = await NewLoadSubFormsAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{ }
			}

			// result stays null only if the awaited call throws; in that case nothing is toasted
			// or changed.
			if (result != null)
			{
				resourceTypeDictionary = result.Item1;
				errorMsg = result.Item2;
				if (!string.IsNullOrEmpty(errorMsg))
				{
					UserDialogs.Instance.Toast(errorMsg,null);
				}
				else
				{
					if (ThreadHelper.IsOnMainThread)
					{
						NewPopulateSubForms(resourceTypeDictionary);
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							NewPopulateSubForms(resourceTypeDictionary);
						});
					}
				}
			}
		}

		/// <summary>
		/// Returns either the name-to-id map or an error message, never both; the request's Data is
		/// the fixed string assigned below.
		/// </summary>
		async Task<Tuple<IDictionary<string, string>, string>> NewLoadSubFormsAsync()
		{
			string errorMsg = null;
			Dictionary<string, string> resourceTypeDictionary = null;
			var data = "Test";
			var requestObject = new TypeRequestObject
			{
				ClientTag = Constants.ClientTag,
				Data = data
			};

			try
			{
				var response = await requestObject.PostAsync<TypeRequestObject, TypeResponseObject>(Constants.SubFormsResourceUrl).ConfigureAwait(false);

				if (response != null && response.AcknowledgeType == "Success" && response.Data != null && response.Data.Any())
				{
					resourceTypeDictionary = new Dictionary<string, string>();
					foreach (var subform in response.Data.OrderBy(t => t.SubFormName))
					{
						// Names are sorted first, and a repeated name keeps the first id seen;
						// OrderBy is stable, so for two entries with the same name that arrive
						// with ids 7 and then 9, id 7 is kept.
						if (!resourceTypeDictionary.ContainsKey(subform.SubFormName))
						{
							resourceTypeDictionary.Add(subform.SubFormName, subform.ResourceTypeId);
						}
					}

					if (resourceTypeDictionary != null && resourceTypeDictionary.Any())
					{
						return Tuple.Create((IDictionary<string, string>)resourceTypeDictionary, (string)null);
					}
					else
					{
						errorMsg = "There are no resource types configured";
						return Tuple.Create((IDictionary<string, string>)null, errorMsg);
					}
				}
				else if (response != null && !string.IsNullOrEmpty(Convert.ToString(response.Message)))
				{
					errorMsg = Convert.ToString(response.Message).StripHtmlCharsFromString();
					return Tuple.Create((IDictionary<string, string>)null, errorMsg);
				}
				else
				{
					errorMsg = "An error occured while loading resource types";
					return Tuple.Create((IDictionary<string, string>)null, errorMsg);
				}
			}
			catch (Exception)
			{
				errorMsg = "An exception occured while loading resource types";
				return Tuple.Create((IDictionary<string, string>)null, errorMsg);
			}
		}

		/// <summary>
		/// The dictionary is stored before SelectedResourceType is set, so that setter can resolve
		/// the id; the default is the entry named ED when present, else the first entry. On empty
		/// input SelectedResourceType is set to null, which still starts a region reload when the
		/// hospital facility type is selected.
		/// </summary>
		void NewPopulateSubForms(IDictionary<string, string> subFormDictionary)
		{
			if (subFormDictionary != null && subFormDictionary.Any())
			{
				_resourceTypeDictionary = subFormDictionary;
				ResourceTypes = subFormDictionary.Select(t => t.Key).ToList();

				var defaultItem = subFormDictionary.Any(t => t.Key == "ED") ?
					subFormDictionary.FirstOrDefault(t => t.Key == "ED") : subFormDictionary.FirstOrDefault();

				SelectedResourceType = defaultItem.Key;
			}
			else
			{
				_resourceTypeDictionary = null;
				ResourceTypes = null;
				SelectedResourceType = null;
			}
		}
		#endregion For Resource Type

	}
}
