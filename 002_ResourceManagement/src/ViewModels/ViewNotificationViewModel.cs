/*
 * Backs a notification detail screen. SetInitLoadAsync first copies header fields from the tapped
 * list item on the main thread, then fetches the full notification by Id. LoadSenderIdAndNameAsync
 * posts the request, and PopulateSenderIdAndName applies the payload on the main thread: sender,
 * sorted members and groups, and delivery-method icons derived from DeliveryMethodIdList.
 * GetSenderIdAndNameAsync wraps that load in a loading dialog and shows any error as a toast.
 * DoneCommand restyles the Done button and broadcasts NotificationDetailClosed through
 * MessagingCenter so other code can close the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using ResourceManagement.Extensions;
using ResourceManagement.Model;
using ResourceManagement.Models;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace ResourceManagement.ViewModels
{
	public class ViewNotificationViewModel : INotifyPropertyChanged
	{
        string _SenderEmail;
        string _SenderId;
        /// <summary>
        /// Holds the DeliveryMethodPromptId values from the last response; SetDeliveryMethodImage
        /// reads it to choose icons, and null means no method is highlighted.
        /// </summary>
        public List<int> DeliveryMethodIdList;
        bool _isIndicatorVisible;
        bool _isListVisible;
        string _doneBtnBgdColor;
        string _doneBtnTextColor;
        #region public properies
        /// <summary>
        /// Used only by GetSenderIdAndName_old, which clears each builder before refilling it.
        /// </summary>
        public StringBuilder GroupsBuilder = new StringBuilder("");
        public StringBuilder MembersBuilder = new StringBuilder("");
        /// <summary>
        /// Last payload applied, or null after a failed load.
        /// </summary>
        public Data1 ResponseData { get; set; }
        /// <summary>
        /// Members, Groups and the header strings below are plain auto-properties, so bindings see
        /// new values only when OnPropertyChanged is raised for them explicitly.
        /// </summary>
        public string Members { get; set; }
        public string Groups { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public string LastUpDatedTime { get; set; }
        public string Message { get; set; }
        public string NotificationTypeName { get; set; }
        public string BroadCastStatus { get; set; }
        public string EventName { get; set; }
        public ICommand NotiftnHistoryCommand { get; set; }
        public ICommand DoneCommand { get; set; }
        public ImageSource CellImage { get; set; }
        public ImageSource EmailImage { get; set; }
        public ImageSource PhoneImage { get; set; }
        public ImageSource TextImage { get; set; }

        public bool IsIndicatorVisible
        {
            get
            {
                return _isIndicatorVisible;
            }
            set
            {
                // The equality guard raises PropertyChanged only on a real change, sparing bound
                // views redundant updates.
                if (_isIndicatorVisible == value)
                    return;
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
                    return;
                _isListVisible = value;
                OnPropertyChanged("IsListVisible");
            }
        }
        public string DoneBtnBgdColor
        {
            get
            {
                return _doneBtnBgdColor;
            }
            set
            {
                if (_doneBtnBgdColor == value)
                    return;
                _doneBtnBgdColor = value;
                OnPropertyChanged("DoneBtnBgdColor");
            }
        }
        public string DoneBtnTextColor
        {
            get
            {
                return _doneBtnTextColor;
            }
            set
            {
                if (_doneBtnTextColor == value)
                    return;
                _doneBtnTextColor = value;
                OnPropertyChanged("DoneBtnTextColor");
            }
        }

        public string SenderEmail
        {
            get
            {
                return _SenderEmail;
            }
            set
            {
                if (_SenderEmail == value)
                    return;
                _SenderEmail = value;
                OnPropertyChanged("SenderEmail");
            }
        }
        public string SenderId
        {
            get
            {
                return _SenderId;
            }
            set
            {
                if (_SenderId == value)
                    return;
                _SenderId = value;
                OnPropertyChanged("SenderId");
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves both commands null, so buttons bound to them do nothing.
        /// </summary>
        public ViewNotificationViewModel()
		{

		}
        /// <summary>
        /// Wires the two commands; the notification's data arrives separately through
        /// SetInitLoadAsync.
        /// </summary>
        public ViewNotificationViewModel(NotificationOnScreen selectitem)
        {
            NotiftnHistoryCommand = new Command(GoToNtfnHistoryPage);
            DoneCommand = new Command(NavigateToPreviousPage);
        }
        /// <summary>
        /// Starts all four icons at their "_n_" images, then swaps in the "_f_" image for each ID
        /// that matches one of the four delivery constants. Example: a list holding
        /// BusinessEmailDeliveryId and BusinessTextDeliveryId gives the email and sms "_f_" images
        /// while phone and cell stay "_n_". Unmatched IDs are ignored and duplicates just repeat
        /// the same assignment.
        /// </summary>
        void SetDeliveryMethodImage()
        {
            EmailImage = ImageSource.FromFile("email_n_deliv.png");
            PhoneImage = ImageSource.FromFile("call_n_deliv.png");
            CellImage = ImageSource.FromFile("phone_n_deliv.png");
            TextImage = ImageSource.FromFile("sms_n_deliv.png");

            if (DeliveryMethodIdList != null && DeliveryMethodIdList.Count > 0)
            {
                foreach (var item in DeliveryMethodIdList)
                {
                    if (item == Constants.BusinessEmailDeliveryId) //Business Email
                        EmailImage = ImageSource.FromFile("email_f_deliv.png");
                    else if (item == Constants.WorkPhoneDeliveryId)// Work Phone
                        PhoneImage = ImageSource.FromFile("call_f_deliv.png");
                    else if (item == Constants.BusinessCellDeliveryId)// Business Cell
                        CellImage = ImageSource.FromFile("phone_f_deliv.png");
                    else if (item == Constants.BusinessTextDeliveryId)// Business Text
                        TextImage = ImageSource.FromFile("sms_f_deliv.png");

                }
            }
            // The image properties raise no events of their own, so all four are announced every
            // time, changed or not.
            OnPropertyChanged("EmailImage");
            OnPropertyChanged("PhoneImage");
            OnPropertyChanged("CellImage");
            OnPropertyChanged("TextImage");
        }
        /// <summary>
        /// The colors are bound to the UI, so they are set directly on the main thread or queued
        /// onto it otherwise.
        /// </summary>
        void NavigateToPreviousPage()
        {
            if (ThreadHelper.IsOnMainThread)
            {
                DoneBtnTextColor = "White";
                DoneBtnBgdColor = "#1b9e9e";
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoneBtnTextColor = "White";
                    DoneBtnBgdColor = "#1b9e9e";
                });
            }
            // When called off the main thread, this message can go out before the queued color
            // change has run.
            MessagingCenter.Send<NotificationDetailClosed>(new NotificationDetailClosed(), "NotificationDetailClosed");
        }
        /// <summary>
        /// Public so other code can raise notifications for the plain auto-properties; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public async void GoToNtfnHistoryPage()
        {
        }

        /// <summary>
        /// Posts the request itself with a bearer token from App.Token. On "Success" it copies
        /// sender data and builds comma-separated strings in server order; members "A B" and "C D"
        /// give "A B, C D " and a single group "G" gives "G;". Any exception is swallowed, and the
        /// indicator and list flags change only when the HTTP status is successful.
        /// </summary>
        public async void GetSenderIdAndName_old(string id)
        {
            try
            {
                var request = new GetNotificationByIdReqObj
                {
                    ClientTag = Constants.ClientTag,
                    Data = new Data2
                    {
                        NotificationId = id
                    }
                };
                var content = new StringContent(JsonConvert.SerializeObject(request));
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                HttpClient _client = new HttpClient();
                _client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
                string serviceUrl = Constants.ServiceBaseUrl + Constants.GetNotificationByIdResourceUrl;
                // ConfigureAwait(false) lets the following property updates run on a pool thread.
                HttpResponseMessage resp = await _client.PostAsync(serviceUrl, content).ConfigureAwait(false);
                if (resp.IsSuccessStatusCode)
                {
                    var res = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var responseResult = JsonConvert.DeserializeObject<GetNotificationByIdRespObj>(res);
                    if (responseResult.AcknowledgeType == "Success")
                    {
                        SenderEmail = responseResult.Data.SenderEmail;
                        SenderId = responseResult.Data.SenderId;
                        ResponseData = responseResult.Data;
                        if (ResponseData.NotificationDeliveryMethods != null)
                        {
                            DeliveryMethodIdList = new List<int>();
                            DeliveryMethodIdList = responseResult.Data.NotificationDeliveryMethods.Select(t => t.DeliveryMethodPromptId).ToList();
                        }
                        if (ResponseData.NotificationMembers.Count != 0)
                        {
                            MembersBuilder.Clear();
                            foreach (var member in ResponseData.NotificationMembers)
                            {
                                if (member == ResponseData.NotificationMembers.LastOrDefault())
                                {
                                    MembersBuilder.Append(member.PersonFirstName + " " + member.PersonLastName + " ");
                                    break;
                                }
                                MembersBuilder.Append(member.PersonFirstName + " " + member.PersonLastName + ", ");
                            }

                            Members = MembersBuilder.ToString();
                        }
                        if (ResponseData.NotificationGroups.Count != 0)
                        {
                            GroupsBuilder.Clear();
                            foreach (var group in ResponseData.NotificationGroups)
                            {
                                if (group == ResponseData.NotificationGroups.LastOrDefault())
                                {
                                    GroupsBuilder.Append(group.GroupName + ";");
                                    break;
                                }
                                GroupsBuilder.Append(group.GroupName + ", ");
                            }
                            Groups = GroupsBuilder.ToString();
                        }
                    }
                    IsIndicatorVisible = false;
                    IsListVisible = true;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Entry point for a selected notification. Header fields are filled on the main thread
        /// before the fetch, so the loading state and title show while the request runs.
        /// </summary>
        public async void SetInitLoadAsync(NotificationOnScreen selectitem)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                PopulateInitLoad(selectitem);
            }
            else
            {
                // Awaiting here ensures Id has been assigned before the fetch below reads it.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    PopulateInitLoad(selectitem);
                });
            }
            await SetInitLoadAsync(Id).ConfigureAwait(false);
        }
        /// <summary>
        /// Puts the screen into its loading state: spinner on, list hidden, Done button in its
        /// unpressed colors. With a null item the header fields keep their previous values.
        /// </summary>
        private void PopulateInitLoad(NotificationOnScreen selectitem)
        {
            IsIndicatorVisible = true;
            IsListVisible = false;
            DoneBtnTextColor = "#424242";
            DoneBtnBgdColor = "White";
            if (selectitem != null)
            {
                Id = selectitem.Id;
                Title = selectitem.NotificationTitle;
                LastUpDatedTime = selectitem.NotificationLastUpdatedOn;
                Message = selectitem.NotificationMessage;
                NotificationTypeName = selectitem.NotificationTypeName;
                BroadCastStatus = selectitem.BroadcastStatusName;
                EventName = selectitem.EventName;
                OnPropertyChanged("Title");
                OnPropertyChanged("LastUpDatedTime");
                OnPropertyChanged("Message");
                OnPropertyChanged("NotificationTypeName");
                OnPropertyChanged("BroadCastStatus");
                OnPropertyChanged("EventName");
            }
        }
        /// <summary>
        /// No request is made for a null or empty id.
        /// </summary>
        private async Task SetInitLoadAsync(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                await GetSenderIdAndNameAsync(Id).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Shows a loading dialog with Constants.DefaultMaskType for the duration of the load; the
        /// using block disposes it even if the load throws.
        /// </summary>
        public async Task GetSenderIdAndNameAsync(string id)
        {
            string errorMsg = null;
            string loadingMsg = string.Format(Constants.DefaultLoading, "data");
            using (UserDialogs.Instance.Loading(loadingMsg, null, null, true, Constants.DefaultMaskType))
                try
                {
                    errorMsg = await LoadSenderIdAndNameAsync(id).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            // Loading has ended, whatever its outcome, so the indicator goes off.
            Device.BeginInvokeOnMainThread(() => IsIndicatorVisible = false);
            // errorMsg stays null on success or when an exception escaped the load, so no toast
            // appears then.
            if (!string.IsNullOrEmpty(errorMsg))
                UserDialogs.Instance.Toast(errorMsg);
        }
        /// <summary>
        /// Returns null on success, otherwise an error text. The details are always repopulated,
        /// with null data on any failure, which hides the list and clears the sender fields.
        /// Example: AcknowledgeType "Failure" with a Message set yields that message after
        /// StripHtmlCharsFromString and clears the view. A "Success" response with null Data also
        /// clears the view but returns no error.
        /// </summary>
        public async Task<string> LoadSenderIdAndNameAsync(string id)
        {
            string errorMsg = null;
            Data1 respData = null;
            try
            {
                var requestObj = new GetNotificationByIdReqObj
                {
                    ClientTag = Constants.ClientTag,
                    Data = new Data2
                    {
                        NotificationId = id
                    }
                };
                // A null response falls through to the generic error message below.
                var resp = await requestObj.PostAsync<GetNotificationByIdReqObj, GetNotificationByIdRespObj>(Constants.GetNotificationByIdResourceUrl).ConfigureAwait(false);
                if (resp != null && resp.AcknowledgeType == "Success")
                {
                    if (resp.Data != null)
                    {
                        respData = resp.Data;
                    }
                }
                else if (resp != null && !string.IsNullOrEmpty(Convert.ToString(resp.Message)))
                {
                    errorMsg = Convert.ToString(resp.Message).StripHtmlCharsFromString();
                }
                else
                {
                    errorMsg = "An error occured while loading data";
                }
                // PopulateSenderIdAndName changes bound properties, so it must run on the main
                // thread; BeginInvokeOnMainThread does not wait, so this method can return before
                // the view is updated.
                if (ThreadHelper.IsOnMainThread)
                {
                    PopulateSenderIdAndName(respData);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopulateSenderIdAndName(respData);
                    });
                }
            }
            catch (Exception)
            {
                errorMsg = "An exception occured while loading data";
            }
            return errorMsg;
        }
        /// <summary>
        /// Applies a payload or, for null, clears every detail field. Member full names and group
        /// names are sorted alphabetically and joined by AsJoin with ", ", so members "Zoe Ng" and
        /// "Al Bo" give "Al Bo, Zoe Ng". Empty or null collections become null strings.
        /// </summary>
        private void PopulateSenderIdAndName(Data1 data)
        {
            if (data != null)
            {
                IsListVisible = true;
                SenderEmail = data.SenderEmail;
                SenderId = data.SenderId;
                ResponseData = data;
                if (data.NotificationDeliveryMethods != null && data.NotificationDeliveryMethods.Any())
                    DeliveryMethodIdList = data.NotificationDeliveryMethods.Select(t => t.DeliveryMethodPromptId).ToList();
                else
                    DeliveryMethodIdList = null;
                if (data.NotificationMembers != null && data.NotificationMembers.Any())
                    Members = data.NotificationMembers.Select(t => t.PersonFirstName + " " + t.PersonLastName).OrderBy(t => t).AsJoin(", ");
                else
                    Members = null;
                if (data.NotificationGroups != null && data.NotificationGroups.Any())
                    Groups = data.NotificationGroups.Select(t => t.GroupName).OrderBy(t => t).AsJoin(", ");
                else
                    Groups = null;
            }
            else
            {
                IsListVisible = false;
                SenderEmail = null;
                SenderId = null;
                ResponseData = null;
                DeliveryMethodIdList = null;
                Members = null;
                Groups = null;
            }
            // SetDeliveryMethodImage must run after DeliveryMethodIdList is assigned above, since
            // it reads that list to pick the icons.
            OnPropertyChanged("Groups");
            OnPropertyChanged("Members");
            SetDeliveryMethodImage();
        }
    }
}
