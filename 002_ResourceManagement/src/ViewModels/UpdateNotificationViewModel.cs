/*
 * Backs a screen that shows one notification and sends a text update for it. SetInitLoad copies
 * the selected notification's event, category, title and Id into bound properties. It then fetches
 * that notification by Id under a loading overlay and fills the members, groups and
 * delivery-method images on the main thread. UpdateCommand validates MessageEntry and posts the
 * update, then either broadcasts UpdateNotificationSaved with IsSaved true or shows the error;
 * CancelCommand broadcasts IsSaved false. The methods ending in _old do the same fetch and update
 * with a raw HttpClient and the inherited IsBusy and ActivityDescription indicators instead of
 * UserDialogs.
 */
using Newtonsoft.Json;
using ResourceManagement.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ResourceManagement.Extensions;
using ResourceManagement.Model;
using Acr.UserDialogs;

namespace ResourceManagement.ViewModels
{
    /// <summary>
    /// IsBusy, ActivityDescription, HasError, ErrorMessage and OnPropertyChanged come from
    /// BaseViewModel. Every full property below raises a change notification under its own name,
    /// and only when the value actually changes.
    /// </summary>
    public class UpdateNotificationViewModel : BaseViewModel
    {
        #region Private Fields

        private string _EventLbl;
        private string _CategoryLbl;
        private string _groupsLbl;
        private string _membersLbl;
        private string _TitleLbl;
        private string _MessageEntry;

        private string _validationMsgLbl;

        /// <summary>
        /// Holds the prompt ids of the notification's delivery methods, filled from the fetched
        /// notification. It is a plain field with no change notification, and
        /// SetDeliveryMethodImage reads it to pick which channel images show as used. Null means no
        /// delivery methods.
        /// </summary>
        public List<int> DeliveryMethodIdList;

        private bool _isIndicatorVisible;
        private bool _isListVisible;

        /// <summary>
        /// Button colors are held as strings for binding. InitDefaultSettings sets the resting pair
        /// for both buttons, and a tap on Update or Cancel switches that button to the alternate
        /// pair.
        /// </summary>
        private string _cancelBtnTextColor;
        private string _cancelBtnBackgndColor;
        private string _updateBtnTextColor;
        private string _updateBtnBackgndColor;
        #endregion

        #region Public Properties 
        public string EventLbl
        {
            get { return this._EventLbl; }
            set
            {
                // This equality guard means assigning the same string raises no PropertyChanged,
                // so bindings refresh only on real changes. Every other setter in this class uses
                // the same guard.
                if (this._EventLbl == value)
                {
                    return;
                }

                this._EventLbl = value;
                this.OnPropertyChanged("EventLbl");
            }
        }

        public string CategoryLbl
        {
            get { return this._CategoryLbl; }
            set
            {
                if (this._CategoryLbl == value)
                {
                    return;
                }

                this._CategoryLbl = value;
                this.OnPropertyChanged("CategoryLbl");
            }
        }

        public string GroupsLbl
        {
            get { return this._groupsLbl; }
            set
            {
                if (this._groupsLbl == value)
                {
                    return;
                }

                this._groupsLbl = value;
                this.OnPropertyChanged("GroupsLbl");
            }
        }

        public string MembersLbl
        {
            get { return this._membersLbl; }
            set
            {
                if (this._membersLbl == value)
                {
                    return;
                }

                this._membersLbl = value;
                this.OnPropertyChanged("MembersLbl");
            }
        }

        public string TitleLbl
        {
            get { return this._TitleLbl; }
            set
            {
                if (this._TitleLbl == value)
                {
                    return;
                }

                this._TitleLbl = value;
                this.OnPropertyChanged("TitleLbl");
            }
        }

        public string MessageEntry
        {
            get
            {
                return _MessageEntry;
            }
            set
            {
                if (_MessageEntry == value)
                {
                    return;
                }

                _MessageEntry = value;
                OnPropertyChanged("MessageEntry");
            }
        }
        /// <summary>
        /// Set from the selected item in SetInitLoadAsync. UpdateCommand sends this value rather
        /// than its own command parameter.
        /// </summary>
        public string Id { get; set; }
        public ICommand UpdateCommand { get; set; }
        public ICommand CancelCommand { get; set; }
           
