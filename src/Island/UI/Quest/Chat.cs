/*
 * Runs in-room text chat over Photon custom events. The static Send methods route through the one
 * live instance, set in Awake and cleared in OnDestroy, and do nothing when none exists.
 * SendPrivate wraps each payload with the sender's name, id and type and raises it to every
 * receiver, sender included. Incoming chat events go to AddToLog, which formats them by type and
 * prepends them, so the newest line is on top. Submit cuts input to MaxLength and sends it as
 * talk.
 */
using UnityEngine;
using UniRx;
using System.Linq;
using ExitGames.Client.Photon;
using Option = System.Collections.Generic.Dictionary<string, object>;
using OptionType = System.Collections.Generic.KeyValuePair<string, object>;
using ExitGames.Client.Photon.Lite;

namespace Island.UI.Quest
{
	public class Chat : MyMonoBehaviour
	{
		/// <summary>
		/// Counted in characters: a 150-character input is sent as its first 100.
		/// </summary>
		protected const int MaxLength = 100;

		/// <summary>
		/// Sent as ints starting at 1, so sender and receiver must agree on this order. AddToLog
		/// has no case for Emotion or JointEmotion, which leaves an empty line.
		/// </summary>
		public enum LogType
		{
			Talk = 1,
			GetItem,
			Emotion,
			JointEmotion,
			UseItemForFriend,
		}

		protected static Chat instance;

		/// <summary>
		/// Receivers All makes the sender receive its own event, which is how its own messages
		/// reach its log.
		/// </summary>
		protected readonly RaiseEventOptions option = new RaiseEventOptions { Receivers = ReceiverGroup.All};
		protected string logText = string.Empty;
		protected UILabel log;
		protected UILabel inputLabel;
		protected UIInput input;
		protected UIScrollView scrollView;
		protected CompositeDisposable disposables = new CompositeDisposable();

		public static void SendTalk (string message)
		{
			if (instance != null)
				instance.SendPrivate (LogType.Talk, new Hashtable { {
						"message",
						message
					} });
		}

		public static void SendGetItem (ItemPair item)
		{
			if (instance != null)
				instance.SendPrivate (LogType.GetItem, new Hashtable { {
						"item",
						item.ToHash()
					} });
		}

		public static void SendUseItemForFriend (int item_id, string targetUserName)
		{
			if (instance != null)
				instance.SendPrivate (LogType.UseItemForFriend, new Hashtable { {
						"item_id",
						item_id
					},{
						"targetUserName",
						targetUserName
					} });
		}

		protected override void Awake ()
		{
			base.Awake ();
			instance = this;
			log = myTransform.Find ("ScrollView/Label").GetComponent<UILabel> ();
			inputLabel = myTransform.Find ("Input/Container").GetComponent<UILabel> ();
			input = myTransform.Find ("Input/Container").GetComponent<UIInput> ();
			scrollView = myTransform.Find ("ScrollView").GetComponent<UIScrollView> ();

            // Held in disposables so OnDestroy ends the subscription together with the component.
            NetworkManager.OnEventCall.Where( r => r.eventCode == CustomEventCode.Chat)
               .Select(r => r.GetHash())
                .Subscribe(hash =>
				    {
				        AddToLog (hash);
				    }).AddTo (disposables);
			EventDelegate.Add (input.onSubmit, Submit);
		}

		protected void OnEnable ()
		{
			scrollView.ResetPositionOnNextUpdate (2);
		}

		protected void Submit ()
		{
			if (string.IsNullOrEmpty(input.value))
				return;
			var text = MaxLength < input.value.Length ? input.value.Substring (0, MaxLength) : input.value;
			// Cleared before sending, so the field is already empty when the event goes out.
			input.value = null;
			SendTalk (text);
		}

		protected void SendPrivate (LogType type, Hashtable hash)
		{
			// This local shadows the option field, so the raise options are passed explicitly as
			// this.option.
			var option = new Hashtable () {
				{"fromUserName", Singleton<Island.Model.User>.Instance.user_info.name},
				{"fromUserId", Singleton<Island.Model.User>.Instance.user_info.user_id},
				{"type", (int)type},
				{"hash", hash}
			};
            NetworkManager.RaiseEvent (CustomEventCode.Chat, option, true, this.option);
		}

		protected void AddToLog (Hashtable data)
		{
			// User-supplied names and messages are escaped so NGUI markup in them shows as plain
			// text.
			var fromUserName = EscapeText ((string)data ["fromUserName"]);
			var fromUserId = (int)data ["fromUserId"];
			var type = (LogType)(int)data ["type"];
			var hash = (Hashtable)data ["hash"];
			
			string text = null;
			switch (type) {
			case LogType.Talk:
				text = StringExtensions.Wrap(string.Format("{0}:{1}",
				                     fromUserName,
				                     EscapeText ((string)hash ["message"])), CustomColor.Brown);
				break;
			case LogType.GetItem:
				var item = new ItemPair ((Hashtable)hash ["item"]);
				text = StringExtensions.Wrap(string.Format("{0}さんが{1}を{2}個獲得しました",
				                     fromUserName,
				                     Master.Item.Get (item.item_id).name,
				                     item.amount), CustomColor.Brown);
				break;
			case LogType.UseItemForFriend:
				text = StringExtensions.Wrap(string.Format("{0}さんが{1}さんに{2}を使いました",
				                     fromUserName,
				                     EscapeText ((string)hash ["targetUserName"]),
				                     Master.Item.Get ((int)hash ["item_id"]).name), CustomColor.Brown);
				break;
			}
			// New entries go before the existing log, keeping the newest message first.
			logText = string.Format ("{0}\n{1}", text, logText);
			log.text = logText;
			// Only the sender's own messages reset the scroll, so others reading older lines are
			// not moved.
			if (fromUserId == Singleton<Island.Model.User>.Instance.user_info.user_id) {
				scrollView.ResetPosition ();
			}
		}

		private static string EscapeText (string value)
		{
			if (value == null)
				return null;
			// Line breaks become spaces so each entry stays on one line before NGUI symbols are
			// escaped.
			return NGUIText.EscapeSymbols (value.Replace ('\r', ' ').Replace ('\n', ' '));
		}

		protected void OnDestroy ()
		{
			// Clearing instance afterward makes the static Send methods do nothing once this chat
			// is destroyed.
			EventDelegate.Remove (input.onSubmit, Submit);
			disposables.Dispose ();
			instance = null;
		}
	}
}
