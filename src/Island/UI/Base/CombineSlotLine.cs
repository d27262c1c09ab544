/*
 * Draws one line of the crafting queue: the product icon of a running combine, its remaining time
 * with a finish-now button, or a purchase button that unlocks another line. Its owner calls Init,
 * then Show or Hide, then one of the render methods. The scale and alpha methods switch it between
 * highlighted, normal and dimmed. Clicks go to the grid object set by Init: a diamond popup to
 * finish at once, or a request to extend the combine stock.
 */
using Island.Master;
using Island.Model;
using DG.Tweening;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
    public class CombineSlotLine : MyMonoBehaviour
    {
        protected UIWidget widget;
        protected ResourceIcon resourceIcon;
        protected GameObject billingObject;
        protected UILabel billingLabel;
        protected UIButton billingButton;

        protected GameObject shorterTimesObject;
        protected UIButton shorterTimesButton;
        protected GameObject remainingTimeObject;
        protected UILabel remainingTime;

        protected Island.Base.AbstractGridContentConvert content;

        protected Island.Model.Recipe recipe;

        public Vector3 Position
        {
            get { return myTransform.position; }
        }

        #region life cycle
        protected Transform onActiveParent;
        protected Transform originalParent;

        protected override void Awake()
        {
            base.Awake();
            widget = GetComponent<UIWidget>();
            resourceIcon = myTransform.Find("ResourceIconContainer/ResourceIcon").GetComponent<ResourceIcon>();

            billingButton = myTransform.Find("Billing").GetComponent<UIButton>();
            billingObject = billingButton.gameObject;
            billingLabel = myTransform.Find("Billing/Label").GetComponent<UILabel>();

            shorterTimesObject = myTransform.Find("ShorterTimes").gameObject;
            shorterTimesButton = shorterTimesObject.GetComponent<UIButton>();
            remainingTime = myTransform.Find("RemainingTime").GetComponent<UILabel>();
            remainingTimeObject = remainingTime.gameObject;


            // Click handlers are wired once here and read the content and recipe current at click
            // time.
            EventDelegate.Add(shorterTimesButton.onClick, OnClickShorterTimes);
            EventDelegate.Add(billingButton.onClick, OnClickExtendCombineStockMax);
        }

        protected void Start()
        {
            resourceIcon.DisableCollider();
            // The parent at start-up is kept as the line's original parent.
            originalParent = myTransform.parent;
        }
        #endregion

        #region public methods
        public void Init(Island.Base.AbstractGridContentConvert content, Transform onActiveParent)
        {
            this.content = content;
            // Clears the icon and hides every overlay, so a reused line shows nothing from its
            // last render.
            resourceIcon.Render((ItemPair)null, amountType: ResourceIcon.AmountType.None);
            remainingTimeObject.SetActive(false);
            shorterTimesObject.SetActive(false);
            billingObject.SetActive(false);
            this.onActiveParent = onActiveParent;
        }

        public void Show()
        {
            myGameObject.SetActive(true);
            resourceIcon.Show();
            // Show hides the purchase button, so the owner must call ShowBillingButton after Show,
            // not before.
            HideBillingButton();
        }

        public void Hide()
        {
            myGameObject.SetActive(false);
        }

        public void ShowBillingButton(int needDiamond)
        {
            billingLabel.text = needDiamond.ToString();
            billingObject.SetActive(true);
            // The icon is hidden so the price label takes the line's place.
            resourceIcon.Hide();
        }

        public void HideBillingButton()
        {
            billingObject.SetActive(false);
        }

        public void Active()
        {
            // Stops any running tween first so the new scale tween does not fight an unfinished
            // one.
            myTransform.DOKill();
            myTransform.DOScale(Vector3.one * 1.1f, 0.3f);
            widget.alpha = 1f;
        }

        public void Default()
        {
            myTransform.DOKill();
            myTransform.DOScale(Vector3.one, 0.3f);
            widget.alpha = 1f;
        }

        /// <summary>
        /// Dimmed lines drop to 0.9 scale and 0.2 alpha over 0.3 s.
        /// </summary>
        public void Deactive()
        {
            myTransform.DOKill();
            myTransform.DOScale(Vector3.one * 0.9f, 0.3f);
            widget.alpha = 0.2f;
        }

        public void RenderFakeRecipe(Island.Master.Recipe master)
        {
            resourceIcon.Render(master);
        }

        public void RenderRunningRecipe(Island.Model.Recipe recipe, bool canShorterTimes = false)
        {
            this.recipe = recipe;
            ItemPair itemPair = null;
            if (recipe != null)
            {
                // Icon amount is the first output amount times the uses, e.g. 2 per combine × 3
                // uses shows 6.
                itemPair = new ItemPair(recipe.Master.out_item_pairs.First().item_id, recipe.Master.out_item_pairs.First().amount * recipe.UseRecipeCount);
            }
            resourceIcon.Render(itemPair, amountType: ResourceIcon.AmountType.Default);
            // A time label and finish-now button appear only for a recipe on a line marked as
            // allowed. Any other case, including a null recipe, hides both.
            if (recipe != null && canShorterTimes)
            {
                shorterTimesObject.SetActive(true);
                remainingTimeObject.SetActive(true);
                // Remaining seconds are cut to a whole number; once the completion time has passed
                // the value goes negative.
                remainingTime.text = Util.SecondsToFormattedString((int)(recipe.CompleteDate.Value - Timer.NowDateTime()).TotalSeconds);
            }
            else
            {
                shorterTimesObject.SetActive(false);
                remainingTimeObject.SetActive(false);
            }
        }
        #endregion

        protected void OnClickShorterTimes()
        {
            // Status 1 means the recipe is still in process; finished or empty lines ignore the
            // click.
            if (recipe != null && recipe.status == 1)
            {
                DiamondPopup.Create().SetTitle("確認").SetText("ダイヤを消費して今すぐ完了しますか？").SetDiamond(ShorterTimes.GetCrystalAmount(recipe.CompleteDate.Value)).SetPositive("完了する", () =>
                {

                    // The shortening is applied through the grid object, and the popup fragment is
                    // popped only if it succeeds.
                    if (ShorterTimes.DoShorterTimes(content))
                    {
                        Fragments.Pop(weak: false);
                    }
                }).PushTo(true);
            }
        }

        protected void OnClickExtendCombineStockMax()
        {
            // Lines that were never initialised have no object and ignore the click.
            if (content != null)
            {
                content.ConfirnExtendCombineStockMax();
            }
        }
    }
}
