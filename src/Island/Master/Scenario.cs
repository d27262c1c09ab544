using System.Linq;

namespace Island.Master
{
	/// <summary>Guide scenario page master (m_scenario): the bird's line and picture, and an item shown with it.</summary>
	public class Scenario
	{
		public int scenario_id;
		public int order_id;
		public string chara_text;
		public int chara_img_id;
		public int resource_type;
		public int resource_id;

		/// <summary>The page, or null past the last one.</summary>
		public static Scenario Get(int scenario_id, int order_id)
		{
			return Table<Scenario>.Rows("m_scenario").FirstOrDefault(s => s.scenario_id == scenario_id && s.order_id == order_id);
		}
	}
}
