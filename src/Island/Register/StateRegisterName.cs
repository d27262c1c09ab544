/*
 * Drives the name-entry step of registration. Init wires the NameInput panel's OK button; pressing
 * it runs the local checks and the server name check, stores the accepted name on the shared
 * UserInfo, and moves on to the sex selection state, either at once or through the tutorial
 * guide's callback. The show and hide calls only toggle the panel and header, so Init must run
 * before them.
 */
using System;
using System.Collections;
using Island.Model;
using Island.Tutorial;
using Island.UI;
using UniRx;
using UnityEngine;

namespace Island.Register
{
	/// <summary>
	/// First step: the player types a name (the "NameInput" panel: Input, OK, Error). The same rules as the
	/// name change apply, then the server's name check; a passed name goes to the tutorial guide
	/// (msgUserInputDone), whose callback moves on.
	/// </summary>
	public class StateRegisterName : AbstractState
	{
		protected GameObject panel;
		protected UIInput input;
		protected UILabel error;
		protected CompositeDisposable disposables = new CompositeDisposable();

		public StateRegisterName(UserInfo userInfo) : base(userInfo) {}

		public override void Init()
		{
			base.Init();
			panel = ui.Find("NameInput").gameObject;
			input = panel.transform.Find("Input").GetComponent<UIInput>();
			error = panel.transform.Find("Error").GetComponent<UILabel>();
			if (!string.IsNullOrEmpty(userInfo.name)) input.value = userInfo.name;
			panel.transform.Find("OK").GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ => OnOK()).AddTo(disposables);
		}

		/// <summary>
		/// Fails without a server call when the name is empty, equals the fixed prompt text, or is
		/// longer than 15 characters, so a 16-character name is refused locally. Otherwise the
		/// server answer passes only when it has no invalid_result, whose text becomes the error
		/// message.
		/// </summary>
		public static IObservable<string> Validate(string name)
		{
			if (string.IsNullOrEmpty(name) || name == "名前を入れてね")
				return Observable.Throw<string>(new Exception("名前を入力してください"));
			if (15 < name.Length)
				return Observable.Throw<string>(new Exception("名前が長すぎます"));
			return API.CheckName(name).SelectMany(r =>
			{
				var invalid = r.GetJson()["invalid_result"];
				return invalid == null ? Observable.Return(name) : Observable.Throw<string>(new Exception(invalid.ToString()));
			});
		}

		protected void OnOK()
		{
			error.gameObject.SetActive(false);
			Loading.Instance.Show();
			// Finally hides the loading indicator after both success and error, so it never stays
			// up after a refused name.
			Validate(input.value).Finally(() => Loading.Instance.Hide()).Subscribe(name =>
			{
				SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
				userInfo.name = name;
				panel.SetActive(false);
				Action callback = Next;
				// Next is called directly outside the Register tutorial step, or when
				// BroadcastMessage returns false; when the guide takes the message, it is handed
				// the callback and Next runs only when the guide invokes it.
				if (GameManager.TutorialStateNo != TutorialState.Register
					|| !TutorialController.BroadcastMessage("msgUserInputDone", new Hashtable { { "username", name }, { "callback", callback } }))
					callback();
			}, e =>
			{
				error.text = e.Message;
				error.gameObject.SetActive(true);
			}).AddTo(disposables);
		}

		public override void FromPrevShow()
		{
			title.Show("名前を決めよう！", "戻る");
			prev.SetActive(false);
			next.SetActive(false);
			turn.SetActive(false);
			error.gameObject.SetActive(false);
			panel.SetActive(true);
		}

		public override void FromNextShow()
		{
			FromPrevShow();
		}

		public override void ToNextHide()
		{
			title.Hide();
			panel.SetActive(false);
		}

		public override void ToPrevHide()
		{
			ToNextHide();
		}

		public override AbstractState GetNextState()
		{
			return new StateSelectSex(userInfo);
		}

		public override void Dispose()
		{
			disposables.Dispose();
		}
	}
}
