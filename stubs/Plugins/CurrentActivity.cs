// Stand-in for Plugin.CurrentActivity: the activity in front, set by the app's lifecycle callbacks.
using Android.App;

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Activity Activity { get; set; }
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
	}

	class CurrentActivityImplementation : ICurrentActivity
	{
		public Activity Activity { get; set; }
	}
}
