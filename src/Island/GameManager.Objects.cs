/*
 * Adds billing and local push handling to the manager's own object, and creates TutorialController
 * and Kinou, each on a new object.
 */
using UnityEngine;
using Island.Tutorial;

namespace Island
{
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
