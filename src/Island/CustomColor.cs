/*
 * Named colors exposed as static properties; each getter builds a new Color, so changing a
 * returned value never affects later reads.
 */
using UnityEngine;

namespace Island
{
	/// <summary>
	/// エディタで出現するステータスの文字色
	/// </summary>
	public static class CustomColor
	{
		public static Color Red
		{
			get
			{
				return new Color(0.8f, 0.2f, 0.2f);
			}
		}

		public static Color Green
		{
			get
			{
				return new Color(0.2f, 0.8f, 0.2f);
			}
		}
		
		public static Color LightGreen
		{
			get
			{
				return new Color(0.16f, 0.996f, 0.16f);
			}
		}

		public static Color Brown
		{
			get
			{
				// The three-argument constructor leaves alpha at 1, as for the other custom
				// colors.
				return new Color(0.4f, 0.2f, 0);
			}
		}
	
		public static Color Blue
		{
			get
			{
				// Unlike the others this is Unity's own pure blue.
				return Color.blue;
			}
		}
	}
}
