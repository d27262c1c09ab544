using System.Linq;
using System;
using UnityEngine;
using UniRx;

namespace Island.Tutorial
{
	/// <summary>
	/// The guide bird with its speech balloon. A line is typed out, then a tap on the guide is
	/// passed on through WhenClickedAfterSpeakDone. A line without text or tip halts the guide:
	/// taps are held back until ReleaseHaltState, which moves on as if tapped.
	/// </summary>
	public abstract class NaviCharaBase : MonoBehaviour
	{
		public enum State { Hidden, Speaking, WaitClick, Halt }

		readonly Subject<Unit> clicked = new Subject<Unit>();
		readonly ReactiveProperty<State> state = new ReactiveProperty<State>(State.Hidden);
		ReplaySubject<Unit> speaking;
		string currentSelif = string.Empty;

		protected Bird bird;
		protected UILabel label;
		protected TypeWriterFx writer;
		protected UIWidget bg;
		protected Transform tipAnchor;

		public IObservable<State> ReactiveState { get { return state; } }
		public State CurrentState { get { return state.Value; } }
		public string Text { get { return label != null ? label.text : currentSelif; } }

		public IObservable<Unit> WhenClickedAfterSpeakDone { get { return clicked; } }

		/// <summary>
		/// While off, taps go through the background to what lies under the guide.
		/// </summary>
		public bool EnableOverlay
		{
			get { return bg == null || bg.GetComponent<Collider>() == null || bg.GetComponent<Collider>().enabled; }
			set { if (bg != null && bg.GetComponent<Collider>() != null) bg.GetComponent<Collider>().enabled = value; }
		}

		protected virtual void Awake()
		{
			bird = GetComponentsInChildren<Bird>(true).FirstOrDefault();
			label = GetComponentsInChildren<UILabel>(true).FirstOrDefault();
			if (label != null) writer = label.GetComponent<TypeWriterFx>();
			var bgt = transform.Find("Bg");
			if (bgt != null) bg = bgt.GetComponent<UIWidget>();
			tipAnchor = transform.Find("Tip") ?? transform;
		}

		public IObservable<Unit> ShowAndSpeak(string selif, Bird.Anime anime)
		{
			var done = Begin(anime);
			currentSelif = selif ?? string.Empty;
			if (currentSelif == string.Empty) {
				if (label != null) label.text = string.Empty;
				state.Value = State.Halt;
				Finish(done, State.Halt);
				return done;
			}
			if (writer != null) {
				writer.CallBack = () => Finish(done, State.WaitClick);
				writer.Write(currentSelif);
			} else {
				if (label != null) label.text = currentSelif;
				Finish(done, State.WaitClick);
			}
			return done;
		}

		public IObservable<Unit> ShowAndSpeak(CTips.Tips tip, Bird.Anime anime)
		{
			var done = Begin(anime);
			currentSelif = string.Empty;
			if (label != null) label.text = string.Empty;
			tipAnchor.ShowTip(tip, () => Finish(done, State.WaitClick));
			return done;
		}

		ReplaySubject<Unit> Begin(Bird.Anime anime)
		{
			if (!gameObject.activeSelf) gameObject.SetActive(true);
			if (bird != null && bird.objs != null && bird.objs.Length > 0) bird.Play(anime);
			CTips.Instance.Hide();
			speaking = new ReplaySubject<Unit>();
			state.Value = State.Speaking;
			return speaking;
		}

		void Finish(ReplaySubject<Unit> done, State next)
		{
			if (done != speaking) return;
			speaking = null;
			if (label != null && next == State.WaitClick) label.text = currentSelif;
			state.Value = next;
			done.OnNext(Unit.Default);
			done.OnCompleted();
		}

		/// <summary>
		/// A tap while the line is typed shows it whole; a tap after it passes on.
		/// </summary>
		void OnClick()
		{
			if (state.Value == State.Speaking && writer != null && writer.IsBusy) {
				writer.Stop();
			} else if (state.Value == State.WaitClick) {
				clicked.OnNext(Unit.Default);
			}
		}

		public void ForceWhenClicked()
		{
			clicked.OnNext(Unit.Default);
		}

		public void ReleaseHaltState()
		{
			if (state.Value != State.Halt) return;
			state.Value = State.WaitClick;
			clicked.OnNext(Unit.Default);
		}

		/// <summary>
		/// Leaves the guide visible but its dark background transparent.
		/// </summary>
		public void SetBgClear()
		{
			if (bg != null) bg.alpha = 0f;
		}

		public IObservable<Unit> Hide(Action onDone = null)
		{
			speaking = null;
			currentSelif = string.Empty;
			if (label != null) label.text = string.Empty;
			CTips.Instance.Hide();
			state.Value = State.Hidden;
			gameObject.SetActive(false);
			Extention.Call(onDone);
			return Observable.Return(Unit.Default);
		}
	}
}
