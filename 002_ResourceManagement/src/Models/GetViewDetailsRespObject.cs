/*
 * Holds the reply for view details: GetViewDetailsRespObject lists ViewDetailsData facilities, and
 * each facility holds a list of VwDBReadServiceStatusLite service statuses. WithoutNesting repeats
 * the facility fields next to one service's fields, giving one flat row per facility and service
 * pair. Every type here only holds properties and has no logic.
 */
using System;
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class VwDBReadServiceStatusLite
    {
        public string ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string CurrentStatusId { get; set; }
        public string CurrentStatusValue { get; set; }
        public string CurrentStatusColor { get; set; }
        public string CurrentStatusComment { get; set; }
        public string StatusLastUpdatedOn { get; set; }
        public string CurrentReason { get; set; }
        /// <summary>
        /// Integer sort key for a service within its facility. Nothing here sorts the list, so
        /// callers must order by this value themselves.
        /// </summary>
        public int ServiceSortOrder { get; set; }
    }

    public class ViewDetailsData
    {
        public int FacilityId { get; set; }
        public string FacilityName { get; set; }
        public int Tier { get; set; }
        public string TierDisplay { get; set; }
        public string Comments { get; set; }
        public int RegionId { get; set; }
        public bool CanEdit { get; set; }

        /// <summary>
        /// Nullable, so it may be null. Check HasValue or compare with null before formatting it.
        /// </summary>
        public DateTime? LastUpdatedDate { get; set; }
        public List<VwDBReadServiceStatusLite> VwDBReadServiceStatusLites { get; set; }
    }

    public class GetViewDetailsRespObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        public List<ViewDetailsData> Data { get; set; }
        public int TotalRecords { get; set; }
    }

    /// <summary>
    /// Has no CanEdit or LastUpdatedDate, so copying a ViewDetailsData into this shape leaves those
    /// two values behind. The nested status list is kept as well as the flat service fields.
    /// </summary>
    public class WithoutNesting
    {
        public int FacilityId { get; set; }
        public string FacilityName { get; set; }
        public int Tier { get; set; }
        public string TierDisplay { get; set; }
        public string Comments { get; set; }
        public int RegionId { get; set; }
        public List<VwDBReadServiceStatusLite> VwDBReadServiceStatusLites { get; set; }

        public string ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string CurrentStatusId { get; set; }
        public string CurrentStatusValue { get; set; }
        public string CurrentStatusColor { get; set; }
        public string CurrentStatusComment { get; set; }
        public string StatusLastUpdatedOn { get; set; }
        public string CurrentReason { get; set; }
        public int ServiceSortOrder { get; set; }
    }
}