        /// <summary>
        /// These image properties are auto-properties and raise no notification themselves, so
        /// SetDeliveryMethodImage raises it for all four after assigning them.
        /// </summary>
        public ImageSource CellImage { get; set; }
        public ImageSource EmailImage { get; set; }
        public ImageSource PhoneImage { get; set; }
        public ImageSource TextImage { get; set; }

        public string ValidationMsgLbl
        {
            get
            {
                return _validationMsgLbl;
            }
            set
            {
                if (_validationMsgLbl == value)
                {
                    return;
                }

                _validationMsgLbl = value;
                OnPropertyChanged("ValidationMsgLbl");
            }
        }

        public bool IsIndicatorVisible
        {
            get
            {
                return _isIndicatorVisible;
            }
            set
            {
                if (_isIndicatorVisible == value)
                {
                    return;
                }

                _isIndicatorVisible = value;
                OnPropertyChanged("IsIndicatorVisible");
            }
        }

        public bool IsListVisible
        {
            get
            {
                return _isListVisible;
            }
            set
            {
                if (_isListVisible == value)
                {
                    return;
                }

                _isListVisible = value;
                OnPropertyChanged("IsListVisible");
            }
        }

        public string CancelBtnTextColor
        {
            get
            {
                return _cancelBtnTextColor;
            }
            set
            {
                if (_cancelBtnTextColor == value)
                {
                    return;
                }

                _cancelBtnTextColor = value;
                OnPropertyChanged("CancelBtnTextColor");
            }
        }

        public string CancelBtnBackgndColor
        {
            get
            {
                return _cancelBtnBackgndColor;
            }
            set
            {
                if (_cancelBtnBackgndColor == value)
                {
                    return;
                }

                _cancelBtnBackgndColor = value;
                OnPropertyChanged("CancelBtnBackgndColor");
            }
        }

        public string UpdateBtnTextColor
        {
            get
            {
                return _updateBtnTextColor;
            }
            set
            {
                if (_updateBtnTextColor == value)
                {
                    return;
                }

                _updateBtnTextColor = value;
                OnPropertyChanged("UpdateBtnTextColor");
            }
        }

        public string UpdateBtnBackgndColor
        {
            get
            {
                return _updateBtnBackgndColor;
            }
            set
            {
                if (_updateBtnBackgndColor == value)
                {
                    return;
                }

                _updateBtnBackgndColor = value;
                OnPropertyChanged("UpdateBtnBackgndColor");
            }
        }
        #endregion


        /// <summary>
        /// Scratch buffers for GetMembersAndGroups_old. Each is cleared before it is rebuilt, so
        /// repeated loads don't append to the earlier text.
        /// </summary>
        public StringBuilder GroupsBuilder = new StringBuilder("");
        public StringBuilder MembersBuilder = new StringBuilder("");

        /// <summary>
        /// Sets up the commands and the resting button colors. The notification's data is loaded
        /// separately through SetInitLoad.
        /// </summary>
        public UpdateNotificationViewModel(NotificationOnScreen selectedUpdateItem)
        {
           
            // The string parameter is ignored and the current Id is sent instead. The returned
            // task is not awaited, so Execute returns as soon as the update starts.
            UpdateCommand = new Command<string>(parameter =>
            {
                NewUpdateNotificationAsync(Id);
            });

            CancelCommand = new Command(NavigateToPreviousPage);

            SetDefaultSettings();
        }

