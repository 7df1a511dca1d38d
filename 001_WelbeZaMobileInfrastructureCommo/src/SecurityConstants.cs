/*
 * Holds OAuth sign-in settings as read-only static properties, each returning a fixed literal, so
 * every caller gets the same values.
 */
namespace WelbeZa.Mobile.Infrastructure.Common
{
    public static class SecurityConstants
    {
        /// <summary>
        /// Points at an OAuth 2.0 authorization endpoint, not a token endpoint.
        /// </summary>
        public static string Authority 
        {
            get
            { 
                return "https://sts.example/adfs/oauth2/authorize";
            }
        }

        public static string ResourceUrl
        {
            get
            {
                return "https://beta.example/TestOAuthService";
            }
        }

        public static string ClientId
        {
            get
            {
                return "00000000-0000-0000-0000-000000000000";
            }
        }

        public static string ReturlUrl
        { 
            get
            {
                return "http://localhost:1385/HtmlPage1.html2";
            }
        }

        /// <summary>
        /// Unlike the other properties, this returns a name=value pair whose value is a URL.
        /// </summary>
        public static string RedirectString 
        {
            get
            { 
                return "RedirectToIdentityProvider=https://beta.example/Sso/"; 
            }
        }
    }
}
