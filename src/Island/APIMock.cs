using System;
using System.Collections;
using LitJson;

namespace Island
{
	/// <summary>
	/// Local answers for server paths, used by API while the tutorial runs or in debug: the
	/// tutorial's camp steps answer their build and outfit requests here; any other path goes to
	/// the server.
	/// </summary>
	public static class APIMock
	{
		public static RequestObject Request(string url, Hashtable parameter)
		{
			string json;
			var path = new Uri(url).AbsolutePath.TrimStart('/');
			// In the last camp step the outfit goes to the step, which sends it with its clear report (TutorialCleared8).
			if (path == "Avatar/change" && GameManager.TutorialStateNo == TutorialState.BaseCampKoya3
				&& Tutorial.TutorialController.BroadcastMessage("msgChangeAvatar", parameter)) json = "{}";
			// In the first camp step the mat is built here; the step reports its place, the server builds it then (TutorialCleared4).
			else if (path.StartsWith("Camp/build") && GameManager.TutorialStateNo == TutorialState.BaseCampKoya1 && (path != "Camp/buildStart"
				|| Tutorial.TutorialController.BroadcastMessage("msgKoyaPosition", new Hashtable { { "posx", parameter["x"] }, { "posy", parameter["y"] } })))
				json = path == "Camp/buildStart" ? "{\"user_obj_id\":1,\"complete_date\":\"" + Timer.UnixTimeToDateTime(Timer.NowUnixTime() + Master.Facility.Get((int)parameter["obj_id"]).need_time) + "\"}"
					: path == "Camp/buildImmediateComplete" ? "{\"diamond_sub\":{\"diamond_paid\":0,\"diamond_free\":1,\"diamond_debug\":0}}" : "{}";
			else return null;
			var request = new RequestObject();
			request.SetResponse(JsonMapper.ToObject(json));
			return request;
		}
	}
}
