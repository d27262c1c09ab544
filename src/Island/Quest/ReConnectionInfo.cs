using LitJson;
using UnityEngine;
using Island.Model;

namespace Island.Quest
{
	/// <summary>
	/// Where the player was in a running quest, kept in PlayerPrefs so that a quest cut off by a
	/// lost connection or a closed app can be joined again.
	/// </summary>
	public class ReConnectionInfo
	{
		const string Key = "Island_ReConnectionInfo";

		public int MissionId;
		public string RoomName;
		public int Stamina;
		public int Contribution;
		public int LastTileX;
		public int LastTileY;

		/// <summary>
		/// The saved info, or null when no quest was cut off.
		/// </summary>
		public static ReConnectionInfo Get()
		{
			return PlayerPrefs.HasKey(Key) ? JsonMapper.ToObject<ReConnectionInfo>(PlayerPrefs.GetString(Key)) : null;
		}

		/// <summary>
		/// Saves the current mission, room, stamina, the local player's contribution and tile.
		/// </summary>
		public static void Save()
		{
			var info = new ReConnectionInfo {
				MissionId = GlobalObject.Instance.SelectQuestMissionId,
				RoomName = GlobalObject.Instance.CurrentRoomData != null ? GlobalObject.Instance.CurrentRoomData.room_name : null,
				Stamina = User.Instance.Stamina.Value,
			};
			var player = Player.LocalPlayer;
			if (player != null) {
				if (player.Contribution != null) info.Contribution = player.Contribution.Count.Value;
				if (player.CurrentTile != null) {
					info.LastTileX = player.CurrentTile.X;
					info.LastTileY = player.CurrentTile.Y;
				}
			}
			PlayerPrefs.SetString(Key, JsonMapper.ToJson(info));
			PlayerPrefs.Save();
		}

		public static void Clear()
		{
			PlayerPrefs.DeleteKey(Key);
			PlayerPrefs.Save();
		}

		public override string ToString()
		{
			return JsonMapper.ToJson(this);
		}
	}
}
