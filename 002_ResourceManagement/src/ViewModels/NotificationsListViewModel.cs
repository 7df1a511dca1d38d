/*
 * Fetches notifications from a web service and exposes them as bindable state for a list screen,
 * with navigation sent as MessagingCenter messages instead of page calls. Each record is mapped to
 * a NotificationOnScreen row that has its date formatted for the current culture and fixed icon
 * names. Rows with an Id already taken are dropped, and the list is cut to the first 15. The main
 * path is RefreshList or SetInitLoadAsync, then GetNotificationMessagesAsync,
 * LoadNotificationMessagesAsync and PopulateNotificationMessages. The _old methods post the same
 * request through their own HttpClient. Both paths share IsBusy, UsersList and IsListVisible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;

using ResourceManagement.Extensions;
using ResourceManagement.Model;
using ResourceManagement.Models;
using RequestObject = ResourceManagement.Model.RequestObject;
using ResponseObject = ResourceManagement.Model.ResponseObject;
using Data = ResourceManagement.Model.Data;

using Acr.UserDialogs;

using Xamarin.Forms;

namespace ResourceManagement.ViewModels
{
    public class NotificationsListViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the row last passed to GoToDetailNtfnPage; nothing else in this class reads it.
        /// </summary>
        public NotificationOnScreen Selectitem;
        private List<NotificationOnScreen> _usersList;

        public ICommand NavigateToDetailPageCmd { get; set; }
        public ICommand NavigateToUpDatepageCmd { get; set; }
        public ICommand NavigateToCreatePageCmnd { get; set; }

        /// <summary>
        /// The equality guard compares list references, so assigning any new list instance raises
        /// PropertyChanged even when its contents match the old one.
        /// </summary>
        public List<NotificationOnScreen> UsersList
        {
            get { return _usersList; }
            set
            {
                if (_usersList == value)
                { return; }

                _usersList = value;

                OnPropertyChanged("UsersList");
            }
        }

        public ICommand RefreshListCommand { get; set; }
        /// <summary>
        /// Unlike the properties around them, these two are plain auto-properties and raise no
        /// PropertyChanged when set.
        /// </summary>
        public bool IsPullToRefreshEnabled { get; set; }
        public bool IsRefreshing { get; set; }

        private bool _isListVisible;
        public bool IsListVisible
        {
            get
            { return _isListVisible; }
            set
            {
                if (_isListVisible == value)
                { return; }

                _isListVisible = value;

                OnPropertyChanged("IsListVisible");
            }
        }

        private string _toolbarIcon;
        public string ToolbarIcon
        {
            get
            { return _toolbarIcon; }
            set
            {
                if (_toolbarIcon == value)
                { return; }

                _toolbarIcon = value;

                OnPropertyChanged("ToolbarIcon");
            }
        }

        private string _toolbarMenuText;
        public string ToolbarMenuText
        {
            get
            { return _toolbarMenuText; }
            set
            {
                if (_toolbarMenuText == value)
                { return; }

                _toolbarMenuText = value;

                OnPropertyChanged("ToolbarMenuText");
            }
        }

        /// <summary>
        /// The constructor does not start a load. Within this class, IsBusy is cleared only by the
        /// load methods, so it stays true until one of them runs. The list stays hidden until a
        /// successful load sets IsListVisible.
        /// </summary>
        public NotificationsListViewModel()
        {           
            IsBusy = true;

            IsListVisible = false;

            NavigateToCreatePageCmnd = new Xamarin.Forms.Command(GoToCreateNtfnPage);

            NavigateToDetailPageCmd = new Xamarin.Forms.Command(GoToDetailNtfnPage);

            NavigateToUpDatepageCmd = new Xamarin.Forms.Command(GoToUpadateNtfnPage);

            RefreshListCommand = new Xamarin.Forms.Command(RefreshList);            
        }

        /// <summary>
        /// Because GetNotificationMessages_old is async void, the Task.Run task completes when that
        /// method reaches its first await, not when the request finishes.
        /// </summary>
        private async Task GetNotificationMessagesInBackgroundAsync()
        {
            await Task.Run(() =>
            {
                GetNotificationMessages_old();
            });

        }
        public void RefreshList_old()
        {
            this.GetNotificationMessages_old();
        }

        /// <summary>
        /// Shows a fixed alert and does not navigate; obj is ignored.
        /// </summary>
        private void GoToUpadateNtfnPage(object obj)
        {
            new Xamarin.Forms.Page().DisplayAlert("Alert", "Image Tapp", "Ok");
        }        


        /// <summary>
        /// obj is cast directly, so a command parameter of any other type throws
        /// InvalidCastException; a null parameter is stored as null.
        /// </summary>
        private async void GoToDetailNtfnPage(object obj)
        {
            Selectitem = (NotificationOnScreen)obj;

            var notificationDetailOpen = new NotificationDetailOpen()
            {
                SelectedItem = Selectitem
            };
            // Subscribers receive this only if they subscribe with sender type
            // NotificationDetailOpen and the same message string.
            MessagingCenter.Send(notificationDetailOpen, "NotificationDetailOpen");
        }

        public async void GoToCreateNtfnPage()
        {
            var createNotificationOpen = new CreateNotificationOpen();

            MessagingCenter.Send(createNotificationOpen, "CreateNotificationOpen");
        }

        /// <summary>
        /// Success means both an HTTP success status and an AcknowledgeType of "Success". Any other
        /// status leaves the list unchanged, and the finally block still clears IsBusy.
        /// </summary>
        public async void GetNotificationMessages_old()
        {

            IsBusy = true;

            try
            {
                var request = new RequestObject { ClientTag = Constants.ClientTag, Data = new Data { NotificationAppId = "90001" } };

                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(request));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var client = new HttpClient();

                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);

                var WebApiResource = Constants.ServiceBaseUrl + Constants.GetNotificationsResourceUrl;

                // ConfigureAwait(false) lets the code after this await run on a pool thread, so
                // the list properties below may be set off the main thread.
                var response = await client.PostAsync(WebApiResource, content).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    var posts = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseObject>(result);

                    if (posts.AcknowledgeType == "Success")
                    {
                        // This clears the previous list instance in place and then swaps in an
                        // empty list, so PropertyChanged fires once here and again at the final
                        // assignment.
                        UsersList?.Clear();

                        UsersList = new List<NotificationOnScreen>();

                        var notifications = new List<NotificationOnScreen>();

                        // If Data is null this loop throws, and the catch shows the generic toast.
                        foreach (var user in posts.Data)
                        {
                            var NotificationLastUpdatedDateTime = user.NotificationLastUpdatedOn.ToString("g", CultureInfo.CurrentCulture);

                            // The linear Any check keeps only the first record for each Id. For
                            // Ids 5, 7, 5, the result holds 5 and 7, and the fields for 5 come
                            // from its first record.
                            if (!notifications.Any(t => t.Id == user.Id))
                            {
                                notifications.Add(new NotificationOnScreen()
                                {
                                    NotificationMessage = user.NotificationMessageMessage,
                                    EventName = user.EventName,
                                    NotificationLastUpdatedOn = NotificationLastUpdatedDateTime,
                                    NotificationTitle = user.NotificationTitle,
                                    BroadcastStatusName = user.BroadcastStatusName,
                                    NotificationTypeName = user.NotificationTypeName,
                                    Id = user.Id,
                                    UpdateImageSource = "upload_n_messa.png",
                                    DetailImageSource = "info_n_messa.png",
                                    HistoryImageSource = "history_n_messa.png"
                                });

                            }
                        }

                        // Keeps at most 15 rows in server order; with 20 unique Ids, the last 5
                        // are dropped.
                        UsersList = notifications.Take(15).ToList();

                        IsListVisible = true; 
                    }

                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast("An exception occured while loading data");
            }
            finally { IsBusy = false; }

        }


        /// <summary>
        /// Starts the load without awaiting it, so the call returns before any data arrives.
        /// </summary>
        public void SetInitLoadAsync()
        {
            this.GetNotificationMessagesAsync();
        }


        public async Task GetNotificationMessagesAsync()
        {
            string errorMsg = null;
            // The loading dialog is disposed when the using block ends, which is after the load
            // completes or throws. Any error toast therefore appears only after the dialog closes.
            using (UserDialogs.Instance.Loading(string.Format(Constants.DefaultLoading, "data"), null, null, true, Constants.DefaultMaskType))
            {
                try
                {
                    errorMsg = await LoadNotificationMessagesAsync().ConfigureAwait(false);
                }
                catch (Exception ex) { }
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                UserDialogs.Instance.Toast(errorMsg);
            }
        }

        /// <summary>
        /// Returns null on success or a message for the caller to toast. The message cases are: a
        /// null response gives the generic error, a failed acknowledgement with a Message gives
        /// that text with HTML stripped, and success with no Data gives the no-records text.
        /// </summary>
        private async Task<string> LoadNotificationMessagesAsync()
        {
            string errorMsg = null;

            List<NotificationOnScreen> notifications = null;
            IsBusy = true;
            try
            {
                var request = new RequestObject { ClientTag = Constants.ClientTag, Data = new Data { NotificationAppId = "90001" } };

                // The URL passed here is only the resource part; the base address and headers are
                // left to the PostAsync extension.
                var posts = await request.PostAsync<RequestObject, ResponseObject>(Constants.GetNotificationsResourceUrl).ConfigureAwait(false);


                if (posts != null && posts.AcknowledgeType == "Success")
                {
                    // When Data is empty, PopulateNotificationMessages is not called, so the
                    // previously shown list stays on screen alongside the error toast.
                    if (posts.Data != null && posts.Data.Any())
                    {
                        notifications = new List<NotificationOnScreen>();
                        foreach (var user in posts.Data)
                        {
                            // The "g" format gives the short date and short time patterns of
                            // CultureInfo.CurrentCulture, so the text differs between device
                            // locales.
                            var notificationLastUpdatedDateTime = user.NotificationLastUpdatedOn.ToString("g", CultureInfo.CurrentCulture);
                            if (!notifications.Any(t => t.Id == user.Id))
                            {
                                notifications.Add(new NotificationOnScreen()
                                {
                                    NotificationMessage = user.NotificationMessageMessage,
                                    EventName = user.EventName,
                                    NotificationLastUpdatedOn = notificationLastUpdatedDateTime,
                                    NotificationTitle = user.NotificationTitle,
                                    BroadcastStatusName = user.BroadcastStatusName,
                                    NotificationTypeName = user.NotificationTypeName,
                                    NotificationCategoryName = user.NotificationCategoryName,
                                    Id = user.Id,
                                    UpdateImageSource = "upload_n_messa.png",
                                    DetailImageSource = "info_n_messa.png",
                                    HistoryImageSource = "history_n_messa.png"
                                });
                            }
                        }

                        // After ConfigureAwait(false) this code may be on a pool thread. The bound
                        // properties are set directly only when ThreadHelper.IsOnMainThread is
                        // true; otherwise the update is queued to the main thread.
                        if (ThreadHelper.IsOnMainThread)
                        {
                            this.PopulateNotificationMessages(notifications);
                        }
                        else
                        {
                            // The queued update can run after IsBusy is cleared and after this
                            // method has returned.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.PopulateNotificationMessages(notifications);
                            });
                        }

                    }
                    else
                    {
                        errorMsg = "There are no records exist";
                    }
                }
                else if (posts != null && !string.IsNullOrEmpty(Convert.ToString(posts.Message)))
                {
                    errorMsg = Extensions.Extensions.StripHtmlCharsFromString(Convert.ToString(posts.Message));
                }
                else
                {
                    errorMsg = "An error occured while loading data";
                }
            }
            catch (Exception ex)
            {
                errorMsg = "An exception occured while loading data";
            }
            // This is outside the try block, but the catch handles every exception, so IsBusy is
            // cleared on every path that reaches it.
            IsBusy = false;

            return errorMsg;
        }

        /// <summary>
        /// A null or empty list hides the list and sets UsersList to null; otherwise the list is
        /// shown with at most 15 rows.
        /// </summary>
        private void PopulateNotificationMessages(List<NotificationOnScreen> notifications)
        {
            if (notifications != null && notifications.Any())
            {
                IsListVisible = true;

                UsersList = notifications.Take(15).ToList();
            }
            else
            {
                IsListVisible = false;

                UsersList = null;
            }
        }

        /// <summary>
        /// Delegates to the main load path; IsRefreshing is not changed here.
        /// </summary>
        public async void RefreshList()
        {
            this.SetInitLoadAsync();
        }
        

    }
}
