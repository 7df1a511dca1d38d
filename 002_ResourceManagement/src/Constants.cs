/*
 * Collects app-wide settings: menu link captions and colours, service endpoint paths, bed type ids
 * and names, messaging delivery ids, a client tag, and defaults for loading dialogs.
 */
using Acr.UserDialogs;

namespace ResourceManagement
{
    public class Constants
    {
        /// <summary>
        /// Only these two captions are compile-time constants. Every other member below is a
        /// mutable static field, so any code can reassign it at run time and every reader then sees
        /// the new value.
        /// </summary>
        public const string AppLinkMessagingText = "Messaging";
        public const string AppLinkLogoutText = "Logout";

        /// <summary>
        /// All members are static, so an instance created here carries no state of its own.
        /// </summary>
        public Constants()
		{
        }

        /// <summary>
        /// Colours are written as hex text in #RRGGBB form.
        /// </summary>
        public static string AppLinksActiveTextColor = "#1b9e9e";
        public static string AppLinksInActiveTextColor = "#333333";
        public static string AppLinkStatusUpdateText = "Status Update";
        public static string AppLinkBedPollCensusText = "BedPoll Census";
        /// <summary>
        /// The base address ends in a slash and none of the resource paths below has a leading one,
        /// so joining them by plain concatenation gives exactly one separator.
        /// </summary>
        public static string ServiceBaseUrl = "https://resources.example/m-PortalApi/api/";
        public static string GetViewsResourceUrl = "View/GetViews";
        public static string SubFormsResourceUrl = "Forms/GetSubForms";
        public static string GetViewResourceUrl = "View/GetViewDetails";
        public static string GetServiceStatusResourceUrl = "ServiceStatus/GetServiceStatus";
        public static string UpdateServiceStatusResourceUrl = "ServiceStatus/UpdateServiceStatus";
        public static string GetRegionsForBedPollResourceUrl = "Region/GetRegionsForBedPoll";
        public static string GetFacilityTypesForBedPollResourceUrl = "FacilityType/GetFacilityTypesForBedPoll";
        public static string GetBedPollCensusResourceUrl = "BedPoll/GetBedPollCensus";
        public static string SaveCensusDataResourceUrl = "BedPoll/SaveCensusData";
        public static string SaveFacilityCensusDataResourceUrl = "BedPoll/SaveFacilityCensusData";
        public static string GetBedPollCensusDashboardResourceUrl = "BedPoll/GetBedPollCensusDashboard";
        public static string GetBedPollCensusDashboardByResourceTypeIdResourceUrl = "BedPoll/GetBedPollCensusDashBoardByResourceType";
        public static string DefaultBedPollFacilityType = "Hospital";
        /// <summary>
        /// Each id pairs by colour with a name string below, for example 42 with GREEN.
        /// </summary>
        public static int GreenBedTypeId = 42;
        public static int YellowBedTypeId = 41;
        public static int RedBedTypeId = 40;
        public static string GreenBedTypeName = "GREEN";
        public static string YellowBedTypeName = "YELLOW";
        public static string RedBedTypeName = "RED";

        public static string GetNotificationsResourceUrl = "Messaging/GetNotifications";
        public static string GetNotificationAppsResourceUrl = "Messaging/GetNotificationApps";
        public static string GetNotificationGroupsResourceUrl = "Messaging/GetNotificationGroups";
        public static string GetNotificationMembersResourceUrl = "Messaging/GetNotificationMembers";
        public static string GetNotificationCategoriesResourceUrl = "Messaging/GetNotificationCategories";
        public static string GetNotificationDeliveryMethodsResourceUrl = "Messaging/GetNotificationDeliveryMethods";
        public static string GetNotificationByIdResourceUrl = "Messaging/GetNotificationById";
        public static string GetEventsResourceUrl = "Messaging/GetEvents";
        public static string CreateNotficationResourceUrl = "Messaging/CreateNotification";
        public static string CreateNotficationUpdateResourceUrl = "Messaging/CreateNotificationUpdate";
        /// <summary>
        /// This field lacks the ResourceUrl suffix its neighbours carry, though it holds the same
        /// kind of path.
        /// </summary>
        public static string GetNotificationHistory= "Messaging/GetNotificationHistory";
        public static int BusinessEmailDeliveryId = 20001;
        public static int BusinessCellDeliveryId = 10009;
        public static int BusinessTextDeliveryId = 10010;
        public static int WorkPhoneDeliveryId = 10002;
        public static string ClientTag = "ResourceManagementWeb";

        public static string GetUserIdentityResourceUrl = "UserIdentity/GetUserIdentityData";

        public static int FacilityTypeIdHospital = 2;

        /// <summary>
        /// A format string: string.Format(DefaultLoading, "regions") gives "Loading regions".
        /// </summary>
        public static string DefaultLoading = "Loading {0}";
        public static string DefaultProcessing = "Processing";
        /// <summary>
        /// Passed as the mask type to UserDialogs loading calls, such as the one in LogoutPage.
        /// </summary>
        public static MaskType DefaultMaskType = MaskType.None;
        public static int DefaultMilliSecond = 3000;
        public static string DomainCookie = "esf8";
    }
}
