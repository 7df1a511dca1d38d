/*
 * Small signal types for notification screens, member and group search, menu navigation and
 * sign-in state. Most carry at most one value, such as a saved flag, a selected notification or a
 * menu item. The empty ones carry meaning through their type alone.
 */
namespace ResourceManagement.Models
{
    public class UpdateNotificationSaved
    {
        public bool IsSaved { get; set; }
    }

    public class UpdateNotificationClosed
    {
        public bool IsSaved { get; set; }
    }

    public class CreateNotificationSaved
    {
        public bool IsSaved { get; set; }
    }

    public class CreateNotificationClosed
    {
        public bool IsSaved { get; set; }
    }

    public class CreateNotificationOpen
    {

    }
    public class NotificationDetailOpen
    {
        /// <summary>
        /// Model.NotificationOnScreen resolves to the ResourceManagement.Model namespace, not to
        /// Models.
        /// </summary>
        public Model.NotificationOnScreen SelectedItem { get; set; }
    }
    public class NotificationDetailClosed
    {

    }

    public class SearchMemberOpen
    {

    }
    public class SearchGroupOpen
    {

    }

    public class NavigateToDefaultMenuItem
    {
        public string MenuItem { get; set; }
    }

    public class AuthenticationChanged
    {
        public bool IsAuthenticated { get; set; }
    }

    public class NotificationSender
    {

    }

}
