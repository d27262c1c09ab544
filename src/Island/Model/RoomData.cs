/*
 * Holds a room's name, message, member list and open and visible flags, built from a parsed
 * dictionary. A room closes 300 seconds after create_date, and Remaining counts down to that time
 * without going below zero. None is one shared empty instance for use where no room exists.
 * UserData keeps each member's actor and user IDs plus a Friend built from either a dictionary or
 * a Photon Hashtable.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;
using UnityEngine;

namespace Island.Model {
	public class RoomData {
		public string room_name;
		public string message;
		public List<UserData> user_list;
		public DateTime create_date;
		public bool open = true;
		public bool visible = true;

		/// <summary>
		/// One shared instance, so changes made through None are seen by every user of None.
		/// </summary>
		private static readonly RoomData none = new RoomData();
		public static RoomData None {
			get {
				return none;
			}
		}
		public TimeSpan Remaining {
			get {
				var difference = CloseDate - Timer.NowDateTime();
				// Example: created 100 seconds ago gives 200 seconds; created 400 seconds ago
				// gives zero.
				return TimeSpan.Zero < difference ? difference : TimeSpan.Zero;
			}
		}
		public DateTime CloseDate {
			get {
				return create_date + TimeSpan.FromSeconds(300);
			}
		}

		public class UserData {
			public int actor_id;
			public int user_id;
			public Friend user_info;

			public UserData(int actor_id, int user_id, Dictionary<string, System.Object> hash) : this(actor_id, user_id) {
				user_info = new Friend(hash);
			}

			public UserData(int actor_id, int user_id, Hashtable hash) : this(actor_id, user_id) {
				user_info = new Friend(hash);
			}

			protected UserData(int actor_id, int user_id) {
				this.actor_id = actor_id;
				this.user_id = user_id;
			}
		}

		public RoomData() {
			user_list = new List<UserData>();
		}

		/// <summary>
		/// room_name, create_date, user_list, room_open and room_visible must be present or the
		/// indexer throws; room_message is optional.
		/// </summary>
		public RoomData(Dictionary<string, object> data) : this() {
			room_name = (string)data["room_name"];
			create_date = DateTime.Parse((string)data["create_date"]);

			if (data.ContainsKey("room_message")) {
				message = (string)data["room_message"];
			}

			var userList = (Dictionary<string, object>)data["user_list"];
			foreach (var user in userList) {
				var detail = (Dictionary<string, object>)user.Value;
				// user_list keys are user ID strings; actor_id is set to 0 here.
				user_list.Add(new UserData(0, int.Parse(user.Key), (Dictionary<string, System.Object>)detail["user_info"]));
			}

			// Convert.ToInt32 accepts boxed numbers or numeric strings, and only exactly 1 counts
			// as true.
			open = System.Convert.ToInt32(data["room_open"]) == 1;
			visible = System.Convert.ToInt32(data["room_visible"]) == 1;
		}
	}
}
