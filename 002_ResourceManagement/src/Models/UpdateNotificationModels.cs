/*
 * Request and response shapes for editing a notification and for fetching notification messages.
 * Each request wraps its payload in a Data property next to ClientTag. Each response uses the same
 * envelope fields: acknowledgement, message and session fields, Data, and TotalRecords. The
 * classes hold properties only.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    /// <summary>
    /// Empty internal class with no members.
    /// </summary>
    class UpdateNotificationModels
    {
    }

    //Request body

    public class UpdateNtfnFileAttachment
    {
        public string FileExtension { get; set; }
        public string MimeType { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// File body carried as a string, so binary content has to be text-encoded first.
        /// </summary>
        public string Content { get; set; }
    }

    public class UpdateNotificationData
    {
        public string NotificationId { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// A string rather than a bool, so the flag is sent as text.
        /// </summary>
        public string SendOriginalAttachments { get; set; }
        public List<UpdateNtfnFileAttachment> FileAttachments { get; set; }
    }

    public class UpdateNotificationReqObject
    {
        public string ClientTag { get; set; }
        public UpdateNotificationData Data { get; set; }
    }

    //Return body

    public class UpdateNotificationRespObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        /// <summary>
        /// Data is a bool here, not a payload object.
        /// </summary>
        public bool Data { get; set; } 
        public int TotalRecords { get; set; }
    }

    //get notifications model

    public class GetNotifnsReqObjData
    {
        public string NotificationId { get; set; }
        /// <summary>
        /// String in the request, while GetNotifnsRespObjData.NotificationAppId is an int.
        /// </summary>
        public string NotificationAppId { get; set; }
    }

    public class GetNotifnsReqObj //Request class
    {
        public string ClientTag { get; set; }
        public GetNotifnsReqObjData Data { get; set; }
    }


    public class GetNotifnsRespObjData //For Response class
    {
        public string NotificationMessageId { get; set; }
        public string NotificationId { get; set; }
        public string EventId { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
        public string CreatedByName { get; set; }
        public int BroadcastStatusId { get; set; }
        public string BroadcastStatusName { get; set; }
        /// <summary>
        /// Kept as a string; nothing here parses it as a date.
        /// </summary>
        public string UpdatedOn { get; set; }
        public int NotificationAppId { get; set; }
    }

    public class GetNotifnsRespObj
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        /// <summary>
        /// One entry per notification message returned.
        /// </summary>
        public List<GetNotifnsRespObjData> Data { get; set; }
        public int TotalRecords { get; set; }
    }
}
