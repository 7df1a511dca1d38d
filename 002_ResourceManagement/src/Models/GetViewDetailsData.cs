/*
 * Payload that names the view whose details are requested, by its string id.
 */
namespace ResourceManagement.Models
{
    public class GetViewDetailsData
    {
        public string ViewId { get; set; }
    }
}
