using System;
using Island.Model;
using Island.Tutorial;
using Island.UI;
using UniRx;

namespace Island.Register
{
	/// <summary>
	/// Last step: asks to register the chosen name and looks, sends them, and hands over to the tutorial
	/// (msgRegisterDone) or, outside it, to the camp. Back (the popup's No or the device back key) returns to
	/// the looks.
	/// </summary>
	public class StateConfirm : AbstractState
	{
		protected IDisposable disposable;
		protected CompositeDisposable disposables = new CompositeDisposable();

		public StateConfirm(UserInfo userInfo) : base(userInfo) {}

		public override void Init()
		{
			base.Init();
			disposable = BackButton.Instance.PushOperation(() =>
			{
				Fragments.Pop();
				Prev();
				return Observable.Return(true);
			});
			disposable.AddTo(disposables);
		}

		public override void FromPrevShow()
		{
			OnShow();
		}

		public override void FromNextShow()
		{
			OnShow();
		}

		protected virtual void OnShow()
		{
			TextPopup.Create().SetTitle("確認").SetText(string.Format("{0}\nこの内容で登録しますか？", userInfo.name)).HideClose()
				.SetNegative("戻る", delegate
				{
					Fragments.Pop();
					Prev();
				})
				.SetPositive("登録する", delegate
				{
					prev.SetActive(false);
					Fragments.Pop();
					Register();
				}).PushTo(true);
		}

		protected void Register()
		{
			var looks = userInfo.looks;
			Loading.Instance.Show();
			API.RegisterUser(userInfo.name, looks.sex, looks.hair, looks.eyebrow, looks.eye, looks.mouth,
					looks.skin_color, looks.eye_color, looks.hair_color)
				.Finally(() => Loading.Instance.Hide())
				.Subscribe(r =>
				{
					if (GameManager.TutorialStateNo == TutorialState.Register && TutorialController.BroadcastMessage("msgRegisterDone")) return;
					Util.UpdateTopData().Subscribe(_ => SceneManager.Instance.ChangeToBaseScene());
				}, e => prev.SetActive(true))
				.AddTo(disposables);
		}

		public override AbstractState GetPrevState()
		{
			return new StateSelectLooks(userInfo);
		}

		public override void Dispose()
		{
			base.Dispose();
			disposables.Dispose();
		}
	}
}
