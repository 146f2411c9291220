namespace GalveTor.Droid
{
	public partial class Resource
	{
		// Layout ids MainActivity hands to FormsAppCompatActivity (toolbar.axml, tabs.axml).
		public partial class Layout
		{
			public const int toolbar = 0x7f0b0001;
			public const int tabs = 0x7f0b0002;
		}
	}
}