        /// <summary>
        /// Maps each delivery prompt id to a used (_f) image and fills every remaining channel with
        /// its not-used (_n) image. For example, the ids for business email and business text yield
        /// email_f and sms_f, and the fill-in step gives call_n and phone_n. Ids that match none of
        /// the four constants are skipped, and duplicates just set the same image again. The
        /// work-phone id maps to the call_ files and business cell maps to the phone_ files.
        /// </summary>
        private void SetDeliveryMethodImage()
        {
            // Every image starts from null, so a channel shown as used on an earlier load does not
            // stay marked once the new list lacks it.
            EmailImage = PhoneImage = CellImage = TextImage = null;
            if (DeliveryMethodIdList != null && DeliveryMethodIdList.Count > 0)
            {
                foreach (var Dt in DeliveryMethodIdList)
                {
                    if (Dt == Constants.BusinessEmailDeliveryId)
                    {
                        EmailImage = ImageSource.FromFile("email_f_deliv.png");
                    }
                    else if (Dt == Constants.WorkPhoneDeliveryId)
                    {
                        PhoneImage = ImageSource.FromFile("call_f_deliv.png");
                    }
                    else if (Dt == Constants.BusinessCellDeliveryId)
                    {
                        CellImage = ImageSource.FromFile("phone_f_deliv.png");
                    }
                    else if (Dt == Constants.BusinessTextDeliveryId)
                    {
                        TextImage = ImageSource.FromFile("sms_f_deliv.png");
                    }
                }
            }

            // Every channel not set to "used" above gets its "not used" image.
            if (EmailImage == null)
            {
                EmailImage = ImageSource.FromFile("email_n_deliv.png");
            }

            if (PhoneImage == null)
            {
                PhoneImage = ImageSource.FromFile("call_n_deliv.png");
            }

            if (CellImage == null)
            {
                CellImage = ImageSource.FromFile("phone_n_deliv.png");
            }

            if (TextImage == null)
            {
                TextImage = ImageSource.FromFile("sms_n_deliv.png");
            }

            // These explicit notifications are needed because the image properties have no
            // notifying setters. Without them, bound images would keep showing their earlier
            // values.
            OnPropertyChanged("EmailImage");
            OnPropertyChanged("PhoneImage");
            OnPropertyChanged("CellImage");
            OnPropertyChanged("TextImage");
        }

        /// <summary>
        /// Switches the Update button to its pressed colors, then runs the raw-HttpClient update
        /// path.
        /// </summary>
        public async Task UpdateNotification_old(string Id)
        {
            UpdateBtnTextColor = "White";
            UpdateBtnBackgndColor = "#1b9e9e";

            await UpdateNotificationAsync_old(Id).ConfigureAwait(false);
        }

      

        /// <summary>
        /// Switches Cancel to its pressed colors and broadcasts IsSaved false directly, with no
        /// main-thread check, unlike NavigateToPreviousPage.
        /// </summary>
        private void NavigateToPreviousPage_old()
        {
            CancelBtnTextColor = "White";
            CancelBtnBackgndColor = "#1b9e9e";

            MessagingCenter.Send<UpdateNotificationSaved>(
                   new UpdateNotificationSaved() { IsSaved = false }, "UpdateNotificationSaved");
        }

        public async Task GetMembersAndGroupsAsync_old(string Id)
        {
            // Task.Run starts the load on a thread-pool thread, so the property changes inside it
            // begin off the main thread.
            await Task.Run(() => GetMembersAndGroups_old(Id));
        }

