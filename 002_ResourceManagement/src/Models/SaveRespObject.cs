/*
 * Request and reply for saving a notification. SaveReqObjectData carries the sender, title and
 * message, recipients by member id and group id, attachments, delivery methods and an event id.
 * The reply's Data is a single bool, not a list.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class SaveReqObjectData
    {
        public string SenderId { get; set; }
        public string SenderEmail { get; set; }
        /// <summary>
        /// SendNow is a string rather than a bool, so the value has to be set as text.
        /// </summary>
        public string SendNow { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public List<int> MemberIds { get; set; }
        public List<string> GroupIds { get; set; }
        public List<object> FileAttachments { get; set; }
        public List<int> DeliveryMethods { get; set; }
        public string EventId { get; set; }
    }

    public class SaveReqObject
    {
        public string ClientTag { get; set; }
        public SaveReqObjectData Data { get; set; }
    }

    public class SaveRespObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        public bool Data { get; set; }
        public int TotalRecords { get; set; }
    }

}
