/*
 * Builds the list of menu links from the signed-in user's application access. The parameterless
 * constructor starts a fire-and-forget load that posts an identity request, stores the result in
 * App.UserIdentityData and then fills MasterPageItems from its Applications list; the other
 * constructor skips the network and only orders supplied items. Bound views learn of each new list
 * through the MasterPageItems setter, and the item to open first is announced over MessagingCenter
 * once the menu is built.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using ResourceManagement.Models;
using ResourceManagement.ViewModels;
using ResourceManagement.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using ResourceManagement.NewViews;

namespace ResourceManagement.ViewModels
{
    public class NewMainPageViewModel : BaseViewModel
    {
        #region Public Properties

        private TrulyObservableCollection<MasterPageAppLink> _masterPageApps;

        /// <summary>
        /// Each assignment raises a change notification by name, even when the same instance is set
        /// again, so replacing the list rebinds the view; the string must match the property name.
        /// </summary>
        public TrulyObservableCollection<MasterPageAppLink> MasterPageItems
        {
            get { return _masterPageApps; }
            set
            {
                _masterPageApps = value;
                OnPropertyChanged("MasterPageItems");
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Returns before the load finishes, so MasterPageItems stays null until the identity
        /// request completes and LoadMasterPageItems runs.
        /// </summary>
        public NewMainPageViewModel()
        {
            InitLoad();

        }

        /// <summary>
        /// Takes items in ascending Order without any request; a null or empty sequence leaves
        /// MasterPageItems null and sends no default-item message.
        /// </summary>
        public NewMainPageViewModel(IEnumerable<MasterPageAppLink> menuItems)
        {
            if (menuItems != null && menuItems.Any())
            {
                MasterPageItems = new TrulyObservableCollection<MasterPageAppLink>(menuItems.OrderBy(t => t.Order));
            }
        }


        #endregion

        #region Private Initialization Methods

        /// <summary>
        /// Declared async void so the constructor can start it; nothing can await it, so exceptions
        /// have to be caught inside GetAppAccessFromUserIdentity.
        /// </summary>
        private async void InitLoad()
        {
            // Nothing follows the await here; the load itself resumes on the UI thread, where the
            // menu is updated.
            await GetAppAccessFromUserIdentity().ConfigureAwait(false);
        }

        /// <summary>
        /// Posts a user identity request with the bearer token, stores the returned identity in
        /// App.UserIdentityData and then builds the menu. A non-success status or any exception
        /// leaves the menu unbuilt and shows an error toast; empty data leaves it unbuilt.
        /// </summary>
        private async Task GetAppAccessFromUserIdentity()
        {
            try
            {
                // A fresh GUID gives each request its own RequestId.
                var serviceRequest = new ServiceRequest<UserIdentityRequest>
                {
                    ClientTag = Constants.ClientTag,
                    RequestId = Guid.NewGuid().ToString()
                };

                var requestContent = new StringContent(JsonConvert.SerializeObject(serviceRequest));
                requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // A new client per call, authorised with the value of App.Token at the time of the
                // request.
                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
                var uri = Constants.ServiceBaseUrl + Constants.GetUserIdentityResourceUrl;
                var result = await client.PostAsync(uri, requestContent);

                if (result != null && result.IsSuccessStatusCode)
                {
                    var json = await result.Content.ReadAsStringAsync();
                    // Malformed JSON throws here and is reported by the catch with the exception
                    // toast rather than the error toast.
                    var response = JsonConvert.DeserializeObject<ServiceResponse<UserIdentityResponse>>(json);
                    if (response != null && response.Data != null)
                    {
                        App.UserIdentityData = response.Data;
                        // The menu is built only after App.UserIdentityData is set, because
                        // LoadMasterPageItems reads the identity from there.
                        await LoadMasterPageItems();
                    }
                }
                else
                {
                    UserDialogs.Instance.Toast("An error occured while loading data");
                }

            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("An exception occured while loading data");
            }
        }
        /// <summary>
        /// Loads the master page items.
        /// </summary>
        private async Task LoadMasterPageItems()
        {
            // Any exception here is swallowed without a toast, leaving the menu as far as it had
            // been filled.
            try
            {
                // Replaces the list before checking access, so an identity without applications
                // ends with an empty menu and no Logout item.
                MasterPageItems = new TrulyObservableCollection<MasterPageAppLink>();

                if (App.UserIdentityData != null && App.UserIdentityData.Applications != null && App.UserIdentityData.Applications.Any())
                {
                    // Starts null and is only set inside the block below, which picks the item to
                    // open first.
                    string firstAppFromList = null;
                    // Applications with other Ids add nothing, and menu order follows the order of
                    // matching entries, e.g. Ids 38 then 2 give the AppLinkBedPollCensusText item
                    // before the AppLinkStatusUpdateText item.
                    foreach (var apps in App.UserIdentityData.Applications.Where(t => t.Id == 2
                        || t.Id == 4
                        || t.Id == 23
                        || t.Id == 38))
                    {
                        var appId = apps.Id;

                        switch (appId)
                        {
                            // Both Ids add the same two items, each guarded by title, so holding
                            // both 2 and 23 still yields one status item and one census item.
                            case 2:
                            case 23:

                                if (!MasterPageItems.Any(t => t.Title == Constants.AppLinkStatusUpdateText))
                                {
                                    var statusUpdateMenuItem = new MasterPageAppLink
                                    {
                                        Title = Constants.AppLinkStatusUpdateText,
                                        IconSource = "status_n_ham_hdpi.png",
                                        TargetType = typeof(StatusUpdateDashboardPage),
                                        IsActive = false
                                    };

                                    MasterPageItems.Add(statusUpdateMenuItem);
                                }

                                if (!MasterPageItems.Any(t => t.Title == Constants.AppLinkBedPollCensusText))
                                {
                                    var bedPollCensusMenuItem = new MasterPageAppLink
                                    {
                                        Title = Constants.AppLinkBedPollCensusText,
                                        IconSource = "bedpoll_n_ham_hdpi.png",
                                        TargetType = typeof(BedPollCensusDashBoardPage),
                                        IsActive = false
                                    };

                                    MasterPageItems.Add(bedPollCensusMenuItem);
                                }
                                break;

                            // Adds only the census item, skipped when an earlier 2 or 23 entry
                            // already added it.
                            case 38:

                                if (!MasterPageItems.Any(t => t.Title == Constants.AppLinkBedPollCensusText))
                                {
                                    var bedPollCensusMenuItem = new MasterPageAppLink
                                    {
                                        Title = Constants.AppLinkBedPollCensusText,
                                        IconSource = "bedpoll_n_ham_hdpi.png",
                                        TargetType = typeof(BedPollCensusDashBoardPage),
                                        IsActive = false
                                    };

                                    MasterPageItems.Add(bedPollCensusMenuItem);
                                }
                                break;
                            // Not guarded by title, so two entries with Id 4 add two Messaging
                            // items.
                            case 4:
                                var messagingMenuItem = new MasterPageAppLink
                                {
                                    Title = "Messaging",
                                    IconSource = "messaging_n_ham_hdpi.png",
                                    TargetType = typeof(NotificationDashBoard),
                                    IsActive = false
                                };

                                MasterPageItems.Add(messagingMenuItem);
                                break;
                        }
                    }


                    // Preference goes to the status item, then the census item, then whatever came
                    // first, e.g. Ids 4 and 38 choose the census item although Messaging is listed
                    // first.
                    if (string.IsNullOrEmpty(firstAppFromList) && MasterPageItems != null && MasterPageItems.Any())
                    {
                        if (MasterPageItems.Any(t => t.Title == Constants.AppLinkStatusUpdateText))
                        {
                            firstAppFromList = Constants.AppLinkStatusUpdateText;
                        }
                        else if (MasterPageItems.Any(t => t.Title == Constants.AppLinkBedPollCensusText))
                        {
                            firstAppFromList = Constants.AppLinkBedPollCensusText;
                        }
                        else
                        {
                            firstAppFromList = MasterPageItems.FirstOrDefault().Title;
                        }

                        // Sent before Logout is appended, so Logout is never the default; when no
                        // Id matched, the menu is empty here and no message is sent.
                        MessagingCenter.Send(new NavigateToDefaultMenuItem() { MenuItem = firstAppFromList }, "NavigateToDefaultMenuItem");
                    }

                    // Appended whenever Applications is non-empty, even if none of its Ids
                    // matched, leaving Logout as the only item.
                    MasterPageItems.Add(new MasterPageAppLink
                    {
                        Title = "Logout",
                        IconSource = "logout_n_hdpi.png",
                        TargetType = typeof(LogoutPage),
                        IsActive = false
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