        private async Task GetMembersAndGroups_old(string id)
        {
            try
            {
                // IsBusy and ActivityDescription drive the busy indicator. They are reset after
                // the try/catch so they clear even when the request throws, since every exception
                // here is swallowed.
                IsBusy = true;
                ActivityDescription = "Loading ... ";

                var contentUpdate = new StringContent(JsonConvert.SerializeObject(new GetNotificationByIdReqObj
                {
                    ClientTag = Constants.ClientTag,
                    Data = new Data2
                    {
                        NotificationId = id
                    }
                }));
                // The request carries a JSON body and a bearer token taken from App.Token. A new
                // HttpClient is created for each call.
                contentUpdate.Headers.ContentType = new MediaTypeHeaderValue("application/json");


                HttpClient httpClientUpdate = new HttpClient();
                httpClientUpdate.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
                string restURL = Constants.ServiceBaseUrl + Constants.GetNotificationByIdResourceUrl;
                HttpResponseMessage responseUpdate = await httpClientUpdate.PostAsync(restURL, contentUpdate).ConfigureAwait(false);
                if (responseUpdate.IsSuccessStatusCode)
                {
                    var resultUpdate = await responseUpdate.Content.ReadAsStringAsync().ConfigureAwait(false);
                    GetNotificationByIdRespObj getNotificationRespObj = JsonConvert.DeserializeObject<GetNotificationByIdRespObj>(resultUpdate);

                    // A non-success HTTP status or acknowledgement leaves the labels and delivery
                    // list unchanged and reports no error.
                    if (getNotificationRespObj.AcknowledgeType == "Success")
                    {
                        
                        if (getNotificationRespObj.Data != null && getNotificationRespObj.Data.NotificationDeliveryMethods != null)
                        {
                            DeliveryMethodIdList = new List<int>();
                            DeliveryMethodIdList = getNotificationRespObj.Data.NotificationDeliveryMethods.Select(t => t.DeliveryMethodPromptId).ToList();
                        }

                        if (getNotificationRespObj.Data.NotificationMembers.Count != 0)
                        {
                            MembersBuilder.Clear();
                            // Builds a comma-separated name list in which the last entry ends with
                            // a space instead of a comma; the last entry is found by comparing
                            // each item against LastOrDefault. For example, members (A, B) and (C,
                            // D) give "A B, C D ".
                            foreach (var Mem in getNotificationRespObj.Data.NotificationMembers)
                            {
                                if (Mem == getNotificationRespObj.Data.NotificationMembers.LastOrDefault())
                                {
                                    MembersBuilder.Append(Mem.PersonFirstName + " " + Mem.PersonLastName + " ");

                                    break;
                                }

                                MembersBuilder.Append(Mem.PersonFirstName + " " + Mem.PersonLastName + ", ");
                            }

                            MembersLbl = MembersBuilder.ToString();
                        }

                        if (getNotificationRespObj.Data.NotificationGroups.Count != 0)
                        {
                            GroupsBuilder.Clear();
                            // Groups are joined the same way, but the last name ends with a
                            // semicolon, so groups G1 and G2 give "G1, G2;".
                            foreach (var Grp in getNotificationRespObj.Data.NotificationGroups)
                            {
                                if (Grp == getNotificationRespObj.Data.NotificationGroups.LastOrDefault())
                                {
                                    GroupsBuilder.Append(Grp.GroupName + ";");

                                    break;
                                }

                                GroupsBuilder.Append(Grp.GroupName + ", ");
                            }

                            GroupsLbl = GroupsBuilder.ToString();
                        }
                    
                    }
                }

            }
            catch (Exception)
            { }
            IsBusy = false;
            ActivityDescription = null;
        }

