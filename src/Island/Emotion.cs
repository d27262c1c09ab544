namespace Island
{
	/// <summary>
	/// Emotions a player can show; sent over the network as (int).
	/// </summary>
	public enum Emotion
	{
		Joy,
		Angry,
		WaveHand,
		Surprised,
		Disappointed,
		Question,
		Nod,
		Clap,
		Orz,
		Sit,
		Liein,
		JointHandshake,
		JointHug,
	}
}
