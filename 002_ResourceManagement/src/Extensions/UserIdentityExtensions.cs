/*
 * Fetches the user's identity from a web service and turns the applications it grants into
 * side-menu links. The loader posts a request and keeps the response data only when it is
 * acknowledged as "Success" and lists at least one application. It then builds the menu from that
 * data, which may be null. Menu building filters the applications to four hard-coded ids, adds
 * each title at most once, always appends Logout and marks one link as the default. Any exception
 * is swallowed, so callers must handle null parts of the tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ResourceManagement.Models;
using ResourceManagement.NewViews;
using ResourceManagement.Views;
using Xamarin.Forms;

namespace ResourceManagement.Extensions
{

    public static class UserIdentityExtensions
    {
        /// <summary>
        /// The await does not resume on the caller's context. The tuple holds the identity, which
        /// is null unless it was acknowledged with applications, and the menu links.
        /// </summary>
        public static async Task<Tuple<UserIdentityResponse, IEnumerable<MasterPageAppLink>>> LoadUserIdentityAsync()
        {
            return await GetAppAccessFromUserIdentityAsync().ConfigureAwait(false);
        }
        
        private static async Task<Tuple<UserIdentityResponse, IEnumerable<MasterPageAppLink>>> GetAppAccessFromUserIdentityAsync()
        {
            // Both stay null if the request throws before the menu is built, so the returned tuple
            // then holds two nulls.
            IEnumerable<MasterPageAppLink> menuItems = null;
            UserIdentityResponse userIdentity = null;
            try
            {
                // Each request gets a fresh GUID string as its id, alongside the shared client
                // tag.
                var serviceRequest = new ServiceRequest<UserIdentityRequest>
                {
                    ClientTag = Constants.ClientTag,
                    RequestId = Guid.NewGuid().ToString()
                };

                var userIdentityResponse = await
                    serviceRequest.PostAsync<ServiceRequest<UserIdentityRequest>, ServiceResponse<UserIdentityResponse>>(Constants.GetUserIdentityResourceUrl)
                    .ConfigureAwait(false);

                // A failed acknowledgement, missing data or an empty application list all leave
                // userIdentity null, which later produces a Logout-only menu.
                if (userIdentityResponse != null && userIdentityResponse.AcknowledgeType == "Success" && userIdentityResponse.Data != null &&
                    userIdentityResponse.Data.Applications != null &&
                    userIdentityResponse.Data.Applications.Any())
                {
                    userIdentity = userIdentityResponse.Data;
                }

                // Menu building runs inside the try, so its exceptions are swallowed too.
                menuItems = LoadMasterPageItems(userIdentity);
            }
            catch (Exception)
            {
            }

            return Tuple.Create(userIdentity, menuItems);
        }

        /// <summary>
        /// Builds the links in insertion order. defaultPageBasedOnPrecedence tracks the title that
        /// should become the default, with Status Update ranked above Bed Poll Census and Bed Poll
        /// Census above Messaging, whatever order the applications arrive in.
        /// </summary>
        private static IEnumerable<MasterPageAppLink> LoadMasterPageItems(UserIdentityResponse userIdentity)
        {
            ICollection<MasterPageAppLink> masterPageItems = new List<MasterPageAppLink>();
            string defaultPageBasedOnPrecedence = null;
            //Hard coding the applicationIds as part of build driven by product and release management. 
            //There is backend service which provides all the applications for which this users has access. 
            var allowedAppIds = new List<int> { 2 /*Nursing Status Update*/, 4 /*Nursing Messaging*/, 23 /*Bed Poll*/, 38 /*Bed Poll Census*/ };

            //This check is needed since I need to verify if the user has minimum one app access to msg(NURSING_MSG) or ss(blue or green badge) or Bed-Poll.
            if (userIdentity != null && userIdentity.Applications != null && userIdentity.Applications.Any
               (t => allowedAppIds.Contains(t.Id)))
            {
                // To show the master page menu list items based on user access and proper defaulting logic
                var appAccess = userIdentity.Applications.Where(t => allowedAppIds.Contains(t.Id));
                // Trace: applications 4 then 38 add Messaging, which becomes the default, and then
                // Bed Poll Census, which overrides a Messaging default. Applications 38 then 2 add
                // Bed Poll Census first and then Status Update, which always takes the default.
                foreach (var item in appAccess)
                {
                    // Ids 2 and 23 each grant two links, Status Update and Bed Poll Census, and
                    // each link is added only if its title is not already present.
                    if (item.Id == 2 || item.Id == 23)//Nursing Status Update, Bed Poll
                    {
                        if (!masterPageItems.Any(t => t.Title == Constants.AppLinkStatusUpdateText))
                        {
                            masterPageItems.Add(new MasterPageAppLink
                            {
                                Title = Constants.AppLinkStatusUpdateText,
                                IconSource = "status_n_ham_hdpi.png",
                                TargetType = typeof(StatusUpdateDashboardPage),
                                IsActive = false,
                                Order = 1
                            });
                            // This is set unconditionally, so Status Update outranks any default
                            // chosen by earlier applications.
                            defaultPageBasedOnPrecedence = Constants.AppLinkStatusUpdateText;
                        }

                        if (!masterPageItems.Any(t => t.Title == Constants.AppLinkBedPollCensusText))
                        {
                            masterPageItems.Add(new MasterPageAppLink
                            {
                                Title = Constants.AppLinkBedPollCensusText,
                                IconSource = "bedpoll_n_ham_hdpi.png",
                                TargetType = typeof(BedPollCensusDashBoardPage),
                                IsActive = false,
                                Order = 2
                            });
                            // Bed Poll Census becomes the default only over no default or a
                            // Messaging default, never over Status Update.
                            if (string.IsNullOrEmpty(defaultPageBasedOnPrecedence) ||
                               (!string.IsNullOrEmpty(defaultPageBasedOnPrecedence) && defaultPageBasedOnPrecedence == "Messaging"))
                                defaultPageBasedOnPrecedence = Constants.AppLinkBedPollCensusText;
                        }
                    }
                    else if (item.Id == 38 /*Bed Poll Census*/)
                    {
                        // Id 38 grants only the Bed Poll Census link, with the same duplicate
                        // check and default rule as above.
                        if (!masterPageItems.Any(t => t.Title == Constants.AppLinkBedPollCensusText))
                        {
                            masterPageItems.Add(new MasterPageAppLink
                            {
                                Title = Constants.AppLinkBedPollCensusText,
                                IconSource = "bedpoll_n_ham_hdpi.png",
                                TargetType = typeof(BedPollCensusDashBoardPage),
                                IsActive = false,
                                Order = 2
                            });
                            if (string.IsNullOrEmpty(defaultPageBasedOnPrecedence) ||
                               (!string.IsNullOrEmpty(defaultPageBasedOnPrecedence) && defaultPageBasedOnPrecedence == "Messaging"))
                                defaultPageBasedOnPrecedence = Constants.AppLinkBedPollCensusText;
                        }
                    }
                    else if (item.Id == 4)//Messaging
                    {
                        if (!masterPageItems.Any(t => t.Title == "Messaging"))
                        {
                            masterPageItems.Add(new MasterPageAppLink
                            {
                                Title = "Messaging",
                                IconSource = "messaging_n_ham_hdpi.png",
                                TargetType = typeof(NotificationDashBoard),
                                IsActive = false,
                                Order = 3
                            });
                            // Messaging has the lowest precedence: it only fills an empty default.
                            if (string.IsNullOrEmpty(defaultPageBasedOnPrecedence))
                                defaultPageBasedOnPrecedence = "Messaging";
                        }
                    }
                }
            }

            // Logout - hard coded
            masterPageItems.Add(new MasterPageAppLink
            {
                Title = "Logout",
                IconSource = "logout_n_hdpi.png",
                TargetType = typeof(LogoutPage),
                IsActive = false,
                Order = 4
            });

            // To set the default master page item
            SetDefaultMenuItem(masterPageItems, defaultPageBasedOnPrecedence);

            // The list always ends with Logout, which becomes the default only when no allowed
            // application was granted. For example, an identity whose only application has id 7
            // yields a one-item Logout menu.
            return masterPageItems;
        }

        /// <summary>
        /// Marks one item as default and active and swaps its icon to the "_f_" variant. When no
        /// default title is given, it picks the first item.
        /// </summary>
        private static void SetDefaultMenuItem(ICollection<MasterPageAppLink> menuItems, string defaultItem)
        {
            if (menuItems == null || !menuItems.Any()) return;

            // A named default that matches no title leaves every item unmarked.
            var menuItemToMakeDefault = !string.IsNullOrEmpty(defaultItem)
                ? menuItems.FirstOrDefault(t => t.Title == defaultItem)
                : menuItems.FirstOrDefault();

            if (menuItemToMakeDefault == null) return;

            menuItemToMakeDefault.MakeAsDefault = true;
            menuItemToMakeDefault.IsActive = true;
            // Titles not listed here keep their original icon.
            if (menuItemToMakeDefault.Title == Constants.AppLinkBedPollCensusText)
                menuItemToMakeDefault.IconSource = "bedpoll_f_ham_hdpi.png";
            else if (menuItemToMakeDefault.Title == "Logout")
                menuItemToMakeDefault.IconSource = "logout_f_hdpi.png";
            else if (menuItemToMakeDefault.Title == "Messaging")
                menuItemToMakeDefault.IconSource = "messaging_f_ham_hdpi.png";
            else if (menuItemToMakeDefault.Title == Constants.AppLinkStatusUpdateText)
                menuItemToMakeDefault.IconSource = "status_f_ham_hdpi.png";
        }

    }
}
