/*
 * Spawns effect prefabs on the local client and on the others. Fire raises an event with the
 * prefab path, position, rotation and tile as a hashtable, and then spawns the effect locally.
 * Receivers rebuild the data and spawn it only when the local player stands on the same tile. The
 * static instance is set in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using System;
using ExitGames.Client.Photon;
using UniRx;

namespace Island.Quest {
	public class EffectManager : MyMonoBehaviour {
		static EffectManager instance;


		public static EffectManager Instance { get { return instance; } }

		protected override void Awake() {
			base.Awake ();
			instance = this;

			// AddTo ends the subscription when this component is destroyed.
			NetworkManager.OnEventCall.Where (r => r.eventCode == CustomEventCode.EffectManagerInstantiate)
				.Select(r => new InstantiateInfo(r.GetHash()))
				.Subscribe(DoInstantiate).AddTo(this);
		}

		protected void DoInstantiate(InstantiateInfo info) {
			var tile = Player.LocalPlayer.CurrentTile;
			// For example, an effect fired on tile (3,4) appears only for players whose current
			// tile is also (3,4).
			if (tile.X == info.tileX && tile.Y == info.tileY) {
				Util.Instantiate (info.prefabPath, info.position, info.rotation);
			}
		} 

		public void Fire(string path, Vector3 position, Quaternion rotation, QuestMapTile tile) {
			var info = new InstantiateInfo (path, position, rotation, tile.X, tile.Y);
			NetworkManager.RaiseEvent (CustomEventCode.EffectManagerInstantiate, info.ToHash(), true, new RaiseEventOptions ());
			DoInstantiate (info);
		}

		void OnDestroy() {
			instance = null;
		}

		protected class InstantiateInfo {
			public readonly string prefabPath;
			public readonly Vector3 position;
			public readonly Quaternion rotation;
			public readonly int tileX;
			public readonly int tileY;

			/// <summary>
			/// Keys must match ToHash. A missing key or a wrong type makes the casts throw.
			/// </summary>
			public InstantiateInfo(Hashtable hash) {
				prefabPath = (string)hash ["prefabPath"];
				position = (Vector3)hash ["position"];
				rotation = (Quaternion)hash ["rotation"];
				tileX = (int)hash ["tileX"];
				tileY = (int)hash ["tileY"];
			}

			public InstantiateInfo(string prefabPath, Vector3 position, Quaternion rotation, int tileX, int tileY) {
				this.prefabPath = prefabPath;
				this.position = position;
				this.rotation = rotation;
				this.tileX = tileX;
				this.tileY = tileY;
			}

			public Hashtable ToHash() {
				var hash = new Hashtable ();
				hash.Add ("prefabPath", prefabPath);
				hash.Add ("position", position);
				hash.Add ("rotation", rotation);
				hash.Add ("tileX", tileX);
				hash.Add ("tileY", tileY);

				return hash;
			}
		}

		protected class PlaySEInfo {
			public readonly string clip_name;
			public readonly float delay;
			public readonly bool loop;
			public readonly bool single;
			public readonly bool recycle;

			public PlaySEInfo(string clip_name, float delay, bool loop, bool single, bool recycle) {
				this.clip_name = clip_name;
				this.delay = delay;
				this.loop = loop;
				this.single = single;
				this.recycle = recycle;
			}
		}
	}
}
