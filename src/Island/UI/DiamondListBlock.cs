/*
 * Shows the diamond purchase list and runs the purchase flow for one item. Init rebuilds the grid
 * from billing entries, and a click asks the server to confirm the product. BillingManager then
 * runs the store purchase and answers through the complete, cancel or error callbacks. A completed
 * purchase is posted to the server, credited to the user and confirmed in a popup. Minors then
 * refetch the list, which may now report the monthly limit. The Loading overlay and
 * GameManager.EnableSyncUserData are set on each click and put back on each exit path.
 */
using UnityEngine;
using Island.Model;
using System.Linq;
using UniRx;
using LitJson;
using Debug = UnityEngine.Debug;

namespace Island.UI
{
    /// <summary>
    /// タイマーリストブロック.
    /// </summary>
    public class DiamondListBlock : AbstractBlock
    {
        UIGrid grid;
        Transform notice;

        /// <summary>
        /// Age group set by SelectAgeBlock; groups 1 and 2 trigger a refetch after a successful
        /// purchase.
        /// </summary>
        int selectAge;

        UIButton button;
        DiamondListBlockItemNotice diamondListBlockItemNotice;

        /// <summary>
        /// Last clicked billing, set just before OnClickItem runs.
        /// </summary>
        Billing selected;

        /// <summary>
        /// title
        /// </summary>
        public override string Title
        {
            get
            {
                return "ダイヤを買おう";
            }
        }

        protected override void Awake()
        {
            base.Awake();
            grid = myTransform.Find("Frame/Container/ScrollView/Grid").GetComponent<UIGrid>();
        }

        /// <summary>
        /// Set age_type
        /// </summary>
        /// <param name="age_type">Age type.</param>
        public void SetAge(int age_type)
        {
            this.selectAge = age_type;
        }

        /// <summary>
        /// Init the specified item_list.
        /// </summary>
        /// <param name="item_list">Item list.</param>
        public void Init(Billing[] item_list)
        {
            // UIGrid内のアイテムの削除
            for (int i = 0, l = grid.transform.childCount; i < l; i++)
            {
                // DestroyImmediate removes the child at once, so index 0 always points at the next
                // remaining child; the loop runs childCount times from the start.
                DestroyImmediate(grid.transform.GetChild(0).gameObject);
            }

            // Grid
            var crystalNum = 1;
            // Only enabled entries are shown, cheapest first. Example: enabled prices 480, 120 and
            // 1200 produce rows 120, 480 and 1200 with crystalNum 1, 2 and 3.
            foreach (var billing in item_list.Where(i => i.enable == 1).OrderBy(i => i.price))
            {
                // Per-iteration copy captured by the click closure so each button keeps its own
                // billing.
                var selectBilling = billing;

                var go = Util.Instantiate("Prefabs/NewUI/Billing/DiamondListBlockItem");
                go.transform.parent = grid.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.gameObject.GetComponent<DiamondListBlockItem>().Set(billing, crystalNum);

                UIButton button = go.transform.Find("Button").GetComponent<UIButton>();
                EventDelegate.Add(button.onClick, () =>
                {
                    this.selected = selectBilling;
                    OnClickItem(selected);
                });
                crystalNum++;
            }

            // 注釈
            var noticeGo = Util.Instantiate("Prefabs/NewUi/Billing/DiamondListBlockItemNotice");
            noticeGo.transform.parent = grid.transform;
            noticeGo.transform.localScale = Vector3.one;
            noticeGo.transform.localPosition = Vector3.zero;

            grid.repositionNow = true;
            // Defers the scroll reset so it runs after the grid has laid out its new children.
            grid.transform.parent.GetComponent<UIScrollView>().ResetPositionOnNextUpdate(2);
            noticeGo.gameObject.GetComponent<DiamondListBlockItemNotice>().SetMessage();
        }

        void OnClickItem(Billing item)
        {
            Debug.Log("■OnClickItem:" + item.product_id);
            Loading.Instance.Show();
            // Turned off for the whole purchase; each exit path (server error, cancel, native
            // error, success) turns it back on.
            GameManager.Instance.EnableSyncUserData = false;
            API.BillingConfirm(item.product_id).Subscribe(r => OnBillingConfirm(r, item.price),
                                                          e =>
            {
                Loading.Instance.Hide();
                GameManager.Instance.EnableSyncUserData = true;
            });
        }

