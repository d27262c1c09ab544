/*
 * A light placeholder for a pooled map object. Create places an empty object at a position and
 * parents it to ObjectPool. When its renderer comes into view, it takes a real instance of the
 * prefab from the pool, and it gives that instance back when it goes out of view.
 * DestroyDummyObjects removes every placeholder under "ObjectPool", including inactive ones.
 */
using UnityEngine;


namespace Island.Quest {
	/// <summary>
	/// AddComponent in Create also adds this MeshRenderer, and Unity sends the visibility callbacks
	/// only to objects with a renderer.
	/// </summary>
	[RequireComponent( typeof ( MeshRenderer ) )]
	public class DummyQuestMapObject : MonoBehaviour {

		ObjectPool varObjectPool;
		GameObject prefab;
		GameObject realObject;
		Vector3    pos;
		Quaternion rot;

		public static DummyQuestMapObject Create( GameObject prefab, Vector3 position, Quaternion rotation )
		{
			GameObject go = new GameObject( "dummy" );
			var o = go.AddComponent < DummyQuestMapObject >();
			o.init( prefab, position, rotation );

			return o;
		}

		public static void DestroyDummyObjects()
		{
			DummyQuestMapObject[] dummys = GameObject.Find("ObjectPool").GetComponentsInChildren< DummyQuestMapObject >(true);
			
			foreach ( var d in dummys ) {
				DestroyImmediate( d.gameObject );
			}
		}

		public void init( GameObject prefab, Vector3 position, Quaternion rotation )
		{
			this.prefab               = prefab;
			gameObject.transform.position = pos = position;
			gameObject.transform.rotation = rot = rotation;
			varObjectPool             = ObjectPool.instance;

			gameObject.transform.parent   = varObjectPool.transform;
		}

		void OnBecameVisible()
		{
			realObject = varObjectPool.GetGameObject( prefab, pos, rot );
		}

		void OnBecameInvisible()
		{
			varObjectPool.ReleaseGameObject( realObject );
		}
	}

}
