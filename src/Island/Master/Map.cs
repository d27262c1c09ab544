namespace Island.Master
{
	/// <summary>Map master (m_map); only named as the type of Model.Map.Master.</summary>
	public class Map
	{
		public int map_id;
		public string name;
	}
}
