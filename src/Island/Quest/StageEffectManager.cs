/*
 * Drives quest presentation on the UI camera. Awake looks up the camera-cut manager and the
 * overlay objects by path. Start ties those overlays and the fever BGM to tension and stamina
 * streams. The public methods return observables for the start, clear and retire sequences.
 * Subscriptions and tutorial subjects go into one CompositeDisposable that OnDestroy disposes.
 */
namespace Island.Quest
{
    using Island.Master;
    using Mission = Island.Master.Mission;
    using Island.Model;
    using Island.UI.Quest;
    using Island.Tutorial;
    using System;
    using System.Collections;
    using UniRx;
    using UnityEngine;

    public class StageEffectManager : MonoBehaviour
    {
        protected GameObject feverTimeText;

        protected GameObject feverTimeScreen;

        protected GameObject crisisScreen;

        protected GameObject missionComplete;

        protected GameObject missionCompleteMulti;

        protected GameObject missionFailure;

        protected GameObject missionFailureMulti;

        protected GameObject congratulations;

        protected CameraCutManager cutManager;

        protected CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// GameObject.Find only returns active objects, so each overlay has to be active in the
        /// scene when Awake runs; later code only toggles it.
        /// </summary>
        private void Awake()
        {
            this.cutManager = UnityEngine.Object.FindObjectOfType<CameraCutManager>();
            this.feverTimeText = GameObject.Find("UI Root/Camera/FeverTimeText");
            this.feverTimeScreen = GameObject.Find("UI Root/Camera/FeverTimeScreen");
            this.crisisScreen = GameObject.Find("UI Root/Camera/CrisisScreen");
            this.missionComplete = GameObject.Find("UI Root/Camera/MissionComplete");
            this.missionCompleteMulti = GameObject.Find("UI Root/Camera/MissionCompleteMulti");
            this.missionFailure = GameObject.Find("UI Root/Camera/MissionFailure");
            this.missionFailureMulti = GameObject.Find("UI Root/Camera/MissionFailureMulti");
            this.congratulations = GameObject.Find("UI Root/Camera/Congratulations");
        }

        protected virtual IEnumerator Start()
        {
            // Waits one frame before touching QuestManager.Instance and User.Instance.
            yield return null;
            // The fever BGM is removed only while it is the current track, so a different current
            // track is left alone. This handler and the next one both write feverTimeScreen, so
            // the most recent emission from either decides its state.
            QuestManager.Instance.SameTileWithTensionMax.Subscribe(delegate (bool yes) {
                if (yes)
                {
                    SoundManager.Instance.PushBGM("Sounds/Common/BGM/bgm_feavertime", 2f);
                }
                else if (SoundManager.Instance.currentBgm == "Sounds/Common/BGM/bgm_feavertime")
                {
                    SoundManager.Instance.RemoveBGM("Sounds/Common/BGM/bgm_feavertime");
                }
                this.feverTimeScreen.SetActive(yes);
            }).AddTo(this.disposables);
            IObservable<bool> obs;
            if (User.Instance.Tension.IsTensionMax.Value)
            {
                // 最初は飛ばす
                obs = User.Instance.Tension.IsTensionMax.Skip(1);
            }
            else
            {
                obs = User.Instance.Tension.IsTensionMax;
            }
            obs.Subscribe(delegate (bool isTensionMax) {
                this.feverTimeText.SetActive(isTensionMax);
                this.feverTimeScreen.SetActive(isTensionMax);
            }).AddTo(this.disposables);
            User.Instance.Stamina.Subscribe(delegate (int _) {
                // Stamina is divided by 500 and compared with 0.2. For example, 99 gives 0.198 and
                // shows the crisis screen, and 101 gives 0.202 and hides it. The activeSelf checks
                // call SetActive only when the state changes.
                float num = (float) ((float) User.Instance.Stamina.Value / 500.0);
                if (this.crisisScreen.activeSelf && num > 0.2)
                {
                    this.crisisScreen.SetActive(false);
                }
                else if (!this.crisisScreen.activeSelf && (double) num <= 0.2)
                {
                    this.crisisScreen.SetActive(true);
                }
            }).AddTo(this.disposables);
        }

