namespace Island
{
	/// <summary>
	/// Strength of a hit on a gather object (server hit_type).
	/// </summary>
	public enum AttackHitType
	{
		Hit,
		Critical,
		Excellent,
	}
}
