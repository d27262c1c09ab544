namespace Island.Master
{
	/// <summary>Looks part or color slot (m_looks / m_looks_color looks_type). Names match GameObject names.</summary>
	public enum LooksType
	{
		Eyebrow = 1,
		Eye,
		Mouth,
		Hair,
		HairColor,
		EyeColor,
		SkinColor,
	}
}
