using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json.Linq;
using PortalApi;
using ResourceManagement;
using ResourceManagement.Droid;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ResourceManagement.Tests
{
	/// <summary>
	/// Runs the app as the host does: the portal API stand-in on a free loopback port, MainActivity
	/// launched on the Android stand-in's main thread, and what the app prints kept for asserting.
	/// </summary>
	public sealed class AppHost : IAsyncDisposable
	{
		static readonly Lazy<Handler> main = new Lazy<Handler>(() =>
		{
			using (var ready = new ManualResetEventSlim())
			{
				new Thread(() => { Looper.PrepareMainLooper(); ready.Set(); Looper.Loop(); }) { IsBackground = true }.Start();
				ready.Wait();
			}
			Console.SetOut(Output);
			return new Handler(Looper.MainLooper);
		});
		static readonly Transcript Output = new Transcript();

		public PortalServer Server { get; private set; }

		/// <summary>Starts the server (seed lets a test change its data first), then launches the app signed in as user.</summary>
		public static async Task<AppHost> StartAsync(string user, Action<JObject> seed = null)
		{
			var handler = main.Value;
			var host = new AppHost { Server = await PortalServer.StartAsync("http://127.0.0.1:0") };
			seed?.Invoke(host.Server.Data);
			Output.Clear();
			await host.OnMain(() =>
			{
				// What an earlier run left in the process: the app's session, its subscriptions, the sign-in.
				App.Token = null;
				App.UserIdentityData = null;
				App.MenuItems = null;
				App.IsSubscribedToAuthenticationChanged = false;
				typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
				TokenCache.DefaultShared.Clear();
				Android.Webkit.CookieManager.Instance.RemoveAllCookies(null);
				ResourceManagement.Constants.ServiceBaseUrl = host.Server.BaseUrl;
				return true;
			});
			Environment.SetEnvironmentVariable("RM_SIGNIN_USER", user);
			await Task.Run(() => new Android.App.Instrumentation().StartActivitySync(new Intent(Android.App.Application.Context, typeof(MainActivity))));
			return host;
		}

		public string Printed => Output.ToString();

		public Task<T> OnMain<T>(Func<T> func)
		{
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			main.Value.Post(() =>
			{
				try { done.SetResult(func()); }
				catch (Exception ex) { done.SetException(ex); }
			});
			return done.Task;
		}

		public Task OnMain(Action action) => OnMain(() => { action(); return true; });

		/// <summary>Polls the probe on the main thread until it gives a value (not null or false), for up to 20 s.</summary>
		public async Task<T> WaitFor<T>(Func<T> probe, string what)
		{
			for (var tries = 0; tries < 400; tries++)
			{
				var value = await OnMain(probe);
				if (value != null && !(value is bool b && !b))
					return value;
				await Task.Delay(50);
			}
			throw new TimeoutException("Waited in vain for " + what + ". Printed:\n" + Printed);
		}

		/// <summary>Points the app at a port where nothing listens, as when the server cannot be reached, or back at the server.</summary>
		public Task Unreachable(bool unreachable) =>
			OnMain(() => ResourceManagement.Constants.ServiceBaseUrl = unreachable ? "http://127.0.0.1:1/m-PortalApi/api/" : Server.BaseUrl);

		public Task WaitForLine(string line) => WaitFor(() => Printed.Contains(line), "\"" + line + "\"");

		/// <summary>The page a person sees: the top of the navigation stack of the main page or of its Detail.</summary>
		public static Page Visible
		{
			get
			{
				Page page = Xamarin.Forms.Application.Current?.MainPage;
				if (page is MasterDetailPage masterDetail)
					page = masterDetail.Detail;
				return page is NavigationPage navigation ? navigation.CurrentPage : page;
			}
		}

		public Task<T> WaitForPage<T>() where T : Page => WaitFor(() => Visible as T, typeof(T).Name);

		/// <summary>The element and everything it shows: logical children, and the rows of its lists.</summary>
		public static IEnumerable<Element> Descendants(Element root)
		{
			yield return root;
			var children = root is ListView list ? ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<Element>() : ((IElementController)root).LogicalChildren;
			foreach (var child in children.ToList())
				foreach (var element in Descendants(child))
					yield return element;
		}

		public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
			Descendants(root).OfType<T>().FirstOrDefault(e => match == null || match(e));

		/// <summary>A person's tap on the view: its tap gestures fire.</summary>
		public static void Tap(View view)
		{
			foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
				tap.SendTapped(view);
		}

		public static void Click(Button button) => button.SendClicked();

		public async ValueTask DisposeAsync()
		{
			await OnMain(() => Xamarin.Forms.Application.Current = null);
			await Server.DisposeAsync();
		}

		sealed class Transcript : TextWriter
		{
			readonly StringBuilder text = new StringBuilder();

			public override Encoding Encoding => Encoding.UTF8;

			public override void Write(char value)
			{
				lock (text)
					text.Append(value);
			}

			public override void Write(string value)
			{
				lock (text)
					text.Append(value);
			}

			public void Clear()
			{
				lock (text)
					text.Clear();
			}

			public override string ToString()
			{
				lock (text)
					return text.ToString();
			}
		}
	}
}
