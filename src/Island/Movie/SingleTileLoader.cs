using System;
using UnityEngine;
using UniRx;

namespace Island
{
	/// <summary>
	/// Loads one quest map tile (e.g. "sands_1100_1") from its bundle and places it at the origin;
	/// the stream reports progress 1 and ends once the tile is in the scene.
	/// </summary>
	public class SingleTileLoader
	{
		public GameObject Tile { get; private set; }

		public IObservable<Tuple<float>> Load(string tile_code)
		{
			var path = "Prefabs/Quest/Maps/" + tile_code.Split('_')[0] + "/" + tile_code;
			return Pool.LoadFromBundleAsync<GameObject>(path).Select(prefab => {
					Tile = UnityEngine.Object.Instantiate(prefab) as GameObject;
					Tile.transform.position = Vector3.zero;
					return new Tuple<float>(1f);
				});
		}
	}
}
