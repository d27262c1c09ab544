/*
 * Runs the tutorial's quest intro: a camera fly-through, then the navi character's line, then a
 * clear request to the server. Awake sets up the camera component, fade texture, music and
 * disabled buttons, and makes SceneManager's onReady start CameraWork one second later. CameraWork
 * chains three curved camera segments, a fade, an overhead move, a second fade and a final snap,
 * then calls IntroduceNavichara. Two seconds later seqHajimari speaks, and only when the speech
 * completes does EndOfSequence send the clear call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UniRx;
using UnityEngine;
using LitJson;
using DG.Tweening;
using System.Linq;

namespace Island.Tutorial
{
	public class TutorialQuestionState : TutorialStateBase
	{

		TutorialQuestCameraWork questcamera;

		UITexture fadetexture;

		/// <summary>
		/// Camera waypoints: indices 0 to 4 are at eye height, 5 and 6 look straight down (x
		/// rotation 90) from height 20, and 7 is the closing view.
		/// </summary>
		static readonly List<PosRot> posrots = new List<PosRot>
		{
			new PosRot(new Vector3(1.5f, 1f, -40f), new Vector3(0f, 180f, 0f)),
			new PosRot(new Vector3(1.5f, 1f, -17.0f), new Vector3(0f, 180f, 0f)),
			new PosRot(new Vector3(-2.7f, 1f, -12f), new Vector3(0f, 150f, 0f)),
			new PosRot(new Vector3(-9f, 1f, -6f), new Vector3(0f, 175f, 0f)),
			new PosRot(new Vector3(-5.5f, 1f, 10f), new Vector3(0f, 190f, 0f)),
			new PosRot(new Vector3(-2f, 20f, -30f), new Vector3(90f, 180f, 0f)),
			new PosRot(new Vector3(-2f, 20f, 20f), new Vector3(90f, 180f, 0f)),
			new PosRot(new Vector3(0f, 1f, 25f), new Vector3(0, 180, 0))
		};




		//  再会セリフ開始
		void seqHajimari()
		{
			// EndOfSequence runs only once the speech observable emits.
			NaviCharaSpeakThenHide(Selifs.Question.selif)
				.Subscribe(_ =>
				{
					EndOfSequence(null);
				})
				.AddTo(temporaryDisposables);

		}




		void CameraWork()
		{
			float duration = .7f;
			BrushFx.Instance.Text("drarilia").Show();
			// The handler clears itself before showing the second text, so it does not stay
			// attached afterwards.
			BrushFx.Instance.onDone = () =>
			{
				BrushFx.Instance.onDone = null;
				BrushFx.Instance.Text("トゥモローアイランド").Show();
			};
			// Each curved segment takes four consecutive waypoints; the third repeats posrots[4]
			// because there is no later ground point.
			questcamera.CatmullRomCameraTransform(posrots[0], posrots[1], posrots[2], posrots[3], duration, true)
				.SelectMany(_ =>questcamera.CatmullRomCameraTransform(posrots[1], posrots[2], posrots[3], posrots[4], duration, true))
				.SelectMany(_ =>questcamera.CatmullRomCameraTransform(posrots[2], posrots[3], posrots[4], posrots[4], duration, true))
				.SelectMany(_ =>
				{
					// This subject passes the inner fade-then-overhead-move chain to the outer
					// stream, firing once and completing when that move finishes.
					var sub1 = new Subject<Unit>();
					Debug.Log("bug check1");
					fadetexture.FadeInFx(questcamera.currentmaincamposrot)
						.SelectMany(__ 
							=>questcamera.MoveCameraTransform(posrots[5], posrots[6], duration * 2))
						.Subscribe(__ =>
								   {
										sub1.OnNext(Unit.Default);
										sub1.OnCompleted();
									})
								   .AddTo(disposablesOnDestroy);
					return sub1.AsObservable();
				})
				.SelectMany(_ =>
							{
								Debug.Log("bug check3");
								// A second fade covers the jump from the overhead view to the
								// final waypoint.
								return fadetexture.FadeInFx(questcamera.currentmaincamposrot);
							}
				   )
				.SelectMany(_ =>
							{
								Debug.Log("bug check4");
								Debug.Log(posrots[7]);
								return questcamera.SetTransform(posrots[7]);
							}
				   )
				.Subscribe(_ =>
						   {
								Debug.Log("bug check5");
								IntroduceNavichara();
				   })
				.AddTo(disposablesOnDestroy);
		}


		//  ナビ登場
		protected void IntroduceNavichara()
        {
            // 移動後セリフ
            Observable.Timer(TimeSpan.FromSeconds(2))
                .Subscribe(_ =>
                {
                    seqHajimari();
                })
                .AddTo(temporaryDisposables)
               ;
        }

		// 3戦開始後ですよクエスト
		protected override void EndOfSequence(IObservable<Unit> stream)
		{

			// All three palette values sent to the server are zero.
			List<int> palettes = new List<int> { 0, 0, 0 };

			// The server response is reduced to Unit, so the base class only waits for the request
			// to finish.
			base.EndOfSequence(
				API.TutorialCleared1(palettes[0], palettes[1], palettes[2])
				.Select(res => Unit.Default)
			);
		}


		protected override void Awake()
		{
			base.Awake();
			SoundManager.Instance.ReplaceBGM("Sounds/Common/BGM/bgm_title", "Sounds/Base/BGM/bgm_dreamnote");

			questcamera = gameObject.AddComponent<TutorialQuestCameraWork>();

			questcamera.MakeCameraWorkReady();

			// 同じ設定に変更(jit=1)
			questcamera.ChangeJitterSetting((int)JiiterMode.Setting1);

			// The camera starts at posrots[1], while the first curved segment is given posrots[0]
			// as its first point.
			questcamera.SetTransform(posrots[1]);

			fadetexture = Util.NGUIFindDeep("FadeTexture", true).GetComponent<UITexture>();

			//   ナビチャラウィンドウはここだけ背景もクリア
			varNaviCharaL.SetBgClear();

			DisableButtons();

			// Assigning onReady replaces any handler already set; the fly-through starts one
			// second after the scene reports ready.
			SceneManager.Instance.onReady = () =>
			{

				Observable.Timer(TimeSpan.FromSeconds(1))
					.Subscribe(_ =>
					{
						CameraWork();

					})
					.AddTo(disposablesOnDestroy)
				   ;

			};

		}

		/**
        * ボタンを無効にする
        */
		void DisableButtons()
		{
			GameObject.Find("UI Root/Camera/BaseUI/Info").transform.Enable(false);
			GameObject.Find("UI Root/Camera/BaseUI/Build").transform.Enable(false);
			GameObject.Find("UI Root/Camera/BaseUI/PinterestMenu").transform.Enable(false);
			// DreamNote is deactivated entirely, while the other controls are only disabled.
			GameObject.Find("UI Root/Camera/BaseUI/DreamNote").SetActive(false);

			GameObject.Find("UI Root/Camera/Header/Diamond/Button").transform.Enable(false);
			GameObject.Find("UI Root/Camera/Header/Coin/Button").transform.Enable(false);
		}
	}
}
