/*
 * Holds one mission category's user state and derives its progress from the global user mission
 * list, matching each mission's master category_id. Open and UnlockByMission only flip flags
 * locally. UnlockByCoin goes through a server request and the user's coin balance.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using LitJson;

namespace Island.Model
{
	/// <summary>
	/// ミッションカテゴリー
	/// </summary>
	public class MissionCategory
	{
		public int category_id;
		public int open_flag;
		public int lock_flag;
		public int tutorial_clear_flag;

		//
		// プロパティ
		//
		
		public Master.MissionCategory Master { get { return Island.Master.MissionCategory.Get(category_id); } }

		/// <summary>
		/// Recomputed on every access, so counts and rates follow changes to the global list.
		/// </summary>
		public System.Collections.Generic.IEnumerable<Mission> Missions { get { return GlobalObject.Instance.UserMissions.Where(m => m.Master.category_id == category_id); } }
		public bool Opened { get {return open_flag == 1;} }
		public bool Locked { get {return lock_flag == 1;} }
		public int UnClearCount
		{
			get {return Missions.Where(m => !m.Cleared).Count();}
		}
		public bool Cleared
		{
  			get {
				// チュートリアルミッションは特別扱いにして常にクリア済とみなす
				// ミッションのクリア判定にチュートリアルバトルが不要なのでこのような判定を行っている
				if(tutorial_clear_flag == 1)
					return true;
				// ロックされていて小カテゴリがないカテゴリはチュートリアルバトル以外でオープンされることがないため特別扱い
				if(Missions.Count() == 0 && lock_flag == 0)
					return true;
				return Missions.All(m => m.Cleared);
			}
		}


		public int ClearRate
		{
			get
			{
				if(Missions.Count() == 0)
					return 100;
				var totalMissionCount = Missions.Count();
				// For example, 4 missions with 1 uncleared gives 3 / 4 * 100 = 75.
				return Mathf.RoundToInt((float)(totalMissionCount - UnClearCount) / (float)(totalMissionCount) * 100);
			}
		}
		


		/// <summary>
		/// ミッションカテゴリを解放する
		/// </summary>
		public void Open()
		{
			if(open_flag == 1)
				return;
			
			open_flag = 1;
		}


		/// <summary>
		/// ミッションのクリア状態によって解放される時の処理
		/// </summary>
		public void UnlockByMission()
		{
			if(lock_flag == 0)
				return;

			lock_flag = 0;
		}

		/// <summary>
		/// コインによりミッションを解放する
		/// </summary>
		public IObservable<Unit> UnlockByCoin()
		{
			// An unlocked category succeeds at once, with no request and no coin use.
			if(lock_flag == 0)
				return Observable.Return(Unit.Default);
			if(Singleton<User>.Instance.CanConsumeCoinWithDiamond(Master.unlock_coin))
			{
				var req = API.UnlockCategoryCoin(category_id);
				// The coin check runs before the request is sent. The flag change and coin
				// deduction happen only when the request emits.
				req.Subscribe(_ => {
					lock_flag = 0;
					Singleton<User>.Instance.ConsumeCoinWithDiamond(Master.unlock_coin);
				});
				return req.Select(_ => Unit.Default);
			} 
			else
			{
				// With too few coins, an error observable is returned and no request is made.
				return Observable.Throw<Unit>(new System.Exception("コインが足りません"));
			}
		}
	}
}
