/*
 * Shapes for the signed-in user's identity. The response holds the user's name and contact fields,
 * permission values, and three lists: applications, each with its roles; facilities; and regions.
 */
using System.Collections.Generic;

namespace ResourceManagement.Models
{
    /// <summary>
    /// Empty internal class with no members.
    /// </summary>
    class UserIdentityModel
    {
    }
    /// <summary>
    /// Has no properties.
    /// </summary>
    public class UserIdentityRequest
    {
    }

    public class UserIdentityResponse
    {
        public int UserId { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// Typed object while the other name parts are strings.
        /// </summary>
        public object MiddleName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string EmailId { get; set; }
        public string PhoneNumber { get; set; }
        public bool FetchFull { get; set; }
        public int RightPermission { get; set; }
        public int DataView { get; set; }
        public bool IsUserAuthenticated { get; set; }
        /// <summary>
        /// Each application carries its own list of roles.
        /// </summary>
        public List<UserApplication> Applications { get; set; }
        public List<UserFacility> UserFacilities { get; set; }
        public List<UserRegion> UserRegions { get; set; }
    }

    public class UserApplication
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Role> Roles { get; set; }
    }

    public class Role
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class UserFacility
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class UserRegion
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
