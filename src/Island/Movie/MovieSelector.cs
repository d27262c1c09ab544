/*
 * Chooses the clear movie for the selected quest mission. In Awake it adds the matching MovieClear
 * component to this GameObject.
 */
using UnityEngine;
using Island;

namespace Island.Movie
{
	public class MovieSelector : MonoBehaviour
	{

		
		protected void Awake()
		{
			switch ( GlobalObject.Instance.SelectQuestMissionId){
			case 29:
				this.gameObject.AddComponent<MovieClearForest>();
				break;
			case 64:
				this.gameObject.AddComponent<MovieClearSands>();
				break;
			case 101:
				this.gameObject.AddComponent<MovieClearCliff>();
				break;
			case 131:
				this.gameObject.AddComponent<MovieClearJungle>();
				break;
			case 162:
				this.gameObject.AddComponent<MovieClearLake>();
				break;
			case 195:
				this.gameObject.AddComponent<MovieClearMountain>();
				break;
			// Mission 1008 reuses the mountain movie rather than having its own.
			case 1008:
				//テストステージ用
				this.gameObject.AddComponent<MovieClearMountain>();
				break;
			default:
				// Any other id only logs an error, so no movie component is added.
				Debug.Log ("Error : mission_id = "+GlobalObject.Instance.SelectQuestMissionId);
				break;
			}
		}
	}
}
