namespace Ralletix.Mobile.App.Droid
{
	/// <summary>
	/// Ids of the resources under Resources/, as aapt numbers them (checked with Debian's aapt on
	/// the lower-cased copies that the Android build hands it).
	/// </summary>
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int ic_AppIconLarge = 0x7f020000;
			public const int ic_stat_AppIcon = 0x7f020001;
		}

		public partial class Layout
		{
			public const int Tabbar = 0x7f030000;
			public const int Toolbar = 0x7f030001;
		}

		public partial class Style
		{
			public const int MainTheme_Base = 0x7f040000;
			public const int MainTheme_Splash = 0x7f040001;
		}
	}
}
