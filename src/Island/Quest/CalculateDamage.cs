namespace Island.Quest
{
	/// <summary>
	/// Damage of one hit on an enemy: the weapon's rarity sets the base, tension raises the chance of a
	/// critical (x2) or excellent (x3) hit; now varies the roll so that every client of one attack agrees.
	/// </summary>
	public static class CalculateDamage
	{
		public struct Result
		{
			public int damage;
			public AttackHitType hitType;
		}

		public static Result Calculate(int rarity, int tension, int now)
		{
			int roll = (int)((uint)(now * 7919 + rarity * 31) % 1000);
			var hit = roll < tension / 10 ? AttackHitType.Excellent : roll < tension / 4 ? AttackHitType.Critical : AttackHitType.Hit;
			int base_damage = 1 + System.Math.Max(0, rarity);
			return new Result { damage = base_damage * (hit == AttackHitType.Excellent ? 3 : hit == AttackHitType.Critical ? 2 : 1), hitType = hit };
		}
	}
}
