/*
 * Checks a store purchase signature for Plugin.InAppBilling. Each of the four key parts is passed
 * through InAppBillingSecurity.TransformString with its own count, and the results are joined in
 * order from 1 to 4. The joined key is then given, with the signed data and signature, to
 * InAppBillingSecurity.VerifyPurchase.
 */
using System.Threading.Tasks;

using Plugin.InAppBilling;

namespace Zaehler.Droid
{
    public class Verify : IInAppBillingVerifyPurchase
    {
        // don't be a thief! Decompiling APK's is so easy...
        private const string key1 = "LICENSE_KEY_PART_1";
        private const string key2 = "LICENSE_KEY_PART_2";
        private const string key3 = "LICENSE_KEY_PART_3";
        private const string key4 = "LICENSE_KEY_PART_4";


        /// <summary>
        /// productId and transactionId are not used. The check finishes synchronously, and its
        /// result is wrapped with Task.FromResult.
        /// </summary>
        public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
        {
            string sKey1 = InAppBillingSecurity.TransformString(key1, 2);
            string sKey2 = InAppBillingSecurity.TransformString(key2, 3);
            string sKey3 = InAppBillingSecurity.TransformString(key3, 1);
            string sKey4 = InAppBillingSecurity.TransformString(key4, 3);

            var result = InAppBillingSecurity.VerifyPurchase(sKey1 + sKey2 + sKey3 + sKey4, signedData, signature);

            return Task.FromResult(result);
        }
    }
}
