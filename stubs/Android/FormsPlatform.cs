// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), for running the app
// here without a device: Forms.Init, the ExportRenderer registrar, the renderers the app derives
// from, and the host's part in showing pages (renderers first, then Appearing).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	/// <summary>
	/// Sets up Xamarin.Forms on the main looper and shows the application's pages. Forms.Init
	/// installs the platform services and registers the ExportRenderer types on the first call
	/// only. LoadApplication hands the application to Platform, which creates the renderers of each
	/// page it shows before sending Appearing. The platform services, the ticker and the timers
	/// post their work to the main looper through a Handler, so it runs in order on that thread.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		[Obsolete("Context is obsolete as of version 2.5.")]
		public static global::Android.Content.Context Context { get; private set; }

		public static void Init(global::Android.Content.Context activity, Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new AndroidPlatformServices();
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
			if (!IsInitialized)
				Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			IsInitialized = true;
		}
	}

	sealed class AndroidPlatformServices : IPlatformServices
	{
		static Handler MainHandler => new Handler(Looper.MainLooper);

		public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

		public string RuntimePlatform => Device.Android;

		/// <summary>
		/// Always Light in this stub, whereas Forms on Android reads the night mode of the current
		/// configuration.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => MainHandler.Post(action);

		public Ticker CreateTicker() => new AndroidTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Large: return 22;
				default: return 18;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		/// <summary>
		/// Always yields a null stream in this stub, unlike Forms on Android, which downloads the
		/// URI, so stream and image sources get nothing.
		/// </summary>
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);

		/// <summary>
		/// Throws in this stub, whereas Forms on Android returns an isolated store for the
		/// application.
		/// </summary>
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

		/// <summary>
		/// Only prints the URI in this stub, whereas Forms on Android starts an activity to view
		/// it.
		/// </summary>
		public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => MainHandler.Post(() =>
			{
				if (!callback())
					timer.Dispose();
			}), null, interval, interval);
		}

		/// <summary>
		/// Every view measures 100 by 40 in this stub, whatever the constraints, whereas Forms on
		/// Android measures the native view.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

		public void QuitApplication() => Looper.MainLooper.Quit();
	}

	/// <summary>Drives Forms animations from the main thread at about 60 frames a second.</summary>
	sealed class AndroidTicker : Ticker
	{
		Timer timer;

		protected override void EnableTimer() => timer = new Timer(_ => new Handler(Looper.MainLooper).Post(() => SendSignals()), null, 0, 16);

		protected override void DisableTimer() => timer?.Dispose();
	}

	sealed class AndroidDeviceInfo : DeviceInfo
	{
		/// <summary>
		/// These sizes and the scaling factor are fixed in this stub, whereas on a device they come
		/// from the display's metrics.
		/// </summary>
		public override Size PixelScreenSize => new Size(1080, 1920);
		public override Size ScaledScreenSize => new Size(360, 640);
		public override double ScalingFactor => 3;
	}

	sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}

namespace Xamarin.Forms.Platform.Android
{
	using global::Android.App;
	using global::Android.Widget;
	using AColor = global::Android.Graphics.Color;
	using Application = Xamarin.Forms.Application;

	public class FormsApplicationActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

		protected override void OnActivityResult(int requestCode, Result resultCode, global::Android.Content.Intent data) => base.OnActivityResult(requestCode, resultCode, data);

		/// <summary>Shows the application's MainPage, and every page it shows later.</summary>
		protected void LoadApplication(Application application)
		{
			if (application == null)
				throw new ArgumentNullException(nameof(application));
			new Platform(this, application).Start();
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		void SetElement(VisualElement element);
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
	{
		public TElement Element { get; private set; }

		VisualElement IVisualElementRenderer.Element => Element;

		void IVisualElementRenderer.SetElement(VisualElement element)
		{
			var old = Element;
			Element = (TElement)element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
	}

	public class PageRenderer : VisualElementRenderer<Page> { }

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
		where TView : View where TNativeView : global::Android.Views.View
	{
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control) => Control = control;
	}

	/// <summary>
	/// Keeps an EditText and a text element in step both ways: setting the element's text sets the
	/// control's text (raising its TextChanged), and text typed in the control reaches the element.
	/// </summary>
	public abstract class TextViewRenderer<TView> : ViewRenderer<TView, EditText> where TView : View
	{
		protected abstract BindableProperty TextProperty { get; }

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
				return;
			if (Control == null)
			{
				SetNativeControl(new EditText(Context));
				Control.TextChanged += (s, a) =>
				{
					if ((string)Element.GetValue(TextProperty) != Control.Text)
						Element.SetValue(TextProperty, Control.Text);
				};
			}
			Control.Text = (string)e.NewElement.GetValue(TextProperty);
			e.NewElement.PropertyChanged += (s, a) =>
			{
				if (a.PropertyName == TextProperty.PropertyName && s == Element)
					Control.Text = (string)Element.GetValue(TextProperty);
			};
		}
	}

	public class EntryRenderer : TextViewRenderer<Entry>
	{
		protected override BindableProperty TextProperty => Entry.TextProperty;
	}

	public class EditorRenderer : TextViewRenderer<Editor>
	{
		protected override BindableProperty TextProperty => Editor.TextProperty;
	}

