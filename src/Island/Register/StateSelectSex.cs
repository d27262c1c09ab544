/*
 * Registration step that shows the male and female characters side by side and lets the player tap
 * one. Keys 1 and 2 in the position and character dictionaries stand for the Man and Woman
 * objects. From, Default, Front and Back are stage spots the characters run between. A tap goes
 * through OnClick to SelectCharacter, which sends the tapped character forward, the other back,
 * and shows a Yes/No confirm. No sends both back to Default, Yes advances, and GetNextState copies
 * the chosen looks and avatar into userInfo.
 */
using Island.Model;
using Island.Master;
using Island.UI;
using UnityEngine;
using UniRx;
using System.Linq;
using DG.Tweening;
using System.Collections.Generic;

using Island.Tutorial;

namespace Island.Register
{
	/// <summary>
	///   キャラの性別を選択する
	/// </summary>
	public class StateSelectSex : AbstractState
	{	
		#region Field
		
		protected readonly Vector3 DefaultCameraPosition = new Vector3(0.00f, 0.5f, 0.91f);
		protected readonly Vector3 DefaultCameraRotation = Vector3.zero;
		/// <summary>
		/// From sits 3 units to each side, where characters enter and exit. Default is x ±0.3 at z
		/// 3, Front steps nearer the camera to z 2, and Back retreats to z 4.
		/// </summary>
		protected readonly Dictionary<int, Vector3> From = new Dictionary<int, Vector3>
		{{1, new Vector3(-3.00f, 0.00f, 3.00f)}, {2, new Vector3(3.00f, 0.00f, 3.00f)},};
		protected readonly Dictionary<int, Vector3> Default = new Dictionary<int, Vector3>
		{{1, new Vector3(-0.30f, 0.00f, 3.00f)}, {2, new Vector3(0.30f, 0.00f, 3.00f)},};
		protected readonly Dictionary<int, Vector3> Front = new Dictionary<int, Vector3>
		{{1, new Vector3(-0.30f, 0.00f, 2.00f)}, {2, new Vector3(0.30f, 0.00f, 2.00f)},};
		protected readonly Dictionary<int, Vector3> Back = new Dictionary<int, Vector3>
		{{1, new Vector3(-0.30f, 0.00f, 4.00f)}, {2, new Vector3(0.30f, 0.00f, 4.00f)},};
		protected Character[] players;
		
		protected Dictionary<int, EquippedLooks> looks;
		protected Dictionary<int, EquippedAvatar> avatars;
		protected Dictionary<int, Character> characters;

		/// <summary>
		/// 0 means nothing is selected. SelectCharacter sets it, and the No button resets it.
		/// </summary>
		protected int selectedSex;
		protected GameObject notice;
		protected GameObject confirm;
		protected UILabel confirmLabel;
		protected CompositeDisposable disposables = new CompositeDisposable();
		#endregion
		
		#region Init
			
		public StateSelectSex(UserInfo userInfo) : base(userInfo)
		{}
		
		public override void Init()
		{
			base.Init();
			notice = ui.Find("SexNotice").gameObject;
			confirm = ui.Find("SexConfirm").gameObject;
			confirmLabel = confirm.transform.Find("Label").GetComponent<UILabel>();
			confirmLabel.text = "この性別でよろしいですか？";
			confirm.transform.Find("Yes").GetComponent<UIButton>()
				.AsClickObservable()
				.Subscribe(_ => 
				{
					Next();
					SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
				}).AddTo(disposables);
			confirm.transform.Find("No").GetComponent<UIButton>()
				.AsClickObservable()
				.Subscribe(__ => {
					SoundManager.Instance.PlaySE("Sounds/Common/SE/4");
					// No clears the choice and runs both characters back. Each run then faces
					// Vector3.back, toward the camera at lower z. Select(_ => 0) gives both
					// streams one type so Zip can wait for both before the notice returns.
					selectedSex = 0;
					confirm.SetActive(false);
					characters.Select(kvp => kvp.Value.RunTo(Default[kvp.Key]).Do(_ => kvp.Value.LookAt(kvp.Value.Position + Vector3.back)).Select(_ => 0))
						.Zip()
						.Subscribe(_ => 
						{
							notice.SetActive (true);
						})
						.AddTo(disposables);
				}).AddTo(disposables);
			// Runs after the confirm buttons are wired, which only touch characters once a click
			// arrives.
			GetCharacters();
		}
		#endregion
		
