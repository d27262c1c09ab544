using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using LitJson;

namespace Island.UI
{
	/// <summary>
	/// The player's friends (Friend/getFriendList); choosing one visits that friend's camp.
	/// </summary>
	public class FriendListBlock : AbstractBlock
	{
		public List<JsonData> Friends { get; private set; }

		protected GameObject noFriend;
		protected Transform list;

		protected override void Awake()
		{
			base.Awake();
			Friends = new List<JsonData>();
			var t = myTransform.Find("NoFriend");
			noFriend = t != null ? t.gameObject : null;
			list = myTransform.Find("List");
		}

		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			if (noFriend != null) noFriend.SetActive(false);
			return API.GetFriendList(1, false).Do(r => {
				Friends.Clear();
				Rows.Clear(list);
				foreach (JsonData f in r.GetJson()["friend_list"]) {
					Friends.Add(f);
					var user_id = (int)f["user_id"];
					Rows.Add(list, (string)f["name"], () => Visit(user_id));
				}
			}).Select(_ => Unit.Default).Catch((Exception e) => Observable.Return(Unit.Default));
		}

		/// <summary>
		/// Shown when the player follows nobody and nobody follows the player.
		/// </summary>
		public void tomodatiinai()
		{
			if (noFriend != null) noFriend.SetActive(true);
		}

