// Stand-in for HockeyApp's Android SDK, for running the app here: crash and metrics registrations
// do nothing.
namespace HockeyApp.Android
{
	public static class CrashManager
	{
		public static void Register(global::Android.Content.Context context) { }
	}
}

namespace HockeyApp.Android.Metrics
{
	public static class MetricsManager
	{
		public static void Register(global::Android.App.Application application, string appId) { }
	}
}
