// Resource ids of the files under Resources/, as Android's build generates them.
namespace ResourceManagement.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int android_appicon = 0x7f020000;
			public const int entry = 0x7f020001;
			public const int entryValidation = 0x7f020002;
			public const int picker = 0x7f020003;
		}

		public partial class Style
		{
			public const int CustomTheme = 0x7f030000;
		}
	}
}
