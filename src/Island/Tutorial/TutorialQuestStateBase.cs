/*
 * Sets up and runs a tutorial quest scene on top of TutorialStateBase. Awake finds the scene
 * managers and cameras, adds a camera-work component, hides the header's Diamond, Coin and Tension
 * widgets, places an inventory notification popup under the UI camera, and calls the subclass's
 * PrepareForMapData. Start pushes the tutorial BGM, then subStart puts Photon in offline mode,
 * loads the maps, spawns the tutorial player, shows the start tile and fades in the navi, and
 * calls StartQuestSequence one second later. Load progress goes out through OnLoadProgress, and
 * the input hooks forward to InputManager.
 */
using System;
using UnityEngine;
using Island.Model.Quest;
using System.Linq;
using UniRx;
using ExitGames.Client.Photon;
using Island.Quest;
using Island.UI.Quest;
using Island.Quest.State;
using Player = Island.Quest.Player;

namespace Island.Tutorial
{

    public abstract class TutorialQuestStateBase : TutorialStateBase
    {
        //  ネットワークやるよ！

        protected TutorialStageEffectManager tutorialStageEffectManager;
        protected MapManager MapManager;
        protected StageStart stageStart;

        protected TutorialEffectCamera effectCamera;
        protected TrackingCamera trackingCamera;
        protected CameraCutManager cutManager;
        protected TutorialQuestCameraWork questCameraWork;


        protected TutorialPlayer tutorialPlayer;


        protected InputManager inputManager;
        protected QuestBillboardYajirushi yajirushi3d;
        protected UITexture fadetexture;
        protected CameraSlider cameraslider;

        /// <summary>
        /// A plain Subject, so it emits 0.1, 0.8 and 1.0 during subStart and then completes; a
        /// subscriber that attaches after a value was sent does not receive it.
        /// </summary>
        private Subject<Tuple<float>> onLoadProgress = new Subject<Tuple<float>>();
        public IObservable<Tuple<float>> OnLoadProgress { get { return onLoadProgress.AsObservable(); } }


        /// <summary>
        /// Static, so every instance shares one inventory, and each Start replaces it with a new
        /// one built from the user's rucksack.
        /// </summary>
        public static InQuestInventory Inventory { get; private set; }//  インベントリー

        protected TutorialQuestStateBase()
        {
        }

        /// <summary>
        /// Subclass hook called at the end of Awake's lookups, so it can use every field filled
        /// above it.
        /// </summary>
        protected abstract void PrepareForMapData();
        /// <summary>
        /// Subclass hook called once the maps are loaded and the player exists, before the start
        /// tile is shown.
        /// </summary>
        protected abstract void OnMapLoadBeforeShow();

        /// <summary>
        /// Subclass hook that starts the tutorial steps, called one second after the navi fade-in
        /// finishes.
        /// </summary>
        protected abstract void StartQuestSequence();


        protected override void Awake()
        {
            base.Awake();
            tutorialStageEffectManager = FindObjectOfType<TutorialStageEffectManager>();
            trackingCamera = FindObjectOfType<TrackingCamera>();
            cutManager = FindObjectOfType<CameraCutManager>();
            MapManager = FindObjectOfType<MapManager>();
            effectCamera = FindObjectOfType<TutorialEffectCamera>();
            cameraslider = FindObjectOfType<CameraSlider>();
            inputManager = FindObjectOfType<InputManager>();
            // Added at runtime and destroyed again in OnDestroy.
            questCameraWork = gameObject.AddComponent<TutorialQuestCameraWork>();

            yajirushi3d = QuestBillboardYajirushi.Create();
            fadetexture = Util.NGUIFindDeep("FadeTexture", true).GetComponent<UITexture>();

            PrepareForMapData();
            


            Util.NGUIFindDeep("Header", true).transform.Find("Diamond").gameObject.SetActive(false);
            Util.NGUIFindDeep("Header", true).transform.Find("Coin").gameObject.SetActive(false);
            Util.NGUIFindDeep("Header", true).transform.Find("Tension").gameObject.SetActive(false);

            var pop = Island.Util.Instantiate("Prefabs/UI/InventoryNotificationQuest");
            pop.transform.parent = GameObject.Find("UI Root/Camera").transform;
            pop.transform.localScale = Vector3.one;
            pop.transform.localPosition = Vector3.zero;
        }

