/*
 * Row class for m_looks, with lookup by id and by looks type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Island.Master
{
	/// <summary>Face and hair shape master (m_looks). sex: 1 male, 2 female, 3 both.</summary>
	public class Looks
	{
		public int looks_id;
		public LooksType looks_type;
		public int sex;
		public int avatar_id;
		public int diamond_cnt;
		public int initial_flag;

		static List<Looks> All { get { return Table<Looks>.Rows("m_looks"); } }

		public static Looks Get(int looks_id)
		{
			return All.FirstOrDefault(l => l.looks_id == looks_id);
		}

		public static IEnumerable<Looks> Gets(LooksType type)
		{
			// ToList copies the matching rows into a new list, so the result is a fixed snapshot,
			// and it is empty when no row has that type.
			return All.Where(l => l.looks_type == type).ToList();
		}
	}
}
