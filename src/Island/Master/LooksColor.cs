/*
 * Row class for m_looks_color, whose color property turns the stored channels into a Unity Color.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Island.Master
{
	/// <summary>Hair, eye and skin color master (m_looks_color); r, g, b are 0-255.</summary>
	public class LooksColor
	{
		public int color_id;
		public LooksType looks_type;
		public int r;
		public int g;
		public int b;
		public int diamond_cnt;
		public int hair_flag;
		public int eye_flag;
		public int skin_flag;
		public int initial_flag;

		/// <summary>
		/// Each channel is divided by 255 and alpha is left at 1; r 255, g 128, b 0 gives about (1,
		/// 0.502, 0).
		/// </summary>
		public Color color { get { return new Color(r / 255f, g / 255f, b / 255f); } }

		public static List<LooksColor> LooksColors { get { return Table<LooksColor>.Rows("m_looks_color"); } }

		public static LooksColor Get(int color_id)
		{
			return LooksColors.FirstOrDefault(c => c.color_id == color_id);
		}
	}
}
