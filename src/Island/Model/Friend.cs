/*
 * Extends UserInfo with two follow flags read from a Photon Hashtable, JSON or a dictionary. It
 * derives a FriendStatus from those flags and toggles following through the API.
 */
using System;
using UniRx;
using ExitGames.Client.Photon;
using Island.Master;
using LitJson;

namespace Island.Model
{
	public class Friend : UserInfo
	{
		public enum FriendStatus {
			NoFollow = 0,
			Following = 1,
			Followed = 2,
			Friend = 3
		}

		public Friend()
		{
		}

		public Friend (ExitGames.Client.Photon.Hashtable hash) : base(hash) {
			if (hash.ContainsKey ("following_flag")) {
				following_flag = (int)hash["following_flag"];
			}
			if (hash.ContainsKey ("followed_flag")) {
				followed_flag = (int)hash["followed_flag"];
			}
		}

		public Friend (JsonData json) : base(json)
		{
			if (Util.JsonDataContainsKey (json, "following_flag")) {
				following_flag = (int)json ["following_flag"];
			}
			if (Util.JsonDataContainsKey (json, "followed_flag")) {
				followed_flag = (int)json ["followed_flag"];
			}
		}

		public Friend (System.Collections.Generic.Dictionary<string, object> hash) : base(hash) {
			if (hash.ContainsKey ("following_flag")) {
				following_flag = (int)hash["following_flag"];
			}
			if (hash.ContainsKey ("followed_flag")) {
				followed_flag = (int)hash["followed_flag"];
			}
		}

		public int following_flag;
		public int followed_flag;
		public FriendStatus status{
			// Both flags 1 gives Friend and both 0 gives NoFollow. Otherwise following_flag 1
			// gives Following, and every remaining combination, such as 0 and 1, gives Followed.
			get{ if(following_flag == 1 && followed_flag == 1) return FriendStatus.Friend;
				 if(following_flag == 0 && followed_flag == 0) return FriendStatus.NoFollow;
				 if(following_flag == 1) return FriendStatus.Following;
				 return  FriendStatus.Followed;
			}
		}
		/// <summary>
		/// フォロー・アンフォロー
		/// </summary>
		/// <returns>The follow.</returns>
		public IObservable<RequestObject> ToggleFollow()
		{
			bool following = following_flag == 1;
			// A new follow is refused with an error observable when the user's following count
			// equals the follow_max for their level; unfollowing is never blocked.
			if (!following && Singleton<User>.Instance.user_info.following_num == UserLv.Get (Singleton<User>.Instance.user_info.lv).follow_max) {
				return Observable.Throw<RequestObject> (new System.Exception ("フォローできる上限に達しています"));
			}
			var ro = API.FriendFollow (this.user_id, !following);
			ro.Subscribe (e => {
				// The flag and the user's following count change only when the request emits a
				// result, using the state captured before the call.
				following_flag = following ? 0 : 1;
				if (following_flag == 1) {
					Singleton<User>.Instance.user_info.following_num++;
				} else {
					Singleton<User>.Instance.user_info.following_num--;
				}
			});
			return ro;
		}
	}
}
