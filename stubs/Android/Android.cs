// Stand-in for the parts of Android (Mono.Android) that the app calls, for running it here without
// a device: activities started for a result, a main thread with its looper, text controls that keep
// their state, and the WebView cookie store.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.Runtime
{
	/// <summary>Keeps a member from being linked away; nothing to do here.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute { }
}

namespace Android.OS
{
	public class Bundle { }

	public enum BuildVersionCodes { Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, O = 26, P = 28, Q = 29 }

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
		}
	}

	/// <summary>
	/// The main thread's message loop: work posted to it runs in order on the thread that called
	/// <see cref="Loop"/>, which also gets a SynchronizationContext posting to it.
	/// </summary>
	public sealed class Looper
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		Thread thread;

		public static Looper MainLooper { get; private set; }

		public Thread Thread => thread;

		public bool IsCurrentThread => Thread.CurrentThread == thread;

		public static void PrepareMainLooper()
		{
			if (MainLooper != null)
				throw new InvalidOperationException("The main Looper has already been prepared.");
			MainLooper = new Looper { thread = Thread.CurrentThread };
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
		}

		/// <summary>Runs the main thread's messages until <see cref="Quit"/>.</summary>
		public static void Loop()
		{
			var looper = MainLooper;
			foreach (var action in looper.queue.GetConsumingEnumerable())
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					// On a device this would end the app; here it is printed and the loop goes on.
					Console.WriteLine("[crash] " + ex);
				}
			}
		}

		public void Quit() => queue.CompleteAdding();

		internal void Post(Action action)
		{
			if (!queue.IsAddingCompleted)
				queue.Add(action);
		}
	}

	public class Handler
	{
		readonly Looper looper;

		public Handler(Looper looper) { this.looper = looper; }

		public bool Post(Action action)
		{
			looper.Post(action);
			return true;
		}
	}

	sealed class LooperSynchronizationContext : SynchronizationContext
	{
		readonly Looper looper;

		public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

		public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (looper.IsCurrentThread)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Exception error = null;
				looper.Post(() => { try { d(state); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
				done.Wait();
				if (error != null)
					throw error;
			}
		}

		public override SynchronizationContext CreateCopy() => this;
	}
}

namespace Android.Content
{
	public class Context { }

	public class Intent
	{
		readonly Dictionary<string, string> extras = new Dictionary<string, string>();

		public Intent() { }

		public Intent(Context packageContext, Type type) { Component = type; }

		/// <summary>The activity class this intent starts.</summary>
		public Type Component { get; }

		public Intent PutExtra(string name, string value)
		{
			extras[name] = value;
			return this;
		}

		public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.App
{
	using Android.Content;
	using Android.OS;

	public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}

	/// <summary>
	/// An activity: created and started on the main thread; one started for a result hands its
	/// result to its caller's OnActivityResult, on the main thread, when it finishes.
	/// </summary>
	public class Activity : Context
	{
		Activity caller;
		int requestCode;
		Result resultCode = Result.Canceled;
		Intent resultData;

		public Application Application => (Application)Application.Context;

		public Intent Intent { get; private set; }

		public bool IsFinishing { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			var activity = (Activity)Activator.CreateInstance(intent.Component);
			activity.caller = this;
			activity.requestCode = requestCode;
			activity.Intent = intent;
			new Handler(Looper.MainLooper).Post(() => activity.OnCreate(null));
		}

		public void SetResult(Result resultCode, Intent data = null)
		{
			this.resultCode = resultCode;
			resultData = data;
		}

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			if (caller != null)
				new Handler(Looper.MainLooper).Post(() => caller.OnActivityResult(requestCode, resultCode, resultData));
		}

		internal void PerformCreate(Intent intent)
		{
			Intent = intent;
			OnCreate(null);
		}
	}

