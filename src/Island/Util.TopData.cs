using LitJson;
using UniRx;
using Island.Model;

namespace Island
{
	public static partial class Util
	{
		/// <summary>
		/// Takes in the Top/index or Top/getUserData answer: the server clock, the user and fresh
		/// session models in GlobalObject.
		/// </summary>
		public static System.IObservable<Unit> ImportTopData(JsonData json)
		{
			var userData = json["user_data"];
			Timer.Init((int)(JsonDataContainsKey(json, "now") ? json["now"] : userData["now"]));
			User.Instance.Import(userData);
			GlobalObject.Instance.Import(json, User.Instance);
			return Observable.Return(Unit.Default);
		}

		/// <summary>
		/// Fetches the user data again and imports it as ImportTopData does.
		/// </summary>
		public static System.IObservable<Unit> UpdateTopData()
		{
			return API.GetUserData().SelectMany(r => ImportTopData(r.GetJson()));
		}
	}
}
