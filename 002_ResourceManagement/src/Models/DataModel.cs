/*
 * Data shapes for a facility's view of service statuses, plus the request shapes used to edit
 * them. A ServiceStatusRespObject envelope carries one ServiceStatusData, which lists its services
 * as VwDBServiceStatusLite entries. Each of those entries holds a list of
 * VwDBViewServiceStatusLite items. The classes have properties only and no behaviour.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class VwDBServiceStatusLite
    {
        /// <summary>
        /// Child rows for this service; their type is defined elsewhere.
        /// </summary>
        public List<VwDBViewServiceStatusLite> VwDBViewServiceStatusLites { get; set; }
        public int ServiceStatusVersion { get; set; }
        public string ServiceId { get; set; }
        public string ReasonId { get; set; }
        public string CurrentStatusValue { get; set; }
        public string CurrentServiceComment { get; set; }
        public string ServiceName { get; set; }
        /// <summary>
        /// Here these flags are bool, but EditServiceRequest carries the same flags as strings.
        /// </summary>
        public bool IsMultiType { get; set; }
        public bool HoldNumericOnly { get; set; }
        public int ServiceSortOrder { get; set; }
        public bool HasStatusesConfigured { get; set; }
        public string ViewServiceId { get; set; }
        public string ServiceStatusId { get; set; }
        public string StatusColor { get; set; }
    }
    public class ServiceStatusData
    {
        public string ViewId { get; set; }
        public string ViewName { get; set; }
        public bool ViewFixed { get; set; }
        public int FacilityId { get; set; }
        public string FacilityName { get; set; }
        public string FacilityComments { get; set; }
        public string ViewFacilityId { get; set; }
        /// <summary>
        /// One entry per service shown for this facility in this view.
        /// </summary>
        public List<VwDBServiceStatusLite> VwDBServiceStatusLites { get; set; }
    }
    public class ServiceStatusRespObject
    {
        /// <summary>
        /// Same envelope fields as the other response objects; only Data differs in type.
        /// </summary>
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        /// <summary>
        /// A single facility record, not a list as in ResponseObject.
        /// </summary>
        public ServiceStatusData Data { get; set; }
        public int TotalRecords { get; set; }
    }

    // Request Model
    public class EditServiceRequest
    {
        /// <summary>
        /// Every field is a string, including the three flags, so callers must format values as
        /// text before sending them.
        /// </summary>
        public string ServiceId { get; set; }
        public string ViewServiceId { get; set; }
        public string ServiceName { get; set; }
        public string Comment { get; set; }
        public string IsMultiType { get; set; }
        public string HoldNumericOnly { get; set; }
        public string HasStatusConfigured { get; set; }
        public string ServiceStatusId { get; set; }
        public string ViewServiceStatusId { get; set; }
        public string StatusId { get; set; }
        public string StatusName { get; set; }
        public string StatusColor { get; set; }
        public string ServiceStatusReasonId { get; set; }
        public string ReasonId { get; set; }
    }
    public class FacilityDetails
    {
        /// <summary>
        /// Carries the view and facility keys and comment from ServiceStatusData without the
        /// service list.
        /// </summary>
        public string ViewId { get; set; }
        public string ViewFacilityId { get; set; }
        public int FacilityId { get; set; }
        public string FacilityComments { get; set; }
    }

}