        /// <summary>
        /// Fails only when MessageEntry is null or empty, so whitespace-only text passes.
        /// ValidationMsgLbl is written only on failure, and callers copy it into ErrorMessage.
        /// </summary>
        private bool Validate()
        {
            bool isValid = false;

            if (string.IsNullOrEmpty(MessageEntry))
            {
                ValidationMsgLbl = "Please enter Message to update";
            }
            else
            {
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Posts the update through a raw HttpClient and, on success, broadcasts
        /// UpdateNotificationSaved with IsSaved true. Otherwise it sets HasError and an
        /// ErrorMessage whose text depends on whether the HTTP status, the acknowledgement or an
        /// exception failed.
        /// </summary>
        public async Task UpdateNotificationAsync_old(string ntfnId)
        {
            if (Validate())
            {
                HasError = false;
                ErrorMessage = null;

                try
                {
                    var updateObj = new UpdateNotificationReqObject
                    {
                        ClientTag = "ResourceManagementWeb"
                    };

                    updateObj.Data = new UpdateNotificationData
                    {
                        NotificationId = ntfnId,
                        Message = MessageEntry
                    };

                    IsBusy = true;
                    ActivityDescription = "Processing ... ";

                    var contentUpdate = new StringContent(JsonConvert.SerializeObject(updateObj));
                    contentUpdate.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    HttpClient httpClientUpdate = new HttpClient();
                    httpClientUpdate.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
                    string restURL = Constants.ServiceBaseUrl + Constants.CreateNotficationUpdateResourceUrl;
                    HttpResponseMessage responseUpdate = await httpClientUpdate.PostAsync(restURL, contentUpdate).ConfigureAwait(false);

                    // The busy state is cleared as soon as the response arrives and again at the
                    // end of the method. That way every path leaves it off, including validation
                    // failure and exceptions.
                    IsBusy = false;
                    ActivityDescription = null;

                    if (responseUpdate.IsSuccessStatusCode)
                    {
                        var resultUpdate = await responseUpdate.Content.ReadAsStringAsync().ConfigureAwait(false);
                        UpdateNotificationRespObject updateObjResult = JsonConvert.DeserializeObject<UpdateNotificationRespObject>(resultUpdate);

                        if (updateObjResult.AcknowledgeType == "Success")
                        {
                            MessagingCenter.Send<UpdateNotificationSaved>(
                                    new UpdateNotificationSaved() { IsSaved = true }, "UpdateNotificationSaved");
                        }
                        else
                        {
                            HasError = true;
                            ErrorMessage = "An error occured while sending an update message";
                        }
                    }
                    else
                    {
                        HasError = true;
                        ErrorMessage = "Unable to send an update message";
                    }
                }
                catch (Exception)
                {
                    HasError = true;
                    ErrorMessage = "Unable to send an update message";
                }
            }
            else
            {
                ErrorMessage = ValidationMsgLbl;
                HasError = true;
            }

            IsBusy = false;
            ActivityDescription = null;
        }

        #region Methods
        /// <summary>
        /// Button colors are applied on the main thread: directly when ThreadHelper.IsOnMainThread
        /// is true, otherwise queued with Device.BeginInvokeOnMainThread. This is also called after
        /// a failed update to restore the Update button's resting colors.
        /// </summary>
        private void SetDefaultSettings()
        {
            if (ThreadHelper.IsOnMainThread) { InitDefaultSettings(); }
            else
            {
                Device.BeginInvokeOnMainThread(() => { InitDefaultSettings(); });
            }
        }

        private void InitDefaultSettings()
        {
            CancelBtnTextColor = "#424242";
            CancelBtnBackgndColor = "White";
            UpdateBtnTextColor = "#424242";
            UpdateBtnBackgndColor = "White";
        }

        /// <summary>
        /// Entry point for loading the screen. It is async void, so the caller cannot await it.
        /// When the call is not on the main thread, the load is queued there and this method
        /// returns at once.
        /// </summary>
        public async void SetInitLoad(NotificationOnScreen selectedUpdateItem)
        {
            if (ThreadHelper.IsOnMainThread) { await SetInitLoadAsync(selectedUpdateItem).ConfigureAwait(false); }
            else
            {
                Device.BeginInvokeOnMainThread(async () => { await SetInitLoadAsync(selectedUpdateItem).ConfigureAwait(false); });
            }
        }

        /// <summary>
        /// A null item clears the header labels and Id, but the fetch still runs. With a null Id
        /// the fetch ends in the "supplied parameter" toast and leaves members, groups and images
        /// as they were.
        /// </summary>
        public async Task SetInitLoadAsync(NotificationOnScreen selectedUpdateItem)
        {
            if (selectedUpdateItem != null)
            {
                EventLbl = selectedUpdateItem.EventName;
                CategoryLbl = selectedUpdateItem.NotificationCategoryName;
                TitleLbl = selectedUpdateItem.NotificationTitle;
                Id = selectedUpdateItem.Id;
            }
            else
            {
                EventLbl = null;
                CategoryLbl = null;
                TitleLbl = null;
                Id = null;
            }

            await NewGetMembersAndGroupsAsync(Id).ConfigureAwait(false);
        }


        /// <summary>
        /// Runs the load inside an Acr.UserDialogs loading overlay, which is disposed, and so
        /// dismissed, when the using block ends. The toast is raised only after that. An exception
        /// escaping the load is swallowed and leaves errorMsg null, so no toast appears.
        /// </summary>
        public async Task NewGetMembersAndGroupsAsync(string id)
        {
            string errorMsg = null;
            string laodingMsg = string.Format(Constants.DefaultLoading, "data");
            using (UserDialogs.Instance.Loading(laodingMsg, null, null, true, Constants.DefaultMaskType))
            {
                try
                {
                    errorMsg = await NewLoadMembersAndGroupsAsync(id).ConfigureAwait(false);
                }
                catch (Exception)
                { }

            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                UserDialogs.Instance.Toast(errorMsg);
            }
        }

        /// <summary>
        /// Notifies further UI to populate brand-new screen with a new set of data fetched from the web api.
        /// </summary>
        /// <param name="id">The notification's unique identifier to detect which notification's record to be updated</param> 
        /// <returns>Returns an error message to be further assigned to a local variable then passed to an UI component.</returns> 
        private async Task<string> NewLoadMembersAndGroupsAsync(string id)
        {
            string errorMsg = null;
            Data1 respData = null;

            // A null or empty id returns an error without calling the service and without touching
            // the displayed members, groups or images.
            if (string.IsNullOrEmpty(id)) { errorMsg = "Cannot fetch data as supplied parameter value is null"; }
            else
            {
                try
                {
                    //fetch the resource
                    var respObj = await new GetNotificationByIdReqObj
                    {
                        ClientTag = Constants.ClientTag,
                        Data = new Data2
                        {
                            NotificationId = id
                        }
                    }.PostAsync<GetNotificationByIdReqObj, GetNotificationByIdRespObj>(Constants.GetNotificationByIdResourceUrl).ConfigureAwait(false);

                    //verify and assign the resource if any
                    if (respObj != null && respObj.AcknowledgeType == "Success")
                    {
                        // A success acknowledgement with no Data is reported as no record found.
                        // respData stays null in that case and in every failure branch.
                        if (respObj.Data != null) { respData = respObj.Data; }
                        else { errorMsg = "There is no record found"; }
                    }
                    else
                    {
                        // The failure text comes from the response's Message when there is one,
                        // with HTML removed by StripHtmlCharsFromString. Otherwise a generic
                        // message is used.
                        if (respObj != null && !string.IsNullOrEmpty(Convert.ToString(respObj.Message)))
                        { errorMsg = Convert.ToString(respObj.Message).StripHtmlCharsFromString(); }
                        else { errorMsg = "An error occured while loading data"; }
                    }

                    //notify further UI to display fetched data

                    if (ThreadHelper.IsOnMainThread) { NewPopulateMembersAndGroups(respData); }
                    else
                    {
                        // Populate runs even after a failed fetch, with respData null, which
                        // clears the labels and shows every channel as not used. The
                        // ConfigureAwait(false) await above can resume off the main thread, which
                        // is why the call is marshalled here.
                        Device.BeginInvokeOnMainThread(() => { NewPopulateMembersAndGroups(respData); });
                    }

                }
                catch (Exception) { errorMsg = "An exception occured while loading data"; }
            }
            // Null means success; the caller shows any non-empty value as a toast.
            return errorMsg;
        }

        /// <summary>
        /// Populates lists of members & groups by their matching notification ID .
        /// </summary>
        /// <param name="data">The notification data holding the members, groups and delivery methods to be displayed</param>
        private void NewPopulateMembersAndGroups(Data1 data)
        {
            if (data != null)
            {
                // An empty or missing delivery list is stored as null rather than an empty list.
                // SetDeliveryMethodImage treats both the same way and shows all channels as not
                // used.
                if (data.NotificationDeliveryMethods != null && data.NotificationDeliveryMethods.Any())
                { DeliveryMethodIdList = data.NotificationDeliveryMethods.Select(t => t.DeliveryMethodPromptId).ToList(); }
                else { DeliveryMethodIdList = null; }

                if (data.NotificationMembers != null && data.NotificationMembers.Any())
                {
                    // Each name is a "First Last" pair, and the pairs are passed to AsJoin with ",
                    // ". Unlike the _old builder, no trailing space or semicolon is added. An
                    // empty or missing list sets the label to null.
                    MembersLbl = data.NotificationMembers.Select(t => t.PersonFirstName + " " + t.PersonLastName).AsJoin(", ");
                }
                else { MembersLbl = null; }

                if (data.NotificationGroups != null && data.NotificationGroups.Any())
                {
                    GroupsLbl = data.NotificationGroups.Select(t => t.GroupName).AsJoin(", ");
                }
                else { GroupsLbl = null; }
            }
            else
            {
                DeliveryMethodIdList = null;
                MembersLbl = null;
                GroupsLbl = null;
            }

            // This runs on every path, including null data, so the images always reflect the
            // DeliveryMethodIdList just assigned.
            SetDeliveryMethodImage();
        }

        /// <summary>
        /// Switches Update to its pressed colors and posts the update under a processing overlay.
        /// On success it broadcasts UpdateNotificationSaved with IsSaved true; on error it restores
        /// the button colors and shows the message.
        /// </summary>
        public async Task NewUpdateNotificationAsync(string id)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                UpdateBtnTextColor = "White";
                UpdateBtnBackgndColor = "#1b9e9e";
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    UpdateBtnTextColor = "White";
                    UpdateBtnBackgndColor = "#1b9e9e";
                });
            }

