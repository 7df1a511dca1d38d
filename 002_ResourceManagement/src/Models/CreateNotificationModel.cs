/*
 * Holds the reply to a fetch of one notification by id: GetNotificationByIdRespObj wraps a single
 * Data1 record, which carries lists of NotificationMember, NotificationGroup and
 * NotificationDeliveryMethod entries plus attachments. Every type here only holds get/set
 * properties with no logic, so nothing checks or fills in values, and any list stays null until it
 * is set.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class NotificationMember
    {
        public string NotificationMemberId { get; set; }
        /// <summary>
        /// PersonId is an int, the same type as the items in SaveReqObjectData.MemberIds.
        /// </summary>
        public int PersonId { get; set; }
        public string PersonFirstName { get; set; }
        public string PersonLastName { get; set; }
    }

    public class NotificationDeliveryMethod
    {
        public string NotificationDeliveryMethodId { get; set; }
        public string DeliveryMethodSequenceId { get; set; }
        public string DeliveryMethodName { get; set; }
        public int DeliveryMethodPromptId { get; set; }
    }

    /// <summary>
    /// Holds one notification. Members typed object, such as the event, the recurrence and the HTML
    /// message, take whatever value is assigned and must be cast before use.
    /// </summary>
    public class Data1
    {
        public string NotificationId { get; set; }
        public object EventId { get; set; }
        public object EventName { get; set; }
        public int NotificationTypeId { get; set; }
        public string NotificationTypeName { get; set; }
        public int NotificationCategoryId { get; set; }
        public string NotificationCategoryName { get; set; }
        public string NotificationMessage { get; set; }
        public string NotificationTitle { get; set; }
        public object NotificationMessageMessage { get; set; }
        public object NotificationMessageTitle { get; set; }
        public object RecurrenceId { get; set; }
        public bool IsRecurrence { get; set; }
        public bool IsHTML { get; set; }
        public object HTMLMessage { get; set; }
        public string SenderEmail { get; set; }
        public string SenderId { get; set; }
        public object NotificationRecurrence { get; set; }
        public List<NotificationMember> NotificationMembers { get; set; }
        public List<NotificationGroup> NotificationGroups { get; set; }
        public List<NotificationDeliveryMethod> NotificationDeliveryMethods { get; set; }
        public List<object> NoticicationFileAttachments { get; set; }
    }

    public class NotificationGroup
    {
        public string Id { get; set; }
        public string GroupName { get; set; }
    }

    /// <summary>
    /// Data is one Data1 record rather than a list, unlike the list-shaped Data in the other reply
    /// types.
    /// </summary>
    public class GetNotificationByIdRespObj
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        public Data1 Data { get; set; }
        public int TotalRecords { get; set; }
    }
}
