/*
 * Holds dashboard rows for facility status: a StatusUpdateDashboardModel per facility holds
 * collections of DashboardServiceStatus, and DashboardModelGroup is a flat row joining one
 * facility with one service's status. The service lists are ObservableCollections, so adding or
 * removing items raises change notifications. None of these classes implements property change
 * notification, so reassigning a property such as IsExpanded raises none.
 */
using ResourceManagement.Model;
using System;
using System.Collections.ObjectModel;

namespace ResourceManagement.Models
{
    public class StatusUpdateDashboardModel
    {
        public bool IsExpandIconVisible { get; set; }
        public string FacilityName { get; set; }
        public bool CanEdit { get; set; }
        public int FacilityId { get; set; }
        /// <summary>
        /// This is a string, so any date formatting must happen before it is assigned.
        /// </summary>
        public string LastUpdatedDateTime { get; set; }
        public string Comments { get; set; }
        public ObservableCollection<DashboardServiceStatus> DashboardServiceStatuses { get; set; }
        public ObservableCollection<DashboardServiceStatus> Set1DashboardServiceStatuses { get; set; }
        public ObservableCollection<DashboardServiceStatus> Set2DashboardServiceStatuses { get; set; }
        public bool IsExpanded { get; set; }
        public int Index { get; set; }

    }

    public class DashboardServiceStatus
    {
        public string ServiceName { get; set; }
        public string CurrentStatus { get; set; }
        public string ServiceId { get; set; }
        public string CurrentStatusValue { get; set; }
        public string CurrentStatusColor { get; set; }
    }

    public class DashboardModelGroup
    {
        public string FacilityName { get; set; }
        public bool CanEdit { get; set; }
        public int FacilityId { get; set; }
        public string LastUpdatedDateTime { get; set; }
        public string ServiceName { get; set; }
        public string CurrentStatusValue { get; set; }
        public string CurrentStatusColor { get; set; }
        public bool IsExpanded { get; set; }
    }
}
