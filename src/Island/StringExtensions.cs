using UnityEngine;

namespace Island
{
	public static class StringExtensions
	{
		/// <summary>
		/// Wraps the text in an NGUI colour code, e.g. "[ff0000]text[-]".
		/// </summary>
		public static string Wrap(this string text, Color color)
		{
			return string.Format("[{0:x2}{1:x2}{2:x2}]{3}[-]",
				Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255),
				Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255),
				Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255),
				text);
		}
	}
}
