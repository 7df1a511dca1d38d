using System.Collections.Generic;

namespace ResourceManagement.Models
{
	/// <summary>
	/// One census row as saved: hospitals send capacity and census, other facilities their
	/// in-facility, out-of-facility and hosting figures. Version is the row's stored version.
	/// </summary>
	public class BedPollCensusData
	{
		public string Id { get; set; }
		public int FacilityId { get; set; }
		public string FacilityName { get; set; }
		public int BedTypeId { get; set; }
		public string BedTypeName { get; set; }
		public int BedTypeDisplayOrder { get; set; }
		public int BedTypeStateId { get; set; }
		public string StateBedTypeName { get; set; }
		public int StateBedTypeDisplayOrder { get; set; }
		public int Capacity { get; set; }
		public int Census { get; set; }
		public int AvailableBeds { get; set; }
		public int Available24 { get; set; }
		public int Available72 { get; set; }
		public int AvailableCapacity { get; set; }
		public int AvailableCensus { get; set; }
		public int LicenseBeds { get; set; }
		public int WillingToHost { get; set; }
		public int StaffCount { get; set; }
		public int FacilityMetadataId { get; set; }
		public int FacilityMetadataVersion { get; set; }
		public int AvailableInFacility { get; set; }
		public int AvailableOutOfFacility { get; set; }
		public int AvailableHostingCensus { get; set; }
		public int InFacility { get; set; }
		public int OutOfFacility { get; set; }
		public int HostingCensus { get; set; }
		public int CreatedBy { get; set; }
		public string CreatedOn { get; set; }
		public int UpdatedBy { get; set; }
		public string UpdatedOn { get; set; }
		public string UpdatedByUserName { get; set; }
		public string UpdatedOnValue { get; set; }
		public int Version { get; set; }
		public bool Deleted { get; set; }
	}

	public class BedPollNonHospitalsUpdateCensusData : BedPollCensusData
	{
	}

	/// <summary>
	/// A facility's census as saved, with its facility figures and comment.
	/// </summary>
	public class BedPollData
	{
		public int FacilityId { get; set; }
		public int FacilityTypeId { get; set; }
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
		public List<BedPollCensusData> CensusData { get; set; }
	}

	/// <summary>
	/// A non-hospital facility's census as saved; the Current values are the staff count and
	/// willing-to-host as loaded, the others as edited.
	/// </summary>
	public class BedPollNonHospitalsUpdateData : BedPollData
	{
		public int CurrentStaffCount { get; set; }
		public int CurrentWillingToHost { get; set; }
		public new List<BedPollNonHospitalsUpdateCensusData> CensusData { get; set; }
	}

	public class BedPollReqObject
	{
		public string ClientTag { get; set; }
		public string RequestId { get; set; }
		public List<object> SessionToken { get; set; }
		public BedPollData Data { get; set; }
	}

	public class BedPollReqObjectNew
	{
		public string ClientTag { get; set; }
		public string RequestId { get; set; }
		public List<object> SessionToken { get; set; }
		public List<BedPollData> Data { get; set; }
	}

	public class BedPollNonHospitalsUpdateReqObj
	{
		public string ClientTag { get; set; }
		public string RequestId { get; set; }
		public string InfSystem { get; set; }
		public string AccessToken { get; set; }
		public List<object> SessionToken { get; set; }
		public BedPollNonHospitalsUpdateData Data { get; set; }
	}

	/// <summary>
	/// Reply to a census save; a refused save has AcknowledgeType "Failure" and says why in Message.
	/// </summary>
	public class BedPollResponseObject
	{
		public string AcknowledgeType { get; set; }
		public string Message { get; set; }
		public object MessageType { get; set; }
		public object ResponseId { get; set; }
		public object SessionToken { get; set; }
		public object Data { get; set; }
		public int TotalRecords { get; set; }
	}

	public class BedPollResponseObjectNew : BedPollResponseObject
	{
	}

	public class BedPollNonHospitalUpdateRespObj : BedPollResponseObject
	{
	}
}