        /// <summary>
        /// Fades in from white and lerps the camera for 3.7 seconds between two cuts relative to
        /// the local player's mesh, while QuestStart shows the clear condition. After 3 seconds the
        /// returned chain fades out, drops the cut, turns the mesh 180 degrees and resets the
        /// tracking camera. It then fades in, restores black as the fade colour and ends with any
        /// post-start tutorial.
        /// </summary>
        public IObservable<Unit> QuestStartAnimation()
        {
            TransitionManager.Instance.SetRGB(Color.white);
            TransitionManager.Instance.FadeIn(1, true);
            CameraCut prev = CameraCut.Create(Player.LocalPlayer.MeshTransform, new Vector3(0.2553377f, 0.5557352f, 1.523884f), Quaternion.Euler(-8.325439f, -170.0938f, 0f));
            CameraCut next = CameraCut.Create(Player.LocalPlayer.MeshTransform, new Vector3(0.6287191f, 0.9852631f, 3.661891f), Quaternion.Euler(3.660889f, -170.0938f, 0f));
            this.cutManager.Lerp(prev, next, 3.7f, CameraCut.AnimationType.Lerp);
            // Transform.Find, unlike GameObject.Find, also reaches inactive children. Mission
            // types other than GatherItem and GoalGate show the panel without either setup call.
            QuestStart start = GameObject.Find("UI Root/Camera").transform.Find("QuestStart").GetComponent<QuestStart>();
            switch (GlobalObject.Instance.NextQuestData.clear_type)
            {
                case QuestMissionType.GatherItem:
                    start.GatherItem(GlobalObject.Instance.NextQuestData.clear_item, GlobalObject.Instance.SelectMission.sub_description);
                    break;

                case QuestMissionType.GoalGate:
                    start.GoalGate();
                    break;
            }
            start.Show();
            return Observable.Timer(TimeSpan.FromSeconds(3.0))
                .SelectMany(_ => TransitionManager.Instance.FadeOut(1f, false))
                .Do(delegate (Unit _) {
                    this.cutManager.ChangeCut(null);
                    if (Player.LocalPlayer != null)
                    {
                        Player.LocalPlayer.MeshTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                    }
                    QuestManager.Instance.TrackingCamera.ResetCameraRotation(true);
                })
                .SelectMany(_ => TransitionManager.Instance.FadeIn(1f, false))
                .Do(delegate (Unit _) {
                    TransitionManager.Instance.SetRGB(Color.black);
                })
                .SelectMany(_ => this.AfterTutorialBegin(GlobalObject.Instance.SelectQuestMissionId));
        }

        /// <summary>
        /// For mission 14 or 19 the result emits once and completes only after Kinou.Explain emits
        /// for the matching Setsumei value, relayed through a Subject. Any other id completes at
        /// once.
        /// </summary>
        protected IObservable<Unit> AfterTutorialBegin(int mission_id)
        {
            Subject<Unit> obs = new Subject<Unit>();
            obs.AddTo(this.disposables);

            switch (mission_id)
            {
                case 14: // 狩り
                    Island.Tutorial.Kinou.Explain(Setsumei.kari).Subscribe(_ => {
                        obs.OnNext(Unit.Default);
                        obs.OnCompleted();
                    }).AddTo(this.disposables);
                    return obs.AsObservable();
                case 19:
                    Island.Tutorial.Kinou.Explain(Setsumei.bassai).Subscribe(_ => {
                        obs.OnNext(Unit.Default);
                        obs.OnCompleted();
                    }).AddTo(this.disposables);
                    return obs.AsObservable();

            }

            return Observable.Return(Unit.Default);
        }

