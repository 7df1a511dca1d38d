/*
 * Identifies client applications by numeric code.
 */
namespace WelbeZa.Mobile.Infrastructure.Common
{
    public enum ClientApplication
    {
        SecurityManagement = 0,
        FacilityManagement,
        ResourceManagement,
        Messaging = 4,
        /// <summary>
        /// MStat shares Messaging's value 4, so Hva is 5 and Msns is 6.
        /// </summary>
        MStat = Messaging,
        Hva,
        Msns,
        ResourceManagementLern = 23
    }
}