            string errorMsg = null;
            string laodingMsg = string.Format(Constants.DefaultProcessing, "data");
            using (UserDialogs.Instance.Loading(laodingMsg, null, null, true, Constants.DefaultMaskType))
            {
                try
                {
                    // A null errorMsg after this call is taken as a successful update.
                    errorMsg = await ProceedToUpdateNotificationAsync(id).ConfigureAwait(false);
                }
                catch (Exception)
                { }
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                SetDefaultSettings();

                // A message containing "conflict" in any letter case gets a Yes/No dialog instead
                // of a toast. Answering Yes reloads the notification's members, groups and
                // delivery methods.
                if (!errorMsg.ToLower().Contains("conflict")) { UserDialogs.Instance.Toast(errorMsg); }
                else
                {
                    //show a yes/no confirmation dialog as some other admin or whosoever saved on a same record in the database
                    var confirm = await UserDialogs.Instance.ConfirmAsync(errorMsg, "Error", "Yes",
                        "No");

                    if (confirm == true)
                    {
                        // The ConfigureAwait(false) awaits above may leave this code running off
                        // the main thread, so the reload is queued there when needed.
                        if (ThreadHelper.IsOnMainThread) { await NewGetMembersAndGroupsAsync(id).ConfigureAwait(false); }
                        else { Device.BeginInvokeOnMainThread(async () => { await NewGetMembersAndGroupsAsync(id).ConfigureAwait(false); }); }
                    }
                }
            }
            else
            {
                MessagingCenter.Send<UpdateNotificationSaved>(new UpdateNotificationSaved() { IsSaved = true }, "UpdateNotificationSaved");
            }
        }

        /// <summary>
        /// Validates, posts the update through the PostAsync extension, and returns null on success
        /// or the error text. The error text is also written to ErrorMessage with HasError set.
        /// Data in the response is a bool, so a success acknowledgement with Data false still
        /// counts as an error.
        /// </summary>
        public async Task<string> ProceedToUpdateNotificationAsync(string ntfnId)
        {
            string errorMsg = null;

            if (Validate())
            {
                HasError = false;
                ErrorMessage = null;

                try
                {
                    //fetch & assign resource
                    var respObj = await new UpdateNotificationReqObject
                    {
                        ClientTag = "ResourceManagementWeb"
                    ,
                        Data = new UpdateNotificationData
                        {
                            NotificationId = ntfnId,
                            Message = MessageEntry
                        }
                    }.PostAsync<UpdateNotificationReqObject, UpdateNotificationRespObject>(Constants.CreateNotficationUpdateResourceUrl).ConfigureAwait(false);

                    if (respObj != null && respObj.AcknowledgeType == "Success")
                    {
                        if (!respObj.Data) { HasError = true; ErrorMessage = errorMsg = "Unable to send update notification"; }
                    }
                    else
                    {
                        if (respObj != null && !string.IsNullOrEmpty(Convert.ToString(respObj.Message)))
                        {
                            HasError = true;
                            ErrorMessage = errorMsg = Convert.ToString(respObj.Message).StripHtmlCharsFromString();
                        }
                        else
                        {
                            HasError = true;
                            ErrorMessage = errorMsg = "An error occured while saving";
                        }
                    }
                }
                catch (Exception exc) { HasError = true; ErrorMessage = errorMsg = exc.Message; }
            }
            else
            {
                ErrorMessage = errorMsg = ValidationMsgLbl;
                HasError = true;
            }

            return errorMsg;
        }
        #endregion
        /// <summary>
        /// Cancel path: switches the Cancel button to its pressed colors and broadcasts IsSaved
        /// false. It runs on the main thread, either directly or through
        /// Device.BeginInvokeOnMainThread.
        /// </summary>
        private void NavigateToPreviousPage()
        {
            //check if the calling thread is the main thread
            if (ThreadHelper.IsOnMainThread)
            {
                CancelBtnTextColor = "White";
                CancelBtnBackgndColor = "#1b9e9e";

                MessagingCenter.Send<UpdateNotificationSaved>(
                    new UpdateNotificationSaved() { IsSaved = false }, "UpdateNotificationSaved");
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CancelBtnTextColor = "White";
                    CancelBtnBackgndColor = "#1b9e9e";

                    MessagingCenter.Send<UpdateNotificationSaved>(
                        new UpdateNotificationSaved() { IsSaved = false }, "UpdateNotificationSaved");
                });
            }               
        }
    }
}
