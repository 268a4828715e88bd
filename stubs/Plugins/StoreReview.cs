// Stand-in for Plugin.StoreReview: a review request is shown on the device, no store is reached.
using System.Threading.Tasks;
using Stubs;

namespace Plugin.StoreReview
{
	public interface IStoreReview
	{
		Task RequestReview(bool testMode);
	}

	public static class CrossStoreReview
	{
		public static IStoreReview Current { get; } = new StoreReviewImplementation();
	}

	class StoreReviewImplementation : IStoreReview
	{
		public Task RequestReview(bool testMode)
		{
			StandInDevice.Show("review: the store asks for a review" + (testMode ? " (test mode)" : ""));
			return Task.CompletedTask;
		}
	}
}
