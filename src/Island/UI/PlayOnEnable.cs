using UnityEngine;
using System.Linq;

namespace Island.UI
{
	/// <summary>
	/// Play on enable.
	/// </summary>
	public class PlayOnEnable : MonoBehaviour
	{
		/// <summary>
		/// オンスタートで非アクティブにするかどうか
		/// </summary>
		public bool DisableOnStart = false;

		/// <summary>
		/// エンドで非アクティブにするかどうか
		/// </summary>
		public bool DisableOnEnd = true;

		/// <summary>
		/// tweeners
		/// </summary>
		protected UITweener[] tweeners;

		/// <summary>
		/// ラスト
		/// </summary>
		UITweener last;
		
		/// <summary>
		/// マイゲームオブジェクト
		/// </summary>
		GameObject myGameObject;

		/// <summary>
		/// アウェイク
		/// </summary>
		protected virtual void Awake ()
		{
			myGameObject = this.gameObject;
			tweeners = this.gameObject.GetComponentsInChildren<UITweener>();
			// Only Once-style tweens come to an end. The one with the largest delay plus duration
			// finishes last: 0.2 + 1.0 = 1.2 s beats 1.0 s. Its onFinished drives OnAnimationEnd.
			last = tweeners
				.Where (t => t.style == UITweener.Style.Once)
				.OrderByDescending (t => t.delay + t.duration)
				.FirstOrDefault ();
			
			// With no Once tween, OnAnimationEnd is never called and DisableOnEnd has no effect.
			if (last != null) {
				EventDelegate.Add (last.onFinished, OnAnimationEnd);
			}
		}

		/// <summary>
		/// スタート
		/// </summary>
		protected virtual void Start ()
		{
			if (DisableOnStart) {
				myGameObject.SetActive (false);
			}
		}
		
		/// <summary>
		/// イネーブル
		/// </summary>
		protected virtual void OnEnable ()
		{
			foreach (UITweener tweener in tweeners) {
				tweener.PlayForward ();

			}
		}
		
		/// <summary>
		/// ディセーブル
		/// </summary>
		protected virtual void OnDisable ()
		{
			foreach (UITweener tweener in tweeners) {
				// Reset on disable so the next enable replays from the start.
				tweener.ResetToBeginning ();
			}

		}
		
		/// <summary>
		/// アニメーションエンド
		/// </summary>
		protected virtual void OnAnimationEnd ()
		{
			if (DisableOnEnd) {
				myGameObject.SetActive (false);
			}
		}
		
		/// <summary>
		/// 廃止
		/// </summary>
		protected virtual void OnDestroy ()
		{
			// Unregistered on destroy so the tween no longer calls into this component.
			if (last != null) {
				EventDelegate.Remove (last.onFinished, OnAnimationEnd);
			}
		}

	}
}
