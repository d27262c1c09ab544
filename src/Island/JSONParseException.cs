/*
 * Holds the raw response text that failed to parse; ParseJSON raises it and Run catches it.
 */
using UnityEngine;

namespace Island
{
	public class JSONParseException : System.Exception
	{
		public readonly string json;

		public JSONParseException(string json) : base("情報のパースに失敗しました")
		{
			this.json = json;
		}
	}
}
