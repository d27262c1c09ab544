/*
 * Holds the player's account state as one singleton: reactive stamina, coin, diamond and exp
 * values that UI can subscribe to, plus tension, the camp mission and profile data. Import fills
 * everything from a server payload and replaces the reactive instances, so subscriptions should be
 * made after it runs. Update later refreshes diamonds and coin in place. Diamonds are kept both as
 * a total in Diamond and as paid, free and debug buckets, which the consume and add methods adjust
 * together. Exp and coin gains also unlock achievements through GamecenterManager as thresholds
 * are crossed.
 */
namespace Island.Model
{
	using UniRx;
	using System;
	using System.Diagnostics;
	using System.Xml.Serialization;
	using LitJson;
	using System.Linq;
	using UnityEngine;
	using Island.Master;

	public class User : Singleton<User>
	{
		public UserInfo user_info = new UserInfo();

		public Tension Tension { get; private set; }

		public ReactiveProperty<int> Stamina { get; private set; }
		public ReactiveProperty<int> Coin { get; private set; }
		public ReactiveProperty<int> Diamond { get; private set; }
		public int diamond_paid { get; private set; }
		public int diamond_free { get; private set; }
		public int diamond_debug { get; private set;  }
		public ReactiveProperty<int> Exp { get; private set; }

		public User ()
		{
			// Starting state used until Import runs: tension 500 with both end dates at the Unix
			// epoch, stamina 500 and zero coin, diamond and exp.
			Tension = new Tension (500, Timer.UnixEpoch, Timer.UnixEpoch);
			Stamina = new ReactiveProperty<int> (500);
			this.Coin = new ReactiveProperty<int> (0);
			Diamond = new ReactiveProperty<int> (0);
			Exp = new ReactiveProperty<int> (0);

			// Each check fires only when a threshold is crossed upward, so one AddExp that jumps
			// from level 8 to 60 unlocks both the level 10 and level 50 achievements.
			OnChangeExp += (ExpInfo info, Vector3? position) => {
				int lv_before = info.lv_before;
				int lv_after = info.lv_after;
				if (lv_before < 10 && 10 <= lv_after) {
					GamecenterManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_USER_LV10", 0);
				}
				if (lv_before < 50 && 50 <= lv_after) {
					GamecenterManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_USER_LV50", 0);
				}
				if (lv_before < 100 && 100 <= lv_after) {
					GamecenterManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_USER_LV100", 0);
				}
				if (lv_before < 200 && 200 <= lv_after) {
					GamecenterManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_USER_LV200", 0);
				}
			};
		}

		public delegate void OnChangeExpCallback(ExpInfo info, Vector3? position);
		public event OnChangeExpCallback OnChangeExp;

		/// <summary>
		/// Diamond is rebuilt as the sum of the three buckets. Exp, Stamina, Coin and Diamond
		/// become new ReactiveProperty objects, so observers of the earlier instances see no
		/// further changes.
		/// </summary>
		public void Import(JsonData data) {
			diamond_free = (int)data ["diamond_free"];
			diamond_paid = (int)data ["diamond_paid"];
			diamond_debug = (int)data ["diamond_debug"];

			item_cnt_max_quest = (int)data["item_cnt_max_quest"];

			// A JSON null leaves trash_increase_date null, which IncreaseDate then reports as no
			// date.
			trash_increase_date = data ["trash_increase_date"] == null ? null : (string)data ["trash_increase_date"];
			install_date = (string)data ["install_date"];
			now = (int)data ["now"];

			Tension = new Tension (
				(int)data ["tension"],
				DateTime.Parse ((string)data ["tension_max_end_date"]),
				DateTime.Parse ((string)data ["tension_cool_end_date"])
			);

			select_mission_id = (int)data ["select_mission_id"];
			camp_mission = new CampMission (data ["camp_mission"]);

			user_info = new UserInfo (data);

			Exp = new ReactiveProperty<int> ((int)data ["exp"]);
			Stamina = new ReactiveProperty<int> ((int)data ["stamina"]);
			Coin = new ReactiveProperty<int> ((int)data ["coin"]);
			Diamond = new ReactiveProperty<int> (diamond_free + diamond_paid + diamond_debug);
		}

		/// <summary>
		/// Sets values on the existing properties, so current subscribers are notified. Diamond
		/// takes the server's diamond_total directly rather than summing the buckets.
		/// </summary>
		public void Update(JsonData data) {

			diamond_free = (int)data ["diamond_free"];
			diamond_paid = (int)data ["diamond_paid"];
			diamond_debug = (int)data ["diamond_debug"];
			Diamond.Value = (int)data ["diamond_total"];

			Coin.Value = (int)data ["coin"];
		}

