/*
 * Property-only data classes with no logic: the first holds one facility's values, a list of
 * entries of the second class carrying per-bed-type totals, and three lists of StateBedTypeData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace ResourceManagement.ViewModels
{
    public class BedPollCensusDashboardModel
    {
        public bool IsExpandIconVisible { get; set; }
        public string FacilityName { get; set; }
        public int FacilityId { get; set; }

        public int FacilityTypeId { get; set; }

        /// <summary>
        /// Kept as a string here, while BedPollDashboardModelGroup holds its value of the same name
        /// as a DateTime.
        /// </summary>
        public string LastUpdatedValue { get; set; }

        public int LicenseBeds { get; set; }

        public int WillingToHost { get; set; }

        public int StaffCount { get; set; }

        public int FacilityMetadataId { get; set; }

        public int FacilityMetadataVersion { get; set; }

        public string FacilityCommentId { get; set; }

        public string FacilityComment { get; set; }

        public int FacilityCommentVersion { get; set; }

        public bool IsNewRow { get; set; }

        /// <summary>
        /// Entries of the class below, each with its own totals; nothing here keeps them in step
        /// with StateBedTypes or the two collections that follow.
        /// </summary>
        public List<DashboardCensusStatuses> DashboardCensusStatuses { get; set; }

        public bool CanEdit { get; set; }

        public bool IsExpanded { get; set; }

        public int Index { get; set; }

        public string LastUpdatedOn { get; set; }

        public List<StateBedTypeData> StateBedTypes { get; set; }

        /// <summary>
        /// These auto-properties raise no change notification, so a bound view sees items added to
        /// or removed from these collections but not a replacement of a whole collection.
        /// </summary>
        public ObservableCollection<StateBedTypeData> Set1StateBedTypes { get; set; }
        public ObservableCollection<StateBedTypeData> Set2StateBedTypes { get; set; }
    }

    public class DashboardCensusStatuses
    {
        public int AvailableBedsSum { get; set; }

        public int AvailableBedRatio { get; set; }

        public int TotalCapacity { get; set; }

        public int TotalCensus { get; set; }

        public string StateBedTypeName { get; set; }

        public int BedTypeStateId { get; set; }

        public int StateBedTypeDisplayOrder { get; set; }
    }
}
