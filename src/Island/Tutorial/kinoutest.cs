/*
 * Draws a column of debug buttons along the right edge of an 1136 by 640 layout. The buttons drive
 * Kinou explanations: show one and log when it finishes, mark it done, show a random entry, or
 * reset its saved preferences.
 */
using UnityEngine;
using UniRx;
using Island.Base;

namespace Island.Tutorial
{
	public class kinoutest : MonoBehaviour
	{
		void Awake()
		{

		}

		void OnGUI()
		{
			Vector2 size = new Vector2(100, 50);
			Util.AutoResizeGUI(1136, 640);

			GUILayout.BeginArea(new Rect(1136-size.x, 0, size.x, 640));

			{
				if (GUILayout.Button("bassai", GUILayout.Width(size.x), GUILayout.Height(size.y)))
				{
					Kinou.Explain(Setsumei.kari).Subscribe(() =>
					{
						Debug.Log("donedone");
					});
				}else
				if (GUILayout.Button("bassai done", GUILayout.Width(size.x), GUILayout.Height(size.y)))
				{
					Kinou.DoneDone(Setsumei.kari);
				}else
				if (GUILayout.Button("random", GUILayout.Width(size.x), GUILayout.Height(size.y)))
				{
					var random = new System.Random();
					// Next(n-1) yields 0 to n-2, so the last enum name is never picked. The int is
					// cast directly, so it matches a name only when the values run 0, 1, 2 and so
					// on.
					int val = random.Next(System.Enum.GetNames(typeof(Setsumei)).Length-1);
					Debug.Log((Setsumei)val);
					Kinou.Explain((Setsumei)val, true);//ここのIObserver無しで使ってる！
				}
				else if (GUILayout.Button("reset", GUILayout.Width(size.x), GUILayout.Height(size.y)))
				{
					Kinou.ResetPlayerPrefs ();
				}


			}


			GUILayout.EndArea();
		}
	}
}
