/*
 * Loads and builds a friend's camp. Start fetches the friend's status and then the camp data, and
 * OnLoad fills the grid and places the player avatar and the NPCs. It reports progress through
 * LoadProgress: 0 at first, 0.3 after the status arrives, 0.6 when the camp data arrives and 1.0
 * at the end, after which the stream completes. A per-frame subscription swaps the day and night
 * BGM from the weather clock, and it also registers a back-button prompt for returning to the
 * user's own camp.
 */
using System.Collections;
using Island.Model;
using Island.Tutorial;
using System.Linq;
using LitJson;
using System;
using UniRx;
using UnityEngine;

namespace Island.Base.Friend
{
    public class FriendBaseEntryPoint : MonoBehaviour
    {
        /// <summary>
        /// BehaviorSubject, so a subscriber that joins late still gets the latest progress value at
        /// once.
        /// </summary>
        private BehaviorSubject<Tuple<float>> loadProgress = new BehaviorSubject<Tuple<float>>(new Tuple<float>(0.0f));

        public IObservable<Tuple<float>> LoadProgress { get { return loadProgress.AsObservable(); } }

        private CompositeDisposable disposables = new CompositeDisposable();

        private Grid grid;
        private Island.Model.Friend friend;
        private WeatherManager weatherManager;
        private InputManager inputManager;

        private void Awake()
        {
            grid = FindObjectOfType<Grid>();
            weatherManager = FindObjectOfType<WeatherManager>();
            inputManager = FindObjectOfType<InputManager>();
        }

        private void Start()
        {
            SetBGM();

            // The camp request is only sent from inside this callback, so friend is always set
            // before OnLoad runs and passes it to the map model.
            API.GetUserStatus(GlobalObject.Instance.UserIdForFriendBase).Subscribe(request =>
            {
                loadProgress.OnNext(new Tuple<float>(0.3f));

                friend = new Island.Model.Friend(request.GetJson()["user_data"]);

                API.VisitCamp(GlobalObject.Instance.UserIdForFriendBase).Subscribe(r => StartCoroutine(OnLoad(r)));

            });
        }

        /// <summary>
        ///  Base画面でのBGMの流し方
        /// </summary>
        private void SetBGM()
        {
            var currentBGM = string.Empty;

            // Polls every frame but only calls ReplaceBGM when the wanted track differs from
            // currentBGM. On the first frame currentBGM matches neither path, so a track always
            // starts then.
            Observable.EveryUpdate().Subscribe(_ =>
            {
                // Both comparisons are strict, so an hour equal to DaytimeFrom or DaytimeTo counts
                // as night.
                if (Constants.DaytimeFrom < weatherManager.CurrentTime.Hour && weatherManager.CurrentTime.Hour < Constants.DaytimeTo)
                {
                    if (currentBGM != "Sounds/Base/BGM/bgm_camp_daytime")
                    {
                        SoundManager.Instance.ReplaceBGM(currentBGM, "Sounds/Base/BGM/bgm_camp_daytime");
                        currentBGM = "Sounds/Base/BGM/bgm_camp_daytime";
                    }
                }
                else
                {
                    if (currentBGM != "Sounds/Base/BGM/bgm_camp_night")
                    {
                        SoundManager.Instance.ReplaceBGM(currentBGM, "Sounds/Base/BGM/bgm_camp_night");
                        currentBGM = "Sounds/Base/BGM/bgm_camp_night";
                    }
                }
            }).AddTo(disposables);
        }

        /// <summary>
        /// Runs as a coroutine so it can wait for grid.SetModel to finish before it places
        /// characters on top of the grid.
        /// </summary>
        private IEnumerator OnLoad(RequestObject request)
        {
            JsonData json = request.GetJson();
            loadProgress.OnNext(new Tuple<float>(0.6f));

            MapModel<Content> maps = new MapModel<Content>();
            maps.Import(json["obj_list"]);
            maps.SetUser(friend);

            Recipes<Recipe> recipes = new Recipes<Recipe>();
            recipes.Import(json["obj_combine_list"]);

            Trashs<Trash> trashs = new Trashs<Trash>();
            trashs.Import(json["trash_list"]);
            // Stored globally so that code outside this method can reach the friend's trash list.
            GlobalObject.Instance.FriendTrash = trashs;

            Debug.Log("施設情報。" + maps.Count());

            yield return StartCoroutine(grid.SetModel(maps, recipes));

            Debug.Log(this.Name() + json["user_status"].ToJson());

            var player = CampPlayer.Create(); // プレイヤー自身を配置
            JsonData user_status = json["user_status"];
            EquippedLooks looks = JsonMapper.ToObject<EquippedLooks>(user_status["looks"].ToJson());
            EquippedAvatar avatar = new EquippedAvatar(looks, user_status["avatar"]);
            player.SetAvatar(avatar, looks);

            Debug.Log(json["delivery_npc_list"].ToJson());
            Debug.Log(json["kiosk_npc_list"].ToJson());

            GlobalObject.Instance.UserDeliveryNpcs.Import(json["delivery_npc_list"]);
            foreach (var model in GlobalObject.Instance.UserDeliveryNpcs)
            {
                CampDeliveryNPC.Create(model);
            }


            //お弁当屋NPCデータをインポート
            GlobalObject.Instance.UserBaitenDeliveryNpcs.Import(json["kiosk_npc_list"]);
            //お弁当屋NPCを配置
            foreach (BaitenDeliveryNpc model in GlobalObject.Instance.UserBaitenDeliveryNpcs)
            {
                CampBaitenDeliveryNPC.Create(model);
            }

            // Pushed only after loading finishes, so a back press during loading does not bring up
            // the return prompt.
            BackButton.Instance.PushOperation(BackButtonOperation);

            loadProgress.OnNext(new Tuple<float>(1.0f));
            // Completing the subject ends LoadProgress, and later subscribers get only the final
            // 1.0 followed by completion.
            loadProgress.OnCompleted();

            // Shows the trash-dumping explanation only if the user's warehouse can use at least
            // one item from Constants.TrashList.
            if (Constants.TrashList.Any(trash => GlobalObject.Instance.UserWarehouse.CanConsumeItem(trash)))
            {
                Kinou.Explain(Setsumei.gomisute, true);
            }
        }

        /// <summary>
        /// Opens a confirmation popup. "Yes" closes it and goes to the user's own base scene, and
        /// "No" only closes it. Whichever way the popup is hidden, the returned observable emits
        /// false once and then completes.
        /// </summary>
        private static IObservable<bool> BackButtonOperation()
        {
            Subject<bool> subject = new Subject<bool>();

            UI.TextPopup.Create()
                .SetTitle("確認")
                .SetText("自分のキャンプに戻りますか？")
                .SetPositive("はい", () =>
                {
                    UI.Fragments.Pop();
                    SceneManager.Instance.ChangeToBaseScene();
                })
                .SetNegative("いいえ", () =>
                {
                    UI.Fragments.Pop();
                })
                .SetOnHide(() =>
                {
                    subject.OnNext(false);
                    subject.OnCompleted();
                })
                .PushTo();
            

            return subject.AsObservable();
        }

        /// <summary>
        /// Disposes only the BGM polling subscription, the one thing added to disposables.
        /// </summary>
        public void OnDestroy()
        {
            disposables.Dispose();
        }
    }
}
