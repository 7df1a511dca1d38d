using System.Collections.Generic;

namespace ResourceManagement.Models
{ 
    /// <summary>
    /// Reply envelope for the delivery methods call; Data holds the rows and TotalRecords their
    /// count as the server reports it.
    /// </summary>
    public class GetDeliveryMethodsRespObject
    {
        public string AcknowledgeType { get; set; }
        public object Message { get; set; }
        public object MessageType { get; set; }
        public object ResponseId { get; set; }
        public object SessionToken { get; set; }
        public List<GetDeliveryMethodsRespObjectData> Data { get; set; }
        public int TotalRecords { get; set; }
    }
}

namespace ResourceManagement.Models
{
    /// <summary>
    /// One delivery method row, in the shape of a notification's delivery methods.
    /// </summary>
    public class GetDeliveryMethodsRespObjectData : NotificationDeliveryMethod
    {
    }
}
