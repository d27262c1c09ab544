/*
 * Shows one user's face icon in a combine group. Awake caches the child texture, name label,
 * buttons and tension sprite and wires up the buttons. SetUserIcon fills in the user and tension,
 * and Render asks AvatarStudio for the face texture, which arrives later through OnGetTexture.
 * SetUserIcon must run before the reject button is used, since it supplies the content and user_id
 * that RejectUser passes on.
 */
using UnityEngine;
using System.Linq;
using UniRx;
using Island.Base;

namespace Island.UI.Base
{
	public class FaceIconCoCombine : MonoBehaviour
	{
		// データ.
		protected Model.Friend model;

		protected GridContentGroupCombine content;

		protected int user_id;
		
		// 座標.
		protected Transform myTransform;

		// テクスチャ.
		protected UITexture texture;

		// テンション.
		protected UISprite sprTension;

		// ユーザーの名前.
		protected UILabel userNameLabel;

		// 拒否ボタン.
		protected UIButton rejectButton;

		// フレンドボタン.
		protected UIButton friendButton;

		protected GameObject rejectGameObj;

		void Awake()
		{
			myTransform = transform;

			model = new Island.Model.Friend();
			
			// テクスチャ取得.
			texture = myTransform.Find ("Texture").GetComponent<UITexture> ();
			
			// ネームレーベル取得.
			userNameLabel = myTransform.Find ("Name").GetComponent<UILabel> ();

			// 拒否ボタン.
			rejectButton = myTransform.Find ("btn_reject").GetComponent<UIButton> ();
			EventDelegate.Add(rejectButton.onClick, new EventDelegate.Callback(RejectUser));

			rejectGameObj = myTransform.Find ("btn_reject").gameObject;
		
			// フレンドボタン.
			friendButton = myTransform.Find ("btn_friend").GetComponent<UIButton> ();
			EventDelegate.Add(friendButton.onClick, new EventDelegate.Callback(putFriendStatus));

			sprTension = myTransform.Find ("icon_tention_3").GetComponent<UISprite> ();
		}
		
		protected void RejectUser()
		{
			// Asks the group content to open a kick-type yes/no panel for this user.
			content.PutYesNoPanel (GridContentGroupCombine.YesNoType.kick, 0 , user_id);
		}
		
		protected void putFriendStatus()
		{
			Debug.Log ("tap user_id:" + user_id);
		}
		
		// フェイスアイコンレンダー.
		public void Render(Island.Model.EquippedLooks looks, Island.Model.EquippedAvatar avatar)
		{
			// テクスチャをリセット.
			texture.mainTexture = null;
			
			// 装備アイテムをAvatarFaceにセット.
			model.looks = looks;
			model.avatar = avatar;

			// スタジオで作成.
			AvatarStudio.Instance.GetTexture(looks, avatar).Subscribe(OnGetTexture);
		}
		
		protected void OnGetTexture(Texture tex)
		{
			texture.mainTexture = tex;
		}

		public void SetUserIcon (GridContentGroupCombine _content, int user_id, string name, bool isBtn, int tension) {
			content = _content;
			this.user_id = user_id;

			// ユーザー情報.
			model.user_id = user_id;
			model.name = name;
			model.lv = 1;

			// ユーザー名表示.
			userNameLabel.text = name;
		
			rejectGameObj.SetActive(isBtn);
		
			// tension / 20 is integer division before the cast, so Floor changes nothing: tension
			// 45 gives 2 + 1 = 3 and sprite icon_tention_3, and values 0 to 19 give level 1.
			int tenstionLv1 = (int)Mathf.Floor((float)(tension /20)) + 1;

			sprTension.spriteName = "icon_tention_" + tenstionLv1;
		}
	
		void OnDestroy()
		{
		}
	}
}