		/// <summary>
		/// Scans the UserLv master upward from the current level, climbing while the next level's
		/// threshold is positive and the new cumulative exp reaches it. Example: lv 3, exp 90, add
		/// 50 gives 140; with level 4 at 100 and level 5 at 200 the result is level 4. A threshold
		/// of 0 or less ends the climb.
		/// </summary>
		public void AddExp(int value, Vector3? position = null) {
			var info = new ExpInfo ();
			info.exp_value = value;
			info.exp_before = Exp.Value;
			info.lv_before = user_info.lv;

			var after_exp = Exp.Value + value;
			var lv = user_info.lv;
			var max = lv;
			while (true) {
				var exp = Master.UserLv.Get (max + 1).exp;
				if (exp > 0 && after_exp >= exp) {
					++max;
				} else {
					break;
				}
			}
			info.exp_after = after_exp;
			info.lv_after = max;

			// Level and exp are stored before the event fires, so handlers read the new values.
			user_info.lv = max;
			Exp.Value += value;

			if (OnChangeExp != null) {
				OnChangeExp (info, position);
			}
		}

		/// <summary>
		/// Snapshot passed to OnChangeExp; exp_before and exp_after are cumulative totals and
		/// exp_value is the amount added.
		/// </summary>
		public class ExpInfo {
			public int lv_before;
			public int lv_after;
			public int exp_before;
			public int exp_after;
			public int exp_value;
		}

		public bool CanAddStamina()
		{
			return Stamina.Value != Constants.StaminaMax;
		}

		public void ImportStaminaData(StaminaData staminaData)
		{
			Stamina.Value = staminaData.stamina_post;
		}

		public void ImportTensionData(TensionData tensionData)
		{
			Tension.ImportTensionData (tensionData);
		}

		// 本当にスタミナが増えたらtrueを返す
		public bool AddStamina(int delta)
		{
			// The new value is clamped to StaminaMin..StaminaMax. The result is true whenever the
			// stored value changed, including a decrease from a negative delta, and false when the
			// clamp absorbs the whole change.
			var prevStamina = Stamina.Value;
			Stamina.Value = Mathf.Clamp(Stamina.Value + delta, Constants.StaminaMin, Constants.StaminaMax);
			if (prevStamina != Stamina.Value) {
				return true;
			}
			return false;
		}

