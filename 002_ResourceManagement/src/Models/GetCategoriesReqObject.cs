/*
 * Request for categories, where Data is a plain string, not an object.
 */
namespace ResourceManagement.Models
{
    public class GetCategoriesReqObject
    {
        public string ClientTag { get; set; }
        public string Data { get; set; }
    }
}
