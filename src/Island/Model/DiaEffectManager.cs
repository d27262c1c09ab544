namespace Island.Model
{
	/// <summary>
	/// Applies the diamond boosts (DiaEffect) the player has running to rewards.
	/// </summary>
	public class DiaEffectManager
	{
		static DiaEffectManager instance;

		public static DiaEffectManager Instance { get { return instance ?? (instance = new DiaEffectManager()); } }

		/// <summary>
		/// The running boosts; null when none.
		/// </summary>
		public DiaEffect Effect { get; set; }

		/// <summary>
		/// The experience a reward gives now: raised by the exp boost's rate while it has a level.
		/// </summary>
		public int GetRewardCurrentExp(int exp)
		{
			if (Effect == null || Effect.exp == null || Effect.exp.lv <= 0) {
				return exp;
			}
			return UnityEngine.Mathf.RoundToInt(exp * (1f + Effect.exp.rate));
		}
	}
}
