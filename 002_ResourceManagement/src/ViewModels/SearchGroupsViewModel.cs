/*
 * Searches notification groups on a server by group name and exposes the matches, minus groups
 * already chosen, as a bindable list of unchecked entries. The usual path is SetInitLoad or
 * GetGroupsAsync. These run LoadGroupsAsync on the main thread, which posts the request, chooses
 * either an error message or a result list, and passes the list to PopulateGroups to rebuild
 * GroupsList. SelectedGroupsList is the state shared by every search, so set it, normally through
 * the constructor, before a search runs. Errors return as strings and GetGroupsAsync shows them as
 * a toast; GetGroups_old runs the same search through a hand-built HttpClient request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ResourceManagement.Extensions;
using ResourceManagement.Models;
using Xamarin.Forms;

namespace ResourceManagement.ViewModels
{
    public class SearchGroupsViewModel : BaseViewModel
    {
        /// <summary>
        /// No method here reads this; each search takes its key as a parameter instead.
        /// </summary>
        public string SearchText { get; set; }

        private TrulyObservableCollection<Datum> _groupList;
        /// <summary>
        /// A change notification is raised only when a different collection instance is assigned,
        /// so every refresh replaces the whole collection rather than editing it, and
        /// PopulateGroups assigns null when nothing new was found.
        /// </summary>
        public TrulyObservableCollection<Datum> GroupsList
        {
            get { return _groupList; }
            set
            {
                if (_groupList != value)
                {
                    _groupList = value;
                    OnPropertyChanged("GroupsList");
                }
            }
        }

        private TrulyObservableCollection<Datum> _selectedGroupList;
        /// <summary>
        /// Groups already picked: any search result whose Id matches one of these is left out of
        /// GroupsList, and null means no result is filtered.
        /// </summary>
        public TrulyObservableCollection<Datum> SelectedGroupsList
        {
            get { return _selectedGroupList; }
            set
            {
                if (_selectedGroupList != value)
                {
                    _selectedGroupList = value;
                    OnPropertyChanged("SelectedGroupsList");
                }
            }
        }

        public SearchGroupsViewModel()
        {

        }

        /// <summary>
        /// Stores the groups already chosen so that later searches filter them out of GroupsList.
        /// </summary>
        public SearchGroupsViewModel(string keyToSearch, TrulyObservableCollection<Datum> selectedGroupsList = null)
        {
            SelectedGroupsList = selectedGroupsList;
        }

        /// <summary>
        /// Serializes the request to JSON, posts it to ServiceBaseUrl plus the group resource path
        /// with a bearer header built from App.Token, and on an AcknowledgeType of "Success"
        /// rebuilds GroupsList. IsBusy is cleared on every path, and the exception path also shows
        /// a toast; a failed status or a non-success acknowledgement leaves GroupsList as it was.
        /// </summary>
        public async Task GetGroups_old(string searchKey = "test")
        {
            IsBusy = true;
            ActivityDescription = "Loading...";
            try
            {
                var json = JsonConvert.SerializeObject(new RequestObject
                {
                    ClientTag = Constants.ClientTag,
                    Data = new Data
                    {
                        GroupName = searchKey
                    }
                });
                var content = new StringContent(json);
                // Replaces StringContent's default text/plain type so the body is sent as JSON.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpClient client = new HttpClient { };
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
                string url = Constants.ServiceBaseUrl + Constants.GetNotificationGroupsResourceUrl;
                var response = await client.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var res = JsonConvert.DeserializeObject<ResponseObject>(responseContent);
                    if (res.AcknowledgeType == "Success")
                    {
                        GroupsList = new TrulyObservableCollection<Datum>();
                        foreach (Datum groups in res.Data)
                        {
                            // Example: if the response holds Ids 1, 2 and 3 and Id 2 is already
                            // selected, only 1 and 3 are added, each as a new unchecked entry.
                            if (SelectedGroupsList == null || !SelectedGroupsList.Any((t) => t.Id == groups.Id))
                            {
                                GroupsList.Add(new Datum()
                                {
                                    Id = groups.Id,
                                    GroupName = groups.GroupName,
                                    ImagePath = "checkbox_n.png",
                                    IsChecked = false
                                });
                            }
                        }
                    }
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                UserDialogs.Instance.Toast("An exception occured while searching groups");
            }
        }

        /// <summary>
        /// On the main thread the load is awaited; elsewhere it is only queued with
        /// BeginInvokeOnMainThread, so the returned task completes before the search has run.
        /// </summary>
        public async Task SetInitLoad(string searchKey = "welbeza")
        {
            if (ThreadHelper.IsOnMainThread)
            {
                await SetInitLoadAsync(searchKey).ConfigureAwait(false);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await SetInitLoadAsync(searchKey).ConfigureAwait(false);
                });
            }
        }

        private async Task SetInitLoadAsync(string searchKey)
        {
            await GetGroupsAsync(searchKey).ConfigureAwait(false);
        }

        public async Task GetGroupsAsync(string searchKey)
        {
            string errorMsg = null;
            string info = string.Format(Constants.DefaultLoading, "data");
            // LoadGroupsAsync is always started from the main thread, directly when already there
            // or else through InvokeOnMainThreadAsync, which is awaited so errorMsg is set before
            // it is read below.
            if (ThreadHelper.IsOnMainThread)
            {
                try
                {
                    errorMsg = await LoadGroupsAsync(searchKey).ConfigureAwait(false);
                }
                catch (Exception error)
                {
                    // An exception's text is shown the same way as a returned error string.
                    errorMsg = error.Message;
                }
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        errorMsg = await LoadGroupsAsync(searchKey).ConfigureAwait(false);
                    }
                    catch (Exception error)
                    {
                        errorMsg = error.Message;
                    }
                });
            }

            // Null means success or an empty search key, so no toast appears.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                // show error message
                UserDialogs.Instance.Toast(errorMsg);
            }
        }

        /// <summary>
        /// Returns null on success, or when searchKey is null or empty, in which case no request is
        /// made and GroupsList is untouched. Otherwise it returns the first message that applies:
        /// no records for a Success with no data, the server's Message with HTML characters
        /// stripped, a generic search error, or a fixed text when an exception is caught.
        /// </summary>
        public async Task<string> LoadGroupsAsync(string searchKey)
        {
            string errorMsg = null;
            List<Datum> groups = null;
            if (!string.IsNullOrEmpty(searchKey))
            {
                try
                {
                    var resObject =
                            await new RequestObject { ClientTag = Constants.ClientTag, Data = new Data { GroupName = searchKey } }.
                                        PostAsync<RequestObject, ResponseObject>(Constants.GetNotificationGroupsResourceUrl).ConfigureAwait(false);
                    if (resObject != null && resObject.AcknowledgeType == "Success")
                    {
                        // A Success with null or empty Data counts as an error, and groups stays
                        // null so PopulateGroups clears the list.
                        if (resObject.Data != null && resObject.Data.Any())
                        {
                            groups = resObject.Data;
                        }
                        else
                        {
                            errorMsg = "There are no records found";
                        }
                    }
                    else if (resObject != null && !string.IsNullOrEmpty(Convert.ToString(resObject.Message)))
                    {
                        // Reached only when the response carries a non-empty Message. A null
                        // Message fails the test above and falls through to the generic text.
                        errorMsg = Extensions.Extensions.StripHtmlCharsFromString(Convert.ToString(resObject.Message));
                    }
                    else
                    {
                        errorMsg = "An error occured while searching";
                    }
                    // After ConfigureAwait(false) this may run on a pool thread, so the list
                    // update moves to the main thread when needed. It also runs on error paths
                    // with groups null, setting GroupsList to null. The queued call is not
                    // awaited, so the returned message can arrive before the list changes.
                    if(ThreadHelper.IsOnMainThread)
                    {
                        PopulateGroups(groups);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PopulateGroups(groups);
                        });
                    }
                }
                catch (Exception)
                {
                    errorMsg = "An exception occured while searching groups";
                }
            }
            return errorMsg;
        }
        /// <summary>
        /// Builds fresh copies of each item whose Id is not in SelectedGroupsList, keeping only Id
        /// and GroupName and resetting ImagePath to checkbox_n.png and IsChecked to false, then
        /// assigns them as a new GroupsList.
        /// </summary>
        private void PopulateGroups(List<Datum> items)
        {
            if (items != null && items.Any())
            {
                // Created only when the first unselected item appears, so a result made up
                // entirely of selected groups leaves it null.
                List<Datum> tempUsr = null;
                foreach (var mem in items)
                {
                    bool exist = false;
                    if (this.SelectedGroupsList != null && this.SelectedGroupsList.Any((t) => t.Id == mem.Id))
                    {
                        exist = true;
                    }
                    if (!exist)
                    {
                        if (tempUsr == null)
                        {
                            tempUsr = new List<Datum>();
                        }

                        tempUsr.Add(new Datum()
                        {
                            Id = mem.Id,
                            GroupName = mem.GroupName,
                            ImagePath = "checkbox_n.png",
                            IsChecked = false
                        });
                    }
                }

                // Example: two results that are both already selected leave tempUsr null, so
                // GroupsList becomes null rather than an empty collection.
                if (tempUsr != null && tempUsr.Any())
                {
                    this.GroupsList = new TrulyObservableCollection<Datum>(tempUsr);
                }
                else
                {
                    this.GroupsList = null;
                }
            }
            else
            {
                this.GroupsList = null;
            }
        }
    }
}
