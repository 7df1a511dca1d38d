/*
 * Declares an empty model type that carries no data of its own.
 */
namespace ResourceManagement.Models
{
    public class GetViewDetailsModel
    {

    }
}
