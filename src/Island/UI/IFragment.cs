using System;
using UniRx;

namespace Island.UI
{
	/// <summary>
	/// A screen that Fragments stacks: blocks, popups and popup contents.
	/// </summary>
	public interface IFragment
	{
		bool CanBack { get; }
		bool IsHideBefore { get; }
		bool IsShow { get; }
		IObservable<Unit> FromBeforeShow();
		IObservable<Unit> FromAfterShow();
		IObservable<Unit> ToBeforeHide();
		IObservable<Unit> ToAfterHide();
		void Unshift();
	}
}
