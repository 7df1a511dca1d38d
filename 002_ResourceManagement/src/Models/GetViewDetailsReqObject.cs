/*
 * Request for view details, pairing a client tag with the view id.
 */
namespace ResourceManagement.Models
{
    public class GetViewDetailsReqObject
    {
        public string ClientTag { get; set; }
        public GetViewDetailsData Data { get; set; }
    }
}
