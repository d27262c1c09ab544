/*
 * Exposes public Begin, Impact and End methods for animation events to call; all three have empty
 * bodies.
 */
using Island.Master;
using UniRx;
using UnityEngine;

namespace Island
{
	/// <summary>
	/// どうぶつ視点モードのキャラなど特定のアニメーションイベントを受ける
	/// </summary>
	public class AnimationEventReceiver : MonoBehaviour
	{
		public void Begin()
		{
		}

		public void Impact()
		{
		}

		public void End()
		{
		}
	}
}