		#region Event
		
		protected virtual void GetCharacters()
		{
			this.characters = new Dictionary<int, Character>
			{
				{1, GameObject.Find("Man").GetComponent<Character>()},
				{2, GameObject.Find("Woman").GetComponent<Character>()},
			};
			// Only the Man's loader is checked, and the result decides for both characters. With
			// no avatar yet, default looks and avatars are built and applied with the CharaMake
			// component type.
			if (this.characters[1].Loader.AvatarModel == null)
			{
				this.looks = new Dictionary<int, EquippedLooks>
					{
						{Gender.Male, EquippedLooks.Default(Gender.Male)},
						{Gender.Female, EquippedLooks.Default(Gender.Female)},
					};
				this.avatars = new Dictionary<int, EquippedAvatar>
					{
						{1, EquippedAvatar.Default(looks[1])},
						{2, EquippedAvatar.Default(looks[2])},
					};
				foreach (var kvp in this.characters)
				{
					kvp.Value.SetAvatar(this.avatars[kvp.Key], this.looks[kvp.Key], AvatarLoader.ComponentType.CharaMake);
				}
			}
			else
			{
				this.looks = new Dictionary<int, EquippedLooks>
					{
						{1, this.characters[1].Loader.LooksModel},
						{2, this.characters[2].Loader.LooksModel},
					};
				this.avatars = new Dictionary<int, EquippedAvatar>
					{
						{1, this.characters[1].Loader.AvatarModel},
						{2, this.characters[2].Loader.AvatarModel},
					};
				// 外見を初期値に戻す
				foreach (var kvp in this.looks)
				{
					// Defaults are taken per existing sex, and sex itself is not overwritten.
					// Hair, face parts and the three colours are reset on the LooksModel objects
					// read from the loaders.
					var defaultLooks = EquippedLooks.Default(kvp.Value.sex);
					kvp.Value.hair = defaultLooks.hair;
					kvp.Value.eyebrow = defaultLooks.eyebrow;
					kvp.Value.eye = defaultLooks.eye;
					kvp.Value.mouth = defaultLooks.mouth;
					kvp.Value.EyeColor = defaultLooks.EyeColor;
					kvp.Value.HairColor = defaultLooks.HairColor;
					kvp.Value.SkinColor = defaultLooks.SkinColor;
				}
			}
		}
		
		public override void FromPrevShow()
		{
			title.Show("性別を決めよう！", "戻る");
			next.SetActive(false);
			prev.SetActive(false);
			turn.SetActive(false);

			// The run starts only after the Woman's loader reports loaded.
			characters[2].Loader.IsLoaded
				.Subscribe(__ =>
				{
					characters.Select(kvp => kvp.Value.RunTo(Default[kvp.Key]).Do(_ => kvp.Value.LookAt(kvp.Value.Position + Vector3.back)).Select(_ => 0))
						.Zip()
						.Subscribe(_ =>
						{
							notice.SetActive (true);
							prev.SetActive(true);
							// Tapping is enabled only after both characters reach their spots.
							// OnHide removes the handler.
							EasyTouch.On_SimpleTap += OnClick;
							TutorialController.BroadcastMessage("msgSexstobeSelected");
						});
				});
		}

