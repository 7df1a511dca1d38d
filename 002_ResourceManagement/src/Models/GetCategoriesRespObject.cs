/*
 * Reply to a category request, holding a list of id and name pairs plus the common acknowledge,
 * message, response id, session token and record count fields.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    public class GetCategoriesRespObjectData
    {
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
    }

    public class GetCategoriesRespObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        public List<GetCategoriesRespObjectData> Data { get; set; }
        public int TotalRecords { get; set; }
    }
}
