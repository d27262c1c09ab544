/*
 * Drives the page-turn effect of a note screen. A disabled camera renders once into a half-size
 * RenderTexture, which the Right and Left page-flip meshes show as their texture. Animation
 * enables the camera and lets OnPostRender switch it off after one rendered frame and run the
 * caller's callback. It then bends the chosen page from turn 0 towards 100 and finally hides both
 * pages. The background follows the isShow flag, applied at once or on the next Update.
 */
using UnityEngine;
using System;
using System.Linq;
using UniRx;

namespace Island.UI.Base
{
	public class DreamNotePaginationCamera : MyMonoBehaviour
	{
		protected GameObject bg;
		protected Transform container;
		protected MegaPageFlip right;
		protected MegaPageFlip left;
		protected Camera cam;
		protected RenderTexture rt;
		
		// Background
		protected bool isShow;
		
		// Animation
		protected bool waitForRender;
		protected Action onPostRender;
		
		protected override void Awake()
		{
			base.Awake();
			cam = camera;
			bg = myTransform.Find("DreamNoteBg").gameObject;
			container = myTransform.Find("DreamNotePaginationTexture");
			right = myTransform.Find("DreamNotePaginationTexture/Right").GetComponent<MegaPageFlip>();
			left = myTransform.Find("DreamNotePaginationTexture/Left").GetComponent<MegaPageFlip>();
			
			cam.enabled = false;
			bg.SetActive(false);
			right.gameObject.SetActive(false);
			left.gameObject.SetActive(false);
		}

		protected void Start()
		{
			// Half the UI size with a 16-bit depth buffer; a 960×640 UI gives a 480×320 texture.
			rt = new RenderTexture(Mathf.RoundToInt(UIManager.Instance.Width / 2f), Mathf.RoundToInt(UIManager.Instance.Height / 2f), 16);
			rt.wrapMode = TextureWrapMode.Repeat;
			cam.targetTexture = rt;
			
			// Stretches depth by height over half the width, about 1.33 for a 960×640 UI.
			container.localScale = new Vector3(1f, 1f, (float) UIManager.Instance.Height / (UIManager.Instance.Width / 2f));
			right.renderer.material.SetTexture("_MainTex", rt);
			left.renderer.material.SetTexture("_MainTex", rt);
			// Scales the _Bg texture vertically by UI height over 640, so a 640-high UI keeps
			// scale 1.
			right.renderer.material.SetTextureScale("_Bg", new Vector2(1f, (float) UIManager.Instance.Height / 640));
			left.renderer.material.SetTextureScale("_Bg", new Vector2(1f, (float) UIManager.Instance.Height / 640));
		}
		
		protected void Update()
		{
			if (isShow != bg.activeSelf)
			{
				bg.SetActive(isShow);
			}
		}

		protected void OnPostRender()
		{
			// Handles only the first rendered frame after Animation: the camera is switched off so
			// the texture keeps that snapshot, and the callback runs once and is dropped.
			if (waitForRender)
			{
				waitForRender = false;
				cam.enabled = false;

				if (onPostRender != null)
				{
					onPostRender();
					onPostRender = null;
				}
			}
		}
		
		//-----------------------------------------------------------------------------
		// Background
		//-----------------------------------------------------------------------------
		public void ShowBg(bool immediate = false)
		{
			isShow = true;
			if (immediate)
			{
				bg.SetActive(isShow);
			}
		}

		public void HideBg(bool immediate = false)
		{
			isShow = false;
			if (immediate)
			{
				bg.SetActive(isShow);
			}
		}
		
		//-----------------------------------------------------------------------------
		// Animation
		//-----------------------------------------------------------------------------
		protected IObservable<Unit> Animation(float duration, MegaPageFlip target, Action onPostRender)
		{
			this.onPostRender = onPostRender;
			waitForRender = true;
			cam.enabled = true;
			right.gameObject.SetActive(true);
			left.gameObject.SetActive(true);
			target.turn = 0f; // ここで強制的に初期化しないとRenderTexture(=Right, Leftのマテリアル)に若干変なのが映る 
			
			Vector3 defaultLocalPosition = target.transform.localPosition;
			// Moves the page to y 568 while it turns; the completion block restores the saved
			// position.
			target.transform.localPosition = new Vector3(defaultLocalPosition.x, 568f, defaultLocalPosition.z);
			
			Subject<Unit> subject = new Subject<Unit>();
			// The eased progress times 100 drives turn, and TakeWhile ends the stream at the first
			// elapsed value that reaches duration, which runs the completion block.
			Util.ElapsedStream()
				.TakeWhile(t => t < duration)
				.Subscribe(t =>
				{
					target.turn = Easing.EaseInOutQuad(t, 0, 1, duration) * 100f;
				}
				, () =>
				{
					target.transform.localPosition = defaultLocalPosition;
					target.turn = 0f;
					// Renderers stay hidden for the next two frames, and then the pages are
					// deactivated; the returned subject fires once and completes at once, without
					// waiting for those frames.
					right.renderer.enabled = false;
					left.renderer.enabled = false;
					Observable.EveryUpdate()
						.Take(2)
						.Select(a => new { _ = a })
						.Subscribe(_ =>
						{
							right.renderer.enabled = true;
							left.renderer.enabled = true;
							right.gameObject.SetActive(false);
							left.gameObject.SetActive(false);
						});
					subject.OnNext(Unit.Default);
					subject.OnCompleted();
				});
			return subject.AsObservable();
		}

		public IObservable<Unit> RightToLeft(Action onPostRender)
		{
			return Animation(0.7f, right, onPostRender);
		}

		public IObservable<Unit> LeftToRight(Action onPostRender)
		{
			return Animation(0.7f, left, onPostRender);
		}
		
		//-----------------------------------------------------------------------------
		// OnDestroy
		//-----------------------------------------------------------------------------
		protected void OnDestroy()
		{
			cam.targetTexture = null;
			right.renderer.material.SetTexture("_MainTex", null);
			left.renderer.material.SetTexture("_MainTex", null);
			right.renderer.material.SetTexture("_Bg", null);
			left.renderer.material.SetTexture("_Bg", null);
			
			// Reading renderer.material yields per-renderer material instances, so they and the
			// texture are destroyed here explicitly.
			Destroy(left.renderer.material);
			Destroy(right.renderer.material);
			Destroy(rt);
			left.renderer.material = null;
			right.renderer.material = null;
			rt = null;
		}
	}
}
