// Stand-in for the host's start of the app, as Android launches it: it points the app at the portal
// API named by RM_SERVICE_URL, creates MainActivity on the main thread and runs the main thread
// until the process is asked to stop (Ctrl+C or SIGTERM).
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using ResourceManagement.Droid;

var url = Environment.GetEnvironmentVariable("RM_SERVICE_URL");
ResourceManagement.Constants.ServiceBaseUrl = string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080/m-PortalApi/api/" : url;

Looper.PrepareMainLooper();
var looper = Looper.MainLooper;
void Stop(PosixSignalContext context)
{
	context.Cancel = true;
	looper.Quit();
}
using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);

new Thread(() => new Instrumentation().StartActivitySync(new Intent(Application.Context, typeof(MainActivity)))) { IsBackground = true }.Start();
Looper.Loop();
