using System.Collections.Generic;

namespace Island.Model
{
	/// <summary>
	/// A random camp event (one row of a response's "accident" list).
	/// </summary>
	public class Accident
	{
		public enum StatusType { Beginning = 1, Running = 2, Clear = 3 }
		public enum WeatherType { None = 0, RainAndFogWithDuration = 1 }

		public StatusType status;
		public WeatherType weather_type;
		public double weather_value;
		public int time_limit;
		public string title;
		public string description;
		public string solution;
		public Result result;

		public class Result
		{
			public int exp;
			public int coin;
			public List<ItemPair> item_list;
		}
	}
}
