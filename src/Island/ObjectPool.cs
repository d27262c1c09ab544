/*
 * Reuses GameObjects per prefab. A request returns the first inactive copy made from that prefab,
 * moved and re-enabled, and instantiates a new one only when every copy is active. Releasing an
 * object just deactivates it, which marks it free for the next request. One shared instance is
 * found in the scene or created on first access.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Island {
		/// <summary>
		/// オブジェクトプール
		/// </summary>
		public class ObjectPool : MonoBehaviour {

				/// <summary>
				/// シングルトンパターン
				/// </summary>
				private static ObjectPool _instance;
				/// <summary>
				/// Searches the scene, then creates a new "ObjectPool" object if none exists.
				/// OnDestroy clears the cached reference, so the next access searches again.
				/// </summary>
				public static ObjectPool instance {
						get {
								if (_instance == null) {
										_instance = FindObjectOfType<ObjectPool>();
										if (_instance == null) {
												_instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
										}
								}
								return _instance;
						}
				}

				/// <summary>
				/// Keyed by the prefab's instance ID. Each list holds every copy made from that
				/// prefab, whether active or not.
				/// </summary>
				private Dictionary<int, List<GameObject>> pooledGameObjects = new Dictionary<int, List<GameObject>>();

				/// <summary>
				/// GameObjectの取得
				/// </summary>
				/// <returns>The <see cref="GameObject"/>.</returns>
				/// <param name="prefab">プレハブオブジェクト.</param>
				/// <param name="position">位置.</param>
				/// <param name="rotation">角度.</param>
				public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
				{
						bool gotFromPool = false;
						return GetGameObject(prefab, position, rotation, out gotFromPool);
				}

				/// <summary>
				/// GameObjectの取得
				/// </summary>
				/// <returns>The <see cref="GameObject"/>.</returns>
				/// <param name="prefab">プレハブオブジェクト.</param>
				/// <param name="position">位置.</param>
				/// <param name="rotation">角度.</param>
				/// <param name="gotFromPool">プールから取得したかどうか.</param>
				public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation, out bool gotFromPool)
				{
						// プールするリストの存在をチェック
						int prefabId = prefab.GetInstanceID();
						if (pooledGameObjects.ContainsKey(prefabId) == false) {
								// プールするリストの存在がなければ作成
								pooledGameObjects.Add(prefabId, new List<GameObject>());
						}
						List<GameObject> list = pooledGameObjects[prefabId];

						GameObject go = null;
						for (int i = 0; i < list.Count; i++) {
								// プールしたオブジェクトが使用中かチェック
								go = list[i];
								// A released copy is inactive, so the scan picks the first one. If
								// all copies are in use, the loop falls through to Instantiate.
								if (!go.activeInHierarchy) {
										// 未使用なら再利用
										go.transform.position = position;
										go.transform.rotation = rotation;
										go.SetActive(true);
										gotFromPool = true;
										return go;
								}
						}

						// 使用中のオブジェクトがなかったら新規に作成
						go = (GameObject)Object.Instantiate(prefab, position, rotation);
						gotFromPool = false;
						// New copies are parented to the pool's transform, so they are destroyed
						// together with the pool object.
						go.transform.parent = transform;

						// プールするリストに登録
						list.Add(go);
						return go;
				}

				/// <summary>
				/// GameObjectの開放
				/// </summary>
				/// <param name="go">開放するオブジェクト.</param>
				public void ReleaseGameObject(GameObject go)
				{
						//プールを非アクティブ化
						go.SetActive(false);
				}
		public void ReleaseGameObject()
		{
			pooledGameObjects.Values.SelectMany(list => list).Do( go => ReleaseGameObject(go) );
		}
				protected void OnDestroy()
				{
						_instance = null;
						foreach (KeyValuePair<int, List<GameObject>> pair in pooledGameObjects) {
								pair.Value.Clear();
						}
						pooledGameObjects.Clear();
				}
		}


}
