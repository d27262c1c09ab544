/*
 * Shows the signed-in user's profile: an avatar render, ID, name, level, comment, map cost and
 * follow counts. Awake finds the child widgets and wires the two edit buttons.
 * PrepareFromBeforeShow reads the User singleton into model, creates the avatar camera if there is
 * none yet and fills the labels. PrepareToBeforeHide destroys that camera and ends the texture
 * subscription. The edit handlers read model, so they expect a show to have run first. A name
 * change first passes local and server checks, then costs NeedDiamond diamonds. A comment change
 * is sent to the server while the input is being validated.
 */
using Island.Model;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
	public class StatusDetailBlock : AbstractBlock
	{
		/// <summary>
		/// Diamond price of a name change. It is used both in the prompt text and in the balance
		/// check.
		/// </summary>
		protected const int NeedDiamond = 20;

		protected UITexture texture;

		protected UILabel id;

		protected UILabel userName;

		protected UILabel cost;

		protected UILabel follow;

		protected UILabel follower;

		protected UILabel level;

		protected UILabel comment;

		protected UIButton userChangeButton;

		protected UIButton commentChangeButton;

		protected User model;

		protected AvatarCamera avatarCamera;

		protected AvatarCameraTexture avatarCameraTexture;

		/// <summary>
		/// Subscription that copies the avatar texture into the widget; it is disposed on hide and
		/// on destroy.
		/// </summary>
		protected IDisposable disposable;

		protected int user_id;

		public override string Title
		{
			get
			{
				return "自分の情報";
			}
		}

		protected override void Awake()
		{
			base.Awake();
			this.texture = base.cachedTransform.Find("Frame/Texture").GetComponent<UITexture>();
			this.id = base.cachedTransform.Find("Frame/Container/ID/Value").GetComponent<UILabel>();
			this.userName = base.cachedTransform.Find("Frame/Container/Name/Value").GetComponent<UILabel>();
			this.comment = base.cachedTransform.Find("Frame/Container/Comment/Value").GetComponent<UILabel>();
			this.cost = base.cachedTransform.Find("Frame/Container/Cost/Value").GetComponent<UILabel>();
			this.follow = base.cachedTransform.Find("Frame/Container/Follow/Value").GetComponent<UILabel>();
			this.follower = base.cachedTransform.Find("Frame/Container/Follower/Value").GetComponent<UILabel>();
			this.level = base.cachedTransform.Find("Frame/Container/Lv/Value").GetComponent<UILabel>();
			this.userChangeButton = base.cachedTransform.Find("Frame/Texture/UserChange").GetComponent<UIButton>();
			this.avatarCameraTexture = this.texture.GetComponent<AvatarCameraTexture>();
			this.commentChangeButton = base.cachedTransform.Find("Frame/Container/Comment/Button").GetComponent<UIButton>();
			EventDelegate.Add(this.commentChangeButton.onClick, new EventDelegate.Callback(this.OnClickCommentChange));
			EventDelegate.Add(this.userChangeButton.onClick, new EventDelegate.Callback(this.OnClickChange));
		}

		public void Init(int user_id)
		{
			// Stored here and set back to 0 when the block hides.
			this.user_id = user_id;
		}

		protected void OnClickChange()
		{
			IFragmentExtensions.PushTo(InputConfirmPopup.Create().SetTitle("ユーザー名変更").SetText("ユーザー名　" + this.model.user_info.name,
				string.Format("名前の変更にはダイヤ{0}個消費します。\nよろしいですか？", new object[]
				{
					NeedDiamond
				})).SetPlaceholder("変更したい名前を入力してください").SetMaxLines(1).SetValidation(delegate(string input)
			{
				// Empty input is rejected, and so is the one fixed literal checked here, which is
				// refused like an empty name.
				if (string.IsNullOrEmpty(input) || input == "名前を入れてね")
				{
					return Observable.Throw<string>(new System.Exception("名前を入力してください"));
				}
				// Up to 15 characters pass; 16 or more are rejected.
				if (15 < input.Length)
				{
					return Observable.Throw<string>(new System.Exception("名前が長すぎます"));
				}
				if (this.model.user_info.name == input)
				{
					return Observable.Throw<string>(new System.Exception("前の名前と一緒です"));
				}
				Loading.Instance.Show();
				// The loading overlay is shown before the request and hidden in Finally, whether
				// the check succeeds or fails.
				return API.CheckName(input).Finally(delegate
				{
					Loading.Instance.Hide();
				}).SelectMany(delegate(RequestObject r)
				{
					// When the response carries an invalid_result entry, its text becomes the
					// error shown to the user; otherwise the name passes.
					JsonData jsonData = r.GetJson()["invalid_result"];
					if (jsonData == null)
					{
						return Observable.Return<string>(input);
					}
					string message = jsonData.ToString();
					return Observable.Throw<string>(new System.Exception(message));
				});
			}).SetPositive("はい", delegate(string input)
			{
				// The balance is checked again here, when the user confirms.
				if (Singleton<User>.Instance.CanConsumeDiamond(NeedDiamond))
				{
					Fragments.Pop(1, false);
					API.ChangeName(input).Subscribe(delegate(RequestObject r)
					{
						// The diamond deduction uses the amounts in the server response; the sound
						// plays only when ConsumeDiamond reports true.
						if (Singleton<User>.Instance.ConsumeDiamond(new DiamondSub(r.GetJson())))
						{
							SoundManager.Instance.PlaySE("Sounds/Common/SE/25", 0f, false, false, false);
						}
					});
					// The name is updated locally right away, without waiting for the ChangeName
					// response.
					Singleton<User>.Instance.user_info.name = input;
					this.userName.text = input;
					IFragmentExtensions.PushTo(TextPopup.Create().SetTitle("ユーザー名変更").SetText("ユーザー名が変更されました。\n新しい名前は\n" + input + "です").SetPositive("はい", delegate
					{
						Fragments.Pop(1, false);
					}), true);
				}
				else
				{
					// Shows the shortfall, for example 20 - 12 = 8 when the user holds 12
					// diamonds.
					IFragmentExtensions.PushTo(TextPopup.Create().SetTitle("ダイヤが足りません").SetText(string.Format("ダイヤが{0}個たりません", NeedDiamond - Singleton<User>.Instance.Diamond.Value)).SetPositive("ショップに行く", delegate
					{
						Fragments.Pop(1, false);
						// Opens the SelectAgeBlock under UI Root/Camera. The path must match the
						// scene layout.
						SelectAgeBlock component = GameObject.Find("UI Root/Camera").transform.Find("SelectAgeBlock").GetComponent<SelectAgeBlock>();
						Fragments.Push(component, true);
					}).SetNegative("もどる", delegate
					{
						Fragments.Pop(1, false);
					}), true);
				}
			}).SetNegative("いいえ", delegate
			{
				Fragments.Pop(1, false);
			}), true);
		}

		protected void OnClickCommentChange()
		{
			IFragmentExtensions.PushTo(InputConfirmPopup.Create().SetTitle("メッセージ変更").SetText("メッセージ文を変更します。", string.Empty).SetPlaceholder(this.model.user_info.comment).SetMaxLines(1).SetValidation(delegate(string input)
			{
				if (string.IsNullOrEmpty(input))
				{
					return Observable.Throw<string>(new System.Exception("メッセージを入力してください"));
				}
				Loading.Instance.Show();
				// The comment is sent to the server during validation, so passing validation means
				// the server has already taken it.
				return API.ChangeComment(input).Finally(delegate
				{
					Loading.Instance.Hide();
				}).SelectMany(delegate(RequestObject r)
				{
					JsonData jsonData = r.GetJson()["invalid_result"];
					if (jsonData == null)
					{
						return Observable.Return<string>(input);
					}
					string message = jsonData.ToString();
					return Observable.Throw<string>(new System.Exception(message));
				});
			}).SetPositive("はい", delegate(string input)
			{
				// Only the local copy and the label change here; no further request is made.
				Fragments.Pop(1, false);
				Singleton<User>.Instance.user_info.comment = input;
				this.comment.text = input;
			}).SetNegative("いいえ", delegate
			{
				Fragments.Pop(1, false);
			}), true);
		}

		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			this.model = Singleton<User>.Instance;
			IObservable<Unit> observable = base.PrepareFromBeforeShow();
			// The camera is created only when none exists. In that case the caller waits on the
			// avatar texture stream instead of the base observable.
			if (this.avatarCamera == null)
			{
				this.avatarCamera = AvatarCamera.Create(this.model.user_info.looks, this.model.user_info.avatar, 500);
				this.avatarCameraTexture.Init(this.avatarCamera);
				// Each texture pushed by the camera is shown with its own pixel size.
				this.disposable = this.avatarCamera.Texture.Subscribe(delegate(RenderTexture t)
				{
					this.texture.mainTexture = t;
					this.texture.width = t.width;
					this.texture.height = t.height;
				});
				observable = this.avatarCamera.Texture.Select((RenderTexture _) => Unit.Default);
				this.avatarCamera.Character.Loader.Changed.Subscribe(delegate(Unit _)
				{
					this.avatarCamera.Character.Animate("Walk", true);
				}).AddTo(this); 
			}
			this.id.text = this.model.user_info.disp_id;
			this.userName.text = this.model.user_info.name;
			this.level.text = Singleton<User>.Instance.user_info.lv.ToString();
			this.comment.text = Singleton<User>.Instance.user_info.comment;
			// Both the cost line and the follow line show a value and its upper limit. The follow
			// limit is looked up in the UserLv master for the user's level.
			this.cost.text = string.Format("{0} (上限:{1})", GlobalObject.Instance.UserMapModel.Cost, GlobalObject.Instance.UserMapModel.MaxCost);
			this.follow.text = string.Format("{0} (上限:{1})", this.model.user_info.following_num, Island.Master.UserLv.Get(this.model.user_info.lv).follow_max);
			this.follower.text = this.model.user_info.followed_num.ToString();
			return observable;
		}

		protected override IObservable<Unit> PrepareToBeforeHide()
		{
			this.user_id = 0;
			this.texture.mainTexture = null;
			if (this.avatarCamera != null)
			{
				UnityEngine.Object.Destroy(this.avatarCamera.gameObject);
			}
			// The subscription was created with the camera in PrepareFromBeforeShow.
			this.disposable.Dispose();
			base.PrepareToBeforeHide();
			return Observable.Return<Unit>(Unit.Default);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (this.disposable != null)
			{
				this.disposable.Dispose();
			}
			// Removes the same callbacks that Awake added.
			EventDelegate.Remove(this.userChangeButton.onClick, new EventDelegate.Callback(this.OnClickChange));
			EventDelegate.Remove(this.commentChangeButton.onClick, new EventDelegate.Callback(this.OnClickCommentChange));
		}
	}
}
