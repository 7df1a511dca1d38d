/*
 * Shapes for saving service status edits. An UpdateReqObject carries UpdateData for one facility
 * view, which holds a list of UpdateEditServiceRequest entries. UpdateRespObject returns a bool
 * result. The classes have properties only.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    /// <summary>
    /// Empty class with no members.
    /// </summary>
    public class UpdateStatusModel
    {
    }
    public class UpdateEditServiceRequest
    {
        public string ServiceId { get; set; }
        public string ViewServiceId { get; set; }
        public string ServiceName { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Bool flags here, unlike the string flags of EditServiceRequest; StatusValue is the only
        /// field that class lacks.
        /// </summary>
        public bool IsMultiType { get; set; }
        public bool HoldNumericOnly { get; set; }
        public bool HasStatusConfigured { get; set; }
        public string ServiceStatusId { get; set; }
        public string ViewServiceStatusId { get; set; }
        public string StatusId { get; set; }
        public string StatusName { get; set; }
        public string StatusColor { get; set; }
        public string ServiceStatusReasonId { get; set; }
        public string ReasonId { get; set; }
        public string StatusValue { get; set; }
    }

    public class UpdateData
    {
        /// <summary>
        /// Same facility fields as FacilityDetails, with the edits attached.
        /// </summary>
        public string ViewId { get; set; }
        public string ViewFacilityId { get; set; }
        public int FacilityId { get; set; }
        public string FacilityComments { get; set; }
        public List<UpdateEditServiceRequest> EditServiceRequests { get; set; }
    }
    public class UpdateReqObject
    {
        public string ClientTag { get; set; }
        public UpdateData Data { get; set; }
    }
    public class UpdateRespObject
    {
        public string AcknowledgeType { get; set; }
        /// <summary>
        /// The envelope fields here are strings, where the other response types use object.
        /// </summary>
        public string Message { get; set; }
        public string MessageType { get; set; }
        public string ResponseId { get; set; }
        public string SessionToken { get; set; }
        public bool Data { get; set; }
        public int TotalRecords { get; set; }
    }
}
