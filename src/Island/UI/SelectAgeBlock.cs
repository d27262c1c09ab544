/*
 * Asks the user's age group before the diamond list is shown. Each of three buttons passes its
 * group to OnSelectAge. Groups 1 and 2 must confirm parental consent in a popup, while group 3
 * goes straight on. The chosen group is saved to PlayerPrefs under "Age" and sent to the billing
 * index API. A successful response fills and pushes the DiamondListBlock found in the scene, or
 * shows the monthly-limit popup.
 */
using UnityEngine;
using Island.Model;
using DG.Tweening;
using System;
using UniRx;
using LitJson;
using System.Linq;
using System.Collections.Generic;

namespace Island.UI
{
	public class SelectAgeBlock : AbstractBlock
	{
		protected UIButton[] ages;
		protected DiamondListBlock diamondListBlock;

		private List<int> creditLimit;
		private int selectAge;
		public override string Title
		{
			get
			{
				return "年齢確認";
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Range(1, 3) yields 1, 2 and 3, matching Age1 to Age3 in the hierarchy; the tuple
			// keeps each button's number for its own click closure.
			ages = Enumerable.Range(1, 3)
			.Select(i => new Tuple<int, Transform>(i, myTransform.Find(string.Format("Frame/Container/Ages/Age{0}/Button", i))))
			.Select(tuple =>
			{
				UIButton button = tuple.Item2.GetComponent<UIButton>();
				EventDelegate.Add(button.onClick, () =>
				{
					OnSelectAge(tuple.Item1);
				});
				return button;
			}).ToArray();
			diamondListBlock = FindObjectOfType<DiamondListBlock>();
		}


		protected void OnSelectAge(int group)
		{
			// Stored before the fetch so OnGetPageData can pass the group on to the list block.
			selectAge = group;
			if (group == 1 || group == 2)
			{
				PlayerPrefs.SetInt("Age", group);
				PlayerPrefs.Save();
				TextPopup.Create()
				.SetTitle("未成年の方へ")
				.SetText(@"必ず保護者(ほごしゃ)の許可(きょか)をもらってから
ダイヤは買ってください。保護者の許可はもらいましたか？")
				.SetPositive("はい", () =>
				{
					Fragments.Pop();
					// The popup is popped first, then the data request starts.
					GetPageData(group);
				})
				.SetNegative("いいえ", () =>
				{
					Fragments.Pop();
				})
				.PushTo(true);
			}
			else if (group == 3)
			{
				PlayerPrefs.SetInt("Age", group);
				PlayerPrefs.Save();
				GetPageData(group);
			}
		}

        /// <summary>
        /// データの更新
        /// </summary>
        /// <param name="group"></param>
        public void GetPageData(int group) // Finallyを実装
		{
			Loading.Instance.Show();
			// Finally hides the overlay whether the request completes or fails.
			API.BillingIndex(group).Finally(Loading.Instance.Hide).Subscribe(OnGetPageData);
		}

		void OnGetPageData(RequestObject request)
		{
			JsonData json = request.GetJson();
			var item_list = JsonMapper.ToObject<Billing[]>(json["item_list"].ToJson());
			int enable = (int)json["monthly_enable"];

			if (enable == 0)
			{
				var message = @"あなたの年齢(ねんれい)で今月に買える
ダイヤは上限(じょうげん)に達しています。";

				TextPopup.Create()
				.SetTitle("ダイヤを購入できる上限に達しています")
				.SetText(message)
				.SetPositive("確認", () =>
				{
					Fragments.Pop();
				})
				.PushTo(true);
			}
			else if (enable == 1)
			{
				diamondListBlock.Init(item_list);
				// The list needs the age group to decide on a refetch after a purchase.
				diamondListBlock.SetAge(selectAge);
				Fragments.Push(diamondListBlock);
			}
		}
	}
}
