using System;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using WelbeZa.Mobile.Infrastructure.Common;

namespace WelbeZa.Mobile.Infrastructure.SecurityAdal
{
    /// <summary>
    /// Signs the user in against the login service named by SecurityConstants and returns the
    /// access token; a cached token is reused until LogOut.
    /// </summary>
    public static class ADALAuthentication
    {
        public static async Task<string> Authenticate(IPlatformParameters platformParameters)
        {
            var authContext = new AuthenticationContext(SecurityConstants.Authority);
            var result = await authContext.AcquireTokenAsync(SecurityConstants.ResourceUrl, SecurityConstants.ClientId,
                new Uri(SecurityConstants.ReturlUrl), platformParameters, UserIdentifier.AnyUser, SecurityConstants.RedirectString);
            return result.AccessToken;
        }

        public static void LogOut()
        {
            new AuthenticationContext(SecurityConstants.Authority).TokenCache.Clear();
        }
    }
}
