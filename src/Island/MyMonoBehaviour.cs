/*
 * Base component that caches its GameObject and Transform in Awake; overriding subclasses must
 * call base.Awake.
 */
using UnityEngine;

namespace Island
{
	public class MyMonoBehaviour : MonoBehaviour
	{
		protected GameObject myGameObject;
		protected Transform myTransform;
		protected Transform cachedTransform { get { return myTransform; } }

		protected virtual void Awake()
		{
			this.myGameObject = base.gameObject;
			this.myTransform = base.transform;
		}
	}
}
