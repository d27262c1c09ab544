/*
 * Counts down from `time` seconds while enabled, showing the remainder as mm:ss.cc, and
 * deactivates its object once elapsed passes time. OnEnable restarts the count.
 */
using UnityEngine;

namespace Island.UI.Quest
{
	public class MissionCompleteMulti : MyMonoBehaviour
	{
		public float time = 10f;

		protected UILabel label;

		protected float elapsed;

		protected override void Awake ()
		{
			base.Awake ();

			label = cachedTransform.Find ("RemainingTime").GetComponent<UILabel> ();
		}

		protected void Update ()
		{
			elapsed += Time.deltaTime;

			if (time < elapsed) {
				label.text = "残り時間\u3000" + "00:00.00"; // \u3000 => 全角スペース
				myGameObject.SetActive (false);
			} else {
				var span = System.TimeSpan.FromSeconds(time - elapsed);
				// For example, 65.432 s left gives 1 minute, 5 seconds and 432 ms, taken as "43",
				// so "01:05.43"; D2 pads 7 ms to "07".
				label.text = string.Format("残り時間\u3000{0:00}:{1:00}.{2}", span.Minutes, span.Seconds, span.Milliseconds.ToString("D2").Substring(0, 2)); // \u3000 => 全角スペース
			}
		}

		protected void OnEnable ()
		{
			elapsed = 0;
		}
	}
}
