/*
 * One coin product row: it shows the diamond price, the coin amount and a free-bonus badge, and
 * runs the purchase flow when clicked. With enough diamonds, a confirm popup sends PurchaseCoin,
 * applies the diamond deduction and coin gain, and shows a result popup. Otherwise a shortage
 * popup offers the shop. During the BaseCampKoya1 tutorial state, the popups lose their close
 * control, there is no cancel button and coins are not added locally.
 */
using Island;
using System;
using UniRx;
using UnityEngine;

namespace Island.UI
{
	public class CoinListBlockItem : MyMonoBehaviour
	{
		private UILabel price;

		private UILabel title;

		private UILabel sub_title;

		private UIButton button;

		private UISprite coinIcon;

		private UILabel discount;

		private GameObject discountGo;

		public Island.Model.ShopCoin selectResource
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();
			price = base.cachedTransform.Find("PriceLabel/Price").GetComponent<UILabel>();
			title = base.cachedTransform.Find("Title").GetComponent<UILabel>();
			button = base.cachedTransform.Find("Button").GetComponent<UIButton>();
			discount = base.cachedTransform.Find("Discount/Label").GetComponent<UILabel>();
			discountGo = base.cachedTransform.Find("Discount").gameObject;
			coinIcon = base.cachedTransform.Find("Image/Sprite").GetComponent<UISprite>();
			EventDelegate.Add(button.onClick, delegate
			{
				// selectResource is read at click time, so the product from the latest Set is
				// used.
				OnButtonClick(this.selectResource);
			});
		}

		public void Hide()
		{
			base.myGameObject.SetActive(false);
		}

		public void Show()
		{
			base.myGameObject.SetActive(true);
		}

		public void Set(Island.Model.ShopCoin selectResource, int dianum)
		{
			this.selectResource = selectResource;
			this.price.text = string.Format("{0}個", selectResource.diamond);
			this.title.text = string.Format("{0}個", selectResource.Amount);
			// No free bonus hides the badge.
			if (selectResource.amount_free == 0)
			{
				this.discountGo.SetActive(false);
				return;
			}
			this.discountGo.SetActive(true);
			this.discount.text = string.Format("{0}", selectResource.amount_free);
		}

		private void OnButtonClick(Island.Model.ShopCoin selectResource)
		{
			if (Singleton<Island.Model.User>.Instance.CanConsumeDiamond(selectResource.diamond))
			{
				DiamondPopup diamondPopup = DiamondPopup.Create().SetTitle("ダイヤとコインを交換しよう").SetDiamond(selectResource.diamond).SetText(string.Format("コイン{0}個をダイヤ{1}個で交換しますか?", selectResource.Amount, selectResource.diamond)).SetPositive("交換する", delegate
				{
					Loading.Instance.Show();
					API.PurchaseCoin(selectResource.product_id).Finally(delegate
					{
						Loading.Instance.Hide();
					}).Subscribe(delegate(RequestObject request)
					{
						Fragments.Pop(1, false);
						if (Singleton<Island.Model.User>.Instance.ConsumeDiamond(new Island.Model.DiamondSub(request.GetJson())))
						{
							SoundManager.Instance.PlaySE("Sounds/Common/SE/25", 0f, false, false, false);
						}
						// In BaseCampKoya1 the coin total is not raised locally and the coin sound
						// does not play.
						if (GameManager.TutorialStateNo != TutorialState.BaseCampKoya1 && Singleton<Island.Model.User>.Instance.AddCoin(selectResource.Amount))
						{
							SoundManager.Instance.PlaySE("Sounds/Common/SE/24", 0f, false, false, false);
						}
						TextPopup textPopup = TextPopup.Create().SetTitle("コイン交換").SetText(string.Format("コインを{0}個交換しました", selectResource.Amount)).SetPositive("はい", delegate
						{
							Fragments.Pop(1, false);
							// The tutorial is told the amount only after the player closes the
							// result popup.
							Island.Tutorial.TutorialController.BroadcastMessage("msg_CoinIsPurchased", selectResource.Amount);
						});
						if (GameManager.TutorialStateNo == TutorialState.BaseCampKoya1)
						{
							textPopup.HideClose();
						}
						IFragmentExtensions.PushTo(textPopup, true);
					});
				});
				// In BaseCampKoya1 there is no cancel button and the close control is hidden, so
				// exchanging is the only way forward.
				if (GameManager.TutorialStateNo == TutorialState.BaseCampKoya1)
				{
					IFragmentExtensions.PushTo(diamondPopup.HideClose(), true);
				}
				else
				{
					IFragmentExtensions.PushTo(diamondPopup.SetNegative("やっぱりやめる", delegate
					{
						Fragments.Pop(1, false);
					}), true);
				}
			}
			else
			{
				// Shortfall is price minus balance, so a 50-diamond product with 30 held shows 20.
				IFragmentExtensions.PushTo(TextPopup.Create().SetTitle("ダイヤが足りません").SetText(string.Format("ダイヤが{0}個たりません", selectResource.diamond - Singleton<Island.Model.User>.Instance.Diamond.Value)).SetPositive("ショップに行く", delegate
				{
					Fragments.Pop(1, false);
					SelectAgeBlock component = GameObject.Find("UI Root/Camera").transform.Find("SelectAgeBlock").GetComponent<SelectAgeBlock>();
					// When the stored Age value is 3, the block's GetPageData(3) is called instead
					// of pushing the block.
					if (PlayerPrefs.HasKey("Age") && PlayerPrefs.GetInt("Age") == 3)
					{
						component.GetPageData(3);
					}
					else
					{
						Fragments.Push(component, true);
					}
				}).SetNegative("もどる", delegate
				{
					Fragments.Pop(1, false);
				}), true);
			}
		}
	}
}
