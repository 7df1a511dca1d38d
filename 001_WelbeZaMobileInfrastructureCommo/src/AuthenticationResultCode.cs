/*
 * Lists the possible authentication outcomes, each with a fixed numeric value.
 */
namespace WelbeZa.Mobile.Infrastructure.Common
{
    public enum AuthenticationResultCode
    {
        Succesfull = 0,
        Canceled = 1,
        Denied = 2,
        Unknown = 3,
        None = 4
    }
}