        void OnBillingConfirm(RequestObject request, int price)
        {
            JsonData json = request.GetJson();
            string product_id = (string)json["product_id"];
            // The server's receipt_id becomes the purchase ID passed to the store as a string.
            int purchaseID = (int)json["receipt_id"];

            Debug.Log("■OnBillingConfirm:" + product_id + ":" + purchaseID);

            BillingManager.Instance.Buy(product_id, purchaseID.ToString(), price, OnBillingCompleteNative, OnBillingCancelNative, OnBillingErrorNative);
        }

        void OnBillingCompleteNative(SydaBex.Purchase purchase)
        {
            // Clears the store transaction before the server call. BillingManager.Delete runs only
            // once the server answers successfully.
            BillingManager.Instance.ClearTransaction(purchase.receipt_id);

            Debug.Log("OnBillingCompleteNative");
            Debug.Log("receipt_id:" + purchase.receipt_id);
            Debug.Log("receipt_data:" + purchase.receipt_data);
            Debug.Log("signature:" + purchase.signature);
            Debug.Log("product_id:" + purchase.product_id);
            Debug.Log("order_id:" + purchase.order_id);
            Debug.Log("purchase_time:" + purchase.purchase_time);
            Debug.Log("purchase_state:" + purchase.purchase_state);

            API.BillingPurchase(purchase).Subscribe(request =>
           {
               JsonData data = request.GetJson();
               int amount_paid = (int)data["diamond_paid"];
               int amount_free = (int)data["diamond_free"];

               // Paid and free counts from the server response are credited separately, and their
               // sum is shown in the popup.
               Singleton<User>.Instance.AddDiamond(amount_paid, DiamondType.Paid);
               Singleton<User>.Instance.AddDiamond(amount_free, DiamondType.Free);

               BillingManager.Instance.Delete(purchase);

               Loading.Instance.Hide();
               GameManager.Instance.EnableSyncUserData = true;
               SoundManager.Instance.PlaySE("Sounds/Common/SE/26");

               TextPopup.Create()
               .SetTitle("ダイヤ購入")
               .SetText(string.Format("ダイヤを{0}個購入しました", amount_paid + amount_free))
               .SetPositive("はい", () =>
                {
                    // Closes the success popup; the list itself stays on screen unless the refetch
                    // below reports the limit.
                    Fragments.Pop();
                    if (selectAge == 1 || selectAge == 2)
                    {
                        Loading.Instance.Show();
                        API.BillingIndex(selectAge).Finally(() =>
                        {
                            Loading.Instance.Hide();
                        })
                        .Subscribe(OnGetPageData);
                    }
                })
               .PushTo(true);
           });
        }

        void OnGetPageData(RequestObject request)
        {
            JsonData json = request.GetJson();
            var item_list = JsonMapper.ToObject<Billing[]>(json["item_list"].ToJson());
            int enable = (int)json["monthly_enable"];

            // A monthly_enable of 0 shows the limit popup, whose button pops two entries; any
            // other value rebuilds the list in place.
            if (enable == 0)
            {

                var message = @"あなたの年齢(ねんれい)で今月に買える
ダイヤは上限(じょうげん)に達しています。";

                TextPopup.Create()
                .SetTitle("ダイヤを購入できる上限に達しています")
                .SetText(message)
                .SetPositive("確認", () =>
                {
                    Fragments.Pop(2);
                })
                .HideClose()
                .PushTo(true);
            }
            else
            {
                Init(item_list);
            }
        }

        /// <summary>
        /// Cancel and error both restore the overlay and sync state, then show a one-button popup
        /// that only closes itself.
        /// </summary>
        void OnBillingCancelNative(SydaBex.Purchase purchase)
        {
            Loading.Instance.Hide();
            GameManager.Instance.EnableSyncUserData = true;

            //ポップアップを出す.
            var yesText = "確認";
            var message = "ダイヤの購入をキャンセルしました";
            TextPopup.Create()
            .SetTitle("ダイヤ購入")
            .SetText(message)
            .SetPositive(yesText, () =>
            {
                Fragments.Pop();
            })
            .PushTo(true);
        }

        void OnBillingErrorNative(string error)
        {
            Loading.Instance.Hide();
            GameManager.Instance.EnableSyncUserData = true;

            //ポップアップを出す.
            var yesText = "確認";
            var message = "ダイヤの購入に失敗しました";
            TextPopup.Create().SetTitle("ダイヤ購入")
            .SetText(message)
            .SetPositive(yesText, () =>
            {
                Fragments.Pop();
            })
            .PushTo(true);
        }
    }
}
