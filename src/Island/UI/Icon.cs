/*
 * Shows one picture at a time, either a sprite from the ui_main atlas (emotions, coin, diamond) or
 * a texture loaded asynchronously (a player avatar, an item, a recipe's first output, a facility,
 * looks). Each Render overload first clears the other kind through EraseSprite or EraseTexture.
 * Both of those also call DisposeAsyncs, so a load begun by an earlier call is cancelled before it
 * can land. lastPath persists between calls so that re-rendering the same key keeps the old
 * texture visible while the new one loads. Awake must run before any Render, since it finds the
 * "Sprite" and "Texture" children.
 */
using System;
using UniRx;
using System.Linq;
using UnityEngine;

namespace Island.UI
{
	public class Icon : MyMonoBehaviour
	{
		[SerializeField] protected UIAtlas ui_main;
		protected UISprite sprite;
		protected UITexture texture;
		/// <summary>
		/// Each of these holds the subscription of one pending texture load, and DisposeAsyncs
		/// cancels all of them together.
		/// </summary>
		protected IDisposable playerIconDisposable;
		protected IDisposable looksDisposable;
		protected IDisposable itemDisposable;
		/// <summary>
		/// Key of the texture last requested, either a user id or a resource path, compared by each
		/// texture Render to decide whether to blank the current texture.
		/// </summary>
		protected string lastPath;
		public UIWidget Widget { get; protected set; }

		protected override void Awake()
		{
			base.Awake();
			Widget = GetComponent<UIWidget>();
			sprite = cachedTransform.Find("Sprite").GetComponent<UISprite>();
			texture = cachedTransform.Find("Texture").GetComponent<UITexture>();
		}

		/// <summary>
		/// Disposes and nulls each pending load so its callback can no longer set
		/// texture.mainTexture; null fields are skipped, so repeated calls do nothing extra.
		/// </summary>
		private void DisposeAsyncs()
		{
			if (playerIconDisposable != null)
			{
				playerIconDisposable.Dispose();
				playerIconDisposable = null;
			}

			if (looksDisposable != null)
			{
				looksDisposable.Dispose();
				looksDisposable = null;
			}

			if (itemDisposable != null)
			{
				itemDisposable.Dispose();
				itemDisposable = null;
			}
		}

		private void EraseSprite()
		{
			DisposeAsyncs();
			sprite.atlas = null;
			sprite.spriteName = null;
			sprite.enabled = false;
		}

		private void EraseTexture()
		{
			DisposeAsyncs();
			texture.mainTexture = null;
			texture.enabled = false;
		}

		/// <summary>
		/// Hides both the sprite and the texture and cancels pending loads; Render(Item) also calls
		/// this for a null item.
		/// </summary>
		public void Reset()
		{
			EraseTexture();
			EraseSprite();
		}

		public void Render(Island.Model.UserInfo player)
		{
			// Besides hiding the sprite, this cancels any earlier load before the new one is
			// subscribed.
			EraseSprite();
			texture.enabled = true;
			var path = player.user_id.ToString();

			// For the same user as last time the old texture stays until the new one arrives; for
			// a different user it is blanked first.
			if (this.lastPath != path)
			{
				texture.mainTexture = null;
			}

			lastPath = path;

			playerIconDisposable = AvatarStudio.Instance.GetTexture(player.looks, player.avatar, path).Subscribe(t => texture.mainTexture = t);
		}

		public void Render(Island.Master.Recipe recipe)
		{
			// First throws if out_item_pairs is empty.
			Render(Island.Master.Item.Get(recipe.out_item_pairs.First().item_id));
		}

		public void Render(Island.Master.Facility facility)
		{
			EraseSprite();
			texture.enabled = true;
			var path = string.Format("Images/Facility/facility_{0}_{1}", facility.obj_id, facility.obj_lv);

			if (this.lastPath != path)
			{
				texture.mainTexture = null;
			}

			lastPath = path;

			// This load is kept in itemDisposable, so DisposeAsyncs cancels it before a later Render
			// can be overwritten when it completes.
			itemDisposable = Pool.LoadFromBundleAsync<Texture>(path).Subscribe(t => texture.mainTexture = t, e => texture.mainTexture = null);
		}

