/*
 * Request and reply shapes for fetching facility types. The request carries a client tag, a
 * request id and an empty data object, and the reply returns the types as Key/Value pairs.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class GetFacilityTypeModels
    {

    }
    /// <summary>
    /// Has no members, so the request carries no filter values.
    /// </summary>
    public class FacilityTypeRequestObjectData
    {

    }

    public class FacilityTypeRequestObject
    {
        
        public string ClientTag { get; set; }
        public string RequestId { get; set; }
        public FacilityTypeRequestObjectData Data { get; set; }
    }

    public class FacilityTypeResponseObjectData
    {
        public int Key { get; set; }
        public string Value { get; set; }
    }
    public class FacilityTypeResponseObject
    {
       
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public string ResponseId { get; set; }
        public object SessionToken { get; set; }
        public List<FacilityTypeResponseObjectData> Data { get; set; }
        public int TotalRecords { get; set; }
    }


   
}
