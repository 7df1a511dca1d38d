// Stand-in for ADAL's Android build (Microsoft.IdentityModel.Clients.ActiveDirectory) and for the
// sign-in service behind it, for running the app here. AcquireTokenAsync returns a cached token
// when it holds one; otherwise it starts the sign-in activity for result through the platform
// parameters' activity, as ADAL does, and the token comes back through
// AuthenticationAgentContinuationHelper once the activity's result reaches OnActivityResult.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
	public interface IPlatformParameters { }

	public class PlatformParameters : IPlatformParameters
	{
		public PlatformParameters(Activity callerActivity) { CallerActivity = callerActivity; }

		public Activity CallerActivity { get; }
	}

	public sealed class UserIdentifier
	{
		public static UserIdentifier AnyUser { get; } = new UserIdentifier();
	}

	public class AuthenticationResult
	{
		internal AuthenticationResult(string accessToken) { AccessToken = accessToken; }

		public string AccessToken { get; }
	}

	public class AdalException : Exception
	{
		public AdalException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }

		public string ErrorCode { get; }
	}

	/// <summary>Tokens already issued, by authority, resource and client.</summary>
	public class TokenCache
	{
		readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

		public static TokenCache DefaultShared { get; } = new TokenCache();

		public int Count { get { lock (tokens) return tokens.Count; } }

		public void Clear()
		{
			lock (tokens)
				tokens.Clear();
		}

		internal string Find(string key)
		{
			lock (tokens)
				return tokens.TryGetValue(key, out var token) ? token : null;
		}

		internal void Store(string key, string token)
		{
			lock (tokens)
				tokens[key] = token;
		}
	}

	public class AuthenticationContext
	{
		public AuthenticationContext(string authority) : this(authority, TokenCache.DefaultShared) { }

		public AuthenticationContext(string authority, TokenCache tokenCache)
		{
			Authority = authority;
			TokenCache = tokenCache;
		}

		public string Authority { get; }

		public TokenCache TokenCache { get; }

		public async Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, IPlatformParameters parameters, UserIdentifier userId, string extraQueryParameters)
		{
			var key = Authority + "|" + resource + "|" + clientId;
			var cached = TokenCache?.Find(key);
			if (cached != null)
				return new AuthenticationResult(cached);
			var activity = (parameters as PlatformParameters)?.CallerActivity
				?? throw new ArgumentException("The platform parameters must name the calling activity.", nameof(parameters));
			var token = await AuthenticationAgentContinuationHelper.SignInAsync(activity, new Intent(activity, typeof(SignInActivity))
				.PutExtra(SignInActivity.AuthorityExtra, Authority)
				.PutExtra(SignInActivity.ResourceExtra, resource)
				.PutExtra(SignInActivity.ClientIdExtra, clientId)
				.PutExtra(SignInActivity.RedirectUriExtra, redirectUri?.ToString()));
			TokenCache?.Store(key, token);
			return new AuthenticationResult(token);
		}
	}

	public static class AuthenticationAgentContinuationHelper
	{
		internal const int RequestCode = 1001;
		static TaskCompletionSource<string> pending;

		internal static Task<string> SignInAsync(Activity caller, Intent intent)
		{
			var signIn = new TaskCompletionSource<string>();
			pending?.TrySetException(new AdalException("authentication_canceled", "A newer sign-in replaced this one."));
			pending = signIn;
			caller.StartActivityForResult(intent, RequestCode);
			return signIn.Task;
		}

		/// <summary>Completes the pending sign-in with the result the sign-in activity returned.</summary>
		public static void SetAuthenticationAgentContinuationEventArgs(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode != RequestCode || pending == null)
				return;
			var signIn = pending;
			pending = null;
			var token = data?.GetStringExtra(SignInActivity.AccessTokenExtra);
			if (resultCode == Result.Ok && !string.IsNullOrEmpty(token))
				signIn.TrySetResult(token);
			else
				signIn.TrySetException(new AdalException("authentication_canceled", "User canceled authentication."));
		}
	}

	/// <summary>
	/// The sign-in service's page: it signs in the user named by the setting RM_SIGNIN_USER,
	/// leaving a session cookie and returning the access token (the user's name), or cancels when
	/// the setting is empty.
	/// </summary>
	public class SignInActivity : Activity
	{
		internal const string AuthorityExtra = "authority", ResourceExtra = "resource", ClientIdExtra = "client_id", RedirectUriExtra = "redirect_uri", AccessTokenExtra = "access_token";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var user = Environment.GetEnvironmentVariable("RM_SIGNIN_USER");
			if (string.IsNullOrEmpty(user))
			{
				Console.WriteLine("[sign-in] cancelled");
				SetResult(Result.Canceled);
			}
			else
			{
				Console.WriteLine("[sign-in] " + user);
				Android.Webkit.CookieManager.Instance.SetCookie(Intent.GetStringExtra(AuthorityExtra), "session=" + user);
				SetResult(Result.Ok, new Intent().PutExtra(AccessTokenExtra, user));
			}
			Finish();
		}
	}
}
