/*
 * Drives the five PlayerAvatar slots found as the children player_0 to player_4. Render sorts
 * users by actor_id, fills the slots in that order, shows empty placeholders up to maxPlayer and
 * hides every slot beyond it.
 */
using System;
using System.Collections.Generic;
using Island.Model;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
	/// <summary>
	/// マッチング機能、ルーム、メンバー表示
	/// 設置している5人分のメンバー表示を操作する。
	/// </summary>
	public class MatchingRoomMembers : MyMonoBehaviour
	{
		protected PlayerAvatar[] members;
		
		protected override void Awake()
		{
			base.Awake();
			
			// ヒエラルキー順に並んでいるのでそのまま順に取得する
			members = Enumerable.Range(0, 5).Select(i => cachedTransform.Find("player_" + i)).Select(t => t.GetComponent<PlayerAvatar>()).ToArray();
		}
		
		/// <summary>
		/// 渡されたユーザーデータを元にメンバー表示を差し替える
		/// </summary>
		/// <param name="userDatas"></param>
		/// <param name="maxPlayer">そのクエストの最大プレイヤー数</param>
		public void Render(IEnumerable<RoomData.UserData> userDatas, int maxPlayer)
		{
			// Sorting by actor_id gives an order that does not depend on the order of the incoming
			// list.
			var orderedUserDatas = userDatas.OrderBy(u => u.actor_id).ToArray();
			
			// For example, with 3 users and maxPlayer 4, slots 0 to 2 show the users, slot 3 shows
			// Render(null), and slot 4 is hidden.
			for (var i = 0; i < members.Length; i++)
			{
				var member = members[i];
				if (i < orderedUserDatas.Length)
				{
					// 空いてない限りつまりいる場合
					var userData = orderedUserDatas[i];
					member.Show();
					member.Render(userData.user_info);
				}
				else
				{
					if (i < maxPlayer)
					{
						// いないが使える場合
						member.Show();
						member.Render(null);
					}
					else
					{
						// いないかつ使えない場合
						member.Hide();
					}
				}
			}
				
		}
				
		public void Show()
		{
			myGameObject.SetActive(true);
		}

		public void Hide()
		{
			myGameObject.SetActive(false);
		}
	}
}