		public bool ConsumeCoin(int value)
		{
			if (CanConsumeCoin (value)) {
				Coin.Value -= value;
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// When coins fall short, the shortfall is paid in diamonds and every held coin is spent.
		/// Example: cost 1200 with 100 coins needs 3 diamonds; on success Coin becomes 0.
		/// needDiamond is taken before ConsumeCoin so it reflects the balance at the call.
		/// </summary>
		public bool ConsumeCoinWithDiamond(int value)
		{
			var needDiamond = NeedDiamondToConsumeCoin (value);
			if (ConsumeCoin (value)) {
				return true;
			} else {
				if (ConsumeDiamond (needDiamond)) {
					Coin.Value = 0;
					return true;
				}
				else return false;
			}
		}

		public int NeedDiamondToConsumeCoin(int value)
		{
			if (CanConsumeCoin (value)) {
				return 0;
			}
			// Each diamond covers 500 coins of the shortfall, rounded up: (1200 - 100) / 500 =
			// 2.2, so 3. The balance is read from the singleton instance, not from this object.
			return Mathf.CeilToInt ((value - Singleton<User>.Instance.Coin.Value) / 500f);
		}

		public bool CanConsumeCoin(int value)
		{
			return value <= Coin.Value;
		}

		public bool CanConsumeCoinWithDiamond(int value)
		{
			if (CanConsumeCoin (value)) {
				return true;
			} else {
				var needDiamond = NeedDiamondToConsumeCoin (value);
				return CanConsumeDiamond (needDiamond);
			}
		}

		/// <summary>
		/// Returns false and changes nothing for 0. Any other value, negative included, is applied
		/// and returns true.
		/// </summary>
		public bool AddCoin (int value) {
			if (value == 0) {
				return false;
			}

			var prevValue = Coin.Value;
			Coin.Value += value;

			// Only upward crossings count, so one large gain can unlock several achievements.
			if (prevValue < 50000 && 50000 <= Coin.Value) {
				GamecenterManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_HAVE_COIN_50000", 0);
			}
			if (prevValue < 100000 && 100000 <= Coin.Value) {
				GamecenterManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_HAVE_COIN_100000", 0);
			}
			if (prevValue < 1000000 && 1000000 <= Coin.Value) {
				GamecenterManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_HAVE_COIN_1000000", 0);
			}
			if (prevValue < 10000000 && 10000000 <= Coin.Value) {
				GamecenterManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_HAVE_COIN_10000000", 0);
			}

			return true;
		}

		/// <summary>
		/// Spends paid diamonds first, then free, then debug. Example: paid 3, free 2, debug 10 and
		/// cost 7 takes 3 paid, 2 free and 2 debug, and Diamond drops by 7. Availability is checked
		/// against the Diamond total, not the bucket sum.
		/// </summary>
		public bool ConsumeDiamond(int value)
		{
			if (CanConsumeDiamond (value)) {
				int paidValue = 0;
				int freeValue = 0;
				int debugValue = 0;
				if (diamond_paid < value) {
					paidValue = diamond_paid;
					value -= paidValue;

					if (diamond_free < value) {
						freeValue = diamond_free;
						value -= freeValue;

						debugValue = value;

						if (debugValue < 0) {
							debugValue = 0;
						}
					} else {
						freeValue = value;
					}
				} else {
					paidValue = value;
				}
				
				diamond_paid -= paidValue;
				diamond_free -= freeValue;
				diamond_debug -= debugValue;

				var sum = paidValue + freeValue + debugValue;
				Diamond.Value -= sum;
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// The caller chooses the split across buckets. Only the combined amount is checked against
		/// Diamond.
		/// </summary>
		private bool ConsumeDiamond(int paid, int free, int debug)
		{
			if (CanConsumeDiamond (paid + free + debug)) {

				diamond_paid -= paid;
				diamond_free -= free;
				diamond_debug -= debug;

				var sum = paid + free + debug;
				Diamond.Value -= sum;
				return true;
			} else {
				return false;
			}
		}

		public bool ConsumeDiamond(DiamondSub diamondSub)
		{
			return ConsumeDiamond (diamondSub.paid, diamondSub.free, diamondSub.debug);
		}

		/// <summary>
		/// The amount goes into one bucket, Free unless stated, and Diamond rises by the same
		/// amount so the total stays in step.
		/// </summary>
		public void AddDiamond(int value, DiamondType type = DiamondType.Free)
		{
			switch (type) {
			case DiamondType.Debug:
				diamond_debug += value;
				break;
			case DiamondType.Paid:
				diamond_paid += value;
				break;
			case DiamondType.Free:
				diamond_free += value;
				break;
			}
			Diamond.Value += value;
		}

		/// <summary>
		/// The stored string is parsed on each read; a null or empty string yields null.
		/// </summary>
		public DateTime? IncreaseDate {
			get {
				if (!string.IsNullOrEmpty (trash_increase_date)) {
					return DateTime.Parse (trash_increase_date);
				} else {
					return null;
				}
			}
			set {
				trash_increase_date = value.ToString ();
			}
		}

		/// <summary>
		/// Replaces the stored date only when one already exists and the new date is later; with no
		/// stored date nothing is recorded.
		/// </summary>
		public void IncreaseCheck(string increase_date) {
			var date = DateTime.Parse (increase_date);
			var dt = IncreaseDate;
			if (dt.HasValue && date > dt.Value) {
				trash_increase_date = increase_date;
			}
		}

		public bool CanConsumeDiamond(int value)
		{
			return value <= Diamond.Value;	
		}


		// アイテム所持上限 menuデータ受け取った時に決まる
		public int item_cnt_max_quest;

		// 出撃するミッションid
		public int select_mission_id;

		// キャンプのミッション
		public CampMission camp_mission;
		// トラッシュ増加開始時間
		public string trash_increase_date;
		public string install_date;
		public int now;

		/// <summary>
		/// Tracks camp mission progress and acts as an observable that notifies whenever mission_id
		/// or current_value changes.
		/// </summary>
		public class CampMission : IObservable<CampMission> {
			public int clear_value;
			public CampMission(JsonData json) {
				mission_id = new ReactiveProperty<int> ((int)json ["mission_id"]);
				current_value = new ReactiveProperty<int>((int)json ["current_value"]);
				clear_value = (int)json ["clear_value"];
			}
			public ReactiveProperty<int> mission_id { get; private set; }
			public ReactiveProperty<int> current_value { get; private set; }

			/// <summary>
			/// On clear, the matching UserMissions entry is marked cleared (Single throws unless
			/// exactly one matches) and every field resets to 0. clear_value is assigned before the
			/// reactive properties so observers triggered by them read the new value.
			/// </summary>
			public void Import(ResultData result) {
				if (result.clear_flag == 1) {
					GlobalObject.Instance.UserMissions.Single (m => {
						return m.mission_id == result.mission_id;
					}).ClearMission ();
					
					clear_value = 0;
					mission_id.Value = 0;
					current_value.Value = 0;
				} else {
					clear_value = result.clear_value;
					mission_id.Value = result.mission_id;
					current_value.Value = result.current_value;
				}
			}
			/// <summary>
			/// Emits this object for each change of either property. ReactiveProperty pushes its
			/// current value to a new subscriber, so each new observer receives this object twice
			/// at once.
			/// </summary>
			public IDisposable Subscribe(IObserver<CampMission> observer) {
				return Observable.Merge (mission_id, current_value).Select (_ => this).Subscribe (observer);
			}
			public class ResultData {
				public int mission_id;
				public int clear_value;
				public int current_value;
				public int clear_flag;
				public int diamond;

				public int category_clear_flag;
				public int category_diamond;
			}
		}
	}
}
