/*
 * Row class for m_stage with its entry and move stamina; Import stores rows, and Get finds one by
 * id or returns null.
 */
using System.Linq;
using LitJson;

namespace Island.Master
{
	/// <summary>Quest stage master (m_stage).</summary>
	public class Stage
	{
		public int stage_id;
		public int stamina_enter;
		public int stamina_move;

		public static void Import(JsonData data)
		{
			Table<Stage>.Import(data);
		}

		public static Stage Get(int stage_id)
		{
			return Table<Stage>.Rows("m_stage").FirstOrDefault(s => s.stage_id == stage_id);
		}
	}
}
