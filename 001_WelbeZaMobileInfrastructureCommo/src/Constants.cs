/*
 * Exposes one fixed string through a read-only static property.
 */
namespace WelbeZa.Mobile.Infrastructure.Common
{
    public static class Constants
    {
        public static string SomeConstant { get { return "Some value"; } }
    }
}