		public void Visit(int user_id)
		{
			GlobalObject.Instance.UserIdForFriendBase = user_id;
			SceneManager.Instance.ChangeToFriendBaseScene();
		}
	}

	/// <summary>
	/// One player's profile (Friend/getUserStatus): name, level, comment.
	/// </summary>
	public class FriendDetailBlock : AbstractBlock
	{
		public JsonData UserData { get; private set; }

		public void Init(int user_id)
		{
			UserData = null;
			API.GetUserStatus(user_id).Subscribe(r => {
				UserData = r.GetJson()["user_data"];
				SetLabel("Name", (string)UserData["name"]);
				SetLabel("Level", UserData["lv"].ToString());
				SetLabel("Comment", (string)UserData["comment"]);
				this.PushTo();
			});
		}

		void SetLabel(string path, string text)
		{
			var t = myTransform.Find(path);
			if (t != null) t.GetComponent<UILabel>().text = text;
		}
	}

	/// <summary>
	/// The camp's news, new followers and gift box, a tab each (Frame/Buttons), listed under Frame/List: the news (a tap
	/// reads one), the players who newly follow, and the gifts (a tap receives one). It opens on the news.
	/// </summary>
	public class InformationBlock : AbstractBlock
	{
		protected Transform list;

		protected override void Awake()
		{
			base.Awake();
			list = myTransform.Find("Frame/List");
			Tab("Information", ShowInformations);
			Tab("Friend", ShowFollowers);
			Tab("Gift", ShowGifts);
		}

		void Tab(string name, Action show)
		{
			myTransform.Find("Frame/Buttons/" + name).GetComponent<UIButton>().AsClickObservable().Subscribe(_ => show()).AddTo(disposables);
		}

		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			ShowInformations();
			return base.PrepareFromBeforeShow();
		}

		void ShowInformations()
		{
			var informations = GlobalObject.Instance.Informations;
			informations.Fetch(1).Subscribe(_ => {
				Rows.Clear(list);
				foreach (var information in informations) Base.InformationItem.Create(list).Show(information);
			});
		}

		void ShowFollowers()
		{
			API.GetNewFollower().Subscribe(r => {
				Rows.Clear(list);
				foreach (JsonData f in r.GetJson()["follower_list"]) Rows.Add(list, (string)f["name"]);
			});
		}

		void ShowGifts()
		{
			API.PresentBoxIndex(1).Subscribe(r => {
				Rows.Clear(list);
				foreach (var gift in JsonMapper.ToObject<List<Model.Gift>>(r.GetJson()["present_list"].ToJson())) {
					var g = gift;
					ResourceIcon.Create(Rows.Add(list, gift.title, () => Receive(g)).transform).Render(gift);
				}
			});
		}

		void Receive(Model.Gift gift)
		{
			API.PresentBoxReceive(new List<int> { gift.id }).Subscribe(r => {
				if (gift.resource_type == ResourceType.Item) GlobalObject.Instance.UserWarehouse.Add(gift.ToItemPair());
				if (gift.resource_type == ResourceType.Coin) Model.User.Instance.AddCoin(gift.amount);
				if (gift.resource_type == ResourceType.Diamond) Model.User.Instance.AddDiamond(gift.amount);
				GlobalObject.Instance.GiftCount.Value = (int)r.GetJson()["present_cnt"];
				ShowGifts();
			});
		}
	}

	/// <summary>
	/// A plain list: its rows, each a label that a tap may act on.
	/// </summary>
	public static class Rows
	{
		public static void Clear(Transform list)
		{
			foreach (Transform row in list) UnityEngine.Object.Destroy(row.gameObject);
		}

		public static GameObject Add(Transform list, string text, Action tap = null)
		{
			var row = new GameObject(text, typeof(UILabel), typeof(UIButton));
			row.transform.parent = list;
			row.GetComponent<UILabel>().text = text;
			if (tap != null) EventDelegate.Add(row.GetComponent<UIButton>().onClick, () => tap());
			return row;
		}
	}

	/// <summary>
	/// The badge that tells how many items came into the warehouse.
	/// </summary>
	public class InventoryNotification : MyMonoBehaviour
	{
		public int Count { get; private set; }

		public void Notify(int amount)
		{
			Count += amount;
			myGameObject.SetActive(Count > 0);
		}

		public void CancelNotification()
		{
			Count = 0;
			myGameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The top bar: level, coins and diamonds with their buy buttons.
	/// </summary>
	public class Header : MyMonoBehaviour
	{
		public UIButton buyCoin { get; private set; }
		public UIButton buyDiamond { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			buyCoin = Find("Coin/Button").GetComponent<UIButton>();
			buyDiamond = Find("Diamond/Button").GetComponent<UIButton>();
			// The coin button opens the scene's coin shop.
			buyCoin.AsClickObservable().Subscribe(_ => { if (CoinListBlock.Instance != null) CoinListBlock.Instance.PushTo(); }).AddTo(this);
		}

		Transform Find(string path) { return myTransform.Find(path); }

		void Show(string path, bool show) { var t = Find(path); if (t != null) t.gameObject.SetActive(show); }

		public void HideDiamondButton() { Show("Diamond/Button", false); }
		public void HideCoinButton() { Show("Coin/Button", false); }
		public void HideDiamond() { Show("Diamond", false); }
		public void HideCoin() { Show("Coin", false); }

		/// <summary>
		/// Hides (or shows again) the level, tension and stamina gauges.
		/// </summary>
		public void HideParams(bool hide)
		{
			Show("Level", !hide);
			Show("Exp", !hide);
			Show("Params", !hide);
		}
	}

	/// <summary>
	/// A scroll view laying out one icon per content in rows of a set number of columns.
	/// </summary>
	public class TFScrollView : MyMonoBehaviour
	{
		public Func<Transform, ResourceIcon> CreateResourceIcon;

		int column = 1, verticalMargin, horizontalMargin, width, height;
		readonly List<ResourceIcon> icons = new List<ResourceIcon>();

		public IList<ResourceIcon> Icons { get { return icons; } }

		public void SetColumn(int column) { this.column = Mathf.Max(1, column); }
		public void SetVerticalMargin(int margin) { verticalMargin = margin; }
		public void SetHorizontalMargin(int margin) { horizontalMargin = margin; }
		public void SetContentSize(int width, int height) { this.width = width; this.height = height; }

		/// <summary>
		/// Shows the given items: icons are reused, made as needed, and the spare ones hidden.
		/// </summary>
		public void ResetContents(IEnumerable<ItemPair> contents)
		{
			int i = 0;
			foreach (var pair in contents) {
				if (i == icons.Count) icons.Add(CreateResourceIcon(myTransform));
				var icon = icons[i];
				icon.gameObject.SetActive(true);
				icon.transform.localPosition = new Vector3((i % column) * (width + horizontalMargin), -(i / column) * (height + verticalMargin), 0f);
				icon.Render(pair);
				i++;
			}
			for (; i < icons.Count; i++) icons[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The level-up popup: shows the new level when the experience crosses one; OnClosed runs when it closes.
	/// </summary>
	public class UserLevelUp : MyMonoBehaviour
	{
		public Action OnClosed;

		public Model.User.ExpInfo Info { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			var close = myTransform.Find("Close/Button");
			if (close != null) EventDelegate.Add(close.GetComponent<UIButton>().onClick, Close);
		}

		/// <summary>
		/// Hidden once the scene has found it (after every Awake), unless already showing.
		/// </summary>
		protected void Start()
		{
			if (Info == null) myGameObject.SetActive(false);
		}

		public void InitAndShow(Model.User.ExpInfo info, Vector3? position)
		{
			if (info.lv_after <= info.lv_before) return;
			Info = info;
			var label = myTransform.Find("Level");
			if (label != null) label.GetComponent<UILabel>().text = info.lv_after.ToString();
			myGameObject.SetActive(true);
		}

		public void Close()
		{
			myGameObject.SetActive(false);
			if (OnClosed != null) OnClosed();
		}
	}
}
