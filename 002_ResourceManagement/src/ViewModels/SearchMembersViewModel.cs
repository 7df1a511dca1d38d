/*
 * Searches members on a server by first name and publishes the matches, minus members already
 * selected, as a bindable list of unchecked entries. SetInitLoad or GetMembersAsync runs
 * LoadMembersAsync on the main thread. It posts a MembersRequestObject, turns the response into
 * either an error message or a member list, and passes the list to PopulateMembers, which rebuilds
 * MembersList. SelectedMembersList filters every search, so supply it through a constructor before
 * searching. GetMembers_old performs the same search through a directly built HttpClient request
 * and updates MembersList itself.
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
    public class SearchMembersViewModel : BaseViewModel
    {
        /// <summary>
        /// Not read by any method here; searches receive their key as an argument.
        /// </summary>
        public string SearchText { get; set; }

        private TrulyObservableCollection<SearchMembersDatum> _memberList;
        /// <summary>
        /// Notifies only when a different instance is assigned, so updates always swap in a whole
        /// new collection; null means the last search produced nothing to show.
        /// </summary>
        public TrulyObservableCollection<SearchMembersDatum> MembersList
        {
            get { return _memberList; }
            set
            {
                if (_memberList != value)
                {
                    _memberList = value;
                    OnPropertyChanged("MembersList");
                }
            }
        }

        private TrulyObservableCollection<SearchMembersDatum> _selectedMemberList;
        /// <summary>
        /// Members already chosen elsewhere; a result sharing an Id with any of them is excluded
        /// from MembersList, and null disables that filtering.
        /// </summary>
        public TrulyObservableCollection<SearchMembersDatum> SelectedMembersList
        {
            get { return _selectedMemberList; }
            set
            {
                if (_selectedMemberList != value)
                {
                    _selectedMemberList = value;
                    OnPropertyChanged("SelectedMembersList");
                }
            }
        }

        public SearchMembersViewModel()
        {

        }
        /// <summary>
        /// Keeps the given selection so that later searches skip those members.
        /// </summary>
        public SearchMembersViewModel(string keywordToSearch, TrulyObservableCollection<SearchMembersDatum> selectedMembersList = null)
        {
            SelectedMembersList = selectedMembersList;
        }

        /// <summary>
        /// Takes only the current selection and stores it the same way as the two-argument
        /// overload.
        /// </summary>
        public SearchMembersViewModel(TrulyObservableCollection<SearchMembersDatum> selectedMembersList = null)
        {
            SelectedMembersList = selectedMembersList;
        }

        /// <summary>
        /// Posts a JSON body with the search key as FirstName and a bearer header from App.Token to
        /// ServiceBaseUrl plus the member resource path. On an AcknowledgeType of "Success" it
        /// recreates MembersList from the response, skipping selected Ids. Every exit clears
        /// IsBusy, and a caught exception also raises a toast; any other outcome leaves MembersList
        /// unchanged.
        /// </summary>
        public async Task GetMembers_old(string searchKey = "Jordan")
        {
            IsBusy = true;
            ActivityDescription = "Loading....";
            try
            {
                var json = JsonConvert.SerializeObject(new MembersRequestObject
                {
                    ClientTag = Constants.ClientTag,
                    Data = new MembersData
                    {
                        FirstName = searchKey
                    }
                });
                var content = new StringContent(json);
                // Overrides the text/plain type that StringContent sets by default so the service
                // receives a JSON content type.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpClient client = new HttpClient { };
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
                string url = Constants.ServiceBaseUrl + Constants.GetNotificationMembersResourceUrl;
                var response = await client.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var res = JsonConvert.DeserializeObject<SearchMembersResObject>(responseContent);
                    if (res.AcknowledgeType == "Success")
                    {
                        MembersList = new TrulyObservableCollection<SearchMembersDatum>();
                        foreach (SearchMembersDatum members in res.Data)
                        {
                            // Example: with results for Ids 10 and 11 and Id 11 already selected,
                            // only Id 10 is added, unchecked, with its first and last name.
                            if (SelectedMembersList == null || !SelectedMembersList.Any((t) => t.Id == members.Id))
                            {
                                MembersList.Add(new SearchMembersDatum()
                                {
                                    Id = members.Id,
                                    FirstName = members.FirstName,
                                    LastName = members.LastName,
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
                UserDialogs.Instance.Toast("An exception occured while searching");
            }
        }

        /// <summary>
        /// On the main thread the load is awaited. Elsewhere BeginInvokeOnMainThread only queues
        /// it, so the task returned here can finish before any member data has loaded.
        /// </summary>
        public async Task SetInitLoad(string searchKey = "Jordan")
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
            await GetMembersAsync(searchKey).ConfigureAwait(false);
        }

        public async Task GetMembersAsync(string searchKey)
        {
            string errorMsg = null;
            string info = string.Format(Constants.DefaultLoading, "data");
            // LoadMembersAsync always starts on the main thread. When called from another thread,
            // InvokeOnMainThreadAsync is awaited so errorMsg holds the final result before the
            // check below.
            if (ThreadHelper.IsOnMainThread)
            {
                try
                {
                    errorMsg = await LoadMembersAsync(searchKey).ConfigureAwait(false);
                }
                catch (Exception error)
                {
                    // A thrown exception's message goes to the same toast as a returned error.
                    errorMsg = error.Message;
                }
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        errorMsg = await LoadMembersAsync(searchKey).ConfigureAwait(false);
                    }
                    catch (Exception error)
                    {
                        errorMsg = error.Message;
                    }
                });
            }

            // An empty or null message means the search succeeded or the key was empty, and
            // nothing is shown.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                // show error message
                UserDialogs.Instance.Toast(errorMsg);
            }
        }

        /// <summary>
        /// With a null or empty searchKey it sends nothing, leaves MembersList alone and returns
        /// null. Otherwise it returns null on success, or the first applicable message: no records
        /// when Success carries no data, the server's Message stripped of HTML characters, a
        /// generic search error, or a fixed text after any caught exception.
        /// </summary>
        private async Task<string> LoadMembersAsync(string searchKey)
        {
            string errorMsg = null;
            List<SearchMembersDatum> members = null;
            if (!string.IsNullOrEmpty(searchKey))
            {
                try
                {
                    var resObject = await new MembersRequestObject
                    {
                        ClientTag = Constants.ClientTag,
                        Data = new MembersData
                        {
                            FirstName = searchKey
                        }
                    }.PostAsync<MembersRequestObject, SearchMembersResObject>(Constants.GetNotificationMembersResourceUrl).ConfigureAwait(false);
                    if (resObject != null && resObject.AcknowledgeType == "Success")
                    {
                        // Success with no data is still reported as a problem. Members then stays
                        // null, so PopulateMembers empties the list.
                        if (resObject.Data != null && resObject.Data.Any())
                        {
                            members = resObject.Data;
                        }
                        else
                        {
                            errorMsg = "There are no records found";
                        }
                    }
                    else if (resObject != null && !string.IsNullOrEmpty(Convert.ToString(resObject.Message)))
                    {
                        // Used only when a non-empty Message came back; a null Message falls
                        // through to the generic error instead.
                        errorMsg = Extensions.Extensions.StripHtmlCharsFromString(Convert.ToString(resObject.Message));
                    }
                    else
                    {
                        errorMsg = "An error occured while searching";
                    }
                    // Because of ConfigureAwait(false) this point may be off the main thread, so
                    // the list update is sent there when needed. It runs even on error paths,
                    // where members is null and MembersList becomes null. The queued update is not
                    // awaited and may land after the message is returned.
                    if (ThreadHelper.IsOnMainThread)
                    {
                        PopulateMembers(members);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PopulateMembers(members);
                        });
                    }
                }
                catch (Exception)
                {
                    errorMsg = "An exception occured while searching";
                }
            }
            return errorMsg;
        }

        /// <summary>
        /// Produces new entries for unselected members only, copying Id, FirstName and LastName and
        /// resetting ImagePath to checkbox_n.png and IsChecked to false, then installs them as a
        /// new MembersList.
        /// </summary>
        private void PopulateMembers(List<SearchMembersDatum> items)
        {
            if (items != null && items.Any())
            {
                // Stays null until the first member not already selected is found, which lets the
                // check below tell "nothing new" apart from a real result.
                List<SearchMembersDatum> tempUsr = null;
                foreach (var mem in items)
                {
                    bool exist = false;
                    if (this.SelectedMembersList != null && this.SelectedMembersList.Any((t) => t.Id == mem.Id))
                    {
                        exist = true;
                    }
                    if (!exist)
                    {
                        if (tempUsr == null)
                        {
                            tempUsr = new List<SearchMembersDatum>();
                        }

                        tempUsr.Add(new SearchMembersDatum()
                        {
                            Id = mem.Id,
                            FirstName = mem.FirstName,
                            LastName = mem.LastName,
                            ImagePath = "checkbox_n.png",
                            IsChecked = false
                        });
                    }
                }

                // Example: if all three returned members are already selected, tempUsr remains
                // null and MembersList is set to null instead of an empty collection.
                if(tempUsr != null && tempUsr.Any() )
                {
                    this.MembersList = new TrulyObservableCollection<SearchMembersDatum>(tempUsr);
                }
                else
                {
                    this.MembersList = null;
                }
            }
            else
            {
                this.MembersList = null;
            }
        }
    }
}
