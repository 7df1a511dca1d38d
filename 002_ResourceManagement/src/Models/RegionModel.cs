/*
 * Request and reply shapes for regions. RegionReqObject wraps a dictionary of named input
 * parameters, and RegionRequestObject wraps a sub-form id. Of the two replies, RegionResponsObject
 * lists Key/Value pairs, and RegionResponseObject lists views, each with a sort order, an id and a
 * name.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class RegionModel
    {
        
    }
    public class RegionReqObject
    {
        public string ClientTag { get; set; }
        public RegionRequestData Data { get; set; }
    }
    public class RegionRequestData
    {
        /// <summary>
        /// Values are typed object, so a parameter can hold any type. Keys are strings under the
        /// dictionary's default comparer, which is ordinal and case-sensitive, so two keys that
        /// differ only in case are different entries.
        /// </summary>
        public Dictionary<string, object> InputParams { get; set; }
    }
    public class RegionResponsObjectDatum
    {
        public int Key { get; set; }
        public string Value { get; set; }
    }

    public class RegionResponsObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        public List<RegionResponsObjectDatum> Data { get; set; }
        public int TotalRecords { get; set; }
    }
    public class RegionResponseObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        /// <summary>
        /// ResponseId is a string here, while RegionResponsObject types it as object.
        /// </summary>
        public string ResponseId { get; set; }
        public object SessionToken { get; set; }
        public List<Regionobject> Data { get; set; }
        public int TotalRecords { get; set; }
    }
    public class Regionobject
    {
        public int SortOrder { get; set; }
        public string ViewId { get; set; }
        public string ViewName { get; set; }
    }

    public class RegionRequestObject
    {
        public string ClientTag { get; set; }
        public RegionData data { get; set; }
    }
    public class RegionData
    {
        public string SubFormId { get; set; }
    }

}
