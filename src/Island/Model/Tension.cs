/*
 * Holds the tension gauge as a reactive value that observers subscribe to, along with the previous
 * value, the max and cool end dates and a reactive flag for being at Max. Server answers arrive as
 * TensionData, parsed from LitJson or a Photon hashtable, and ImportTensionData copies them in.
 */
using System;
using UniRx;
using LitJson;

namespace Island.Model
{
	/// <summary>
	/// The player's tension (mood) gauge, 0..1000; at 1000 it is "max" (fever) until the max end date.
	/// </summary>
	public class Tension : IObservable<int>
	{
		public const int Max = 1000;

		readonly ReactiveProperty<int> value;

		public int Previous { get; private set; }
		public DateTime MaxEndDate { get; private set; }
		public DateTime CoolEndDate { get; private set; }
		public ReactiveProperty<bool> IsTensionMax { get; private set; }

		public Tension(int value, DateTime maxEndDate, DateTime coolEndDate)
		{
			this.value = new ReactiveProperty<int>(value);
			Previous = value;
			MaxEndDate = maxEndDate;
			CoolEndDate = coolEndDate;
			// The flag is true at Max or above, so 1000 gives true and 999 gives false.
			IsTensionMax = new ReactiveProperty<bool>(value >= Max);
		}

		public int Value
		{
			get { return value.Value; }
			set
			{
				// Previous is set before the write, so observers notified by it read the old value
				// there; IsTensionMax changes only after those notifications.
				Previous = this.value.Value;
				this.value.Value = value;
				IsTensionMax.Value = value >= Max;
			}
		}

		public void ImportTensionData(TensionData data)
		{
			MaxEndDate = data.tension_max_end_date;
			CoolEndDate = data.tension_cool_end_date;
			// The dates are set before Value, so anything reacting to the new value sees the new
			// dates.
			Value = data.tension;
		}

		public IDisposable Subscribe(IObserver<int> observer)
		{
			return value.Subscribe(observer);
		}
	}

	/// <summary>
	/// The tension part of a server answer (tension_data).
	/// </summary>
	public class TensionData
	{
		public int tension;
		public DateTime tension_max_end_date;
		public DateTime tension_cool_end_date;

		public TensionData(JsonData json)
		{
			tension = (int)json["tension"];
			tension_max_end_date = DateTime.Parse((string)json["tension_max_end_date"]);
			tension_cool_end_date = DateTime.Parse((string)json["tension_cool_end_date"]);
		}

		public TensionData(ExitGames.Client.Photon.Hashtable hash)
		{
			// Convert.ToInt32 accepts whatever boxed numeric type the hashtable holds.
			tension = Convert.ToInt32(hash["tension"]);
			tension_max_end_date = DateTime.Parse((string)hash["tension_max_end_date"]);
			tension_cool_end_date = DateTime.Parse((string)hash["tension_cool_end_date"]);
		}
	}

	/// <summary>
	/// The stamina part of a server answer (stamina_data).
	/// </summary>
	public class StaminaData
	{
		public int stamina_post;

		public StaminaData(JsonData json)
		{
			stamina_post = (int)json["stamina_post"];
		}
	}
}
