/*
 * Three types with no members, so an instance carries only its type.
 */
namespace ResourceManagement.Models
{
    public class NonHospitalCensusSaved
    {

    }

    public class NonHospitalCensusClosed
    {

    }

    public class HospitalCensusSaved
    {

    }
}
