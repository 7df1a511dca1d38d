/*
 * Plain data shapes for a notification service exchange. A RequestObject carries a ClientTag and a
 * Data whose NotificationAppId selects the app. A ResponseObject returns an acknowledgement, a
 * list of Datum records and a TotalRecords count. NotificationsModel has no members.
 */
using System.Collections.Generic;

namespace ResourceManagement.Model
{
    public class NotificationsModel {
    }

    public class Datum
    {
        public string Id { get; set; }
        public string EventId { get; set; }
        public string EventName { get; set; }
        public int NotificationTypeId { get; set; }
        public string NotificationTypeName { get; set; }
        public int NotificationCategoryId { get; set; }
        public string NotificationCategoryName { get; set; }
        public int BroadcastStatusId { get; set; }
        public string BroadcastStatusName { get; set; }
        public System.DateTime NotificationLastUpdatedOn { get; set; }
        public string NotificationMessage { get; set; }
        public string NotificationTitle { get; set; }
        public string NotificationMessageMessage { get; set; }
        public string NotificationMessageTitle { get; set; }
        public int NotificationAppId { get; set; }
        /// <summary>
        /// Typed as object, so no fixed type is enforced on the recurrence identifier.
        /// </summary>
        public object RecurrenceId { get; set; }
        public bool IsRecurrence { get; set; }
        public bool IsRecurrenceClosed { get; set; }
    }

    public class ResponseObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        /// <summary>
        /// One Datum per notification returned; TotalRecords is a separate count and need not equal
        /// this list's length.
        /// </summary>
        public List<Datum> Data { get; set; }
        public int TotalRecords { get; set; }
    }

    public class Data
    {
        /// <summary>
        /// A string here, while Datum.NotificationAppId is an int, so callers convert between the
        /// two.
        /// </summary>
        public string NotificationAppId { get; set; }
    }

    public class RequestObject
    {
        public string ClientTag { get; set; }
        public Data Data { get; set; }
    }
}
