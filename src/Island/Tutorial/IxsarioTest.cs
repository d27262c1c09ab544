/*
 * A debug MonoBehaviour: OnGUI draws buttons that fire effect singletons cached in Awake.
 * Protected helpers either run dialogue on the NaviCharaL instance or tween a camera transform.
 * Each helper reports progress through a UniRx observable that completes at the end. The dialogue
 * helpers advance only on navil's WhenClickedAfterSpeakDone events, so Awake must run before they
 * are called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using System;
using UniRx;
using Island.Base;
using Island.Master;
using Island.Model;

namespace Island.Tutorial
{
	public class IxsarioTest : MonoBehaviour
	{
		NaviCharaL navil;
		NaviCharaS navis;
		Yajirushi2d yajirushi2d;
		Navi[]          selif   = new []{
			new Navi(CTips.Tips.ItemGet, Bird.Anime.Normal),
			new Navi("あいうえおかきくけこ", Bird.Anime.Normal),
			new Navi(CTips.Tips.Operation, Bird.Anime.Normal),
			new Navi("あいうえおかきくけこ", Bird.Anime.Normal),
		};
		PosRot[]        posrots = new []{
			new PosRot(new Vector3(-140, -240, 0), Vector3.zero),
			new PosRot(new Vector3(260, 110, 0), Vector3.zero),
			new PosRot(new Vector3(-90, 270, 0), Vector3.zero),
		};
		int index;
		GameObject obj;
		NGUITweenAnimation animation;
		TutorialLongTapNotify notify;
		Headline headline;

		public GameObject dreamnote;

		AvatarGetFx avatargetfx;
		Kinou kinou;
		TutorialGetDiaOrCoin getdiaorcoin;
		Transform mainquestcamera;

		string text = "あいうえお[ff0000]かきくけこ[-]あいうえおかきくけこあいうえおかきくけこあいうえおかきくけこ";

		System.Text.StringBuilder sb;
		void Awake()
		{
			getdiaorcoin = TutorialGetDiaOrCoin.Instance;

			var str = "[ff0000]ギフトボックスから受け取ってね！[-]";

			sb = new System.Text.StringBuilder(str);

			navil = NaviCharaL.Instance;
			avatargetfx = AvatarGetFx.Instance;
		}

		/// <summary>
		/// The buttons form an else-if chain, so once one reports a click, the buttons below it are
		/// not drawn in that event.
		/// </summary>
		void OnGUI()
		{
			Vector2 size = new Vector2(100, 100);
			Util.AutoResizeGUI(640, 1136);
			if (GUILayout.Button("test", GUILayout.Width(size.x), GUILayout.Height(size.y)))
			{
				avatargetfx.Show(new List<int>());
			}
			else if (GUILayout.Button("test", GUILayout.Width(size.x), GUILayout.Height(size.y)))
			{
			}
			else if (GUILayout.Button("brushfx", GUILayout.Width(size.x), GUILayout.Height(size.y)))
			{
				BrushFx.Instance.Text("サンプルスタジオ").Show();
				// This is set after the first Show. The handler clears itself before showing the
				// second text, so that text's completion does not run it again and exactly two
				// texts play in order.
				BrushFx.Instance.onDone = () => {
					BrushFx.Instance.onDone = null;
					BrushFx.Instance.Text("トゥモローアイランド").Show();
				};
			}
		}


		/// <summary>
		/// Snaps the camera to from, then tweens local X, Y and Z separately, plus rotation, all
		/// over the same duration. The observable emits once and completes when the rotation tween
		/// finishes.
		/// </summary>
		public IObservable<Unit> MoveCameraTransformTemp(PosRot from, PosRot To, float duration=1, bool xcurve = false, bool zcurve = false)
		{
			Subject<Unit> subject = new Subject<Unit>();

			Debug.Log("from "+from.position+from.eulerangles);
			mainquestcamera.transform.position = from.position;
			mainquestcamera.transform.eulerAngles = from.eulerangles;

			// X and Z start paused so an optional ease can be set before Play. With xcurve true, X
			// eases in quadratically while Y uses Ease.Unset, which bends the path.
			var mx = mainquestcamera.transform.DOLocalMoveX(To.position.x, duration).SetAutoKill().Pause();
			var my = mainquestcamera.transform.DOLocalMoveY(To.position.y, duration).SetAutoKill().SetEase(Ease.Unset);
			var mz = mainquestcamera.transform.DOLocalMoveZ(To.position.z, duration).SetAutoKill().Pause();

			if (xcurve)mx.SetEase(Ease.InQuad);
			if (zcurve)mz.SetEase(Ease.InQuad);


			mx.Play();
			mz.Play();

			mainquestcamera.transform.DORotate(To.eulerangles, duration).SetAutoKill().SetEase(Ease.Unset).OnComplete(()=>{

				subject.OnNext(Unit.Default);
				subject.OnCompleted();
			});

			return subject.AsObservable();
		}



		/// <summary>
		/// Shows the first entry at once, then each click after speech finishes shows the next.
		/// With two entries: entry 0 is shown and index becomes 1; a click shows entry 1 and index
		/// becomes 2; the next click hides, emits and completes. An empty array throws at the first
		/// read.
		/// </summary>
		protected IObservable<Unit> NaviCharaShowThenHide(params Navi[] naviset)
		{
			Subject<Unit> subject = new Subject<Unit>();
			CompositeDisposable disposables = new CompositeDisposable();
			int index = 0;

			Navi[] navis = naviset;

			Navi current;

			current = navis[index++];
			Debug.Log(current);

			if (current.Tip == CTips.Tips.None)
				navil.ShowAndSpeak(current.Selif, current.Anime);
			else
				navil.ShowAndSpeak(current.Tip, current.Anime);

			navil.WhenClickedAfterSpeakDone
				.Subscribe(_ =>
				{
					Debug.Log("index vs count " + index + ", " + naviset.Count());

					if ( index >= naviset.Count() )
					{
						// Disposed before Hide so that clicks during hiding cannot advance the
						// sequence again.
						disposables.Dispose();

						System.Action callback = () => {
							Debug.Log("callback");
							subject.OnNext(Unit.Default);
							subject.OnCompleted();
						};

						navil.Hide(() => {
							callback.Call();
						});
					}
					else
					{
						current = navis[index++];
						Debug.Log("ShowAndSpeak");

						if (current.Tip == CTips.Tips.None)
							navil.ShowAndSpeak(current.Selif, current.Anime);
						else
							navil.ShowAndSpeak(current.Tip, current.Anime);
					}
				}).AddTo(disposables);

			return subject.AsObservable();
		}


		/// 順にしゃべるまでトータルでやる 
		/// 
		/// Subscribe後にspeakしているので注意
		/// こいつから漏れたのはトラブった時は一括で取りあげる必要ありだ。
		protected IObservable<Tuple<int>> ConsecutiveSelif(IEnumerable<Navi> _naviset, bool isimmediate = false)
		{
			Subject<Tuple<int>> subject = new Subject<Tuple<int>>();
			CompositeDisposable
				disposable = new CompositeDisposable();
			Navi[] naviset = _naviset.ToArray();
			// Starts at -1 because the forced click below increments it to 0 before the first line
			// is spoken.
			int indexselif = -1;
			// Set while a line is in progress, so the Where filter drops extra clicks. It is
			// cleared after each emission or once Hide completes.
			bool semaphore = false;

			navil.ReactiveState.Subscribe (state => {
				Debug.Log(state);
			});


			navil
				.WhenClickedAfterSpeakDone
				.Where(_ => semaphore==false)
				.SelectMany(_ =>
				{
					semaphore = true;
					indexselif++;
					// Reaching the count returns an immediate Unit, so the Subscribe branch hides
					// and completes. With two entries, the forced click emits 0, the next click
					// emits 1, and the third hides and completes.
					if (indexselif == naviset.Count())
					{
						return Observable.Return(Unit.Default);
					}
					else
					{
						if (naviset[indexselif].Tip == CTips.Tips.None)
							return navil.ShowAndSpeak(naviset[indexselif].Selif, naviset[indexselif].Anime);
						else
							return navil.ShowAndSpeak(naviset[indexselif].Tip, naviset[indexselif].Anime);
					}
				})
				.Subscribe(_ =>
				{
					Debug.Log("index/navicount" + indexselif + "/" + naviset.Count() );

					if (indexselif >= naviset.Count() )
					{
						navil.Hide(
							() => {
								subject.OnCompleted();
								disposable.Dispose();
								semaphore = false;
							});
					}
					else
					{
						subject.OnNext(new Tuple<int>(indexselif));
						semaphore = false;
					}

				}).AddTo(disposable);

			// Triggers the first step through the pipeline already subscribed above, so entry 0 is
			// spoken now rather than on the user's first click.
			navil.ForceWhenClicked();
				
			
			return subject.AsObservable();
		}
	}
}
