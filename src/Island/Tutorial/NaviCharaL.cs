namespace Island.Tutorial
{
	/// <summary>
	/// The large guide, one per run: created from its prefab on first use.
	/// </summary>
	public class NaviCharaL : NaviCharaBase
	{
		static NaviCharaL instance;

		public static NaviCharaL Instance
		{
			get
			{
				if (instance == null) instance = Util.Instantiate<NaviCharaL>("Prefabs/Tutorial/" + typeof(NaviCharaL).Name);
				return instance;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			instance = this;
		}
	}

	/// <summary>
	/// The small guide.
	/// </summary>
	public class NaviCharaS : NaviCharaBase
	{
	}
}
