/*
 * Holds a single flat census record for non-hospital facilities that mixes facility, state bed
 * type and bed type fields with an edit flag. It reuses StateBedTypeDataForFacility and
 * CensusDataForFacility from the same namespace, so changes to those types also change the nested
 * lists here.
 */
using System;
using System.Collections.Generic;

namespace ResourceManagement.Models
{
	/// <summary>
	/// LastUpdatedOn is a string here but a nullable DateTime in RespObjectForFacilityData, so
	/// filling one from the other needs a conversion. Unlike TempCensusDataList, this record has no
	/// Capacity, Census, Available24 or Available72 fields.
	/// </summary>
	public class CensusDataListForNonHospital
	{
		public int FacilityId { get; set; }
		public int FacilityTypeId { get; set; }
		public string FacilityName { get; set; }
		public string LastUpdatedOn { get; set; }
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
		public string StateBedTypeName { get; set; }
		public int BedTypeStateId { get; set; }
		public int StateBedTypeDisplayOrder { get; set; }
		public int BedTypeDisplayOrder { get; set; }
		public List<CensusDataForFacility> CensusData { get; set; }
		public string BedTypeName { get; set; }
		public int BedTypeId { get; set; }
		/// <summary>
		/// ClientId and UpdatedByUserName are typed as object, so readers must check their runtime
		/// type before using them.
		/// </summary>
		public object ClientId { get; set; }
		public int AvailableInFacility { get; set; }
		public int AvailableOutOfFacility { get; set; }
		public int AvailableHostingCensus { get; set; }
		public string Id { get; set; }
		public int CreatedBy { get; set; }
		public string CreatedOn { get; set; }
		public int UpdatedBy { get; set; }
		public string UpdatedOn { get; set; }
		public int Version { get; set; }
		public bool Deleted { get; set; }
		public object UpdatedByUserName { get; set; }
		public string UpdatedOnValue { get; set; }
		public string CreatedOnValue { get; set; }
		/// <summary>
		/// A plain auto-property, so it stays false unless the code that builds the record sets it.
		/// </summary>
		public bool CanEdit { get; set; }
	}

	internal class BedPollNonHospitalsModels
	{
	}
}
