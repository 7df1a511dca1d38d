/*
 * Request and row shapes for service statuses. The request names a view and a facility by string
 * id. Each VwDBViewServiceStatusLite row describes one status for a service, with its colour, a
 * checked flag and a list of reasons.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class ServiceStatusModel
    {
    }

    public class ServiceStatusReqData
    {
        public string ViewId { get; set; }

        /// <summary>
        /// This is a string, while FacilityId is an int in the view details and dashboard models,
        /// so an int id must be converted before it is assigned.
        /// </summary>
        public string FacilityId { get; set; }
    }

    public class ServiceStatusReqObject
    {
        public string ClientTag { get; set; }
        public ServiceStatusReqData Data { get; set; }
    }

    public class VwDBViewServiceStatusReasonLite
    {
        public string ReasonId { get; set; }
        public string ReasonName { get; set; }
        public string ViewServiceStatusReasonId { get; set; }
    }

    public class VwDBViewServiceStatusLite
    {
        public List<VwDBViewServiceStatusReasonLite> VwDBViewServiceStatusReasonLites { get; set; }
        public bool HasReasonsConfigured { get; set; }
        public bool IsStatusChecked { get; set; }
        public string StatusColor { get; set; }
        public string StatusId { get; set; }
        public string StatusName { get; set; }
        public string ServiceId { get; set; }
        public string ReasonId { get; set; }
        public string ViewServiceStatusId { get; set; }
    }
}
