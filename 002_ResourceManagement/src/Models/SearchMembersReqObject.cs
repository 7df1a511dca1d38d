/*
 * Member search by first name. The request holds a single FirstName field, and the reply returns
 * matches as a list of SearchMembersDatum together with the usual acknowledge, message and record
 * count fields.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class MembersData
    {
        public string FirstName { get; set; }
    }

    public class MembersRequestObject
    {
        public string ClientTag { get; set; }
        public MembersData Data { get; set; }
    }

    public class SearchMembersResObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        public List<SearchMembersDatum> Data { get; set; }
        public int TotalRecords { get; set; }
    }
}
