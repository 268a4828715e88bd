// Stand-in for Plugin.InAppBilling (v7 API shape): the store answers unpaid. Only a test's own call to
// BillingStandIn.RecordPurchase makes a purchase exist, in memory for this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
	public enum ItemType { InAppPurchase }

	public enum PurchaseState { Purchased, PaymentPending }

	public enum PurchaseError
	{
		AppStoreUnavailable, BillingUnavailable, PaymentInvalid, PaymentNotAllowed, ServiceUnavailable,
		InvalidProduct, ProductRequestFailed, RestoreFailed
	}

	public class InAppBillingPurchase
	{
		public string ProductId { get; set; }
		public string TransactionIdentifier { get; set; }
		public PurchaseState State { get; set; }
	}

	public class InAppBillingPurchaseException : Exception
	{
		public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString()) { PurchaseError = error; }

		public PurchaseError PurchaseError { get; }
	}

	public class BillingResult { }

	public interface IInAppBilling
	{
		bool IsConnected { get; }
		Task<bool> ConnectAsync(bool enablePendingPurchases = true);
		Task DisconnectAsync();
		Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
		Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
		Task FinalizePurchaseAsync(params string[] transactionIdentifier);
	}

	public static class CrossInAppBilling
	{
		public static IInAppBilling Current { get; } = new InAppBillingImplementation();
	}

	public class InAppBillingImplementation : IInAppBilling
	{
		/// <summary>Called by the store for purchases it delivers later; the stand-in store never delivers any.</summary>
		public static Action<BillingResult, List<InAppBillingPurchase>> OnAndroidPurchasesUpdated { get; set; }

		public bool IsConnected { get; private set; }

		/// <summary>The store app on the device binds without internet.</summary>
		public Task<bool> ConnectAsync(bool enablePendingPurchases = true) { IsConnected = true; return Task.FromResult(true); }

		public Task DisconnectAsync() { IsConnected = false; return Task.CompletedTask; }

		public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
		{
			lock (BillingStandIn.lstProductIds)
				return Task.FromResult<IEnumerable<InAppBillingPurchase>>(BillingStandIn.lstProductIds.Select(s =>
					new InAppBillingPurchase { ProductId = s, TransactionIdentifier = "standin." + s, State = PurchaseState.Purchased }).ToList());
		}

		/// <summary>No purchase is ever paid here: the store cannot be reached.</summary>
		public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
			=> throw new InAppBillingPurchaseException(PurchaseError.AppStoreUnavailable);

		public Task FinalizePurchaseAsync(params string[] transactionIdentifier) => Task.CompletedTask;
	}

	/// <summary>For tests only: purchases the stand-in store knows, in memory for this process (never stored).</summary>
	public static class BillingStandIn
	{
		internal static readonly List<string> lstProductIds = new List<string>();

		public static void RecordPurchase(string productId) { lock (lstProductIds) lstProductIds.Add(productId); }
	}

	public interface IInAppBillingVerifyPurchase
	{
		Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
	}

	/// <summary>Decodes nothing and verifies nothing.</summary>
	public static class InAppBillingSecurity
	{
		public static string TransformString(string key, int i) => key;

		public static bool VerifyPurchase(string publicKey, string signedData, string signature) => false;
	}
}