	/// <summary>Starts activities as Android's launcher does.</summary>
	public class Instrumentation
	{
		/// <summary>
		/// Creates the intent's activity and runs its OnCreate on the main thread; returns when
		/// OnCreate has returned. Must not be called on the main thread, as on Android.
		/// </summary>
		public Activity StartActivitySync(Intent intent)
		{
			if (Looper.MainLooper == null || Looper.MainLooper.IsCurrentThread)
				throw new InvalidOperationException("StartActivitySync must be called from a thread other than the main one.");
			var activity = (Activity)Activator.CreateInstance(intent.Component);
			Exception error = null;
			using (var created = new ManualResetEventSlim())
			{
				new Handler(Looper.MainLooper).Post(() =>
				{
					try { activity.PerformCreate(intent); }
					catch (Exception ex) { error = ex; }
					finally { created.Set(); }
				});
				created.Wait();
			}
			if (error != null)
				throw new InvalidOperationException("The activity failed to start.", error);
			return activity;
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int r, int g, int b, int a = 255)
		{
			R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a;
		}

		public byte A { get; }
		public byte R { get; }
		public byte G { get; }
		public byte B { get; }

		public static Color Black => new Color(0, 0, 0);
		public static Color Gray => new Color(0x88, 0x88, 0x88);

		public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
	}

	public class PorterDuff
	{
		public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Multiply, Screen }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable
	{
		public Android.Graphics.Color? ColorFilter { get; private set; }

		public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) => ColorFilter = color;
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
}

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
		{
			Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount;
		}

		public string Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}
}

namespace Android.Views
{
	using Android.Content;

	public class View
	{
		public View() { }

		public View(Context context) { Context = context; }

		public Context Context { get; internal set; }

		/// <summary>The drawable resource id last set as background.</summary>
		public int BackgroundResourceId { get; private set; }

		public void SetBackgroundResource(int resid) => BackgroundResourceId = resid;
	}
}

namespace Android.Widget
{
	using Android.Content;
	using Android.Graphics.Drawables;

	public class TextView : Android.Views.View
	{
		string text = "";

		public TextView(Context context) : base(context) { }

		public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

		/// <summary>Setting a different text clears the error and raises TextChanged, as typing does.</summary>
		public string Text
		{
			get => text;
			set
			{
				value = value ?? "";
				if (value == text)
					return;
				var before = text.Length;
				text = value;
				Error = null;
				TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before, text.Length));
			}
		}

		public string Error { get; private set; }
		public Android.Graphics.Color TextColor { get; private set; }
		public Android.Graphics.Color HintTextColor { get; private set; }
		public float TextSize { get; private set; }
		public Android.Util.ComplexUnitType TextSizeUnit { get; private set; }
		public int MaxLines { get; private set; }
		public int Height { get; private set; }
		public int Width { get; private set; }

		public void SetTextColor(Android.Graphics.Color color) => TextColor = color;
		public void SetHintTextColor(Android.Graphics.Color color) => HintTextColor = color;
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetHeight(int pixels) => Height = pixels;
		public void SetWidth(int pixels) => Width = pixels;

		public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
		{
			TextSizeUnit = unit;
			TextSize = size;
		}

		public void SetError(string error, Drawable icon) => Error = error;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class ProgressBar : Android.Views.View
	{
		public ProgressBar(Context context) : base(context) { }

		public Drawable IndeterminateDrawable { get; } = new Drawable();
	}
}

namespace Android.Webkit
{
	public interface IValueCallback
	{
		void OnReceiveValue(object value);
	}

	/// <summary>The WebView cookie store, shared by the app and the sign-in pages.</summary>
	public class CookieManager
	{
		readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

		public static CookieManager Instance { get; } = new CookieManager();

		public void SetCookie(string url, string value)
		{
			lock (cookies)
				cookies[url] = value;
		}

		public string GetCookie(string url)
		{
			lock (cookies)
				return cookies.TryGetValue(url, out var value) ? value : null;
		}

		public bool HasCookies()
		{
			lock (cookies)
				return cookies.Count > 0;
		}

		public void RemoveAllCookies(IValueCallback callback)
		{
			bool removed;
			lock (cookies)
			{
				removed = cookies.Count > 0;
				cookies.Clear();
			}
			callback?.OnReceiveValue(removed);
		}

		[Obsolete("Use RemoveAllCookies(IValueCallback).")]
		public void RemoveAllCookie() => RemoveAllCookies(null);
	}
}
