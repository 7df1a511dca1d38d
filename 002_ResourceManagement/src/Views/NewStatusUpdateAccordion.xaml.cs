/*
 * Loads the services and selectable statuses of one facility in a view from a web service, shows
 * each service as an expandable accordion row, and posts the user's status, reason, numeric value
 * and comment changes back. The second constructor runs SetInitLoad on the main thread, which
 * calls GetServicesAndAllStatuses; the async fetch hands the response to
 * PopulateServicesAndAllStatuses, which fills servicestatuses and has BuildAccordionDataSource
 * build the rows and the FacilityDetails used for saving. Tapping a row builds its controls, bound
 * to that service's object in servicestatuses, and picks land in EditedDbViewServiceStatusLites or
 * EditedHoldTypesList. OnSaveClick turns those lists and the bound models into requests with
 * BuildServiceRequestList, posts them through UpdateStatusAsync and, on success, pops the page and
 * sends a "StatusUpdateEdit" message. Members ending in _old, and GetServicesAndAllStatusesAsync1,
 * do the same load and save steps with direct HttpClient calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using ResourceManagement.Renderers;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Extensions = ResourceManagement.Extensions.Extensions;

namespace ResourceManagement.Views
{
	public partial class NewStatusUpdateAccordion : ContentPage, INotifyPropertyChanged, IPageHook
	{
        #region Fields

        private bool _isBusy;
        private string _activityDescription;
        private bool _HasError;
        private string _ErrorMessage;

        #endregion

        #region Properties

        /// <summary>
        /// This property hides the base page's IsBusy, so setting it raises only the
        /// PropertyChanged event declared below and leaves the base property as it was.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public String ActivityDescription
        {
            get { return _activityDescription; }
            set
            {
                _activityDescription = value;
                OnPropertyChanged();
            }
        }

        public bool HasError
        {
            get { return this._HasError; }
            set { this._HasError = value;
                OnPropertyChanged();
            }
        }

        public String ErrorMessage
        {
            get { return this._ErrorMessage; }
            set { this._ErrorMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Declared anew, with INotifyPropertyChanged listed again on the class, so bindings that
        /// subscribe through that interface receive this event, which OnPropertyChanged raises.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

		/// <summary>
		/// The view-facility id from the load response; BuildAccordionDataSource copies it into
		/// details for the save request, so it must be set before that call, as
		/// PopulateServicesAndAllStatuses does.
		/// </summary>
		public string Viewfacilityid { get; set; }

		/// <summary>
		/// Id of the last accordion row tapped; the inner status tap stamps it onto the picked
		/// status, and the reason picker and BuildServiceRequestList match edits by it.
		/// </summary>
		public string SelectedServiceId { get; set; }

		/// <summary>
		/// The last row tapped, whether it opened or closed; status taps and numeric entry edits
		/// write the shown value and color into it, and PopulateReasons sets its ContentHeight.
		/// </summary>
		public AccordionDataSource SelectedAccordionItem { get; set; }

		public List<VwDBReadServiceStatusLite> VwDbReadServiceStatusLite { get; set; }
		/// <summary>
		/// The view id passed to the constructor; sent with both the load and the save request.
		/// </summary>
		public string SviewId;

		/// <summary>
		/// The dashboard's current status per service, matched by ServiceId to supply each loaded
		/// service's StatusColor and CurrentStatusValue.
		/// </summary>
		private ObservableCollection<ServiceAndStatus> dbreadservicestatuslites = new ObservableCollection<ServiceAndStatus>();
         /// <summary>
         /// Services with their selectable statuses from the load response; the accordion controls
         /// bind to these same objects, so typed comments and values are written back here and read
         /// by BuildServiceRequestList.
         /// </summary>
         private List<VwDBServiceStatusLite> servicestatuses = new List<VwDBServiceStatusLite>();

		/// <summary>
		/// The update requests sent by the save; BuildServiceRequestList rebuilds it before each
		/// save.
		/// </summary>
		private List<UpdateEditServiceRequest> _serviceRequestlist = new List<UpdateEditServiceRequest>();
		private List<UpdateEditServiceRequest> _updatedServiceStatusList= new List<UpdateEditServiceRequest>();
        /// <summary>
        /// Status picks for multi-type services, each stamped with its service's ServiceId;
        /// ListView_ItemTapped keeps one entry per service and the reason picker writes the chosen
        /// ReasonId onto that entry.
        /// </summary>
        public List<VwDBViewServiceStatusLite> EditedDbViewServiceStatusLites = new List<VwDBViewServiceStatusLite>();
		public List<VwDBServiceStatusLite> SelectedServiceStatusLites = new List<VwDBServiceStatusLite>();
		/// <summary>
		/// Services whose numeric value entry lost focus; these are the same objects as in
		/// servicestatuses, and one may appear more than once.
		/// </summary>
		public List<VwDBServiceStatusLite> EditedHoldTypesList = new List<VwDBServiceStatusLite>();

		/// <summary>
		/// Ids and facility comments captured when the rows are built; UpdateStatusAsync reads
		/// them, so this is null until BuildAccordionDataSource has run with at least one service.
		/// </summary>
		private FacilityDetails details;
		private VwDBServiceStatusLite _statusLites;
		private UpdateEditServiceRequest _servicereq;
		/// <summary>
		/// The dashboard row for the facility; its id, name, comments and service statuses feed the
		/// load, the title label and the save.
		/// </summary>
		public AccordionDashboardDataSource DashboardSelecteditem;

		/// <summary>
		/// One row per service, in servicestatuses order; rebuilt on each load and handed to
		/// ListViewAccordion on the main thread.
		/// </summary>
		public TrulyObservableCollection<AccordionDataSource> facilityServStatAccdSrc;
		public VwDBServiceStatusLite AccordianData = new VwDBServiceStatusLite();
		public List<VwDBViewServiceStatusLite> AccordianInnerListdata = new List<VwDBViewServiceStatusLite>();
		public List<VwDBServiceStatusLite> AccordianSelectedListdata = new List<VwDBServiceStatusLite>();
		private VwDBViewServiceStatusLite _innerListselectedItem;
		public  Dictionary<String, String> ReasonsDictionary = new Dictionary<string, string>();
		private VwDBServiceStatusLite _requiredData;
		private string bgColor = "#F5F5F5";
		private StackLayout _stackLayout;
		/// <summary>
		/// The reason label and picker are recreated whenever a multi-type row opens;
		/// PopulateReasons and the picker handler act on the latest pair, which belongs to the one
		/// open row.
		/// </summary>
		public Label ReasonLabel;
		public MyPicker Reasonspicker;
		private ObservableCollection<string> _reasonsPickerItemSource;
		public string ReasonId;
		int noReasonHeightSlice = 18;
		/// <summary>
		/// Content heights for an open multi-type row: svcStHt is reset to 0 before use, so the
		/// body is 0 + 50 = 50 without reasons and 0 + 50 + 50 = 100 when the reason picker shows.
		/// </summary>
		int reasonHeightSlice = 50;
		int svcStHtSlice = 40;
		int commHtSlice = 50;
		int svcStHt = 0;

		public NewStatusUpdateAccordion()
		{
			this.InitializeComponent();
            GetServicesAndAllStatuses();
			ListViewAccordion.ItemsSource = this.facilityServStatAccdSrc;
		}

	    /// <summary>
	    /// Opens the page for one dashboard facility in the view given by regionViewId.
	    /// </summary>
	    public NewStatusUpdateAccordion(AccordionDashboardDataSource selecteditem, string regionViewId)
	    {
	        InitializeComponent();

	        // SetInitLoad touches the label and BindingContext, so it runs directly on the main
	        // thread or is queued there from any other thread.
	        if (ThreadHelper.IsOnMainThread)
	        {
	            SetInitLoad(selecteditem, regionViewId);
            }
	        else
	        {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetInitLoad(selecteditem, regionViewId);
                });
	        }
        }

        #region Methods

        /// <summary>
        /// Raises this class's PropertyChanged with the calling property's name, supplied by
        /// CallerMemberName, so IsBusy, ActivityDescription, HasError and ErrorMessage notify
        /// without passing a string.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Save handler that holds the page disabled while IsBusy is set, matches the edited lists
        /// against servicestatuses into _serviceRequestlist, awaits UpdateStatus_old, and on
        /// success pops the page and sends "StatusUpdateEdit" with the last matched service.
        /// </summary>
        public async void OnSaveClick_old(object sender, EventArgs e)
        {
            // The IsBusy check makes a second click during a save do nothing.
            if (!IsBusy)
            {
                IsBusy = true;
                ActivityDescription = "Processing ...";
                // Disabling the page blocks other input until the save finishes; it is re-enabled
                // below whether or not the save succeeded.
                this.IsEnabled = !IsBusy;

                var btn = (Button)sender;
                btn.BackgroundColor = Color.FromHex("#1b9e9e");
                btn.TextColor = Color.White;

                UpdateEditServiceRequest updteNeditServiceReq = new UpdateEditServiceRequest();
                _requiredData = new VwDBServiceStatusLite();

                foreach (var serviceStat in servicestatuses)
                {
                    if (serviceStat.IsMultiType)
                    {
                        foreach (var statusItem in serviceStat.VwDBViewServiceStatusLites)
                        {
                            foreach (var selItem in EditedDbViewServiceStatusLites)
                            {
                                if (statusItem.StatusId == selItem.StatusId)
                                {
                                    _requiredData = serviceStat;
                                    updteNeditServiceReq = new UpdateEditServiceRequest
                                    {
                                        ServiceId = _requiredData.ServiceId,
                                        ServiceStatusId = _requiredData.ServiceStatusId,
                                        ViewServiceId = _requiredData.ViewServiceId,
                                        ServiceName = _requiredData.ServiceName,
                                        Comment = _requiredData.CurrentServiceComment,
                                        IsMultiType =  _requiredData.IsMultiType,
                                        HoldNumericOnly = _requiredData.HoldNumericOnly,
                                        HasStatusConfigured = _requiredData.HasStatusesConfigured,
                                        StatusValue = selItem.StatusName,
                                        StatusColor = selItem.StatusColor,
                                        StatusName = selItem.StatusName,
                                        StatusId = selItem.StatusId,
                                        ViewServiceStatusId = selItem.ViewServiceStatusId
                                    };

                                    if (!selItem.HasReasonsConfigured)
                                    {
                                        updteNeditServiceReq.ReasonId = null;
                                        updteNeditServiceReq.ServiceStatusReasonId = null;
                                    }
                                    else if (selItem.ReasonId != null)
                                    {
                                        updteNeditServiceReq.ReasonId = selItem.ReasonId;
                                        updteNeditServiceReq.ServiceStatusReasonId = selItem.VwDBViewServiceStatusReasonLites.
                                            FirstOrDefault(t => t.ReasonId == selItem.ReasonId).ViewServiceStatusReasonId;
                                    }

                                    _serviceRequestlist.Add(updteNeditServiceReq);

                                    break;
                                }

                            }
                        }
                    }
                    else
                    {
                        foreach (var serviceStatitem in EditedHoldTypesList)
                        {
                            if (serviceStat.CurrentStatusValue == serviceStatitem.CurrentStatusValue && serviceStat.ServiceName == serviceStatitem.ServiceName)
                            {
                                _requiredData = serviceStat;
                                updteNeditServiceReq = new UpdateEditServiceRequest
                                {
                                    ServiceId = _requiredData.ServiceId,
                                    ServiceStatusId = _requiredData.ServiceStatusId,
                                    ViewServiceId = _requiredData.ViewServiceId,
                                    ServiceName = _requiredData.ServiceName,
                                    Comment = _requiredData.CurrentServiceComment,
                                    IsMultiType = _requiredData.IsMultiType,
                                    HoldNumericOnly = _requiredData.HoldNumericOnly,
                                    HasStatusConfigured = _requiredData.HasStatusesConfigured,
                                    StatusValue = serviceStatitem.CurrentStatusValue,
                                    ReasonId = "",
                                    ServiceStatusReasonId = "",
                                    StatusColor = "",
                                    StatusId = "",
                                    StatusName = "",
                                    ViewServiceStatusId = ""
                                };

                                _serviceRequestlist.Add(updteNeditServiceReq);

                                break;
                            }
                        }
                    }
                }

                // Failure is reported through HasError and ErrorMessage rather than a returned
                // message.
                var saved = await UpdateStatus_old();

                if (saved)
                {
                    // After ConfigureAwait(false) the pop and the message may run off the main
                    // thread; the message carries _requiredData, the last service matched in the
                    // loops above.
                    await Navigation.PopAsync().ConfigureAwait(false);
                    MessagingCenter.Send(this, "StatusUpdateEdit", _requiredData);
                }

                IsBusy = false;
                ActivityDescription = null;
                this.IsEnabled = !IsBusy;
            }
        }
        /// <summary>
        /// Handles a tap on a status tile inside an open multi-type row: shows the status in the
        /// row header and records it as this service's only pick.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTapEventArgs e)
		{
			_requiredData = new VwDBServiceStatusLite();
		    // A tapped item that is not a status object skips the recording but still shows the
		    // row's image.
		    _innerListselectedItem = e.Item as VwDBViewServiceStatusLite;

            if (_innerListselectedItem != null)
            {
                SelectedAccordionItem.SecondaryText = _innerListselectedItem.StatusName;
                SelectedAccordionItem.SecondaryTextColor = _innerListselectedItem.StatusColor;

                // Replacing rather than adding keeps one pick per service; tapping Open and then
                // Closed for service S leaves only Closed, stamped with S's id.
                if (EditedDbViewServiceStatusLites.Any(t => t.ServiceId == SelectedServiceId))
                {
                    EditedDbViewServiceStatusLites.RemoveAll(t => t.ServiceId == SelectedServiceId);
                    // The ServiceId is written onto the status object from servicestatuses itself;
                    // BuildServiceRequestList and the reason picker rely on it to tell which
                    // service a pick belongs to.
                    _innerListselectedItem.ServiceId = SelectedServiceId;
                    EditedDbViewServiceStatusLites.Add(_innerListselectedItem);
                }
                else
                {
                    _innerListselectedItem.ServiceId=SelectedServiceId;
                    EditedDbViewServiceStatusLites.Add(_innerListselectedItem);
                }

                // Refreshes the reason picker and the row height for the newly picked status.
                PopulateReasons(_innerListselectedItem);
            }

		    SelectedAccordionItem.ImageVisible = true;
        }

        /// <summary>
        /// Fills the current reason picker from the tapped status and resizes the open row: with
        /// reasons 0 + 50 + 50 = 100, without them 0 + 50 = 50, since svcStHt is 0.
        /// </summary>
        private void PopulateReasons(VwDBViewServiceStatusLite innerListselectedItem)
		{
		    if (innerListselectedItem != null && innerListselectedItem.HasReasonsConfigured)
		    {
		        _reasonsPickerItemSource = new ObservableCollection<string>();

		        // Only this service's edited entry, the tapped status, contributes its reasons.
		        foreach (var edited in EditedDbViewServiceStatusLites)
		        {
		            if (edited.StatusName == innerListselectedItem.StatusName && edited.ServiceId == SelectedServiceId)
		            {
                        // The height is set inside the loop, so it grows only when this service's
                        // edited entry matches the tapped status, which ListView_ItemTapped has
                        // just ensured.
                        SelectedAccordionItem.ContentHeight = svcStHt + commHtSlice + reasonHeightSlice;
                        foreach (var innerList in edited.VwDBViewServiceStatusReasonLites)
		                {
                            _reasonsPickerItemSource.Add(innerList.ReasonName);
                        }
                    }
		        }

                // A new collection replaces the picker items, so reasons of a previously tapped
                // status do not remain.
                Reasonspicker.ItemsSource = _reasonsPickerItemSource;
                Reasonspicker.Title = "- Select -";

                ReasonLabel.IsVisible = true;
		        Reasonspicker.IsVisible = true;
		    }
		    else
		    {
		        ReasonLabel.IsVisible = false;
		        Reasonspicker.IsVisible = false;
                // Hiding the reason controls also drops the reason slice from the row height.
                SelectedAccordionItem.ContentHeight = svcStHt + commHtSlice;
            }
        }

        /// <summary>
        /// Starts GetServicesAndAllStatusesAsync_old without returning a task to wait on.
        /// </summary>
        public async void GetServicesAndAllStatuses_old()
        {
            await GetServicesAndAllStatusesAsync_old().ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the services with a direct HttpClient POST carrying the bearer token, copies each
        /// service's dashboard color and value, appends it to servicestatuses and builds the rows;
        /// any exception is swallowed and IsBusy is cleared either way.
        /// </summary>
        public async Task GetServicesAndAllStatusesAsync_old()
        {
            try
            {
                var reqObject = new ServiceStatusReqObject
                {
                    ClientTag = Constants.ClientTag,
                    Data = new ServiceStatusReqData()
                    {
                        ViewId = SviewId,
                        FacilityId = DashboardSelecteditem.PrimaryTextId.ToString()
                    }
                };

                HttpContent dataJsonString = new StringContent(JsonConvert.SerializeObject(reqObject));

                dataJsonString.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpClient httpClient = new HttpClient();

                httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", App.Token));

                string httpUri = Constants.ServiceBaseUrl + Constants.GetServiceStatusResourceUrl;

                HttpResponseMessage response = await httpClient.PostAsync(httpUri, dataJsonString).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    var serverResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    var contents = JsonConvert.DeserializeObject<ServiceStatusRespObject>(serverResponse);

                    if (contents.AcknowledgeType == "Success")
                    {
                        Viewfacilityid = contents.Data.ViewFacilityId;

                        foreach (var vwDbServiceStatus in contents.Data.VwDBServiceStatusLites)
                        {
                            var filteredItem =dbreadservicestatuslites.FirstOrDefault(t => t.ServiceId == vwDbServiceStatus.ServiceId);
                            // Color and value come from the dashboard entry with the same
                            // ServiceId, which must exist for each returned service.
                            vwDbServiceStatus.StatusColor = filteredItem.CurrentStatusColor;
                            vwDbServiceStatus.CurrentStatusValue = filteredItem.CurrentStatusValue;
                            servicestatuses.Add(vwDbServiceStatus);
                        }

                        BuildAccordionDataSource();
                    }
                }
            }
            catch (Exception)
            {
            }

            IsBusy = false;
        }

        /// <summary>
        /// Builds the rows and save details as BuildAccordionDataSource does, without its check for
        /// an empty service list.
        /// </summary>
        public void BuildAccordionDataSource_old()
        {
            facilityServStatAccdSrc = new TrulyObservableCollection<AccordionDataSource>();

            foreach (VwDBServiceStatusLite serviceStat in servicestatuses)
            {
                var accordianItem = new AccordionDataSource()
                {
                    PrimaryTextId = serviceStat.ServiceId,
                    PrimaryText = serviceStat.ServiceName,
                    SecondaryText = serviceStat.CurrentStatusValue,
                    IsSelected = false,
                    ImageVisible = false,
                    SecondaryTextColor = serviceStat.StatusColor
                };

                if (serviceStat.IsMultiType)
                {
                    accordianItem.ContentType = AccordionContentType.ListItem;
                }
                else if (serviceStat.HoldNumericOnly)
                {
                    accordianItem.ContentType = AccordionContentType.InputField;
                }

                facilityServStatAccdSrc.Add(accordianItem);
            }

            SetListViewAccordionItemSource(facilityServStatAccdSrc);

            details = new FacilityDetails()
            {
                ViewId = SviewId,
                ViewFacilityId = Viewfacilityid,
                FacilityComments = DashboardSelecteditem.Comments,
                FacilityId = DashboardSelecteditem.PrimaryTextId
            };

            _statusLites = new VwDBServiceStatusLite();
            _servicereq = new UpdateEditServiceRequest();
        }

	    /// <summary>
	    /// ItemsSource is assigned on the main thread because the build can run from the load's
	    /// continuation.
	    /// </summary>
	    private void SetListViewAccordionItemSource(TrulyObservableCollection<AccordionDataSource> items)
	    {
            Device.BeginInvokeOnMainThread(() =>
            {
                ListViewAccordion.ItemsSource = items;
            });
        }

		/// <summary>
		/// Toggles the tapped row; when it opens, its controls are built, any other open row is
		/// closed and the row is scrolled into view. Closing a row only flips its flag.
		/// </summary>
		public void ListViewAccordion_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var selectedItem = e.Item as AccordionDataSource;

			if (selectedItem != null)
			{
                // These must be set before PopulateAccordionContent, which reads
                // SelectedAccordionItem to find the service's comment data, and before later
                // status taps, which stamp SelectedServiceId.
                SelectedAccordionItem = selectedItem;
                SelectedServiceId = selectedItem.PrimaryTextId;
				selectedItem.IsSelected = !selectedItem.IsSelected;

			    if (selectedItem.IsSelected)
			    {
			        PopulateAccordionContent(selectedItem);

			        //to set selected item highlighted
			        facilityServStatAccdSrc.FirstOrDefault(x => x.PrimaryText == selectedItem.PrimaryText).IsSelected = selectedItem.IsSelected;
			        // Assigning the same collection again refreshes the list with the new content.
			        ListViewAccordion.ItemsSource = facilityServStatAccdSrc;

			        if (facilityServStatAccdSrc != null && facilityServStatAccdSrc.Count > 0)
			        {
			            // Example: with row A open, tapping B marks B selected, builds its
			            // content, then flips A back to closed, so one row stays open.
			            if (facilityServStatAccdSrc.Any(t => t.IsSelected && t.PrimaryText != selectedItem.PrimaryText))
			            {
			                foreach (var accordianItem in facilityServStatAccdSrc.Where(t => t.IsSelected && t.PrimaryText != selectedItem.PrimaryText))
			                {
			                    accordianItem.IsSelected = !accordianItem.IsSelected;
			                }
			            }
			        }

                    //scrolls so the selected item in list becomes visible
                    ListViewAccordion.ScrollTo(selectedItem, ScrollToPosition.MakeVisible, true);
			    }
			}
        }

        /// <summary>
        /// Posts _serviceRequestlist with the ids in details and reports the outcome through the
        /// bindable HasError and ErrorMessage properties; returns true only when the reply's
        /// AcknowledgeType is "Success".
        /// </summary>
        public async Task<bool> UpdateStatus_old()
        {
            bool saved = false;
            try
            {
                var reqObject = new UpdateReqObject
                {
                    ClientTag = Constants.ClientTag,
                    Data = new UpdateData
                    {
                        ViewId = details.ViewId,
                        ViewFacilityId = details.ViewFacilityId,
                        FacilityId = details.FacilityId,
                        FacilityComments = details.FacilityComments,
                        EditServiceRequests = _serviceRequestlist
                    }
                };

                HttpContent dataJsonString = new StringContent(JsonConvert.SerializeObject(reqObject));

                dataJsonString.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpClient httpClient = new HttpClient();

                httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", App.Token));

                string httpUri = Constants.ServiceBaseUrl + Constants.UpdateServiceStatusResourceUrl;

                HttpResponseMessage response = await httpClient.PostAsync(httpUri, dataJsonString).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var serverResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    var contents = JsonConvert.DeserializeObject<UpdateRespObject>(serverResponse);

                    if (contents.AcknowledgeType == "Success")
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
            catch (Exception)
            {
                HasError = true;
                ErrorMessage = "An error occured while saving data. Please try again.";
            }

            return saved;
        }

		/// <summary>
		/// Builds content for list rows and numeric rows; a row of any other content type gets
		/// nothing.
		/// </summary>
		public void PopulateAccordionContent(AccordionDataSource selectedItem)
		{
			switch (selectedItem.ContentType)
			{
				case AccordionContentType.ListItem:
                    PopulateAccordionListItemContent(selectedItem);
					break;
				case AccordionContentType.InputField:
                    PopulateAccordionInputFieldContent(selectedItem);
					break;
			}
		}

		/// <summary>
		/// Builds a multi-type row's body: a four-column grid of status tiles, a comment editor,
		/// and a reason label and picker, then sets the row height.
		/// </summary>
		private void PopulateAccordionListItemContent(AccordionDataSource selectedItem)
		{	
		    svcStHt = 0;
			if (selectedItem != null && selectedItem.ContentType == AccordionContentType.ListItem && servicestatuses != null && servicestatuses.Any())
			{
				_stackLayout = new StackLayout { 
					BackgroundColor = Color.White,
					Padding = 0
				};
				AccordianInnerListdata = new List<VwDBViewServiceStatusLite>();
				// The service is looked up by name, so service names must be unique for the right
				// status list to show.
				AccordianInnerListdata = servicestatuses.Any(t => t.ServiceName == selectedItem.PrimaryText)
					? servicestatuses.FirstOrDefault(t => t.ServiceName == selectedItem.PrimaryText).VwDBViewServiceStatusLites
					: null;
				// SelectedAccordionItem is the tapped row here, so this is the same service as
				// above; its object becomes the comment editor's binding context.
				var accordianData = servicestatuses.FirstOrDefault(x => x.ServiceName == SelectedAccordionItem.PrimaryText);

				// Each tile's outline uses the color of the first status in the list, read when
				// the tile is created, while its text and text color bind to the tile's own
				// status.
				var itemTemplate = new DataTemplate(() =>
				{
					var cv = new ContentView();
					var descriptionLabel = new Label()
					{
						FontSize = 10,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
					};
					descriptionLabel.SetBinding(Label.TextProperty, "StatusName");
					descriptionLabel.SetBinding(Label.TextColorProperty, "StatusColor");
					var frame = new Frame
					{
						Content = descriptionLabel,
						OutlineColor = Populatecolor(AccordianInnerListdata.FirstOrDefault().StatusColor),
						Padding = 5,
						HasShadow = false
					};
					cv.Content = frame;
					return new ListViewTemplateCell { View = cv, };
				});
				var accordianInnerListview = new RadListView
				{
					ItemsSource = AccordianInnerListdata,
					ItemTemplate = itemTemplate,
					LayoutDefinition = new ListViewGridLayout { SpanCount = 4, VerticalItemSpacing = 5, HorizontalItemSpacing = 10 }
				};
				// Tile taps go to ListView_ItemTapped, which records the pick for
				// SelectedServiceId.
				accordianInnerListview.ItemTapped += ListView_ItemTapped;

				var commentLabel = new Label()
				{
					Text = "Comment:",
					Margin = new Thickness(5,0,5,0),
					FontSize = 12,
					TextColor = Color.FromHex("#6E7F92"),
				};

				var commentsdestext = new MyEditor
				{
					TextColor = Color.Black,
					BackgroundColor = Color.White,
					Margin =  new Thickness(5, 0, 5, 0),
					FontSize = 12,
					HeightRequest = 60,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
					BindingContext = accordianData
                };
				// Editor text binds two-way by default, so edits land in CurrentServiceComment on
				// the service object and are sent as Comment on save.
				commentsdestext.SetBinding(Editor.TextProperty, new Binding("CurrentServiceComment"));

				// The label and picker start visible only when a status already checked on the
				// service has reasons configured.
				ReasonLabel = new Label()
				{
					Text = "Reason:",
					FontSize = 12,
					Margin = new Thickness(5, 0, 5, 0),
					TextColor = Color.FromHex("#6E7F92"),
					IsVisible = AccordianInnerListdata.Any(t => t.HasReasonsConfigured && t.IsStatusChecked)
				};

				// The reason already saved on the service, used to preselect its name in the
				// picker.
				string currentReasonId = servicestatuses.Any(x => x.ServiceName == SelectedAccordionItem.PrimaryText) ? servicestatuses.FirstOrDefault(x => x.ServiceName == SelectedAccordionItem.PrimaryText).ReasonId : null;

				string selReason = string.Empty;
				if (!string.IsNullOrEmpty(currentReasonId))
				{
					// Example: if the checked status has reasons with ids r1 and r2 and the saved
					// id is r2, selReason becomes r2's name.
					var editedStatusItem = AccordianInnerListdata.Where(t => t.HasReasonsConfigured && t.IsStatusChecked);
                    if (editedStatusItem.Any())
				    {
				        var checkcanContinue = editedStatusItem.Any(t => t.VwDBViewServiceStatusReasonLites != null);
						if (checkcanContinue && editedStatusItem.Any(t => t.VwDBViewServiceStatusReasonLites.Any(tt => tt.ReasonId == currentReasonId)))
                        {
                            // Only the first checked status's matches are read; the loop keeps the
                            // last matching name, and an empty match leaves selReason empty.
                            IEnumerable<VwDBViewServiceStatusReasonLite> vwDbViewServiceStatusReasonLites = editedStatusItem.
                                Select(u => u.VwDBViewServiceStatusReasonLites.Where(w => w.ReasonId == currentReasonId)).
                                FirstOrDefault();
                            if (vwDbViewServiceStatusReasonLites != null)
                                foreach (var innerItem in vwDbViewServiceStatusReasonLites)
                                {
                                    selReason = innerItem.ReasonName;
                                }
                        }
                    }
					
				}

				Reasonspicker = new MyPicker
				{
					BackgroundColor = Color.White,
					Margin = new Thickness(5,0,5,0),
					TextColor = Color.Black,
					IsVisible = AccordianInnerListdata.Any(t => t.HasReasonsConfigured && t.IsStatusChecked),
				};
				// The placeholder title shows only when no saved reason was found.
				if (string.IsNullOrEmpty(selReason))
				{
                    Reasonspicker.Title = "- Select -";
                }
				
				if (AccordianInnerListdata.Any(t => t.HasReasonsConfigured && t.IsStatusChecked))
				{
					// The picker lists the reasons of the checked status, the one the saved reason
					// is looked up in.
					_reasonsPickerItemSource = new ObservableCollection<string>();

					 foreach (var innerDtls in AccordianInnerListdata.Where(t => t.HasReasonsConfigured && t.IsStatusChecked)) {
						foreach(var item in innerDtls.VwDBViewServiceStatusReasonLites){
							_reasonsPickerItemSource.Add(item.ReasonName);
						}
					}
					Reasonspicker.ItemsSource = _reasonsPickerItemSource;
					Reasonspicker.SelectedItem = selReason;
				}
				// Attached after the preselection above, so setting SelectedItem there does not
				// run the handler.
				Reasonspicker.SelectedIndexChanged += Reasonspicker_SelectedIndexChanged;
				 _stackLayout.Children.Add(accordianInnerListview);
				_stackLayout.Children.Add(commentLabel);
				_stackLayout.Children.Add(commentsdestext);
				_stackLayout.Children.Add(ReasonLabel);
				_stackLayout.Children.Add(Reasonspicker);

				// The row shows this layout when open; a new one is built on each opening, so only
				// what was written to the models and edited lists carries over.
				selectedItem.Content = _stackLayout;

				// The same 100 versus 50 height choice as PopulateReasons, based on statuses
				// already checked rather than on a new pick.
				if (AccordianInnerListdata.Any(t => t.HasReasonsConfigured && t.IsStatusChecked))
				{
				    selectedItem.ContentHeight = svcStHt + commHtSlice + reasonHeightSlice;
				}
				else
				{
				    selectedItem.ContentHeight = svcStHt + commHtSlice;
                }
			}
		}

		/// <summary>
		/// Parses a color string with the XAML color converter, accepting the same forms a XAML
		/// color attribute does.
		/// </summary>
		private Color Populatecolor(string v) { return (Color)new ColorTypeConverter().ConvertFromInvariantString(v); }

        /// <summary>
        /// Builds a numeric row's body: a value entry and a comment editor in a three-row grid,
        /// both bound to the service object. No ContentHeight is set here.
        /// </summary>
        private void PopulateAccordionInputFieldContent(AccordionDataSource selectedItem)
		{
			if (selectedItem != null && selectedItem.ContentType == AccordionContentType.InputField && servicestatuses != null && servicestatuses.Any(t => t.ServiceName == selectedItem.PrimaryText))
			{
				VwDBServiceStatusLite Accordiandata = servicestatuses.FirstOrDefault(x => x.ServiceName == selectedItem.PrimaryText);

				var grid = new Grid
				{
					Padding = 5,
					RowSpacing = 3,
					BackgroundColor = Color.White,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					ColumnDefinitions = new ColumnDefinitionCollection(),
                    RowDefinitions = new RowDefinitionCollection(),
				};

			    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			    // Three auto-height rows hold the entry, the Comment label and the editor, in that
			    // order.
			    for (int i = 0; i < 3; i++)
			    {
			        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			    }

                var StatusEntry = new MyEntry
                {
                    Keyboard = Keyboard.Numeric,
                    Margin = new Thickness(5,0,5,0),
					TextColor = Color.Black,
					BackgroundColor = Color.White,
					FontSize = 12,
                    BindingContext = Accordiandata
				};
				// The two-way binding writes the typed text into CurrentStatusValue, which
				// BuildServiceRequestList sends as StatusValue.
				StatusEntry.SetBinding(Entry.TextProperty, new Binding("CurrentStatusValue"));

				// Losing focus is what marks the service as edited; only services recorded this
				// way are sent on save.
				StatusEntry.Unfocused += StatusEntry_Unfocused;

				var commentlabel = new Label()
				{
					Text ="Comment:",
					TextColor = Color.FromHex("#6E7F92"),
					FontSize = 12,
					Margin = new Thickness(3, 3, 0, 1),
				};

				var commentsdestext = new MyEditor
				{
					TextColor = Color.Black,
					BackgroundColor = Color.White,
					Margin = new Thickness(5,0,5,0),
                    FontSize = 12,
					BindingContext = Accordiandata,
					HeightRequest = 60
				};
				// The comment reaches CurrentServiceComment through the binding; the unfocus
				// handler only reads the text.
				commentsdestext.SetBinding(Editor.TextProperty, new Binding("CurrentServiceComment"));
				commentsdestext.Unfocused += Commenteditor_Unfocused;

				grid.Children.Add(StatusEntry, 0, 0);
				grid.Children.Add(commentlabel, 0, 1);
				grid.Children.Add(commentsdestext, 0, 2);
				
				selectedItem.Content = grid;
			}
		}

		/// <summary>
		/// Maps the picked reason name back to its ReasonId and stores it on this service's edited
		/// status, where BuildServiceRequestList reads it. Reason names must be unique within a
		/// status because the first name match wins. If no status was picked for the service on
		/// this page, nothing is stored. A service expanded again offers its saved status's
		/// reasons; one that is not a reason of the edited status stores no reason.
		/// </summary>
		private void Reasonspicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			var selectedPicker = sender as Picker;
			if (selectedPicker != null)
			{
                // The handler is attached only to Reasonspicker, so this copies the sender's
                // selection onto that same picker.
                Reasonspicker.SelectedItem = selectedPicker.SelectedItem;
            }
			// No selection leaves any ReasonId already stored unchanged.
			if (Reasonspicker.SelectedItem == null)
			{
				return;
			}
			else if (EditedDbViewServiceStatusLites.Any(t => t.ServiceId == SelectedServiceId))
			{
				// The null-conditional steps give null when the edited status has no reason list
				// or no reason of that name.
				var selectedReasonId = EditedDbViewServiceStatusLites
					.FirstOrDefault(t => t.ServiceId == SelectedServiceId)
					.VwDBViewServiceStatusReasonLites?.FirstOrDefault(x => x.ReasonName == Reasonspicker.SelectedItem as string)?.ReasonId;

				EditedDbViewServiceStatusLites
					.FirstOrDefault(t => t.ServiceId == SelectedServiceId).ReasonId = selectedReasonId;
			}
		}

		private void Commenteditor_Unfocused(object sender, FocusEventArgs e)
		{
			var commenteditor = sender as MyEditor;

			var value = commenteditor?.Text;
		}

		/// <summary>
		/// Records a numeric row as edited and shows its typed value in the row header.
		/// </summary>
		private void StatusEntry_Unfocused(object sender, FocusEventArgs e)
		{
			var selectedservicestatuslite = ((Entry)sender)?.BindingContext as VwDBServiceStatusLite;

			// Each focus loss appends again; BuildServiceRequestList stops at the first match per
			// service, so repeats add no extra requests.
			EditedHoldTypesList.Add( selectedservicestatuslite );

		    if (selectedservicestatuslite != null)
		    {
		        this.SelectedAccordionItem.SecondaryText =
		            selectedservicestatuslite.CurrentStatusValue;
            }
		}

		/// <summary>
		/// Pops the page without awaiting the navigation or calling the popped page's hook.
		/// </summary>
		private void CancelButtonOnClicked_old(object sender, EventArgs e)
		{
			this.Navigation.PopAsync();
        }

        /// <summary>
        /// Sets up binding, title and inputs, then starts the load; with no dashboard item nothing
        /// is loaded.
        /// </summary>
        private void SetInitLoad(AccordionDashboardDataSource selecteditem, string regionViewId)
        {
            // Bindings in the page's XAML resolve against this page's own properties.
            this.BindingContext = this;
            
            this.Title = "Status Update";
            this.SviewId = regionViewId;
            this.DashboardSelecteditem = selecteditem;

            if (selecteditem != null)
            {
                facilitylabel.Text = this.DashboardSelecteditem.PrimaryText;
                // Kept for PopulateServicesAndAllStatuses, which takes each service's current
                // color and value from it.
                dbreadservicestatuslites = this.DashboardSelecteditem.ServiceAndStatuses;
                GetServicesAndAllStatuses();
            }
        }

        /// <summary>
        /// Shows a loading dialog while the services load and reports any error message; the loaded
        /// items reach the page through PopulateServicesAndAllStatuses.
        /// </summary>
        public async void GetServicesAndAllStatuses()
        {
            string loadingmsg = string.Format(Constants.DefaultLoading, "");
            Tuple<string, List<VwDBServiceStatusLite>> result = null;

            // Disposing the dialog at the end of the using block hides it before any error is
            // shown.
            using (var dlgloading = UserDialogs.Instance.Loading(loadingmsg, null, null, true, Constants.DefaultMaskType))
            {
                result = await GetServicesAndAllStatusesAsync().ConfigureAwait(false);
            }

            if (result != null)
            {
                if (!string.IsNullOrEmpty(result.Item1))
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowError(result.Item1, Constants.DefaultMilliSecond);
                }
            }
        }

        /// <summary>
        /// Posts the view and facility ids and returns (error, items): error is null on success,
        /// otherwise one of the messages below. Filling the page happens as a side effect through
        /// PopulateServicesAndAllStatuses.
        /// </summary>
        public async Task<Tuple<string, List<VwDBServiceStatusLite>>> GetServicesAndAllStatusesAsync()
        {
            string errorMsg = null;
            List<VwDBServiceStatusLite> items = null;

            try
            {
                var reqObject = new ServiceStatusReqObject
                {
                    ClientTag = Constants.ClientTag,
                    Data = new ServiceStatusReqData()
                    {
                        ViewId = SviewId,
                        FacilityId = DashboardSelecteditem.PrimaryTextId.ToString()
                    }
                };

                // PostAsync is an extension from ResourceManagement.Extensions; a null reply is
                // handled by the checks below.
                var resp =
                    await
                        reqObject.PostAsync<ServiceStatusReqObject, ServiceStatusRespObject>(Constants
                            .GetServiceStatusResourceUrl).ConfigureAwait(false);

                // Success needs the acknowledgment, a data object and at least one service; a
                // success with an empty list yields the no-services message.
                if (resp != null && resp.AcknowledgeType == "Success" && resp.Data != null)
                {
                    if (resp.Data.VwDBServiceStatusLites != null && resp.Data.VwDBServiceStatusLites.Any())
                    {
                        // After ConfigureAwait(false) this can run on a pool thread, so the page
                        // update is queued to the main thread; then the tuple is returned before
                        // the queued call runs and its items is still null.
                        // GetServicesAndAllStatuses reads only Item1.
                        if (ThreadHelper.IsOnMainThread)
                        {
                            items = PopulateServicesAndAllStatuses(resp.Data);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                items = PopulateServicesAndAllStatuses(resp.Data);
                            });
                        }

                        return Tuple.Create(errorMsg, items);
                    }

                    errorMsg = "There are no services & statuses configured";
                    return Tuple.Create(errorMsg, items);
                }

                // An unsuccessful reply with a message shows that message after
                // StripHtmlCharsFromString.
                if (resp != null && !string.IsNullOrEmpty(Convert.ToString(resp.Message)))
                {
                    errorMsg = Convert.ToString(resp.Message).StripHtmlCharsFromString();
                    return Tuple.Create(errorMsg, items);
                }

                errorMsg = "An unsuccessful response received";
                return Tuple.Create(errorMsg, items);
            }
            catch (Exception)
            {
                // Covers exceptions while building or sending the request, including a null
                // DashboardSelecteditem.
                errorMsg = "An exception occured while processing request";
                return Tuple.Create(errorMsg, items);
            }
        }

        /// <summary>
        /// Replaces servicestatuses with the response's services, each given its dashboard color
        /// and value, records the view-facility id and builds the rows; returns the response list,
        /// or null when it is empty.
        /// </summary>
        private List<VwDBServiceStatusLite> PopulateServicesAndAllStatuses(ServiceStatusData resp)
        {
            List<VwDBServiceStatusLite> items = null;

            if (resp != null)
            {
                if (resp.VwDBServiceStatusLites != null && resp.VwDBServiceStatusLites.Any())
                {
                    // A new list, so loading again does not append duplicate rows.
                    servicestatuses = new List<VwDBServiceStatusLite>();
                    items = resp.VwDBServiceStatusLites;

                    // Set before BuildAccordionDataSource, which copies it into details.
                    Viewfacilityid = resp.ViewFacilityId;

                    foreach (var vwDbServiceStatus in resp.VwDBServiceStatusLites)
                    {
                        // Every returned ServiceId needs a matching dashboard entry to supply
                        // these values.
                        var filteredItem = dbreadservicestatuslites.FirstOrDefault(t1 => t1.ServiceId == vwDbServiceStatus.ServiceId);
                        vwDbServiceStatus.StatusColor = filteredItem.CurrentStatusColor;
                        vwDbServiceStatus.CurrentStatusValue = filteredItem.CurrentStatusValue;
                        servicestatuses.Add(vwDbServiceStatus);
                    }

                    BuildAccordionDataSource();
                }
            }

            return items;
        }

        /// <summary>
        /// Sends the same request as GetServicesAndAllStatusesAsync through a direct HttpClient and
        /// chained continuations; it sets each returned service's dashboard color and value and
        /// Viewfacilityid but leaves servicestatuses and the rows untouched, returning the services
        /// in the tuple.
        /// </summary>
        public Task<Tuple<string, List<VwDBServiceStatusLite>>> GetServicesAndAllStatusesAsync1()
        {
            string errorMsg = null;
            List<VwDBServiceStatusLite> items = null;

            try
            {
                var reqObject = new ServiceStatusReqObject
                {
                    ClientTag = Constants.ClientTag,
                    Data = new ServiceStatusReqData()
                    {
                        ViewId = SviewId,
                        FacilityId = DashboardSelecteditem.PrimaryTextId.ToString()
                    }
                };

                HttpContent dataJsonString = new StringContent(JsonConvert.SerializeObject(reqObject));

                dataJsonString.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpClient httpClient = new HttpClient();

                httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", App.Token));

                string httpUri = Constants.ServiceBaseUrl + Constants.GetServiceStatusResourceUrl;

                // Each step returns a completed task holding (error, items): a non-success HTTP
                // status, an empty body, a non-"Success" acknowledgment and an empty service list
                // each give their own message.
                return httpClient.PostAsync(httpUri, dataJsonString).Then<HttpResponseMessage, Tuple<string, List<VwDBServiceStatusLite>>>((t) =>
                {
                    if (t != null && t.IsSuccessStatusCode)
                    {
                        return t.Content.ReadAsStringAsync().Then<string, Tuple<string, List<VwDBServiceStatusLite>>>((ta) =>
                        {
                            if (!string.IsNullOrEmpty(ta))
                            {
                                var contents = JsonConvert.DeserializeObject<ServiceStatusRespObject>(ta);

                                if (contents != null && contents.AcknowledgeType == "Success")
                                {
                                    if (contents.Data != null && contents.Data.VwDBServiceStatusLites != null && contents.Data.VwDBServiceStatusLites.Any())
                                    {
                                        items = contents.Data.VwDBServiceStatusLites;

                                        Viewfacilityid = contents.Data.ViewFacilityId;

                                        foreach (var vwDbServiceStatus in items)
                                        {
                                            var filteredItem =
                                                dbreadservicestatuslites.FirstOrDefault(t1 => t1.ServiceId == vwDbServiceStatus.ServiceId);
                                            vwDbServiceStatus.StatusColor = filteredItem.CurrentStatusColor;
                                            vwDbServiceStatus.CurrentStatusValue = filteredItem.CurrentStatusValue;
                                        }

                                        return Task.FromResult(Tuple.Create(errorMsg, items));
                                    }

                                    errorMsg = "There are no services & statuses configured";
                                    return Task.FromResult(Tuple.Create(errorMsg, items));
                                }

                                errorMsg = "Invalid data received from server";
                                return Task.FromResult(Tuple.Create(errorMsg, items));
                            }

                            errorMsg = "Invalid response received";
                            return Task.FromResult(Tuple.Create(errorMsg, items));
                        });
                    }

                    errorMsg = "An unsuccessful response received";
                    return Task.FromResult(Tuple.Create(errorMsg, items));
                });
            }
            catch (Exception)
            {
                // Catches only exceptions thrown while starting the request; exceptions inside the
                // chained continuations are not caught here.
                errorMsg = "An exception occured while processing request";
                return Task.FromResult(Tuple.Create(errorMsg, items));
            }
        }

        /// <summary>
        /// Builds one accordion row per loaded service and the details used by the save; with no
        /// services it leaves the existing rows and details as they are.
        /// </summary>
        public void BuildAccordionDataSource()
        {
            if (servicestatuses != null && servicestatuses.Any())
            {
                facilityServStatAccdSrc = new TrulyObservableCollection<AccordionDataSource>();

                foreach (VwDBServiceStatusLite serviceStat in servicestatuses)
                {
                    var accordianItem = new AccordionDataSource()
                    {
                        PrimaryTextId = serviceStat.ServiceId,
                        PrimaryText = serviceStat.ServiceName,
                        SecondaryText = serviceStat.CurrentStatusValue,
                        IsSelected = false,
                        ImageVisible = false,
                        SecondaryTextColor = serviceStat.StatusColor
                    };

                    // Multi-type services get a status tile list and numeric-only services a value
                    // entry; any other service keeps the default content type.
                    if (serviceStat.IsMultiType)
                    {
                        accordianItem.ContentType = AccordionContentType.ListItem;
                    }
                    else if (serviceStat.HoldNumericOnly)
                    {
                        accordianItem.ContentType = AccordionContentType.InputField;
                    }

                    facilityServStatAccdSrc.Add(accordianItem);
                }

                SetListViewAccordionItemSource(facilityServStatAccdSrc);

                // Facility comments come from the dashboard item and are sent unchanged with every
                // save.
                details = new FacilityDetails()
                {
                    ViewId = SviewId,
                    ViewFacilityId = Viewfacilityid,
                    FacilityComments = DashboardSelecteditem.Comments,
                    FacilityId = DashboardSelecteditem.PrimaryTextId
                };

                _statusLites = new VwDBServiceStatusLite();
                _servicereq = new UpdateEditServiceRequest();
            }
        }

        /// <summary>
        /// Builds the requests, posts them under a loading dialog, then either shows the error
        /// message or pops the page and notifies with SviewId.
        /// </summary>
        public async void OnSaveClick(object sender, EventArgs e)
        {
            Tuple<string, bool> result = null;

            string loadingmsg = Constants.DefaultProcessing;

            //resetting click on save button
            var btn = (Button)sender;
            btn.BackgroundColor = Color.FromHex("#1b9e9e");
            btn.TextColor = Color.White;

            // Run before posting so the requests reflect the bound values and picks at the moment
            // of the click.
            BuildServiceRequestList();

            using (var dlgloading = UserDialogs.Instance.Loading(loadingmsg, null, null, true, Constants.DefaultMaskType))
            {
                try
                {
                    // ConfigureAwait(false) lets the rest continue off the main thread, which is
                    // why the navigation below is queued to it.
                    result = await UpdateStatusAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // A lost connection or an unreadable reply faults the task that
                    // UpdateStatusAsync returned.
                    result = Tuple.Create("An exception occured while saving data. Please try again", false);
                }
            }

            // UpdateStatusAsync sets a message on every failure path and none on success, so these
            // two branches cover its results.
            if (result != null)
            {
                if (!string.IsNullOrEmpty(result.Item1))
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowError(result.Item1, Constants.DefaultMilliSecond);
                }
                else if (result.Item2)
                {
                    Device.BeginInvokeOnMainThread(async() =>
                    {
                        // The popped page is this one, whose UnsubscribeFromMessages is empty.
                        var poppedPage = await Navigation.PopAsync().ConfigureAwait(false);
                        if (poppedPage != null && poppedPage is IPageHook)
                        {
                            (poppedPage as IPageHook).UnsubscribeFromMessages();
                        }
                        // Sent after the pop, with this page as sender and the view id as
                        // argument.
                        MessagingCenter.Send(this, "StatusUpdateEdit", SviewId);
                    });
                }
            }
        }

        /// <summary>
        /// Turns the edits collected on this page into update requests. _serviceRequestlist is
        /// cleared first, so a save made again after a failed one sends each edit once.
        /// </summary>
        private void BuildServiceRequestList()
        {
            _serviceRequestlist.Clear();
            UpdateEditServiceRequest updteNeditServiceReq = new UpdateEditServiceRequest();
            _requiredData = new VwDBServiceStatusLite();

            // A service with no recorded edit produces no request.
            foreach (var serviceStat in servicestatuses)
            {
                if (serviceStat.IsMultiType)
                {
                    // The break below leaves only the innermost loop, but since the edited list
                    // holds one pick per service, one status at most matches per service.
                    foreach (var statusItem in serviceStat.VwDBViewServiceStatusLites)
                    {
                        foreach (var selItem in EditedDbViewServiceStatusLites)
                        {
                            // A status id may be shared by several services, so the pick must also
                            // carry this service's id, stamped on it when it was tapped.
                            if (statusItem.StatusId == selItem.StatusId && selItem.ServiceId == serviceStat.ServiceId)
                            {
                                _requiredData = serviceStat;
                                updteNeditServiceReq = new UpdateEditServiceRequest
                                {
                                    ServiceId = _requiredData.ServiceId,
                                    ServiceStatusId = _requiredData.ServiceStatusId,
                                    ViewServiceId = _requiredData.ViewServiceId,
                                    ServiceName = _requiredData.ServiceName,
                                    Comment = _requiredData.CurrentServiceComment,
                                    IsMultiType = _requiredData.IsMultiType,
                                    HoldNumericOnly = _requiredData.HoldNumericOnly,
                                    HasStatusConfigured = _requiredData.HasStatusesConfigured,
                                    StatusValue = selItem.StatusName,
                                    StatusColor = selItem.StatusColor,
                                    StatusName = selItem.StatusName,
                                    StatusId = selItem.StatusId,
                                    ViewServiceStatusId = selItem.ViewServiceStatusId
                                };

                                // No reasons configured sends null reason ids; reasons configured
                                // but none picked leaves both ids at the new request's defaults.
                                if (!selItem.HasReasonsConfigured)
                                {
                                    updteNeditServiceReq.ReasonId = null;
                                    updteNeditServiceReq.ServiceStatusReasonId = null;
                                }
                                else if (selItem.ReasonId != null)
                                {
                                    updteNeditServiceReq.ReasonId = selItem.ReasonId;
                                    // ReasonId was taken from this same reason list by the picker
                                    // handler, so the lookup finds the entry whose
                                    // ViewServiceStatusReasonId is sent.
                                    updteNeditServiceReq.ServiceStatusReasonId = selItem.VwDBViewServiceStatusReasonLites.
                                        FirstOrDefault(t => t.ReasonId == selItem.ReasonId).ViewServiceStatusReasonId;
                                }

                                _serviceRequestlist.Add(updteNeditServiceReq);

                                break;
                            }

                        }
                    }
                }
                else
                {
                    // EditedHoldTypesList holds the service objects themselves, so this finds the
                    // service by name and sends its value as it is now.
                    foreach (var serviceStatitem in EditedHoldTypesList)
                    {
                        if (serviceStat.CurrentStatusValue == serviceStatitem.CurrentStatusValue && serviceStat.ServiceName == serviceStatitem.ServiceName)
                        {
                            _requiredData = serviceStat;
                            // Numeric edits send only the typed value; the status and reason
                            // fields are empty strings.
                            updteNeditServiceReq = new UpdateEditServiceRequest
                            {
                                ServiceId = _requiredData.ServiceId,
                                ServiceStatusId = _requiredData.ServiceStatusId,
                                ViewServiceId = _requiredData.ViewServiceId,
                                ServiceName = _requiredData.ServiceName,
                                Comment = _requiredData.CurrentServiceComment,
                                IsMultiType = _requiredData.IsMultiType,
                                HoldNumericOnly = _requiredData.HoldNumericOnly,
                                HasStatusConfigured = _requiredData.HasStatusesConfigured,
                                StatusValue = serviceStatitem.CurrentStatusValue,
                                ReasonId = "",
                                ServiceStatusReasonId = "",
                                StatusColor = "",
                                StatusId = "",
                                StatusName = "",
                                ViewServiceStatusId = ""
                            };

                            _serviceRequestlist.Add(updteNeditServiceReq);

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts the collected requests with the ids in details and returns (error, saved): (null,
        /// true) when the reply acknowledges "Success", otherwise false with a message.
        /// </summary>
        public Task<Tuple<string, bool>> UpdateStatusAsync()
        {
            // Both are captured by the continuation lambdas and set there.
            bool saved = false;
            string errorMsg = null;

            try
            {
                var reqObject = new UpdateReqObject
                {
                    ClientTag = Constants.ClientTag,
                    Data = new UpdateData
                    {
                        ViewId = details.ViewId,
                        ViewFacilityId = details.ViewFacilityId,
                        FacilityId = details.FacilityId,
                        FacilityComments = details.FacilityComments,
                        EditServiceRequests = _serviceRequestlist
                    }
                };

                HttpContent dataJsonString = new StringContent(JsonConvert.SerializeObject(reqObject));

                dataJsonString.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // A new HttpClient per save, carrying the bearer token from App.Token.
                HttpClient httpClient = new HttpClient();

                httpClient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", App.Token));

                string httpUri = Constants.ServiceBaseUrl + Constants.UpdateServiceStatusResourceUrl;

                // Each outcome yields a completed task: a non-success HTTP status, an empty body
                // and a non-"Success" acknowledgment each carry their own message.
                return httpClient.PostAsync(httpUri, dataJsonString).Then<HttpResponseMessage, Tuple<string, bool>>((t) =>
                {
                    if (t != null && t.IsSuccessStatusCode)
                    {
                        return t.Content.ReadAsStringAsync().Then<string, Tuple<string, bool>>((ta) =>
                        {
                            if (!string.IsNullOrEmpty(ta))
                            {
                                var contents = JsonConvert.DeserializeObject<UpdateRespObject>(ta);

                                if (contents != null && contents.AcknowledgeType == "Success")
                                {
                                    saved = true;
                                    errorMsg = null;

                                    return Task.FromResult(Tuple.Create(errorMsg, saved));
                                }
                                errorMsg = "Unable to save data. Please try again.";
                                return Task.FromResult(Tuple.Create(errorMsg, saved));
                            }
                            errorMsg = "Invalid response received from server";
                            return Task.FromResult(Tuple.Create(errorMsg, saved));
                        });
                    }
                    errorMsg = "Unknown response received from server";
                    return Task.FromResult(Tuple.Create(errorMsg, saved));
                });
            }
            catch (Exception)
            {
                // Reached when building or starting the request throws, for example when details
                // is still null because no services were loaded.
                errorMsg = "An exception occured while saving data. Please try again";
                return Task.FromResult(Tuple.Create(errorMsg, saved));
            }
        }

        /// <summary>
        /// Pops on the main thread and calls the popped page's hook, which is empty for this page.
        /// </summary>
        private void CancelButtonOnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var poppedPage = await Navigation.PopAsync().ConfigureAwait(false);
                if (poppedPage != null && poppedPage is IPageHook)
                {
                    (poppedPage as IPageHook).UnsubscribeFromMessages();
                }
            });
        }
        #endregion

        /// <summary>
        /// Required by IPageHook; OnSaveClick and CancelButtonOnClicked call it on the popped page,
        /// and here it does nothing.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
        }
    }
}
