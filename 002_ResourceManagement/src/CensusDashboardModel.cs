/*
 * Declares plain data shapes for census requests and replies, all in the global namespace since no
 * namespace wraps them. A CensusRequestObject carries a ClientTag, a RequestId and a
 * RequestObjectData filter. A CensusResponseObject returns a list of ResponseObjectDatum rows with
 * a TotalRecords count. CensusDataList repeats the row fields with text date values and adds
 * per-bed-type totals and counts.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Has no members, and its constructor does nothing.
/// </summary>
public class ListModel
{
    public ListModel()
    {

    }
}
/// <summary>
/// The filter ids are held as text here, while the reply rows carry the matching ids as int.
/// </summary>
public class RequestObjectData
{
    public string RegionId { get; set; }
    public string FacilityTypeId { get; set; }
    public string FacilityId { get; set; }
    public string ResourceTypeId { get; set; }
}

public class CensusRequestObject
{
    public string ClientTag { get; set; }
    public string RequestId { get; set; }
    public RequestObjectData Data { get; set; }
}

public class ResponseObjectDatum
{
    public int FacilityId { get; set; }
    public string FacilityName { get; set; }
    public int FacilityTypeId { get; set; }
    /// <summary>
    /// Nullable, so a row with no update time holds null rather than DateTime.MinValue.
    /// </summary>
    public DateTime? LastUpdatedOn { get; set; }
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
    public string RegionName { get; set; }
    public bool CanEdit { get; set; }
} 

public class CensusResponseObject
{
    public string AcknowledgeType { get; set; }
    /// <summary>
    /// Typed as object, so these fields hold a value of any type and callers must check the type
    /// before use.
    /// </summary>
    public object Message { get; set; }
    public object MessageType { get; set; }
    public string ResponseId { get; set; }
    public object SessionToken { get; set; }
    public List<ResponseObjectDatum> Data { get; set; }
    /// <summary>
    /// A separate field from Data, so its value can differ from the number of rows in the list.
    /// </summary>
    public int TotalRecords { get; set; }
}

/// <summary>
/// Unlike ResponseObjectDatum, its dates are strings (LastUpdatedValue, CreatedOn, UpdatedOn and
/// their Value forms). Its bed type and bed state ids sit on one row beside the capacity, census
/// and availability counts.
/// </summary>
public class CensusDataList
{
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
    public int AvailableBedRatio { get; set; }
    public int TotalCapacity { get; set; }
    public int TotalCensus { get; set; }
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
