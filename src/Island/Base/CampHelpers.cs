using UnityEngine;

namespace Island.Base
{
	/// <summary>
	/// A pair of grid coordinates.
	/// </summary>
	public struct XZPair<TX, TZ>
	{
		public TX x;
		public TZ z;

		public XZPair(TX x, TZ z)
		{
			this.x = x;
			this.z = z;
		}
	}

	/// <summary>
	/// Debug text of camp state.
	/// </summary>
	public static class ConvertUtil
	{
		public static string ToJson(object value)
		{
			try {
				return LitJson.JsonMapper.ToJson(value);
			} catch (System.Exception e) {
				return value + " (" + e.Message + ")";
			}
		}
	}

	/// <summary>
	/// Logs an error report: a code, a title and the details.
	/// </summary>
	public static class Paragraph
	{
		public static void Open(string code, string title, string detail)
		{
			Debug.LogError(string.Format("[{0}] {1}: {2}", code, title, detail));
		}
	}
}