	public class PickerRenderer : ViewRenderer<Picker, EditText>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
				return;
			if (Control == null)
				SetNativeControl(new EditText(Context));
			void Update() => Control.Text = Element.SelectedIndex >= 0 && Element.SelectedIndex < Element.Items.Count ? Element.Items[Element.SelectedIndex] : "";
			Update();
			e.NewElement.PropertyChanged += (s, a) =>
			{
				if (a.PropertyName == Picker.SelectedIndexProperty.PropertyName)
					Update();
			};
		}
	}

	public class ActivityIndicatorRenderer : ViewRenderer<ActivityIndicator, ProgressBar>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ActivityIndicator> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null && Control == null)
				SetNativeControl(new ProgressBar(Context));
		}
	}

	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Color self) =>
			new AColor((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
	}

	/// <summary>
	/// The host's part in showing pages. Whenever a page is shown (MainPage set, a navigation push,
	/// pop or modal, a MasterDetailPage's Detail changed) it first creates, through the registrar,
	/// the renderer of the page and of each element in it that has one (also elements added later
	/// and the rows of a list), calls OnElementChanged, and only then sends Appearing (Disappearing
	/// to the page left). It prints one line for each page shown.
	/// </summary>
	public sealed class Platform
	{
		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
		readonly ConditionalWeakTable<Element, object> hooked = new ConditionalWeakTable<Element, object>();
		readonly Activity activity;
		readonly Application application;
		readonly Handler handler = new Handler(Looper.MainLooper);
		Page mainPage;

		internal Platform(Activity activity, Application application)
		{
			this.activity = activity;
			this.application = application;
		}

		public static IVisualElementRenderer GetRenderer(VisualElement element) =>
			element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;

		internal void Start()
		{
			application.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(Application.MainPage))
					handler.Post(ShowMainPage);
			};
			application.ModalPushed += (s, e) => handler.Post(() => Show(e.Modal, TopPageBelow(e.Modal)));
			application.ModalPopped += (s, e) => handler.Post(() => Show(application.MainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage, e.Modal));
			ShowMainPage();
		}

		void ShowMainPage()
		{
			if (application.MainPage == mainPage)
				return;
			var left = mainPage;
			mainPage = application.MainPage;
			if (mainPage != null)
				Show(mainPage, left);
		}

		Page TopPageBelow(Page modal)
		{
			var stack = application.MainPage.Navigation.ModalStack;
			var index = stack.ToList().IndexOf(modal);
			return index > 0 ? stack[index - 1] : mainPage;
		}

		/// <summary>Renders the page, then sends Disappearing to the page left and Appearing to this one.</summary>
		void Show(Page page, Page left)
		{
			if (page == null)
				return;
			Render(page);
			left?.SendDisappearing();
			Appear(page);
		}

		void Appear(Page page)
		{
			switch (page)
			{
				case NavigationPage navigation:
					Print(navigation.CurrentPage);
					// Forms passes Appearing on to the navigation page's current page.
					navigation.SendAppearing();
					break;
				case MasterDetailPage masterDetail:
					Print(masterDetail);
					masterDetail.SendAppearing();
					masterDetail.Master?.SendAppearing();
					if (masterDetail.Detail != null)
						Appear(masterDetail.Detail);
					break;
				default:
					Print(page);
					page.SendAppearing();
					break;
			}
		}

		static void Print(Page page)
		{
			if (page != null)
				Console.WriteLine($"[page] {page.GetType().Name} \"{page.Title}\"");
		}

		/// <summary>Creates the renderers of the element and of what it shows, once each.</summary>
		void Render(Element element)
		{
			if (element == null)
				return;
			if (element is VisualElement visual && !renderers.TryGetValue(visual, out _))
			{
				var type = Registrar.Registered.GetHandlerType(element.GetType());
				if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
				{
					var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, true);
					((global::Android.Views.View)renderer).Context = activity;
					renderers.Add(visual, renderer);
					renderer.SetElement(visual);
				}
			}
			Hook(element);
			switch (element)
			{
				case NavigationPage navigation:
					Render(navigation.CurrentPage);
					return;
				case MasterDetailPage masterDetail:
					Render(masterDetail.Master);
					Render(masterDetail.Detail);
					return;
				case ListView list:
					foreach (Cell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList())
						Render(cell);
					break;
				case ViewCell viewCell:
					Render(viewCell.View);
					return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Render(child);
		}

		void Hook(Element element)
		{
			if (hooked.TryGetValue(element, out _))
				return;
			hooked.Add(element, null);
			switch (element)
			{
				case Page page when page.Parent is Application || page.Parent == null:
					page.DescendantAdded += (s, e) => Render(e.Element);
					break;
				case ListView list:
					((INotifyCollectionChanged)((ITemplatedItemsView<Cell>)list).TemplatedItems).CollectionChanged += (s, e) => Render(list);
					break;
			}
			switch (element)
			{
				case NavigationPage navigation:
					navigation.Pushed += (s, e) => handler.Post(() =>
					{
						var stack = navigation.Navigation.NavigationStack;
						Show(e.Page, stack.Count > 1 && stack[stack.Count - 1] == e.Page ? stack[stack.Count - 2] : null);
					});
					navigation.Popped += (s, e) => handler.Post(() => Show(navigation.CurrentPage, e.Page));
					navigation.PoppedToRoot += (s, e) => handler.Post(() => Show(navigation.CurrentPage, (e as PoppedToRootEventArgs)?.PoppedPages.LastOrDefault()));
					break;
				case MasterDetailPage masterDetail:
					Page detail = masterDetail.Detail;
					masterDetail.PropertyChanged += (s, e) =>
					{
						if (e.PropertyName != nameof(MasterDetailPage.Detail) || masterDetail.Detail == detail)
							return;
						var left = detail;
						detail = masterDetail.Detail;
						var shown = detail;
						handler.Post(() => Show(shown, left));
					};
					break;
			}
		}
	}
}
