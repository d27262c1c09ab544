/*
 * Refreshes mission data by requesting it from the server. It then writes the response into the
 * mission master tables and into the user's mission records held on the global object.
 */
namespace Island.Model
{
	using System;
	using UniRx;
	using LitJson;

	public static class DreamNote
	{
		public static IObservable<RequestObject> UpdateAllMissionData()
		{
			var res = API.Mission();
			// The import is attached with its own Subscribe, so it does not depend on the caller
			// subscribing to the returned observable.
			res.Subscribe(r =>
			{
				var json = r.GetJson();
				DreamNote.ImportAllMissionData(json);
			});

			return res;
		}
		public static void ImportAllMissionData(JsonData json)
		{
			// マスターデータ更新
			Master.MissionCategory.import(json["m_mission_category"]);
			Master.Mission.import(json["m_mission"]);
			Master.SubMission.import(json["m_mission_sub"]);
			Master.Stage.Import(json["m_stage"]);

			// ユーザーデータ更新
			GlobalObject.Instance.UserMissionCategories.Import(json["user_mission_categories"]);
			// Response keys are read exactly as written, so they must match the server's names.
			GlobalObject.Instance.UserMissions.Import(json["user_missons"]);
			GlobalObject.Instance.UserMissions.ImportGetItems(json["get_mission_item"]);
		    GlobalObject.Instance.UserNextMissionId = (int)json["next_mission_id"];
		}
	}
}
