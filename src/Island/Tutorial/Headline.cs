/*
 * Loads the tutorial headline prefab and holds the first UILabel found under it, inactive children
 * included. Words is empty when there is no label.
 */
using System.Linq;
using UnityEngine;

namespace Island.Tutorial
{
	/// <summary>
	/// The banner at the top that names the current tutorial goal.
	/// </summary>
	public class Headline : MonoBehaviour
	{
		UILabel label;

		public string Words { get { return label != null ? label.text : string.Empty; } }

		public static Headline Create()
		{
			return Util.Instantiate<Headline>("Prefabs/Tutorial/" + typeof(Headline).Name);
		}

		void Awake()
		{
			label = GetComponentsInChildren<UILabel>(true).FirstOrDefault();
		}

		public Headline ChangeWords(string words)
		{
			// Looks the label up here too because Unity runs Awake only once the object is first
			// active, so text set while it is hidden would otherwise be dropped.
			if (label == null) label = GetComponentsInChildren<UILabel>(true).FirstOrDefault();
			if (label != null) label.text = words;
			return this;
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
