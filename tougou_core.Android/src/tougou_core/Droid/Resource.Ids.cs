namespace tougou_core.Droid
{
	// The ids aapt gives the resources under Resources/.
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int search_entry_border = 0x7f020000;
		}

		public partial class Mipmap
		{
			public const int icon = 0x7f030000;
		}
	}
}
