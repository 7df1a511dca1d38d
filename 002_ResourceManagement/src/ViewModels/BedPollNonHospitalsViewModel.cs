/*
 * Backs an editable census form for a non-hospital facility. It copies the loaded facility's staff
 * count, willing-to-host count, and the in-facility, out-of-facility and hosting counts of three
 * bed types into bindable properties. It keeps each bed type's total in step as those counts
 * change, and posts the edited values back as one save request. The save command runs
 * NewUpdateNonHospitalsAsync, which shows a loading dialog, awaits NewSaveNonHospitalsAsync to
 * build and post the request, then resets the background colour and either toasts the error or
 * broadcasts a saved message. UpdateNonHospitals_old builds the same request but posts it through
 * its own HttpClient and reports through HasError and ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ResourceManagement.ViewModels
{
    public class BedPollNonHospitalsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for HasError; within this class only UpdateNonHospitals_old writes it,
        /// false after an acknowledged save and true after any failure.
        /// </summary>
        bool _HasError;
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
        /// Backing field for ErrorMessage; UpdateNonHospitals_old sets it to null on success and to
        /// a user-facing message on every failure path.
        /// </summary>
        string _ErrorMessage;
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
        /// The facility data the view model was built from. Both save methods read ids, versions,
        /// metadata, the comment and StateBedTypeData from it, and send its staff and
        /// willing-to-host values as the "current" ones beside the edited properties.
        /// </summary>
        public CensusDataListForNonHospital censusDataListForNonHospitals;
        public INavigation _navigation;

        /// <summary>
        /// Backing field for bgcolor: "White" after loading and after a save ends, another colour
        /// while a save runs.
        /// </summary>
        string _bgcolor;
        /// <summary>
        /// Per bed type there are three editable counts, a derived total, and an error flag with
        /// its message; the red, yellow and green groups are laid out the same way.
        /// </summary>
        int _InFacilityForRed;
        int _OutFacilityForRed;
        int _HostingCensusForRed;
        int _TotalForRed;
        bool _HasErrorForRed;
        string _ErrorMessageForRed;

        int _InFacilityForYellow;
        int _OutFacilityForYellow;
        int _HostingCensusForYellow;
        int _TotalForYellow;
        bool _HasErrorForYellow;
        string _ErrorMessageForYellow;

        int _InFacilityForGreen;
        int _OutFacilityForGreen;
        int _HostingCensusForGreen;
        int _TotalForGreen;
        bool _HasErrorForGreen;
        string _ErrorMessageForGreen;

        /// <summary>
        /// Edited staff count; the loaded value stays on censusDataListForNonHospitals and is sent
        /// alongside it as CurrentStaffCount.
        /// </summary>
        int _StaffCount;
        bool _HasErrorForStaffCount;
        string _ErrorMessageForStaffCount;

        int _WillingToHost;
        bool _HasErrorForWillingToHost;
        string _ErrorMessageForWillingToHost;

        /// <summary>
        /// Each setter raises PropertyChanged with its own name as a literal string; the handler in
        /// this class matches those exact strings to recompute totals, so renaming a count property
        /// means changing the handler's string too.
        /// </summary>
        public int InFacilityForRed
        {
            get
            {
                return _InFacilityForRed;
            }
            set
            {
                _InFacilityForRed = value;
                OnPropertyChanged("InFacilityForRed");
            }
        }

        public int OutFacilityForRed
        {
            get
            {
                return _OutFacilityForRed;
            }
            set
            {
                _OutFacilityForRed = value;
                OnPropertyChanged("OutFacilityForRed");
            }
        }

        public int HostingCensusForRed
        {
            get
            {
                return _HostingCensusForRed;
            }
            set
            {
                _HostingCensusForRed = value;
                OnPropertyChanged("HostingCensusForRed");
            }
        }

        /// <summary>
        /// Derived value: set in the constructor and by the PropertyChanged handler as the sum of
        /// the three red counts; neither save method sends it.
        /// </summary>
        public int TotalForRed
        {
            get
            {
                return _TotalForRed;
            }
            set
            {
                _TotalForRed = value;
                OnPropertyChanged("TotalForRed");
            }
        }

        /// <summary>
        /// Nothing in this class sets this flag; while it is true, the handler leaves TotalForRed
        /// unchanged when a red count changes.
        /// </summary>
        public bool HasErrorForRed
        {
            get
            {
                return _HasErrorForRed;
            }
            set
            {
                _HasErrorForRed = value;
                OnPropertyChanged("HasErrorForRed");
            }
        }

        public string ErrorMessageForRed
        {
            get
            {
                return _ErrorMessageForRed;
            }
            set
            {
                _ErrorMessageForRed = value;
                OnPropertyChanged("ErrorMessageForRed");
            }
        }




        public int InFacilityForYellow
        {
            get
            {
                return _InFacilityForYellow;
            }
            set
            {
                _InFacilityForYellow = value;
                OnPropertyChanged("InFacilityForYellow");
            }
        }

        public int OutFacilityForYellow
        {
            get
            {
                return _OutFacilityForYellow;
            }
            set
            {
                _OutFacilityForYellow = value;
                OnPropertyChanged("OutFacilityForYellow");
            }
        }

        public int HostingCensusForYellow
        {
            get
            {
                return _HostingCensusForYellow;
            }
            set
            {
                _HostingCensusForYellow = value;
                OnPropertyChanged("HostingCensusForYellow");
            }
        }

        public int TotalForYellow
        {
            get
            {
                return _TotalForYellow;
            }
            set
            {
                _TotalForYellow = value;
                OnPropertyChanged("TotalForYellow");
            }
        }

        /// <summary>
        /// Same role as HasErrorForRed for the yellow counts: while true, TotalForYellow is not
        /// recomputed.
        /// </summary>
        public bool HasErrorForYellow
        {
            get
            {
                return _HasErrorForYellow;
            }
            set
            {
                _HasErrorForYellow = value;
                OnPropertyChanged("HasErrorForYellow");
            }
        }

        public string ErrorMessageForYellow
        {
            get
            {
                return _ErrorMessageForYellow;
            }
            set
            {
                _ErrorMessageForYellow = value;
                OnPropertyChanged("ErrorMessageForYellow");
            }
        }

        public int InFacilityForGreen
        {
            get
            {
                return _InFacilityForGreen;
            }
            set
            {
                _InFacilityForGreen = value;
                OnPropertyChanged("InFacilityForGreen");
            }
        }

        public int OutFacilityForGreen
        {
            get
            {
                return _OutFacilityForGreen;
            }
            set
            {
                _OutFacilityForGreen = value;
                OnPropertyChanged("OutFacilityForGreen");
            }
        }

        public int HostingCensusForGreen
        {
            get
            {
                return _HostingCensusForGreen;
            }
            set
            {
                _HostingCensusForGreen = value;
                OnPropertyChanged("HostingCensusForGreen");
            }
        }

        public int TotalForGreen
        {
            get
            {
                return _TotalForGreen;
            }
            set
            {
                _TotalForGreen = value;
                OnPropertyChanged("TotalForGreen");
            }
        }

        /// <summary>
        /// Same role as HasErrorForRed for the green counts: while true, TotalForGreen is not
        /// recomputed.
        /// </summary>
        public bool HasErrorForGreen
        {
            get
            {
                return _HasErrorForGreen;
            }
            set
            {
                _HasErrorForGreen = value;
                OnPropertyChanged("HasErrorForGreen");
            }
        }

        public string ErrorMessageForGreen
        {
            get
            {
                return _ErrorMessageForGreen;
            }
            set
            {
                _ErrorMessageForGreen = value;
                OnPropertyChanged("ErrorMessageForGreen");
            }
        }

        /// <summary>
        /// Edited staff count, sent in the request as StaffCount; each census row still carries the
        /// loaded value.
        /// </summary>
        public int StaffCount 
        {
            get
            {
                return _StaffCount;
            }
            set
            {
                _StaffCount = value;
                OnPropertyChanged("StaffCount");
            }
        }

        public bool HasErrorForStaffCount
        {
            get
            {
                return _HasErrorForStaffCount;
            }
            set
            {
                _HasErrorForStaffCount = value;
                OnPropertyChanged("HasErrorForStaffCount");
            }
        }

        public string ErrorMessageForStaffCount
        {
            get
            {
                return _ErrorMessageForStaffCount;
            }
            set
            {
                _ErrorMessageForStaffCount = value;
                OnPropertyChanged("ErrorMessageForStaffCount");
            }
        }

        /// <summary>
        /// Edited willing-to-host count, sent as WillingToHost next to the loaded
        /// CurrentWillingToHost; each census row carries the loaded value.
        /// </summary>
        public int WillingToHost
        {
            get
            {
                return _WillingToHost;
            }
            set
            {
                _WillingToHost = value;
                OnPropertyChanged("WillingToHost");
            }
        }

        public bool HasErrorForWillingToHost
        {
            get
            {
                return _HasErrorForWillingToHost;
            }
            set
            {
                _HasErrorForWillingToHost = value;
                OnPropertyChanged("HasErrorForWillingToHost");
            }
        }

        public string ErrorMessageForWillingToHost
        {
            get
            {
                return _ErrorMessageForWillingToHost;
            }
            set
            {
                _ErrorMessageForWillingToHost = value;
                OnPropertyChanged("ErrorMessageForWillingToHost");
            }
        }

        /// <summary>
        /// Plain auto-properties that raise no change notice; within this class they are set only
        /// in the constructor.
        /// </summary>
        public string FacilityName { get; set; }

        public string LastUpdatedOn { get; set; }

        /// <summary>
        /// Bound to the save action by the data constructor; the parameterless constructor leaves
        /// it null.
        /// </summary>
        public ICommand OnSaveClick { get; set; }
        public ICommand SubmitCommand { get; set; }

        /// <summary>
        /// Bindable background colour: set to "White" when data loads, switched while saving, and
        /// set back to "White" once the save ends.
        /// </summary>
        public string bgcolor
        {
            get
            {
                return _bgcolor;
            }

            set
            {
                _bgcolor = value;
                OnPropertyChanged("bgcolor");
            }
        }

        /// <summary>
        /// Sets no command and subscribes no handler, so an instance built this way has a null
        /// OnSaveClick and never recomputes totals.
        /// </summary>
        public BedPollNonHospitalsViewModel()
        {
        }

        /// <summary>
        /// Fills the bindable properties from the loaded facility data, then hooks the total
        /// recalculation.
        /// </summary>
        public BedPollNonHospitalsViewModel(CensusDataListForNonHospital censusDataListForNonHospital, INavigation navigation)
        {
            _navigation = navigation;
            // Command(Action<object>) accepts the async void method directly, so the command's
            // Execute starts the save and returns without waiting for it.
            OnSaveClick = new Command(NewUpdateNonHospitalsAsync);

            // With null data, every count stays 0, the names stay null, and
            // censusDataListForNonHospitals stays null, so NewSaveNonHospitalsAsync skips the post
            // and returns no error.
            if (censusDataListForNonHospital != null)
            {
                censusDataListForNonHospitals = censusDataListForNonHospital;
                bgcolor = "White";
                StaffCount = censusDataListForNonHospital.StaffCount;
                WillingToHost = censusDataListForNonHospital.WillingToHost;
                FacilityName = censusDataListForNonHospital.FacilityName;
                LastUpdatedOn = censusDataListForNonHospital.LastUpdatedOn;

                // The row's BedTypeName is upper-cased before comparing, so a constant in upper
                // case matches any casing; if several rows match, only the first is used, and if
                // none does, the red counts stay 0.
                var RedData = censusDataListForNonHospital.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.RedBedTypeName);
                
                if (RedData != null)
                {
                    InFacilityForRed = RedData.AvailableInFacility;
                    OutFacilityForRed = RedData.AvailableOutOfFacility;
                    HostingCensusForRed = RedData.AvailableHostingCensus;
                    // Set explicitly because the handler is not yet subscribed: with counts 3, 2
                    // and 1, TotalForRed becomes 6 here.
                    TotalForRed = InFacilityForRed + OutFacilityForRed + HostingCensusForRed;
                }

                var YellowData = censusDataListForNonHospital.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.YellowBedTypeName);

                if (YellowData != null)
                {
                    InFacilityForYellow = YellowData.AvailableInFacility;
                    OutFacilityForYellow = YellowData.AvailableOutOfFacility;
                    HostingCensusForYellow = YellowData.AvailableHostingCensus;
                    TotalForYellow = InFacilityForYellow + OutFacilityForYellow + HostingCensusForYellow;
                }

                var GreenData = censusDataListForNonHospital.CensusData.FirstOrDefault(x => x.BedTypeName.ToUpper() == Constants.GreenBedTypeName);

                if (GreenData != null)
                {
                    InFacilityForGreen = GreenData.AvailableInFacility;
                    OutFacilityForGreen = GreenData.AvailableOutOfFacility;
                    HostingCensusForGreen = GreenData.AvailableHostingCensus;
                    TotalForGreen = InFacilityForGreen + OutFacilityForGreen + HostingCensusForGreen;
                }

            }
            // Subscribed after the initial values are set, so filling the properties above
            // triggers no recalculation; every later change to a count does.
            this.PropertyChanged += BedPollNonHospitalsViewModel_PropertyChanged;

        }

        /// <summary>
        /// Recomputes a bed type's total whenever one of its three counts changes. Setting a total
        /// raises "TotalFor…", which matches none of these tests, so the handler does not recurse.
        /// </summary>
        void BedPollNonHospitalsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Example: with red counts 3, 2 and 1, setting InFacilityForRed to 5 raises
            // "InFacilityForRed", and TotalForRed becomes 5 + 2 + 1 = 8, unless HasErrorForRed is
            // true.
            if (e.PropertyName == "InFacilityForRed" || e.PropertyName == "OutFacilityForRed" || e.PropertyName == "HostingCensusForRed")
            {
                if (!HasErrorForRed)
                {
                    TotalForRed = InFacilityForRed + OutFacilityForRed + HostingCensusForRed;
                }
            }

            if (e.PropertyName == "InFacilityForYellow" || e.PropertyName == "OutFacilityForYellow" || e.PropertyName == "HostingCensusForYellow")
            {
                if (!HasErrorForYellow)
                {
                    TotalForYellow = InFacilityForYellow + OutFacilityForYellow + HostingCensusForYellow;
                }
            }

            if (e.PropertyName == "InFacilityForGreen" || e.PropertyName == "OutFacilityForGreen" || e.PropertyName == "HostingCensusForGreen")
            {
                if (!HasErrorForGreen)
                {
                    TotalForGreen = InFacilityForGreen + OutFacilityForGreen + HostingCensusForGreen;
                }
            }
        }

      

        /// <summary>
        /// Not the method bound to OnSaveClick. It builds the same payload as
        /// NewSaveNonHospitalsAsync but posts it with a fresh HttpClient and reports the outcome
        /// through HasError, ErrorMessage and the saved message.
        /// </summary>
        public async void UpdateNonHospitals_old(Object obj)
        {
            // IsBusy, ActivityDescription and bgcolor are reset at the end, also after a failed
            // request.
            IsBusy = true;
            ActivityDescription = "Processing ...";
            bgcolor = "#1b9e9e";
            // One entry per census row found under StateBedTypeData; see NewSaveNonHospitalsAsync
            // for how each row's values are chosen.
            var censusDataList = new List<BedPollNonHospitalsUpdateCensusData>();

            // Dereferences censusDataListForNonHospitals and its StateBedTypeData with no null
            // test, unlike NewSaveNonHospitalsAsync.
            foreach (var censusData in censusDataListForNonHospitals.StateBedTypeData.Where(t => t.CensusData != null))
            {
                foreach (var c in censusData.CensusData)
                {
                    var InFacility = 0;
                    var OutFacility = 0;
                    var HostingCensus = 0;

                    if (c.BedTypeName.ToUpper() == Constants.RedBedTypeName)
                    {
                        InFacility = InFacilityForRed;
                        OutFacility = OutFacilityForRed;
                        HostingCensus = HostingCensusForRed;
                    }

                    if (c.BedTypeName.ToUpper() == Constants.GreenBedTypeName)
                    {
                        InFacility = InFacilityForGreen;
                        OutFacility = OutFacilityForGreen;
                        HostingCensus = HostingCensusForGreen;
                    }

                    if (c.BedTypeName.ToUpper() == Constants.YellowBedTypeName)
                    {
                        InFacility = InFacilityForYellow;
                        OutFacility = OutFacilityForYellow;
                        HostingCensus = HostingCensusForYellow;
                    }

                    {
                        var geodata = new BedPollNonHospitalsUpdateCensusData
                        {
                            FacilityId = censusDataListForNonHospitals.FacilityId,
                            BedTypeId = c.BedTypeId,
                            BedTypeName = c.BedTypeName,
                            BedTypeStateId = censusData.BedTypeStateId,
                            BedTypeDisplayOrder = censusDataListForNonHospitals.BedTypeDisplayOrder,
                            StateBedTypeName = censusData.StateBedTypeName,
                            FacilityName = censusDataListForNonHospitals.FacilityName,
                            StateBedTypeDisplayOrder = censusData.StateBedTypeDisplayOrder,
                            LicenseBeds = censusDataListForNonHospitals.LicenseBeds,
                            WillingToHost = censusDataListForNonHospitals.WillingToHost,
                            StaffCount = censusDataListForNonHospitals.StaffCount,
                            FacilityMetadataId = censusDataListForNonHospitals.FacilityMetadataId,
                            FacilityMetadataVersion = censusDataListForNonHospitals.FacilityMetadataVersion,
                            AvailableInFacility = c.AvailableInFacility,
                            AvailableOutOfFacility = c.AvailableOutOfFacility,
                            AvailableHostingCensus = c.AvailableHostingCensus,
                            InFacility = InFacility,
                            OutOfFacility = OutFacility,
                            HostingCensus = HostingCensus,
                            Id = c.Id,
                            CreatedBy = c.CreatedBy,
                            CreatedOn = c.CreatedOn,
                            UpdatedBy = c.UpdatedBy,
                            UpdatedOn = c.UpdatedOn,
                            Version = c.Version,
                            Deleted = c.Deleted,
                            UpdatedByUserName = "",
                            UpdatedOnValue = c.UpdatedOnValue
                        };
                        censusDataList.Add(geodata);
                    }

                }
            }

            var httpContent = new StringContent(JsonConvert.SerializeObject(
                new BedPollNonHospitalsUpdateReqObj
                {
                    ClientTag = Constants.ClientTag,
                    RequestId = Guid.NewGuid().ToString(),
                    InfSystem = "Welbeza",
                    AccessToken = "access",
                    SessionToken = new List<object>(),
                    Data = new BedPollNonHospitalsUpdateData
                    {
                        FacilityId = censusDataListForNonHospitals.FacilityId,
                        FacilityTypeId = censusDataListForNonHospitals.FacilityTypeId,
                        CurrentStaffCount = censusDataListForNonHospitals.StaffCount,
                        CurrentWillingToHost = censusDataListForNonHospitals.WillingToHost,
                        LastUpdatedValue = censusDataListForNonHospitals.LastUpdatedOn,
                        LicenseBeds = censusDataListForNonHospitals.LicenseBeds,
                        WillingToHost = WillingToHost,
                        StaffCount = StaffCount,
                        FacilityMetadataId = censusDataListForNonHospitals.FacilityMetadataId,
                        FacilityMetadataVersion = censusDataListForNonHospitals.FacilityMetadataVersion,
                        FacilityCommentId = censusDataListForNonHospitals.FacilityCommentId,
                        FacilityComment = !string.IsNullOrEmpty(censusDataListForNonHospitals.FacilityComment) ? censusDataListForNonHospitals.FacilityComment : "Please update comment",
                        FacilityCommentVersion = censusDataListForNonHospitals.FacilityCommentVersion,
                        IsNewRow = censusDataListForNonHospitals.IsNewRow,
                        CensusData = censusDataList
                    }
                }));

            httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // The bearer token is read from App.Token at call time; the client is created per
            // call.
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);

            // Full address built here from the base URL and the resource path;
            // NewSaveNonHospitalsAsync passes only the resource path to its extension.
            var serviceUrl = Constants.ServiceBaseUrl + Constants.SaveCensusDataResourceUrl;

            // Awaited without ConfigureAwait(false): started by the save command on the main
            // thread, the bound properties below change there too. A failed request or an
            // unreadable reply is reported like a non-success HTTP status.
            try
            {
                var response = await client.PostAsync(serviceUrl, httpContent);

                // A success status is not enough: the reply body must also carry AcknowledgeType
                // "Success". Otherwise the save counts as refused and gets a different message
                // from an HTTP failure.
                if (response.IsSuccessStatusCode)
                {
                    string responseJson = await response.Content.ReadAsStringAsync();
                    BedPollNonHospitalUpdateRespObj responseObj = JsonConvert.DeserializeObject<BedPollNonHospitalUpdateRespObj>(responseJson);
                    Page page = new Page();
                    if (responseObj.AcknowledgeType == "Success")
                    {
                        // Broadcast before the error state is cleared; subscribers receive a fresh
                        // NonHospitalCensusSaved under the "BedPollNonHospitalCensusSaved" key,
                        // the same message NewUpdateNonHospitalsAsync sends.
                        MessagingCenter.Send(new NonHospitalCensusSaved(), "BedPollNonHospitalCensusSaved");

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
                    // A non-success HTTP status and an exception (below) set the same message, so
                    // the user cannot tell them apart.
                    HasError = true;
                    ErrorMessage = "An error occured while saving data. Please try again.";
                }
            }
            catch (Exception)
            {
                HasError = true;
                ErrorMessage = "An error occured while saving data. Please try again.";
            }
            IsBusy = false;
            ActivityDescription = null;
            bgcolor = "White";


        }

         

        /// <summary>
        /// Save entry point bound to OnSaveClick. Its result is a null or non-empty error string
        /// from NewSaveNonHospitalsAsync or from the catch block: a toast on error, or the saved
        /// broadcast otherwise.
        /// </summary>
        public async void NewUpdateNonHospitalsAsync(Object obj)
        {
            string errorMsg = null;

            // The loading dialog stays up for as long as the using block runs, and disposing it at
            // the block's end takes it down whether the save succeeded or threw.
            using (UserDialogs.Instance.Loading(Constants.DefaultProcessing, null, null, true, Constants.DefaultMaskType))
            {
                // A failed request faults the save; it is reported like a refused one.
                try
                {
                    // ConfigureAwait(false) lets the rest of this method run off the main thread,
                    // which is why the colour reset below is marshalled back.
                    errorMsg = await NewSaveNonHospitalsAsync(obj).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    errorMsg = "An error occured while saving data.";
                }
            }
            // The save is over: the button leaves its in-progress colour.
            Device.BeginInvokeOnMainThread(() => bgcolor = "White");
            // Null or empty means success. This includes the case where NewSaveNonHospitalsAsync
            // had no StateBedTypeData and posted nothing, which still sends the saved message.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                UserDialogs.Instance.Toast(errorMsg);
            }
            else
            {
                MessagingCenter.Send(new NonHospitalCensusSaved(), "BedPollNonHospitalCensusSaved");
            }
        }

        /// <summary>
        /// Builds the update request from the loaded data and the edited properties, posts it, and
        /// returns null on an acknowledged save or an error message otherwise. It does not reset
        /// bgcolor; the caller does.
        /// </summary>
        public async Task<string> NewSaveNonHospitalsAsync(Object obj)
        {
            string errorMsg = null;
            // The background is switched to this colour when a save starts, and set back to
            // "White" by NewUpdateNonHospitalsAsync when it ends.
            bgcolor = "#1b9e9e";

            // Posting is skipped when there is no loaded data or no StateBedTypeData entries;
            // errorMsg then stays null.
            if (censusDataListForNonHospitals != null && censusDataListForNonHospitals.StateBedTypeData != null && censusDataListForNonHospitals.StateBedTypeData.Any())
            {
                var censusDataList = new List<BedPollNonHospitalsUpdateCensusData>();
                // State groups whose CensusData is null are skipped; every row of the remaining
                // groups yields exactly one update row.
                foreach (var censusData in censusDataListForNonHospitals.StateBedTypeData.Where(t => t.CensusData != null))
                {
                    foreach (var c in censusData.CensusData)
                    {
                        // A row whose bed type matches none of the three constants is still sent,
                        // with all three edited counts left at 0.
                        var InFacility = 0;
                        var OutFacility = 0;
                        var HostingCensus = 0;

                        // The three tests are independent ifs, each overwriting the counts when
                        // its bed-type constant matches the upper-cased row name.
                        if (c.BedTypeName.ToUpper() == Constants.RedBedTypeName)
                        {
                            InFacility = InFacilityForRed;
                            OutFacility = OutFacilityForRed;
                            HostingCensus = HostingCensusForRed;
                        }

                        if (c.BedTypeName.ToUpper() == Constants.GreenBedTypeName)
                        {
                            InFacility = InFacilityForGreen;
                            OutFacility = OutFacilityForGreen;
                            HostingCensus = HostingCensusForGreen;
                        }

                        if (c.BedTypeName.ToUpper() == Constants.YellowBedTypeName)
                        {
                            InFacility = InFacilityForYellow;
                            OutFacility = OutFacilityForYellow;
                            HostingCensus = HostingCensusForYellow;
                        }

                        {
                            // Each row mixes three sources: ids and versions from the census row,
                            // the Available* counts as originally loaded, and InFacility,
                            // OutOfFacility and HostingCensus from the edited properties chosen
                            // above. Staff and willing-to-host come from the loaded data, not the
                            // edits.
                            var geodata = new BedPollNonHospitalsUpdateCensusData
                            {
                                FacilityId = censusDataListForNonHospitals.FacilityId,
                                BedTypeId = c.BedTypeId,
                                BedTypeName = c.BedTypeName,
                                BedTypeStateId = censusData.BedTypeStateId,
                                BedTypeDisplayOrder = censusDataListForNonHospitals.BedTypeDisplayOrder,
                                StateBedTypeName = censusData.StateBedTypeName,
                                FacilityName = censusDataListForNonHospitals.FacilityName,
                                StateBedTypeDisplayOrder = censusData.StateBedTypeDisplayOrder,
                                LicenseBeds = censusDataListForNonHospitals.LicenseBeds,
                                WillingToHost = censusDataListForNonHospitals.WillingToHost,
                                StaffCount = censusDataListForNonHospitals.StaffCount,
                                FacilityMetadataId = censusDataListForNonHospitals.FacilityMetadataId,
                                FacilityMetadataVersion = censusDataListForNonHospitals.FacilityMetadataVersion,
                                AvailableInFacility = c.AvailableInFacility,
                                AvailableOutOfFacility = c.AvailableOutOfFacility,
                                AvailableHostingCensus = c.AvailableHostingCensus,
                                InFacility = InFacility,
                                OutOfFacility = OutFacility,
                                HostingCensus = HostingCensus,
                                Id = c.Id,
                                CreatedBy = c.CreatedBy,
                                CreatedOn = c.CreatedOn,
                                UpdatedBy = c.UpdatedBy,
                                UpdatedOn = c.UpdatedOn,
                                Version = c.Version,
                                Deleted = c.Deleted,
                                UpdatedByUserName = "",
                                UpdatedOnValue = c.UpdatedOnValue
                            };
                            censusDataList.Add(geodata);
                        }

                    }
                }

                // The request pairs loaded "Current" staff and willing-to-host values with the
                // edited ones. It also substitutes "Please update comment" when the facility
                // comment is null or empty. An exception from PostAsync propagates to
                // NewUpdateNonHospitalsAsync, which turns it into an error string.
                var response = await new BedPollNonHospitalsUpdateReqObj
                {
                    ClientTag = Constants.ClientTag,
                    RequestId = Guid.NewGuid().ToString(),
                    InfSystem = "Welbeza",
                    AccessToken = "access",
                    SessionToken = new List<object>(),
                    Data = new BedPollNonHospitalsUpdateData
                    {
                        FacilityId = censusDataListForNonHospitals.FacilityId,
                        FacilityTypeId = censusDataListForNonHospitals.FacilityTypeId,
                        CurrentStaffCount = censusDataListForNonHospitals.StaffCount,
                        CurrentWillingToHost = censusDataListForNonHospitals.WillingToHost,
                        LastUpdatedValue = censusDataListForNonHospitals.LastUpdatedOn,
                        LicenseBeds = censusDataListForNonHospitals.LicenseBeds,
                        WillingToHost = WillingToHost,
                        StaffCount = StaffCount,
                        FacilityMetadataId = censusDataListForNonHospitals.FacilityMetadataId,
                        FacilityMetadataVersion = censusDataListForNonHospitals.FacilityMetadataVersion,
                        FacilityCommentId = censusDataListForNonHospitals.FacilityCommentId,
                        FacilityComment = !string.IsNullOrEmpty(censusDataListForNonHospitals.FacilityComment) ? censusDataListForNonHospitals.FacilityComment : "Please update comment",
                        FacilityCommentVersion = censusDataListForNonHospitals.FacilityCommentVersion,
                        IsNewRow = censusDataListForNonHospitals.IsNewRow,
                        CensusData = censusDataList
                    }
                }.PostAsync<BedPollNonHospitalsUpdateReqObj, BedPollNonHospitalUpdateRespObj>(Constants.SaveCensusDataResourceUrl).ConfigureAwait(false);


                // A null reply and any AcknowledgeType other than "Success" both produce the same
                // error; a successful reply leaves errorMsg null.
                if (response != null && response.AcknowledgeType == "Success")
                {
                    var censusData = response.Data;
                }
                else
                {
                    errorMsg = "An error occured while saving data.";
                }
            }



            // Null here means success or nothing to send; a non-empty string is the message shown
            // to the user.
            return errorMsg;

        }

    }


}
