namespace Island.Master
{
	/// <summary>Avatar slot (m_avatar.avatar_type; the digit after the sex digit of an avatar_id). Names match prefab object names.</summary>
	public enum AvatarType
	{
		Hat = 1,
		Face,
		FullFace,
		Accessory,
		Tops,
		Bottoms,
		OnePiece,
		Shoes,
		Hair,
		// The same slots under the capture tool's names.
		HalfTops = Tops,
		Shoe = Shoes,
		Bag = Accessory,
		ClosE = OnePiece,
	}
}
