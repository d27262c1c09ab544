/*
 * Registration step where the player edits the appearance of the character picked earlier, chosen
 * as the Man or Woman object by userInfo.looks.sex. Init wires drag rotation and the emotion
 * buttons. FromPrevShow slides the camera viewport and moves the camera to a wide framing. Only
 * when that move completes does it show the LooksSelector and subscribe to its type changes and
 * its end signal. OnChangeLooksType then switches the camera between a wide shot for hair and skin
 * and a close shot for face parts. Button and selector subscriptions collect in disposables, which
 * Dispose releases.
 */
using Island.Model;
using Island.Master;
using Island.UI;
using UnityEngine;
using UniRx;
using System;
using System.Linq;
using DG.Tweening;

using Island.Tutorial;

namespace Island.Register
{
	/// <summary>
	///   キャラの外見を選択する
	/// </summary>
	public class StateSelectLooks : AbstractState
	{
		
		#region Field
		
		/// <summary>
		/// Camera positions are offsets added to character.Position rather than world coordinates.
		/// The default shot sits 1.30 behind on z, and the focus shot moves in to 0.53 for facial
		/// parts.
		/// </summary>
		protected readonly Vector3 DefaultCameraPosition = new Vector3(0.00f, 0.83f, -1.30f);
		protected readonly Vector3 DefaultCameraRotation = new Vector3(8.48f, 0f, 0f);
		protected readonly Vector3 FocusCameraPosition = new Vector3(0.02f, 0.85f, -0.53f);
		/// <summary>
		/// 356 degrees on x is the same as -4, so the focus shot tilts slightly the other way from
		/// the default 8.48 degree pitch.
		/// </summary>
		protected readonly Vector3 FocusCameraRotation = new Vector3(356.00f, 0f, 0f);

		protected Character character;
		protected LooksSelector looksSelector;
		protected CompositeDisposable disposables = new CompositeDisposable();
		#endregion

		#region Init

		public StateSelectLooks(UserInfo userInfo) : base(userInfo)
		{}
		
		public override void Init()
		{
			base.Init();
			var characterObj =
				userInfo.looks.sex == Gender.Male ?
				GameObject.Find("Man") :
				GameObject.Find("Woman");

			this.character = characterObj.GetComponent<Character>();
			// 前から背中が見えるのが嫌なので半径を微調整
			this.character.GetComponent<CapsuleCollider>().radius = 0.35f;
			// LooksSelectorのセットアップ
			this.looksSelector = UnityEngine.GameObject.Find("UI Root/Camera").transform.Find("LooksSelector").GetComponent<LooksSelector>();
			
			// The handler is removed in ToPrevHide, which ToNextHide also calls.
			EasyTouch.On_Drag += OnDrag;
		
			// Shared by every emotion button's closure. It holds the name of the button whose
			// animation is running and is set back to string.Empty when that Animate stream emits.
			string namePlayAnime = null;
			Enumerable.Range(0, ui.Find("Emotions").childCount)
				.Select(i => ui.Find("Emotions").GetChild(i))
				.Do( t => t.GetComponent<UIButton>().AsClickObservable().Subscribe( button => {
					string[] nameAnimes = null;
					switch (t.name)
					{
					case "Joy": nameAnimes = new string[]{"Joy"}; break;
					case "Angry": nameAnimes = new string[]{"Angry"}; break;
					case "Handwave": nameAnimes = new string[]{"100331_Handwave"}; break;
					// Clap hands three clip names to Animate as one array. The other buttons pass
					// a single clip.
					case "Clap":nameAnimes = new string[]{"Clap1","Clap2","Clap3"}; break;
					case "Sad": nameAnimes = new string[]{"100531_Disappointed"}; break;
					default:;break;
					}
					
					// 一人同時再生は禁止
					if (namePlayAnime != t.name)
					{
						namePlayAnime = t.name;
						character
							.Animate(nameAnimes, true)
							.Subscribe(x =>{
								namePlayAnime = string.Empty;
							});
					}
				} ).AddTo(disposables));
				
				TutorialController.BroadcastMessage("msgLookstobeSelected");
		}

		protected void OnDrag(Gesture gesture)
		{
			Ray ray =  UnityEngine.Camera.main.ScreenPointToRay(gesture.position);
			RaycastHit hitInfo = new RaycastHit();
			// The ray is limited to 9 units and may hit any collider, not only the character.
			// Dragging 10 pixels right rotates the character by -10 degrees about y.
			if (Physics.Raycast(ray, out hitInfo, 9)) 
			{
				// y軸回転
				this.character.Rotate(new Vector3(0, -gesture.deltaPosition.x, 0));
			}
		}
		#endregion
	
