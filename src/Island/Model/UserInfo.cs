/*
 * A player profile record that can be built from a LitJson object, a Photon Hashtable or a
 * Dictionary, and written back as a Hashtable with the keys the Hashtable constructor reads. Each
 * constructor requires user_id, disp_id, name, lv, comment, looks and avatar. Follower counts,
 * tension and stamina are optional and stay 0 when absent. Each constructor builds looks before
 * avatar because the avatar is made from it.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using LitJson;

namespace Island.Model
{
	public class UserInfo
	{
		public int user_id;
		public string disp_id;
		public string name;
		/// <summary>
		/// Objects made with the empty constructor start at level 1.
		/// </summary>
		public int lv = 1;
		public string comment;
		public EquippedLooks looks;
		public EquippedAvatar avatar;
		public int tension;
		public int stamina;
		public int following_num;
		public int followed_num;

		public UserInfo ()
		{
		}

		public UserInfo(JsonData json)
		{
			user_id = (int)json ["user_id"];
			disp_id = json ["disp_id"].ToString ();
			name = json ["name"].ToString ();
			lv = (int)json ["lv"];
			comment = json ["comment"].ToString ();

			if (Util.JsonDataContainsKey(json, "followed_num"))
			{
				followed_num = (int)json ["followed_num"];
			}

			if (Util.JsonDataContainsKey(json, "following_num"))
			{
				following_num = (int)json ["following_num"];
			}

			if (Util.JsonDataContainsKey(json, "tension"))
			{
				tension = (int)json ["tension"];
			}

			if (Util.JsonDataContainsKey(json, "stamina"))
			{
				stamina = (int)json ["stamina"];
			}

			// looks is turned back into JSON text so JsonMapper can map it onto EquippedLooks
			// fields.
			looks = LitJson.JsonMapper.ToObject<EquippedLooks> (json ["looks"].ToJson ());

			avatar = new EquippedAvatar (looks, json ["avatar"]);
		}

		public UserInfo (Hashtable hash)
		{
			user_id = (int)hash ["user_id"];
			disp_id = hash ["disp_id"].ToString ();
			name = hash ["name"].ToString ();
			lv = (int)hash ["lv"];
			comment = hash ["comment"].ToString ();

			if (hash.ContainsKey ("followed_num")) {
				followed_num = (int)hash ["followed_num"];
			}
			if (hash.ContainsKey ("following_num")) {
				following_num = (int)hash ["following_num"];
			}
			if (hash.ContainsKey ("tension")) {
				tension = (int)hash ["tension"];
			}
			if (hash.ContainsKey ("stamina")) {
				stamina = (int)hash ["stamina"];
			}

			looks = EquippedLooks.HashToObject ((Hashtable)hash ["looks"]);
			avatar = new EquippedAvatar(looks, (Hashtable)hash ["avatar"]);
		}

		public UserInfo (Dictionary<string,object> hash)
		{
			// Numbers are parsed from their string form, so boxed values of any numeric type, or
			// numeric strings, are accepted.
			user_id = int.Parse (hash ["user_id"].ToString ());
			disp_id = hash ["disp_id"].ToString ();
			name = hash ["name"].ToString ();
			lv = int.Parse (hash ["lv"].ToString ());
			comment = hash ["comment"].ToString ();

			if (hash.ContainsKey ("followed_num")) {
				followed_num = int.Parse (hash ["followed_num"].ToString ());
			}
			if (hash.ContainsKey ("following_num")) {
				following_num = int.Parse (hash ["following_num"].ToString ());
			}
			if (hash.ContainsKey ("tension")) {
				tension = int.Parse (hash ["tension"].ToString ());
			}
			if (hash.ContainsKey ("stamina")) {
				stamina = int.Parse (hash ["stamina"].ToString ());
			}

			looks = EquippedLooks.DictionaryToObject ((Dictionary<string,object>)hash ["looks"]);
			avatar = new EquippedAvatar(looks, (Dictionary<string,object>)hash ["avatar"]);
		}

		/// <summary>
		/// Writes every key, optional ones included, so passing the result to the Hashtable
		/// constructor restores all fields. looks and avatar must be set first, and the empty
		/// constructor leaves both unset.
		/// </summary>
		public Hashtable ToHash()
		{
			Hashtable hash = new Hashtable ();

			hash.Add ("user_id", user_id);
			hash.Add ("disp_id", disp_id);
			hash.Add ("name", name);
			hash.Add ("lv", lv);
			hash.Add ("comment", comment);
			hash.Add ("followed_num", followed_num);
			hash.Add ("following_num", following_num);
			hash.Add ("tension", tension);
			hash.Add ("stamina", stamina);
			hash.Add ("looks", looks.ToHash());
			hash.Add ("avatar", avatar.ToHash());

			return hash;
		}
	}
}
