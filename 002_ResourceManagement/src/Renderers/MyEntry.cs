using Xamarin.Forms;

namespace ResourceManagement.Renderers
{
	/// <summary>
	/// Entry with the state the pages and the Android renderer read: a tag naming the value it
	/// edits, whether its value is valid and within MinValue..MaxValue, and, when IsRequried is
	/// set, the error shown once its text is emptied.
	/// </summary>
	public class MyEntry : Entry
	{
		public static readonly BindableProperty TagNameProperty = BindableProperty.Create(nameof(TagName), typeof(string), typeof(MyEntry), null);
		public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(MyEntry), true);
		public static readonly BindableProperty MinValueProperty = BindableProperty.Create(nameof(MinValue), typeof(int?), typeof(MyEntry), null);
		public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue), typeof(int?), typeof(MyEntry), null);
		public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(MyEntry), null);
		public static readonly BindableProperty IsRequriedProperty = BindableProperty.Create(nameof(IsRequried), typeof(bool), typeof(MyEntry), false);

		public string TagName
		{
			get { return (string)GetValue(TagNameProperty); }
			set { SetValue(TagNameProperty, value); }
		}

		public bool IsValid
		{
			get { return (bool)GetValue(IsValidProperty); }
			set { SetValue(IsValidProperty, value); }
		}

		public int? MinValue
		{
			get { return (int?)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		public int? MaxValue
		{
			get { return (int?)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		public string ErrorMessage
		{
			get { return (string)GetValue(ErrorMessageProperty); }
			set { SetValue(ErrorMessageProperty, value); }
		}

		public bool IsRequried
		{
			get { return (bool)GetValue(IsRequriedProperty); }
			set { SetValue(IsRequriedProperty, value); }
		}
	}

	public class MyPicker : Picker
	{
	}

	public class MyEditor : Editor
	{
	}
}