		#region Event

		protected void OnChangeLooksType(LooksType type)
		{
			//新しい要素をセットしたときにカメラアニメを止め
			UnityEngine.Camera.main.transform.DOKill();
			switch (type)
			{
			// Hair and skin colour show the turn control and return to the wide framing. The face
			// parts below hide it and zoom in. Both use 0.5 second OutCubic tweens.
			case LooksType.Hair:
			case LooksType.SkinColor:
				turn.SetActive(true);
				UnityEngine.Camera.main.transform
					.DOLocalRotate(DefaultCameraRotation, 0.5f)
					.SetEase(Ease.OutCubic);
				UnityEngine.Camera.main.transform
					.DOMove(character.Position + DefaultCameraPosition, 0.5f)
					.SetEase(Ease.OutCubic);
				break;
			
			case LooksType.Eyebrow:
			case LooksType.Eye:
			case LooksType.Mouth:
				turn.SetActive(false);
				UnityEngine.Camera.main.transform
					.DOLocalRotate(FocusCameraRotation, 0.5f)
					.SetEase(Ease.OutCubic);
				UnityEngine.Camera.main.transform
					.DOMove(character.Position + FocusCameraPosition, 0.5f)
					.SetEase(Ease.OutCubic);
				break;

			default: break;
			}
		}

		public override void FromPrevShow()
		{
			InitializeLooksSelector(looksSelector);
			title.Show("外見を決めよう！", "戻る");
			Debug.Log("かくにん。"+next+prev);
			next.SetActive(false);
			prev.SetActive(false);
			turn.SetActive (true); 

			// For 1.3 seconds the viewport rect's x is driven by the quad ease from 0 toward -0.5,
			// shifting the rendered view sideways. StateSelectSex eases it back from -0.5.
			Observable.TakeWhile(Util.ElapsedStream(), elapsed => elapsed < 1.3f)
				.Subscribe(elapsed => {
					var easeX = Easing.EaseInOutQuad(elapsed, 0f, -0.5f, 1.3f);
					var rect = new Rect(easeX, 0, 1, 1);
					UnityEngine.Camera.main.rect = rect;
				});
			UnityEngine.Camera.main.transform
				.DOLocalRotate(DefaultCameraRotation, 1.3f);
			UnityEngine.Camera.main.transform
				.DOMove(character.Position + DefaultCameraPosition, 1.3f)
				.OnComplete(() => {
					prev.SetActive(true);
					looksSelector.Show();
					looksSelector.OnSelectType
						.Subscribe(OnChangeLooksType)
						.AddTo(disposables);
					looksSelector.End
						.Where(isEnd => isEnd)
						.Subscribe(isEnd => {
							// The next button stays hidden from entry until LooksSelector.End
							// emits true.
							next.SetActive(true);
						})
						.AddTo(disposables);
				});
		}
		
		/// <summary>
		///   LooksSelectorを初期化する
		/// </summary>
		protected virtual void InitializeLooksSelector(LooksSelector looksSelector)
		{
			// The same looks object is passed as both arguments. The method is virtual so a
			// subclass can supply a different pair.
			looksSelector.SetModel(this.userInfo.looks, this.userInfo.looks);
		}
		
		public override void FromNextShow()
		{
			title.Show("外見を決めよう！", "戻る");
			turn.SetActive(true);
			// Calling FromPrevShow makes a return from the following step replay the full entry
			// sequence.
			FromPrevShow();
		}

		public override void ToPrevHide()
		{
			// ドラッグ無効化
			EasyTouch.On_Drag -= OnDrag;
			next.SetActive(false);
			prev.SetActive(false);
			turn.SetActive(false);
			looksSelector.Hide();
			title.Hide();
		}
		public override void ToNextHide()
		{
			this.ToPrevHide();
		}
		#endregion
		
		public override AbstractState GetNextState()
		{
			// The userInfo handed on carries the looks edited in this step.
			return new StateConfirm(this.userInfo);
		}
		public override AbstractState GetPrevState()
		{
			return new StateSelectSex(this.userInfo);
		}

		public override void Dispose() 
		{
			base.Dispose();
			this.disposables.Dispose();
		}
	}
}