		public void Render(Island.Master.Item item)
		{
			if (item == null)
			{
				Reset();
				return;
			}

			EraseSprite();
			texture.enabled = true;
			var path = Util.GetItemTexturePath(item.item_id);

			if (this.lastPath != path)
			{
				texture.mainTexture = null;
			}

			lastPath = path;

			// A failed load leaves the texture empty instead of showing the previous image.
			itemDisposable = Pool.LoadFromBundleAsync<Texture2D>(path).Subscribe(tex => texture.mainTexture = tex, e => texture.mainTexture = null);
		}

		public void Render(Emotion emotion)
		{
			EraseTexture();
			sprite.enabled = true;
			sprite.atlas = ui_main;

			// An Emotion without a case here leaves spriteName as it was, because EraseTexture
			// does not touch the sprite.
			switch (emotion)
			{
				case Emotion.Joy:
					sprite.spriteName = "icon_emotion_happy";
					break;

				case Emotion.Angry:
					sprite.spriteName = "icon_emotion_angry";
					break;

				case Emotion.WaveHand:
					sprite.spriteName = "icon_emotion_swingArms";
					break;

				case Emotion.Surprised:
					sprite.spriteName = "icon_emotion_surprised";
					break;

				case Emotion.Disappointed:
					sprite.spriteName = "icon_emotion_weep";
					break;

				case Emotion.Question:
					sprite.spriteName = "icon_emotion_question";
					break;

				case Emotion.Nod:
					sprite.spriteName = "icon_emotion_nod";
					break;

				case Emotion.Clap:
					sprite.spriteName = "icon_emotion_clapHands";
					break;

				case Emotion.Orz:
					sprite.spriteName = "icon_emotion_heartbroken";
					break;

				case Emotion.Sit:
					sprite.spriteName = "icon_emotion_sit";
					break;

				case Emotion.Liein:
					sprite.spriteName = "icon_emotion_liein";
					break;

				case Emotion.JointHandshake:
					sprite.spriteName = "icon_emotion_shakeHands";
					break;
			
				case Emotion.JointHug:
					sprite.spriteName = "icon_emotion_hagu";
					break;
			}
		}

		public void Render(ResourceType type)
		{
			// Only Coin and Diamond are handled; any other value throws.
			switch (type)
			{
				case ResourceType.Coin:
				EraseTexture();
				sprite.atlas = ui_main;
				sprite.spriteName = "img_coin_1";
				sprite.enabled = true;
				break;

				case ResourceType.Diamond:
				EraseTexture();
				sprite.atlas = ui_main;
				sprite.spriteName = "img_dia_1";
				sprite.enabled = true;
				break;

				default:
					throw new Exception("そのtypeには対応していません");
			}
		}

		public void Render(Island.Master.Looks looks)
		{
			EraseSprite();
			texture.enabled = true;
			// avatar_id 0 selects a face icon keyed by looks_id; otherwise a hair image keyed by
			// avatar_id, e.g. avatar_id 7 gives "Images/Hair/7".
			var path = (looks.avatar_id == 0)
				? string.Format("Images/FaceIcon/{0}", looks.looks_id)
				: string.Format("Images/Hair/{0}", looks.avatar_id);

			if (this.lastPath != path)
			{
				texture.mainTexture = null;
			}

			lastPath = path;

			looksDisposable = Pool.LoadFromBundleAsync<Texture2D>(path).Subscribe(tex => texture.mainTexture = tex, e => texture.mainTexture = null);
		}

		/// <summary>
		/// Cancels pending loads so no callback writes to widgets after destruction.
		/// </summary>
		protected void OnDestroy()
		{
			DisposeAsyncs();
		}
	}
}
