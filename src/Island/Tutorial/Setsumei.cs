namespace Island.Tutorial
{
	/// <summary>
	/// Feature explanations of the guide bird. The value indexes Kinou's lines and its done bit,
	/// so the order follows Kinou.selifs.
	/// </summary>
	public enum Setsumei
	{
		bassai,
		kari,
		gousei,
		seisan,
		npcnouhin,
		gomi,
		gomisute,
		gomisouji,
		gomiokiniiku,
		missionsentaku,
		missioncategorykaihou,
		roomsentaku,
		worldmap,
		campkakucyou,
		followfollower,
		esthetic,
		emotion,
		ryouriageru,
		challenge,
		camera,
		level,
		coin,
		daimond,
		yaruki,
	}
}
