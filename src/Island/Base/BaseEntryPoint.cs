/*
 * Sets up the camp scene once it loads. Start resets the global quest selection and calls the
 * CampIndex API, passing any stamina saved in PlayerPrefs. From the reply it imports user,
 * warehouse, trash and placed-object data into GlobalObject. It then builds the grid in a
 * coroutine whose progress feeds LoadProgress, spawns the player and NPCs, and links rare-NPC
 * checks to the tension flag. After a one-second pause it registers the back-button handler and
 * completes LoadProgress. Outside the tutorial it then chains the login bonus and trash
 * explanation, or shows a cleared-quest popup or the opening camera move. Every long-lived
 * subscription goes into one CompositeDisposable that OnDestroy disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Island.Base;
using Island.Master;
using Island.Model;
using Island.Task;
using Island.Tutorial;
using Island.UI;
using Island.UI.Base;
using Island.UI.Quest;
using UniRx;
using UnityEngine;

namespace Island.Base {
    public class BaseEntryPoint : MonoBehaviour {
        protected Grid grid;
        protected LoginBonus loginBonus;
        private WeatherManager weatherManager;
        private InputManager inputManager;
        /// <summary>
        /// A BehaviorSubject, so a late subscriber still gets the latest value. It starts at 0,
        /// passes through the grid-loading values and is set to 1 just before it completes.
        /// </summary>
        protected BehaviorSubject<Tuple<float>> loadProgress = new BehaviorSubject<Tuple<float>>(new Tuple<float>(0f));
        /// <summary>
        /// AsObservable hides the subject, so outside code can read progress but cannot push values
        /// or complete it.
        /// </summary>
        public IObservable<Tuple<float>> LoadProgress { get { return loadProgress.AsObservable(); } }

        CompositeDisposable disposables = new CompositeDisposable();

        void Awake() {
            // Reading Instance makes sure a BaseMissionResult exists. The getter adds one on a new
            // GameObject when none has registered itself, and its Start then listens for
            // mission-clear data in API replies.
            BaseMissionResult bmr = BaseMissionResult.Instance;
            grid = FindObjectOfType<Grid>();
            weatherManager = FindObjectOfType<WeatherManager>();
            inputManager = FindObjectOfType<InputManager>();
            // GameObject.Find returns null when nothing exists at this path, and the GetComponent
            // call then throws.
            loginBonus = GameObject.Find("UI Root/Camera/BaseUI/LoginBonus").GetComponent<LoginBonus>();
        }

        void Start() {
            // ゲーム起動時のBGMを再生
            this.SetBGM();

            // 影の設定
            QualitySettings.shadowDistance = 90.0f;

            // オフラインモードフラグをOFFに
            PhotonNetwork.offlineMode = false;

            // セレクトしているクエストIDと、離島対象ユーザーIDをリセット
            GlobalObject.Instance.SelectQuestMissionId = 0;
            GlobalObject.Instance.UserIdForFriendBase = 0;

            // 次のクリア時に表示するリザルトをクリア
            GlobalObject.Instance.NextQuestData = null;

            // Set to one of two CampIndex calls below, depending on whether unsaved stamina was
            // stored locally.
            RequestObject request = null;

            // 未反映の体力が残っていたらCamp/indexを投げて反映する
            if (PlayerPrefs.HasKey("Island_UnsavedStamina")) {
                // The stored stamina is written to the user model and sent with CampIndex. The key
                // is deleted only when this request emits a result, so if the request fails the
                // value stays and is sent again on the next Start.
                int stamina = PlayerPrefs.GetInt("Island_UnsavedStamina");
                Model.User.Instance.Stamina.Value = stamina;
                request = API.CampIndex(Model.User.Instance.Stamina.Value);
                request.Subscribe(_ => {
                    PlayerPrefs.DeleteKey("Island_UnsavedStamina");
                });
            }
            else {
                request = API.CampIndex();
            }

            request
                .SelectMany(r => {// campIndex
                    JsonData json = r.GetJson();
                    try {
                        DreamNote.ImportAllMissionData(json);
                        Model.User.Instance.Update(json["user_data"]);
                        GlobalObject.Instance.UserWarehouse.Import(json["camp_item_list"]);

                        // ロケ中はザックの中身をクリアしておく
                        GlobalObject.Instance.UserRucksack.Clear();

                        // オブジェクト一覧
                        if (json["obj_list"] != null && json["obj_list"].IsArray && 0 < json["obj_list"].Count) {

                            // ゴミ情報
                            var user_trash_li = JsonMapper.ToObject<List<Trash>>(json["trash_list"].ToJson());
                            // Trash is read only when obj_list is a non-empty array, and its
                            // entries are appended to UserTrash.
                            foreach (var tra in user_trash_li) {
                                GlobalObject.Instance.UserTrash.Add(tra);
                            }

                            // 設置物情報
                            List<Content> contents = JsonMapper.ToObject<List<Content>>(json["obj_list"].ToJson());
                            foreach (Content content in contents) {
                                GlobalObject.Instance.UserMapModel.Add(content);
                            }

                        }
                    } catch (Exception e) {
                        Debug.LogError(e);
                    }

                    // Wraps grid.SetModel as an observable, forwarding each progress value p to
                    // loadProgress. When the coroutine finishes, the same json is passed on to the
                    // next stage.
                    return Observable.FromCoroutine<Unit>(observer => grid.SetModel(GlobalObject.Instance.UserMapModel, GlobalObject.Instance.UserRecipeModel, p => loadProgress.OnNext(new Tuple<float>(p)), observer)).Select(_ => json);// キャンプ設定

                })
                .SelectMany(json => {
                    try {
                        CampPlayer player = CampPlayer.Create();// プレイヤーキャラ
                        player.SetAvatar(Model.User.Instance.user_info.avatar, Model.User.Instance.user_info.looks, AvatarLoader.ComponentType.Default);

                        // 配達NPC
                        GlobalObject.Instance.UserDeliveryNpcs.Import(json["delivery_npc_list"]);
                        foreach (var model in GlobalObject.Instance.UserDeliveryNpcs) {
                            CampDeliveryNPC.Create(model);
                        }
                        // おみせNPC
                        GlobalObject.Instance.UserBaitenDeliveryNpcs.Import(json["kiosk_npc_list"]);
                        foreach (var model in GlobalObject.Instance.UserBaitenDeliveryNpcs) {
                            CampBaitenDeliveryNPC.Create(model);
                        }

                        // 特別なNPCをキャンプに出現させる
                        if (Model.User.Instance.Tension.IsTensionMax.Value) {
                            // テンションがMAXで、ロード時に既に最大だった場合はレアNPCは生成しない
                            Model.User.Instance.Tension.IsTensionMax.Where(b => b).Skip(1).Subscribe(_ =>
                                CampBaitenDeliveryNPC.CheckRareNPC(true)).AddTo(disposables);
                        }
                        else {
                            // The other branch's Skip(1) drops the true the flag already holds at
                            // load. Here the flag starts false, so the first true is a real change
                            // and spawns the rare NPC.
                            Model.User.Instance.Tension.IsTensionMax.Where(b => b).Subscribe(_ =>
                                CampBaitenDeliveryNPC.CheckRareNPC(true)).AddTo(disposables);
                        }

                        // 新着情報
                        GlobalObject.Instance.Informations.Clear();
                        // These (int) casts throw if a key is missing or not an int. The catch
                        // below then logs the error, and any counters after the failing line are
                        // left unchanged.
                        GlobalObject.Instance.Informations.SetUnreadCount((int)json["new_info_cnt"]);

                        // プレゼント未受取り
                        GlobalObject.Instance.GiftCount.Value = (int)json["present_cnt"];

                        Debug.Log("++++json[new_follower_cnt]" + (int)json["new_follower_cnt"]);

                        GlobalObject.Instance.NewFollowerCount.Value = (int)json["new_follower_cnt"];
                    } catch (Exception e) {
                        Debug.LogError(e);
                    }

                    // Waits one second before the final stage, then passes json through unchanged.
                    return Observable.Timer(TimeSpan.FromSeconds(1)).Select(_ => json);
                })
                .Subscribe(json => {
                    // The handle returned by PushOperation is kept in disposables, so it is
                    // released when this object is destroyed.
                    disposables.Add(BackButton.Instance.PushOperation(BackButtonOperation));
                    FanMenu.Instance.SetEnableBackButtonHide(true);
                    // The final value 1 is followed by OnCompleted, so LoadProgress subscribers
                    // see both the full value and the completion.
                    loadProgress.OnNext(new Tuple<float>(1.0f));
                    loadProgress.OnCompleted();

                    if (GameManager.TutorialStateNo == TutorialState.None) {
                        // Stays null while nothing is queued. Each step found below is appended
                        // with SelectMany, so the login bonus shows first and the trash
                        // explanation starts only after it emits.
                        IObservable<Unit> observable = null;

                        // ログインボーナス
                        if (Util.JsonDataContainsKey(json, "login_bonus")) {
                            observable = observable == null
                                ? loginBonus.InitAndShow(json["login_bonus"])
                                : observable.SelectMany(_ => loginBonus.InitAndShow(json["login_bonus"]));
                        }

                        // 机
                        if (GlobalObject.Instance.UserMapModel.Any(c => c.obj_id == Constants.TrashObjId) && !Setsumei.gomisouji.IsDone()) {
                            // Queued only when a placed object has the trash id and the gomisouji
                            // explanation has not been done yet.
                            observable = observable == null
                                ? Kinou.Explain(Setsumei.gomisouji).OnCompletedToOnNext()
                                : observable.SelectMany(_ => Kinou.Explain(Setsumei.gomisouji).OnCompletedToOnNext());
                        }

                        // With nothing queued, either the cleared-quest popup is shown with 3 as
                        // its diamond count, or input is cut off while FirstSightIn plays and
                        // restored when it emits.
                        if (observable == null) {

                            Debug.Log(GlobalObject.Instance.ClearedQuestMissionId);
                            // クエストからきた時は、離島ドリムノートを表示しない
                            if (GlobalObject.Instance.ClearedQuestMissionId != 0) {
                                Master.Mission mission = Master.Mission.Get(
                                        GlobalObject.Instance.ClearedQuestMissionId);
                                BaseMissionResult.Instance.ShowMissionClearPopup(mission, 3);
                            }
                            else {
                                inputManager.UnDelegates();
                                BaseCamera.Instance.FirstSightIn().Subscribe(_ => inputManager.Delegates());
                            }
                        } else {
                            observable.Subscribe(_ => {
                                // 説明が終わった後の処理は特にない
                            }).AddTo(disposables);
                        }

                        // Cleared whichever branch ran, so the next load does not show the same
                        // mission popup again.
                        GlobalObject.Instance.ClearedQuestMissionId = 0;
                    }
                }).AddTo(disposables);
        }

        /// <summary>
        /// Polls every frame. currentBGM, captured by the lambda, makes ReplaceBGM run only when
        /// day or night changes. Daytime means an hour strictly between DaytimeFrom and DaytimeTo:
        /// with bounds 6 and 18, hours 7 to 17 are day, while 6 and 18 are night. On the first
        /// frame currentBGM matches neither path, so one BGM always starts.
        /// </summary>
        void SetBGM() {
            string currentBGM = string.Empty;
            disposables.Add(Observable.EveryUpdate().Subscribe(_ => {
                if (Constants.DaytimeFrom < weatherManager.CurrentTime.Hour && weatherManager.CurrentTime.Hour < Constants.DaytimeTo) {
                    if (currentBGM != "Sounds/Base/BGM/bgm_camp_daytime") {
                        SoundManager.Instance.ReplaceBGM(currentBGM, "Sounds/Base/BGM/bgm_camp_daytime");
                        currentBGM = "Sounds/Base/BGM/bgm_camp_daytime";
                    }
                }
                else {
                    if (currentBGM != "Sounds/Base/BGM/bgm_camp_night") {
                        SoundManager.Instance.ReplaceBGM(currentBGM, "Sounds/Base/BGM/bgm_camp_night");
                        currentBGM = "Sounds/Base/BGM/bgm_camp_night";
                    }
                }
            }));
        }

        /// <summary>
        /// Shows a quit confirmation: "はい" quits the application and "いいえ" pops the popup. Always
        /// returns false.
        /// </summary>
        static IObservable<bool> BackButtonOperation() {
            TextPopup.Create()
                .SetTitle("確認")
                .SetText("ゲームを終了しますか？")
                .SetPositive("はい", Application.Quit)
                .SetNegative("いいえ", () => Fragments.Pop())
                .PushTo(true);
            return Observable.Return(false);
        }

        /// <summary>
        /// Disposing the set ends the BGM poll, the back-button registration, the tension
        /// subscriptions and the load chain.
        /// </summary>
        public void OnDestroy() {
            disposables.Dispose();
        }
    }
}
