/*
 * Plain data shapes for the resource-management screens: a bindable row for an accordion
 * dashboard, a per-service status entry, a flat census record, and a three-level facility
 * hierarchy. The hierarchy nests a facility record holding state bed type groups, and each group
 * holds per-bed-type census entries, all wrapped in an envelope with a Data list and a
 * TotalRecords count. Apart from two notifying properties on the dashboard row, every member is an
 * auto-property with no validation or defaults, so lists and strings stay null until assigned.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ResourceManagement.Models
{
	/// <summary>
	/// Row model for an expandable dashboard list; deriving from BindableObject lets it raise
	/// property-change notifications to Xamarin.Forms bindings. Only EditImage and IsSelected
	/// notify, so changing any other property after the row is bound does not refresh the view.
	/// </summary>
	public class AccordionDashboardDataSource : BindableObject
	{
		/// <summary>
		/// Backing field for IsSelected; it defaults to false, so a new row starts unselected.
		/// </summary>
		bool _isSelected;

		/// <summary>
		/// Backing field for EditImage; null until set.
		/// </summary>
		string _editimage;
		public int PrimaryTextId { get; set; }


		public string PrimaryText { get; set; }

		public string SecondaryText { get; set; }

		public bool CanEdit { get; set; }

		public bool IsExpandable { get; set; }

		/// <summary>
		/// The First and Second service name, status and color properties give two fixed slots
		/// alongside the open-ended ServiceAndStatuses collection; nothing here keeps the two in
		/// sync.
		/// </summary>
		public string FirstServiceName { get; set; }

		public string FirstServiceStatus { get; set; }

		public string SecondServiceName { get; set; }

		public string SecondServiceStatus { get; set; }

		public string FirstServiceStatuscolor { get; set; }

		public string SecondServiceStatuscolor { get; set; }

		public string EditImage
		{
			get
			{
				return _editimage;
			}
			set
			{
				_editimage = value;
				// The string must match the property name exactly; renaming the property without
				// changing this string silently stops bound views from updating.
				OnPropertyChanged("EditImage");
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				// Raised on every set, even when the value is unchanged, so bound views refresh
				// each time.
				OnPropertyChanged("IsSelected");
			}
		}

		public string Comments { get; set; }

		/// <summary>
		/// The ObservableCollection notifies bindings when items are added or removed, but
		/// assigning a new collection to this auto-property raises no notification.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<ServiceAndStatus> ServiceAndStatuses { get; set; }
	}

	/// <summary>
	/// Per-service status entry; ServiceId is a string, and the status color and value are kept as
	/// text with no format enforced here.
	/// </summary>
	public class ServiceAndStatus
	{
		public string ServiceName { get; set; }

		public string CurrentStatus { get; set; }

		public string ServiceId { get; set; }

		public string CurrentStatusColor { get; set; }

		public string CurrentStatusValue { get; set; }
	}

	#region CensusData Models
	/// <summary>
	/// Flat record that puts facility-level, state bed type-level and bed type-level census fields
	/// on one object while also carrying the nested StateBedTypeData and Censusdata lists; which
	/// level's fields are filled is left to the code that builds it.
	/// </summary>
	public class TempCensusDataList
	{
		public int AvailableInFacility { get; set; }
		public int AvailableOutOfFacility { get; set; }
		public int AvailableHostingCensus { get; set; }
		public int FacilityId { get; set; }
		public string FacilityName { get; set; }
		public int FacilityTypeId { get; set; }
		public string LastUpdatedValue { get; set; }
		public List<StateBedTypeData> StateBedTypeData { get; set; }
		public int LicenseBeds { get; set; }
		public int WillingToHost { get; set; }
		public int StaffCount { get; set; }
		public int FacilityMetadataId { get; set; }
		public int FacilityMetadataVersion { get; set; }
		public string FacilityCommentId { get; set; }
		public string FacilityComment { get; set; }
		public int FacilityCommentVersion { get; set; }
		public bool IsNewRow { get; set; }
		public int AvailableBedsSum { get; set; }
		public string StateBedTypeName { get; set; }
		public int BedTypeStateId { get; set; }
		public int StateBedTypeDisplayOrder { get; set; }
		public List<CensusData> Censusdata { get; set; }
		public string BedTypeName { get; set; }
		public int BedTypeId { get; set; }
		public int Capacity { get; set; }
		public int Census { get; set; }
		public int Available24 { get; set; }
		public int Available72 { get; set; }
		/// <summary>
		/// Typed as object, so any value can be stored here and readers must check its runtime type
		/// before using it.
		/// </summary>
		public object ClientId { get; set; }
		public int AvailableCapacity { get; set; }
		public int AvailableCensus { get; set; }
		public int AvailableBeds { get; set; }
		public int BedTypeDisplayOrder { get; set; }
		public int CreatedBy { get; set; }
		public string CreatedOn { get; set; }
		public int UpdatedBy { get; set; }
		public string UpdatedOn { get; set; }
		public int Version { get; set; }
		public bool Deleted { get; set; }
		public object UpdatedByUserName { get; set; }
		public string UpdatedOnValue { get; set; }
		public string CreatedOnValue { get; set; }
		public string Id { get; set; }
		public string RegionName { get; set; }
	}
    #endregion

	internal class BedPollFacilityTypeModels
	{
	}

    #region RM Changes
    /// <summary>
    /// Leaf level: one bed type's available counts in facility, out of facility and for hosting
    /// census, plus audit fields; CreatedOn and UpdatedOn and their Value counterparts are all
    /// strings, with no link between them enforced here.
    /// </summary>
    public class CensusDataForFacility
    {
        public string BedTypeName { get; set; }
        public int BedTypeId { get; set; }
        public object ClientId { get; set; }
        public int AvailableInFacility { get; set; }
        public int AvailableOutOfFacility { get; set; }
        public int AvailableHostingCensus { get; set; }
        public string Id { get; set; }
        public int CreatedBy { get; set; }
        public int BedTypeDisplayOrder { get; set; }
        public string CreatedOn { get; set; }
        public int UpdatedBy { get; set; }
        public string UpdatedOn { get; set; }
        public int Version { get; set; }
        public bool Deleted { get; set; }
        public object UpdatedByUserName { get; set; }
        public string UpdatedOnValue { get; set; }
        public string CreatedOnValue { get; set; }
    }

    /// <summary>
    /// Middle level: groups per-bed-type census entries under one state bed type, carrying
    /// StateBedTypeDisplayOrder for the group while each entry has its own BedTypeDisplayOrder.
    /// </summary>
    public class StateBedTypeDataForFacility
    {
        public string StateBedTypeName { get; set; }
        public int BedTypeStateId { get; set; }
        public int StateBedTypeDisplayOrder { get; set; }
        public List<CensusDataForFacility> CensusData { get; set; }
    }

    /// <summary>
    /// Facility level: LastUpdatedOn is a nullable DateTime, while the flat census records carry
    /// their timestamps as strings, so copying between them needs a conversion and a null check.
    /// </summary>
    public class RespObjectForFacilityData
    {
        public int FacilityId { get; set; }
        public int FacilityTypeId { get; set; }
        public string FacilityName { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public List<StateBedTypeDataForFacility> StateBedTypeData { get; set; }
        public int LicenseBeds { get; set; }
        public int WillingToHost { get; set; }
        public int StaffCount { get; set; }
        public int FacilityMetadataId { get; set; }
        public int FacilityMetadataVersion { get; set; }
        public string FacilityCommentId { get; set; }
        public string FacilityComment { get; set; }
        public int FacilityCommentVersion { get; set; }
        public bool IsNewRow { get; set; }
        public bool CanEdit { get; set; }
    }

    /// <summary>
    /// Envelope around a list of facility records; TotalRecords is a separate property and is not
    /// derived from Data.Count, so the two can differ.
    /// </summary>
    public class RespObjectForFacility
    {
        public string AcknowledgeType { get; set; }
        /// <summary>
        /// Message, MessageType and SessionToken are typed as object, so callers must cast or
        /// inspect them before use.
        /// </summary>
        public object Message { get; set; }
        public object MessageType { get; set; }
        public string ResponseId { get; set; }
        public object SessionToken { get; set; }
        public List<RespObjectForFacilityData> Data { get; set; }
        public int TotalRecords { get; set; }
    }
    #endregion
}
