namespace Island.Tutorial
{
	/// <summary>
	/// One line of the guide bird: a text or a tip, with the pose to show. A line with neither
	/// (only a pose) halts the guide until ReleaseHaltState.
	/// </summary>
	public class Navi
	{
		public CTips.Tips Tip { get; private set; }
		public string Selif { get; private set; }
		public Bird.Anime Anime { get; private set; }

		public Navi(string selif, Bird.Anime anime)
		{
			Selif = selif ?? string.Empty;
			Tip = CTips.Tips.None;
			Anime = anime;
		}

		public Navi(CTips.Tips tip, Bird.Anime anime)
		{
			Selif = string.Empty;
			Tip = tip;
			Anime = anime;
		}

		public Navi(Bird.Anime anime) : this(string.Empty, anime)
		{
		}

		public bool IsHalt
		{
			get { return Selif == string.Empty && Tip == CTips.Tips.None; }
		}

		public override string ToString()
		{
			return Tip == CTips.Tips.None ? Selif : Tip.ToString();
		}
	}

	/// <summary>
	/// Text helpers for guide lines and logs.
	/// </summary>
	public static class NaviExtention
	{
		/// <summary>
		/// Turns the named colour marks of a message ([red], [blue], [/]) into NGUI colour codes.
		/// </summary>
		public static string AddColorCode(string message)
		{
			if (message == null) return string.Empty;
			return message.Replace("[red]", "[ff0000]").Replace("[blue]", "[0800ff]").Replace("[/]", "[-]");
		}
	}
}