        protected override void Start()
        {
          
            base.Start();
           
            SoundManager.Instance.PushBGM("Sounds/Base/BGM/bgm_tutorial", 2f);
           
          

            subStart();

            // Runs right after subStart returns; map loading keeps going later through the
            // observable chain.
            Inventory = new InQuestInventory(GlobalObject.Instance.UserRucksack);

        }

        private void subStart()
        {
            /*
             * ネットワーク前処理
             */

            var props = new Hashtable {
				{"user_id", Singleton<Island.Model.User>.Instance.user_info.user_id },
				{"user_info", Singleton<Island.Model.User>.Instance.user_info.ToHash() }
			};
          

            // Sets the user id and the hashed user info on the local Photon player.
            PhotonNetwork.player.SetCustomProperties(props);



            // With offline mode set first, the join that follows happens locally without a server,
            // which PhotonNetwork.Instantiate below needs.
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.JoinRandomRoom();


            // Input stays unhooked while the maps load.
            inputManager.UnDelegates();
            GameObject player = null;

            onLoadProgress.OnNext(new Tuple<float>(0.1f));
            MapManager.LoadMaps(stageStart)
                .Do(unit =>
                {
                    onLoadProgress.OnNext(new Tuple<float>(0.8f));
                    // Spawned 10 units above the origin.
                    player = PhotonNetwork.Instantiate("Prefabs/Tutorial/TutorialPlayer", Vector3.up * 10f, Quaternion.identity, 0);
                    tutorialPlayer = player.GetComponent<TutorialPlayer>();
                  

                    OnMapLoadBeforeShow();
                })
                .SelectMany(unit => {
                    // SingleOrDefault throws if more than one tile has the START flag, and passes
                    // null to ShowTile if none does.
                    var tile = MapManager.Tiles.SingleOrDefault(t => t.start_flag == (int)StartFlag.START);
                    return MapManager.ShowTile(0, tile, true);
                })
                .SelectMany(_ => {
                    // Input is unhooked again once the tile is shown, before the progress reaches
                    // 1 and the navi fades in.
                    inputManager.UnDelegates();
                    onLoadProgress.OnNext(new Tuple<float>(1f));
                    onLoadProgress.OnCompleted();
                    return tutorialFx.NaviFadeIn();
                })
                .Delay(TimeSpan.FromSeconds(1))

                .Subscribe(() =>
                {
                    StartQuestSequence();
                }).AddTo(temporaryDisposables);

        }



        protected virtual void OnDestroy()
        {
            // The base call disposes both disposable groups.
            base.OnDestroy();
            Destroy(gameObject.GetComponent<TutorialQuestCameraWork>());
        }
        protected override void DelegateAllInput()
        {
            inputManager.Delegates();
        }
        protected override void UnDelegateAllInput()
        {
            inputManager.UnDelegates();
        }
        protected override void UnDelegateExceptNavi()
        {

            inputManager.UnDelegates();
            // Unlike UnDelegateAllInput, this also calls UITouchGuard.EnableTouch; the navi
            // dialogue helpers in the base class call it while a conversation runs.
            Island.UI.UITouchGuard.EnableTouch();
        }

        protected void PuniconEnable(bool isenable)
        {
            inputManager.punicon.enabled = isenable;
        }
        
        protected virtual void Update()
        {
            // Drives ObjectBase's shared per-frame update from this component.
            ObjectBase.InvokeUpdate();
        }
        protected virtual void LateUpdate()
        {
            ObjectBase.InvokeLateUpdate();
        }

        /// <summary>
        /// Replaces the local player's state with one that plays the named animation and finishes
        /// when the End timing is seen for that play id.
        /// </summary>
        protected void AnimatePlayer(string anime)
        {
            var state = new Island.Quest.State.Player.StateVariable(Player.LocalPlayer,
                player =>
                {

                    var id = player.Animation.Play(anime, true);
                    return player.Animation.Observe(AnimationTimings.End, id)
                        .Select(pid => Unit.Default);

                }

                );
            Player.LocalPlayer.SetState(state);
        }
    }
}
