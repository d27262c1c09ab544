/*
 * Fills one purchase row from a billing entry: the total diamonds, the price in yen and an
 * optional bonus badge. Example: paid 100, free 10 and price 1200 show "110個", "1200円" and
 * "10個おまけ".
 */
using UnityEngine;
using Island.Model;

namespace Island.UI
{
    public class DiamondListBlockItem : MonoBehaviour
    {
        UILabel price, title, discount;

        GameObject discountGo;
        UISprite diamond;

        Transform myTransform;

        void Awake()
        {
            myTransform = transform;
            price = myTransform.Find("Price").GetComponent<UILabel>();
            title = myTransform.Find("Title").GetComponent<UILabel>();
            discount = myTransform.Find("Discount/Label").GetComponent<UILabel>();
            discountGo = myTransform.Find("Discount").gameObject;
            // Child paths are fixed, so the row prefab must contain Price, Title, Discount/Label
            // and Image/Sprite.
            diamond = myTransform.Find("Image/Sprite").GetComponent<UISprite>();
        }

        public void Set(Billing billing, int crystalNum)
        {
            title.text = string.Format("{0}個", billing.amount_paid + billing.amount_free);
            price.text = string.Format("{0}円", billing.price);
            // The badge appears only when there are free diamonds, so rows without a bonus hide
            // it.
            if (billing.amount_free == 0)
            {
                discountGo.SetActive(false);
            }
            else
            {
                discountGo.SetActive(true);
                discount.text = string.Format("{0}個おまけ", billing.amount_free);
            }
        }
    }
}
