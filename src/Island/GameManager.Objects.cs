using UnityEngine;
using Island.Tutorial;

namespace Island
{
	// The part of GameManager that starts the other persistent objects, kept apart so the rest
	// of GameManager builds alone.
	public partial class GameManager
	{
		partial void StartPersistentObjects()
		{
			gameObject.AddComponent<BillingManager>();
			gameObject.AddComponent<LocalPushController>();
			new GameObject("TutorialController").AddComponent<TutorialController>();
			new GameObject("Kinou").AddComponent<Kinou>();
		}
	}
}
