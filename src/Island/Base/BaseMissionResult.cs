/*
 * A singleton that inspects every successful API response. When a response carries
 * mission_camp_clear, it imports the result into the user's camp mission and raises the gift
 * count. If the mission was cleared, it unlocks any linked achievement and shows the clear popup.
 * When a level-up UI is open, the popup waits until that UI closes. The popup's button reopens
 * MissionBlock on the cleared mission's category.
 */
using System;
using System.Linq;
using LitJson;
using UnityEngine;
using UniRx;

using Island.Model;
using Island.UI;
using Island.UI.Base;

namespace Island.Base{
public class BaseMissionResult : MonoBehaviour {

    static BaseMissionResult instance;
    
    protected MissionBlock missionBlock;
    private IDisposable disposable;
    
    /// <summary>
    /// Lazy getter: if no instance has registered yet, it creates a bare GameObject carrying this
    /// component. Awake then stores that component as the instance.
    /// </summary>
    public  static BaseMissionResult Instance {
        get {
            if (instance == null) {
                var obj = new GameObject();
                instance = obj.AddComponent<BaseMissionResult>();
            }
            return instance;
        }
    }

    void Awake () {
        instance = this;
        missionBlock = FindObjectOfType<MissionBlock> ();
    }

    void Start () {
        disposable = API.OnSuccess.Subscribe (UpdateBaseMissionResult);
    }

    void UpdateBaseMissionResult (RequestObject request) {
        JsonData json = request.GetJson ();
        // Responses without this key, or with it set to null, are ignored.
        if (!Util.JsonDataContainsKey (json, "mission_camp_clear") || json["mission_camp_clear"] == null) return;
        User.CampMission.ResultData result = JsonMapper.ToObject<User.CampMission.ResultData> (request.GetJson () ["mission_camp_clear"].ToJson ());
        
        User.Instance.camp_mission.Import (result);
        // Both flags are added: for example, clearing a mission that also completes its category
        // adds 1 + 1 = 2.
        GlobalObject.Instance.GiftCount.Value += result.clear_flag + result.category_clear_flag; // ギフトボタンにマルを付けるかの判定

        // ミッションをクリアしてなければリターン
        if (result.clear_flag != 1) return;
        if (!string.IsNullOrEmpty(Master.Mission.Get(result.mission_id).AchievementID)) {
            GamecenterManager.Instance.UnlockAchievement(Master.Mission.Get(result.mission_id).AchievementID);
        }

        // レベルアップUIが出ていれば、レベルアップWEB.UIの閉じたときの処理にミッションクリアのポップアップ表示を追加
        UserLevelUp levelupui = FindObjectOfType<UserLevelUp>();
        if (levelupui == null) {
            ShowMissionClearPopup(Master.Mission.Get(result.mission_id), result.diamond);

            // カメラを設置する
            if (result.mission_id == 11) {
                Tutorial.Kinou.Explain(Tutorial.Setsumei.camera);
            }
        }
        else {
            // The handler first clears OnClosed so it runs only once, then shows the same popup
            // and explanation as the branch above.
            levelupui.OnClosed = () => {
                levelupui.OnClosed = null;
                this.ShowMissionClearPopup(Master.Mission.Get(result.mission_id), result.diamond);

                // カメラを設置する
                if (result.mission_id == 11) {
                    Tutorial.Kinou.Explain(Tutorial.Setsumei.camera);
                }
            };
        }
    }

    public void ShowMissionClearPopup(Master.Mission master, int dia) {
        SoundManager.Instance.PlaySE("Sounds/Base/Jingle/DreamClear", 0.55f);
        BaseMissionResultPopup.CreateForMission()
            .SetTargetTitle(master.name)
            .SetDiamond(dia)
            .SetPositive("次の夢を叶える！", () => {
                Fragments.Pop();
                // Single throws unless exactly one category and one mission match the master's
                // ids.
                MissionCategory category = GlobalObject.Instance.UserMissionCategories.Single(mc => mc.category_id == master.category_id);
                Mission mission = GlobalObject.Instance.UserMissions.Single(m => m.mission_id == master.mission_id);
                missionBlock.SetCategory(category);
                missionBlock.SetClearMission(mission);
                Fragments.Push(missionBlock, true);
            })
            .PushTo(true);
    }

    /// <summary>
    /// Clearing the static field lets the next Instance read create a fresh object.
    /// </summary>
    void OnDestroy() {
        instance = null;
        disposable.Dispose();
    }
    
}

}
