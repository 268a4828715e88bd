#pragma warning disable 1591

namespace Zaehler.Droid
{
	public partial class Resource
	{
		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style() { }
		}
		public partial class Layout
		{
			public const int Tabbar = 2131427328;
			public const int Toolbar = 2131427329;
		}
	}
}
#pragma warning restore 1591
