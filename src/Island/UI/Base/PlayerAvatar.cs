/*
 * Displays one friend's level, name, follow marker, tension sprite and avatar image for the avatar
 * studio, or a waiting indicator with cleared fields when given null. Render disposes any texture
 * request still tied to a previous model before starting a new one, so only the latest model's
 * texture is applied, and OnDestroy disposes the last one.
 */
using UnityEngine;
using Island.Tutorial;
using Island.UI;
using UniRx;
using LitJson;

namespace Island.UI.Base
{
	/// <summary>
	/// アバタースタジオで表示するユーザー情報
	/// </summary>
	public class PlayerAvatar : MyMonoBehaviour
	{
		public PlayerAvatar()
		{
		}
		
		protected UILabel lv;
		protected UILabel userName;
		protected GameObject friend;
		protected UISprite followSprite;
		protected UISprite tension;
		protected UITexture avatar;
		protected GameObject wait;

		/// <summary>
		/// Subscription to the pending avatar texture load; it is replaced on each non-null Render.
		/// </summary>
		protected System.IDisposable disposable;
		protected override void Awake()
		{
			base.Awake();
			lv = myTransform.Find("Lv").GetComponent<UILabel>();
			userName = myTransform.Find("Name").GetComponent<UILabel>();
			friend = myTransform.Find("Friend").gameObject;
			followSprite = myTransform.Find("Friend/Sprite").GetComponent<UISprite>();
			tension = myTransform.Find("Tension").GetComponent<UISprite>();
			avatar = myTransform.Find("Avatar").GetComponent<UITexture>();
			
			wait = myTransform.Find("Wait").gameObject;
		}

		public void Show()
		{
			myGameObject.SetActive(true);
		}

		public void Hide()
		{
			myGameObject.SetActive(false);
		}

		public void Render(Island.Model.Friend model)
		{
			if (disposable != null) 
			{
				disposable.Dispose();
			}
			
			if (model != null) 
			{
				wait.SetActive(false);
				
				lv.text = string.Format("Lv {0}", model.lv);
				userName.text = model.name;
					// The marker shows if either follow direction is set.
					friend.SetActive( model.followed_flag == 1 || model.following_flag == 1 );
					tension.spriteName = Util.GetTensionSpriteName(Util.ConvertTensionToTensionLv(model.tension));
					//アバター画像取得処理
					disposable = AvatarStudio.Instance.GetTexture(model.looks, model.avatar, "avatar_" + model.user_id)
						.Subscribe(t =>
						           {
							avatar.mainTexture = t;
							// Keeps the texture's aspect ratio at the widget's fixed height: a
							// 200x100 texture at height 50 gives width 100.
							avatar.width = Mathf.RoundToInt(avatar.height * ((float)t.width / (float)t.height));
						});
				} else 
				{
				wait.SetActive(true);
				
				lv.text = null;
				userName.text = null;
					friend.SetActive(false );
					tension.spriteName = null;
					avatar.mainTexture = null;
				}
			}
		protected void OnDestroy()
		{
			if(disposable != null)
			{
				disposable.Dispose();
			}
		}
	}
}
