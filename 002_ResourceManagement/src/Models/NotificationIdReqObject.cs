/*
 * Request to fetch one notification, wrapping its string id under a client tag.
 */
namespace ResourceManagement.Models
{
    public class Data2
    {
        public string NotificationId { get; set; }
    }

    public class GetNotificationByIdReqObj
    {
        public string ClientTag { get; set; }
        public Data2 Data { get; set; }
    }
}
