// Stand-in for the maker's SydaBex billing and push plug-ins: no store, no push service; the host decides the answers.
using System.Collections;
using UnityEngine;

namespace SydaBex
{
    public class Purchase
    {
        public string receipt_id, receipt_data, signature, product_id, order_id, purchase_time, purchase_state;

        public Purchase() { }

        public Purchase(string receipt_id, string receipt_data, string signature, string product_id, string order_id, string purchase_time, string purchase_state)
        {
            this.receipt_id = receipt_id; this.receipt_data = receipt_data; this.signature = signature; this.product_id = product_id;
            this.order_id = order_id; this.purchase_time = purchase_time; this.purchase_state = purchase_state;
        }
    }

    // The store answers a frame after StartBuy. Unpaid (cancelled) unless the host called SetNextPurchaseResult.
    public class BillingPlugin : MonoBehaviour
    {
        static string nextReceipt, nextSignature;

        // Host: the next purchase succeeds. signature null: an iOS purchase with this receipt; otherwise an
        // Android purchase whose signed data (the JSON order) is receipt.
        public static void SetNextPurchaseResult(string receipt, string signature = null) { nextReceipt = receipt; nextSignature = signature; }

        public void StartBuy(string productId, string receiptId)
        {
            string receipt = nextReceipt, signature = nextSignature;
            nextReceipt = nextSignature = null;
            StartCoroutine(Answer(receiptId, receipt, signature));
        }

        IEnumerator Answer(string historyId, string receipt, string signature)
        {
            yield return null;
            if (receipt == null) OnCancelPurchase(historyId);
            else if (signature == null) OnCompletePurchaseIOS(historyId, receipt);
            else OnCompletePurchaseAndroid(historyId, receipt, signature);
        }

        public void ClearTransaction(string historyId) { }
        public virtual void OnCompletePurchaseAndroid(string historyId, string signedData, string signeture) { }
        public virtual void OnCompletePurchaseIOS(string historyId, string receipt) { }
        public virtual void OnCancelPurchase(string historyId) { }
        public virtual void OnErrorPurchase(string error) { }
    }

    // Push: no device token unless the host set one with SetDeviceToken.
    public class RemotePushNotificationPlugin : MonoBehaviour
    {
        static string hostToken;
        public string PROJECT_ID;

        public static void SetDeviceToken(string token) { hostToken = token; }

        public virtual void Start() { }

        public void GetDeviceToken()
        {
            if (hostToken != null) StartCoroutine(Answer(hostToken));
        }

        IEnumerator Answer(string token)
        {
            yield return null;
            OnGetDeviceToken(token);
        }

        public virtual void OnGetDeviceToken(string deviceToken) { }
    }
}
