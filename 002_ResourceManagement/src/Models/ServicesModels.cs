/*
 * Request and response shapes for a group search: the request sends a group name, and the response
 * returns Datum entries, the same type the group search page lists.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class RequestObject
    {
        public string ClientTag { get; set; }
        /// <summary>
        /// Property and class are both named Data; this one holds only the search text.
        /// </summary>
        public Data Data { get; set; }
    }

    public class Data
    {
        public string GroupName { get; set; }
    }

    public class ResponseObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        /// <summary>
        /// List of matching groups; TotalRecords travels alongside it.
        /// </summary>
        public List<Datum> Data { get; set; }
        public int TotalRecords { get; set; }
    }
}