        protected void AfterTutorialEnd(int mission_id)
        {
            switch (mission_id)
            {
                case 14: // 狩り
                    Island.Tutorial.Kinou.DoneDone(Setsumei.kari);
                    break;
                case 19:
                    Island.Tutorial.Kinou.DoneDone(Setsumei.bassai);
                    break;
            }
        }

        public virtual IObservable<Unit> QuestClearAnimation(Mission mission)
        {
            AfterTutorialEnd(mission.mission_id);
            // AfterTutorialEnd runs at call time, but the coroutine starts only when the returned
            // observable is subscribed.
            return Observable.FromCoroutine<Unit>((observer) => QuestClearAnimationCoroutine(observer, mission));
        }

        /// <summary>
        /// Solo missions always count as a win. In multiplayer, the local player wins only with
        /// stamina above zero. On a win it calls UnDelegates on the InputManager, plays Winning and
        /// the jingle, and switches to a cut placed at the player. Both outcomes hide the fan menu
        /// and end with a one-second fade-out, then emit one Unit.
        /// </summary>
        private IEnumerator QuestClearAnimationCoroutine(IObserver<Unit> observer, Mission mission)
        {
            bool winning = true;
            // Captured before any wait so the cuts still have a base position if the player is
            // gone later; refreshed after Winning when the player exists.
            Vector3 position = Player.LocalPlayer.Position;
            if (mission.max_player == 1)
            {
                this.missionComplete.SetActive(true);
            }
            else if (0 < Player.LocalPlayer.Stamina.Value)
            {
                this.missionCompleteMulti.SetActive(true);
            }
            else
            {
                this.missionFailureMulti.SetActive(true);
                winning = false;
            }
            // Multiplayer banners stay up 10 seconds, solo ones 3.
            if (mission.max_player == 1)
            {
                yield return new WaitForSeconds(3f);
            }
            else
            {
                yield return new WaitForSeconds(10f);
            }
            FanMenu.Instance.Hide();
            if (winning)
            {
                UnityEngine.Object.FindObjectOfType<InputManager>().UnDelegates();
                yield return new WaitForSeconds(0.5f);
                if (Player.LocalPlayer != null)
                {
                    Player.LocalPlayer.Winning();
                    Player.LocalPlayer.MeshTransform.localRotation = Quaternion.identity;
                    position = Player.LocalPlayer.Position;
                }
                CameraCut cut1 = GameObject.Find("WinningCut1").GetComponent<CameraCut>();
                CameraCut cut2 = GameObject.Find("WinningCut2").GetComponent<CameraCut>();
                // Stored cut positions act as offsets. A cut at (0, 1, -3) with the player at (10,
                // 0, 5) ends at (10, 1, 2).
                cut1.Trasnform.position = position + cut1.Trasnform.position;
                cut2.Trasnform.position = position + cut2.Trasnform.position;
                this.cutManager.ChangeCut(cut1);
                SoundManager.Instance.PlaySE("Sounds/Quest/Jingle/QuestClear", 0f, false, false, false);
                yield return new WaitForSeconds(1f);
                this.congratulations.SetActive(true);
                yield return new WaitForSeconds(0.5f);
            }
            yield return new WaitForSeconds(2f);
            yield return TransitionManager.Instance.FadeOutAsCoroutine(1f);
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        /// <summary>
        /// Shows the failure banner at once and emits one Unit two seconds after subscription, with
        /// no fade.
        /// </summary>
        public IObservable<Unit> QuestRetireAnimation(Mission mission)
        {
            this.missionFailure.SetActive(true);
            return Observable.Timer(TimeSpan.FromSeconds(2.0)).Select(_ => Unit.Default);
        }

        /// <summary>
        /// Ends every subscription and tutorial subject added to the shared container.
        /// </summary>
        private void OnDestroy()
        {
            this.disposables.Dispose();
        }
    }
}