		public override void FromNextShow()
		{
			title.Show("性別を決めよう！", "戻る");
			next.SetActive(false);
			prev.SetActive(false);
			turn.SetActive(false);

			var characterRunRoutine = characters
				.Select(kvp => kvp.Value
					.RunTo(Default[kvp.Key]).Do(_ => kvp.Value.LookAt(kvp.Value.Position + Vector3.back))
					.Select(_ => 0));
	
		// This if governs only the viewport slide. The camera rotation below always runs. The
		// slide eases rect x from -0.5 back by 0.5, undoing the shift made in StateSelectLooks.
		if(0.01f < Mathf.Abs(UnityEngine.Camera.main.rect.size.x))
			Observable.TakeWhile(Util.ElapsedStream(), elapsed => elapsed < 1.3f)
				.Subscribe(elapsed => {
					var easeX = Easing.EaseInOutQuad(elapsed, -0.5f, 0.5f, 1.3f);
					var rect = new Rect(easeX, 0, 1, 1);
					UnityEngine.Camera.main.rect = rect;
				});
		UnityEngine.Camera.main.transform
				.DOLocalRotate(this.DefaultCameraRotation, 1.3f);
			
			// Unlike StateSelectLooks, the camera goes to DefaultCameraPosition as a world
			// position. The UI returns once the camera move and both character runs have emitted.
			Observable.Zip(UnityEngine.Camera.main.transform
					.DOMove(DefaultCameraPosition, 1.3f)
					.AsObservable(), characterRunRoutine.Zip(), (a,b) => Unit.Default)
				.Subscribe(_ => {
					notice.SetActive(true);
					prev.SetActive(true);
					EasyTouch.On_SimpleTap += OnClick;
				});				
		}
		
		protected void OnHide()
		{	
			notice.SetActive(false);
			confirm.SetActive(false);
			EasyTouch.On_SimpleTap -= OnClick;
		}
		public override void ToNextHide()
		{
			title.Hide();
			foreach (var kvp in characters)
			{
				// Going forward, the chosen character stays in place and only the other runs off
				// to its From side.
				if (kvp.Key != selectedSex) kvp.Value.RunTo(From[kvp.Key]);
			}
			
			this.OnHide();
		}
		public override void ToPrevHide()
		{
			title.Hide();
			foreach (var kvp in this.characters)
			{
				kvp.Value.RunTo(From[kvp.Key]);
			}
			
			this.OnHide();
		}
		#endregion

		#region Callback

		protected void OnClick(Gesture gesture)
		{
			RaycastHit hit;
			Ray ray = UnityEngine.Camera.main.ScreenPointToRay(gesture.position);
			if (Physics.Raycast(ray, out hit))
			{
				// A hit on any collider other than the two characters is ignored.
				var selectedPair = this.characters.Where(kvp => kvp.Value.gameObject == hit.collider.gameObject);
				if (selectedPair.Count() != 0)
				{
					SelectCharacter(selectedPair.First().Key);
				}
			}
		}
		
		protected void SelectCharacter(int sex)
		{
			// Trace: tap Man, so selectedSex becomes 1. Tap Man again and it returns early. Tap
			// Woman before confirm shows and it switches to 2, swapping Front and Back.
			if (selectedSex == sex || confirm.activeSelf) return;
			SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
			notice.SetActive(false);
			selectedSex = sex;
			foreach (var kvp in this.characters)
			{
				if (kvp.Key == sex)
				{
					kvp.Value.RunTo(Front[kvp.Key])
						.Subscribe(_ =>
						{
							// Both runs show confirm on completion, so it appears when the first
							// of the two finishes.
							confirm.SetActive(true);
						});
				}
				else
				{
					kvp.Value.RunTo(Back[kvp.Key])
						.Subscribe(_ =>
						{
							confirm.SetActive(true);
						});
				}
			}
		}

		#endregion
		
		public override AbstractState GetNextState()
		{
			// selectedSex is expected to be 1 or 2 here, set by a tap before Yes triggers Next.
			this.userInfo.looks = this.looks[selectedSex];
			this.userInfo.avatar = this.avatars[selectedSex];
			return new StateSelectLooks(this.userInfo);
		}

		public override AbstractState GetPrevState()
		{
			return new StateRegisterName(this.userInfo);
		}
		
		public override void Dispose() 
		{
			base.Dispose();
			this.disposables.Dispose();
		}
	}
}
