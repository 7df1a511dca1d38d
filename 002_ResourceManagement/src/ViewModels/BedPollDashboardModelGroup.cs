/*
 * Flat data class that merges facility fields, per-bed-type fields and record audit fields into
 * one object, with one method that derives its two aggregate totals from a list of
 * StateBedTypeData entries. Callers fill DashboardCensusStatuses and then call RefreshValues;
 * nothing else updates AvailableBedsSum or AvailableBedRatio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ResourceManagement.ViewModels
{
    public class BedPollDashboardModelGroup
    {
        public object ClientId { get; set; }
        public string FacilityName { get; set; }
        public int FacilityId { get; set; }

        public int FacilityTypeId { get; set; }

        public DateTime LastUpdatedValue { get; set; }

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
        /// Holds StateBedTypeData here, unlike the same-named list of DashboardCensusStatuses in
        /// BedPollCensusDashboardModel; it is the only input RefreshValues reads.
        /// </summary>
        public List<StateBedTypeData> DashboardCensusStatuses { get; set; }


        /// <summary>
        /// Written by RefreshValues but also settable directly, so a value set here is overwritten
        /// by the next refresh that finds a non-empty list.
        /// </summary>
        public int AvailableBedsSum { get; set; }

        public int AvailableBedRatio { get; set; }

        public int TotalCapacity { get; set; }

        public int TotalCensus { get; set; }

        public string StateBedTypeName { get; set; }

        public int BedTypeStateId { get; set; }

        public int StateBedTypeDisplayOrder { get; set; }




        public List<CensusData> CensusData { get; set; }



        public string BedTypeName { get; set; }

        public int BedTypeId { get; set; }

        public int Capacity { get; set; }

        public int Census { get; set; }

        public int Available24 { get; set; }

        public int Available72 { get; set; }


        public int AvailableCapacity { get; set; }

        public int AvailableCensus { get; set; }

        public int AvailableBeds { get; set; }

        public int AvailableInFacility { get; set; }

        public int AvailableOutOfFacility { get; set; }

        public int AvailableHostingCensus { get; set; }

        public int BedTypeDisplayOrder { get; set; }


        public string Id { get; set; }

        public int CreatedBy { get; set; }

        public string CreatedOn { get; set; }

        public int UpdatedBy { get; set; }

        public string UpdatedOn { get; set; }

        public int Version { get; set; }

        public Boolean Deleted { get; set; }


        public object UpdatedByUserName { get; set; }

        public string UpdatedOnValue { get; set; }
        public string CreatedOnValue { get; set; }

        public bool IsExpanded { get; set; }


        public bool IsSelected { get; set; }

        /// <summary>
        /// Recomputes the two totals from DashboardCensusStatuses. When the list is null or empty
        /// both keep their previous values rather than dropping to zero. For example, entries with
        /// ComputedAvailableBedsSum 3 and 5 give AvailableBedsSum 8, and census 10 of capacity 20
        /// with census 5 of 5 gives AvailableBedRatio 60, the ratio of the totals.
        /// </summary>
        public void RefreshValues()
        {
            if (DashboardCensusStatuses != null && DashboardCensusStatuses.Count > 0)
            {
                // An entry whose CensusData is null counts as zero capacity instead of throwing,
                // and the next line treats its census the same way.
                var totalCapacity = DashboardCensusStatuses.Sum(t => t.CensusData?.Sum(c => c.Capacity) ?? 0);
                // Multiplies by 100 before the integer division so the percentage keeps
                // whole-number precision; the result truncates, e.g. census 1 of capacity 3 gives
                // 100 / 3 = 33, and zero total capacity gives 0 instead of a divide-by-zero.
                AvailableBedRatio = totalCapacity > 0 ? DashboardCensusStatuses.Sum(t => t.CensusData?.Sum(c => c.Census) ?? 0) * 100 / totalCapacity : 0;
                // Sums each entry's own computed value, so this total follows StateBedTypeData's
                // logic rather than the CensusData capacity and census used for the ratio.
                AvailableBedsSum = DashboardCensusStatuses.Sum(t => t.ComputedAvailableBedsSum);
            }
        }
    }
}
