/*
 * Holds the server's boost level and rate for five parameters, plus a special-period end time. It
 * answers whether that special period is still running and how many boosts are active.
 */
namespace Island.Model
{
	public class DiaEffect
	{
		public bool sp_flag;
		private string spEndDate;
		public string sp_end_date
		{
			get { return this.spEndDate; }
			set
			{
				this.spEndDate = value;
				// sp_flag is computed only when the end date is assigned and is not refreshed
				// later, which is why isSpTime checks the clock again.
				var span = System.DateTime.Parse(this.spEndDate) - Timer.NowDateTime();
				this.sp_flag = span.TotalSeconds > 0 ? true : false;
			}
		}
		public DiaEffectEach tension;
		public DiaEffectEach coin;
		public DiaEffectEach exp;
		public DiaEffectEach quest_attack;
		public DiaEffectEach quest_item;

		public class DiaEffectEach
		{
			public int lv;
			public float rate;
		}

		/// <summary>
		/// 開発画面用
		/// 効果中アイテムの数を返す
		/// </summary>
		public int UpParamsNum()
		{
			// Counts boosts whose level is above zero, so the result is between 0 and 5.
			var result = 0;
			if (this.tension.lv > 0) result++;
			if (this.coin.lv > 0) result++;
			if (this.exp.lv > 0) result++;
			if (this.quest_attack.lv > 0) result++;
			if (this.quest_item.lv > 0) result++;
			return result;
		}

		public bool isSpTime()
		{
			if (!this.sp_flag) //SP効果終了
			{
				return false;
			}
			else
			{
				// Reparses the end date and compares it with now, so a flag that was set true
				// earlier still yields false once the end time has passed.
				var spendDate = System.DateTime.Parse(this.sp_end_date);
				var sub = spendDate - Timer.NowDateTime();
				if (sub.TotalSeconds <= 0) //SP効果終了
				{
					return false;
				}
			}

			return true;
		}

		public System.Collections.Generic.List<int> getLvList()
		{
			// Levels are listed in a fixed order: tension, coin, exp, quest_attack, quest_item.
			var list = new System.Collections.Generic.List<int>
			{
				this.tension.lv,
				this.coin.lv,
				this.exp.lv,
				this.quest_attack.lv,
				this.quest_item.lv
			};
			return list;
		}

	}
}
