/*
 * Runs a book-shaped screen that opens and closes a cover with tweens and shows one of three
 * mission panels picked from the user's mission state. Awake looks up scene objects, builds the
 * three panel strategies and merges their button clicks into one handler that calls Select on
 * whichever strategy is current. The AbstractBlock lifecycle overrides do the rest: they push and
 * pop the BGM, reload all mission data behind a loading screen, call Render, and play Open or
 * Close depending on direction. When WorldMapManager.swWorldMap is set, the panel container stays
 * hidden and the block moves straight on to the mission block or pops back instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using UniRx;
using System.Linq;
using Island.Master;
using Island.Model;
using Island.Tutorial;

namespace Island.UI.Base
{
    /// <summary>
    /// 冒険の書Blockクラス
    /// </summary>
    public class DreamNoteBlock : AbstractBlock
    {
        /// <summary> ロードの終了OP</summary>
        public Action LoadingDone;
        /// <summary>
        /// Shows the cleared mission category count and is refreshed on every Render.
        /// </summary>
        private UILabel clearCategoryCount;
        protected GameObject dummyCover;
        protected GameObject cover;
        protected Transform coverTrans;
        protected Transform belt;
        protected UILabel hint;
        protected GameObject container;
        protected CurrentMissionStrategy currentMissionStrategy;
        protected NoMissionCategorySelectedStrategy noMissionCategorySelectedStrategy;
        protected NextMissionStrategy nextMissionStrategy;
        /// <summary>
        /// The panel currently on screen; only Render assigns it. The merged click handler reads it
        /// at click time, so a click reaches whichever strategy Render chose last.
        /// </summary>
        protected Strategy strategy;

        /// <summary>
        /// In world map mode the title is empty.
        /// </summary>
        public override string Title { get { return WorldMapManager.swWorldMap ? string.Empty : "夢ブックを開こう！"; } }

        protected MissionCategoryBlock missionCategoryBlock;
        protected MissionBlock missionBlock;

        /// <summary>
        /// Its background is shown once the Open rotation emits.
        /// </summary>
        protected DreamNotePaginationCamera flip;

        protected new virtual void Awake()
        {
            base.Awake();

            // Scene-wide lookups that return the first active instance of each type found.
            flip = FindObjectOfType<DreamNotePaginationCamera>();

            missionCategoryBlock = FindObjectOfType<MissionCategoryBlock>();
            missionBlock = FindObjectOfType<MissionBlock>();

            dummyCover = transform.Find("Frame/CoverDummy").gameObject;
            cover = transform.Find("Frame/Cover").gameObject;
            coverTrans = cover.transform;

            // The real cover starts inactive and the dummy cover stands for the closed book until
            // Open or Close swaps them.
            cover.SetActive(false);

            belt = transform.Find("Frame/Belt").transform;

            clearCategoryCount =
                transform.Find("Frame/Container/Balloon/ClearCategoryCount/Count").GetComponent<UILabel>();

            container = transform.Find("Frame/Container").gameObject;

            // Each strategy constructor deactivates its own panel and attaches a press listener,
            // so all three panels stay hidden until Render activates one.
            currentMissionStrategy = new CurrentMissionStrategy(transform.Find("Frame/Container/CurrentMission"));
            noMissionCategorySelectedStrategy =
                new NoMissionCategorySelectedStrategy(transform.Find("Frame/Container/NoMissionCategorySelected"));
            nextMissionStrategy = new NextMissionStrategy(transform.Find("Frame/Container/NextMission"));
            // Registered with disposables so that each strategy's Dispose unhooks its onPress handler.
            currentMissionStrategy.AddTo(disposables);
            noMissionCategorySelectedStrategy.AddTo(disposables);
            nextMissionStrategy.AddTo(disposables);

            // Only the panel Render activated is visible, so in practice the click comes from the
            // current strategy and is forwarded to its Select.
            Observable.Merge(
                transform.Find("Frame/Container/CurrentMission").GetComponent<UIButton>().AsClickObservable(),
                transform.Find("Frame/Container/NoMissionCategorySelected").GetComponent<UIButton>().AsClickObservable(),
                transform.Find("Frame/Container/NextMission").GetComponent<UIButton>().AsClickObservable()
                )
                .Subscribe(_ => strategy.Select())
                .AddTo(disposables);

            // ダミー本のOpenボタンか二冊本のBeltにあるCloseボタンが押されたら、冒険の書の表を表示
            Observable.Merge(
                transform.Find("Frame/CoverDummy/OpenButton").GetComponent<UIButton>().AsClickObservable(),
                transform.Find("Frame/Belt/Button").GetComponent<UIButton>().AsClickObservable()
                )
                .Subscribe(_ =>
            {
                Fragments.Push(missionCategoryBlock, true);
            })
                .AddTo(disposables);
        }

        /// <summary>
        /// Blocks touch, swaps the dummy cover for the real one, then shrinks the belt's x scale to
        /// 0 over 0.4s while the cover rotates to 180° on Y over 1s with OutCubic. The returned
        /// observable is the rotation tween, which callers chain on.
        /// </summary>
        protected IObservable<Unit> Open()
        {
            // 「ページをめくる」の音を鳴らす(open)
            SoundManager.Instance.PlaySE("Sounds/Common/SE/34", 0f, false, false, false);

            UITouchGuard.DisableTouch();

            // ファーストの本を表示して、セカンドの本を非表示にする
            dummyCover.SetActive(false);
            cover.SetActive(true);

            // Resetting to the closed pose first means Open always starts from scale 1 and
            // rotation 0, whatever pose an earlier tween left behind.
            belt.localScale = Vector3.one;
            coverTrans.localRotation = Quaternion.identity;
            belt.DOScale(new Vector3(0, 1, 1), 0.4f);

            var result = coverTrans.DOLocalRotate(new Vector3(0, 180, 0), 1.0f).SetEase(Ease.OutCubic).AsObservable();
            // Finally restores touch on completion, error or disposal, so the guard from
            // DisableTouch is lifted in every case.
            result
                .Finally(() => UITouchGuard.EnableTouch())
                .Subscribe(_ =>
                {
                    flip.ShowBg(true);
                })
                .AddTo(disposables);

            return result;
        }

        /// <summary>
        /// Mirrors Open: it starts from the open pose and rotates the cover back to 0. The belt
        /// regrows after a 0.6s delay over 0.4s, so it reaches full scale at 1.0s, together with
        /// the cover.
        /// </summary>
        protected IObservable<Unit> Close()
        {
            // 「ページをめくる」の音を鳴らす(close)
            SoundManager.Instance.PlaySE("Sounds/Common/SE/35", 0f, false, false, false);

            UITouchGuard.DisableTouch();

            // ファーストの本を表示して、セカンドの本を非表示にする
            dummyCover.SetActive(false);
            cover.SetActive(true);

            belt.localScale = new Vector3(0, 1, 1);
            coverTrans.localRotation = Quaternion.Euler(0f, 180, 0f);

            belt.DOScale(Vector3.one, 0.4f).SetDelay(0.6f);

            var result = coverTrans.DOLocalRotate(Vector3.zero, 1.0f).SetEase(Ease.OutCubic).AsObservable();
            result
                .Finally(() => UITouchGuard.EnableTouch())
                .Subscribe(_ =>
                {
                    // Once closed, the dummy book takes over again and the animated cover is
                    // hidden.
                    dummyCover.SetActive(true);
                    cover.SetActive(false);
                })
                .AddTo(disposables);


            return result;
        }
        /// <summary>
        /// 非表示アニメーション
        /// </summary>
        protected override IObservable<Unit> HideAnimation(bool toBefore)
        {
            // When toBefore is true, the base hide runs; otherwise the hide is the cover opening.
            if (toBefore) return base.HideAnimation(toBefore);

            return this.Open();
        }

        /// <summary>
        /// 表示アニメーション
        /// </summary>
        protected override IObservable<Unit> ShowAnimation(bool fromBefore)
        {
            // The container stays hidden during either animation and only nextOpenBook or
            // backCloseBook shows it again.
            container.SetActive(false);

            if (fromBefore)
            {
                // Puts the book in its closed dummy state before the base show, then opens onward
                // through nextOpenBook.
                dummyCover.SetActive(true);
                cover.SetActive(false);

                belt.localScale = Vector3.one;
                coverTrans.localRotation = Quaternion.identity;

                return base.ShowAnimation(fromBefore)
                .Do(_ => nextOpenBook());

            }
            else
            {
                // Coming back from a later block, the book plays Close and then runs
                // backCloseBook.
                return this.Close()
                    .Do(_ => backCloseBook());
            }
        }


        /// <summary>
        /// 前に戻る
        /// </summary>
        private void backCloseBook()
        {
            if (!WorldMapManager.swWorldMap)
            {
                container.SetActive(true);
            }
            else
            {
                // In world map mode, returning pops one more block instead of showing the
                // container.
                Fragments.Pop(1, false);
            }
        }

        /// <summary>
        /// 次に開く
        /// </summary>
        private void nextOpenBook()
        {
            if (!WorldMapManager.swWorldMap)
            {
                container.SetActive(true);
            }
            else
            {
                // In world map mode, the mission block is pushed at once and Open starts the cover
                // animation.
                Fragments.Push(missionBlock, true);
                this.HideAnimation(false);
            }
        }

        /// <summary>
        /// 事前準備
        /// </summary>
        protected override IObservable<Unit> PrepareFromBeforeShow()
        {
            // The BGM pushed here is popped in PrepareToBeforeHide, so the two calls pair up on
            // the BGM stack.
            SoundManager.Instance.PushBGM("Sounds/Base/BGM/bgm_dreamnote", 2f);

            // Finally hides the loading screen whether the chain completes, errors or is disposed.
            Loading.Instance.Show();
            // Order matters: mission data is updated before Render so the panel choice and cleared
            // count use fresh data, and LoadingDone fires only after rendering.
            return base.PrepareFromBeforeShow()
                .SelectMany(_ => Model.DreamNote.UpdateAllMissionData())
                .Do(_ =>
                {
                    Render();
                    LoadingDone.Call();
                })
                .Select(_ => Unit.Default)
                .Finally(() => Loading.Instance.Hide());
        }

        /// <summary>
        /// 表示Op
        /// </summary>
        protected override IObservable<Unit> Show(bool fromBefore)
        {
            // The show continues into the mission-selection tutorial explanation once the base
            // show emits.
            return base.Show(fromBefore)
                .SelectMany(_ => Tutorial.Kinou.Explain(Setsumei.missionsentaku, true).OnCompletedToOnNext());
        }

        /// <summary>
        /// 事前準備
        /// </summary>
        protected override IObservable<Unit> PrepareFromAfterShow()
        {
            // Re-renders when coming back, because the camp mission or next mission may have
            // changed meanwhile.
            return base.PrepareFromAfterShow()
                .Do(_ => Render());
        }

        protected override IObservable<Unit> PrepareToBeforeHide()
        {
            SoundManager.Instance.PopBGM();
            return base.PrepareToBeforeHide();
        }

        /// <summary>
        /// Picks the panel. With camp mission id 5, it is the current mission panel. With id 0, the
        /// no-category panel is used when every opened, uncleared, non-test category is locked, and
        /// also when no such category exists, since All is true on an empty sequence. Example: only
        /// A opened, uncleared and locked gives the no-category panel. In every other case the next
        /// mission panel is used.
        /// </summary>
        protected void Render()
        {
            // Hides the previous panel first so that only one panel is active at a time.
            if (strategy != null) strategy.Hide();

            if (User.Instance.camp_mission.mission_id.Value != 0)
            {
                strategy = currentMissionStrategy;
            }
            else
            {
                if (GlobalObject.Instance.UserMissionCategories
                    .Where(mc => mc.Master.test_flag == 0)
                    .Where(mc => mc.Opened)
                    .Where(mc => !mc.Cleared)
                    .All(mc => mc.Locked))
                    strategy = noMissionCategorySelectedStrategy;
                else if (GlobalObject.Instance.UserNextMissionId != 0)
                    strategy = nextMissionStrategy;
                else
                    strategy = nextMissionStrategy;
            }

            if (strategy != null) strategy.Render();

            clearCategoryCount.text = GlobalObject.Instance.UserMissionCategories.ClearedCount.ToString();
        }

        /// <summary>
        /// Base for the three panels: the constructor captures the panel's Title sprite and
        /// background sprite and hooks OnPress through a new UIEventListener. Dispose removes that
        /// handler.
        /// </summary>
        public abstract class Strategy : IDisposable
        {
            protected GameObject myGameObject;
            protected Transform myTransform;
            protected UISprite sprite;
            protected UISprite titleSprite;

            protected UIEventListener eventListener;

            protected MissionCategoryBlock missionCategoryBlock;
            protected MissionBlock missionBlock;

            public abstract void Render();

            public abstract void Select();

            public Strategy(Transform transform)
            {
                myTransform = transform;
                myGameObject = myTransform.gameObject;

                missionCategoryBlock = FindObjectOfType<MissionCategoryBlock>();
                missionBlock = FindObjectOfType<MissionBlock>();

                myGameObject.SetActive(false);
                titleSprite = myTransform.Find("Title").GetComponent<UISprite>();
                sprite = myGameObject.GetComponent<UISprite>();

                // A fresh UIEventListener is added on each construction, and Dispose is where its
                // onPress hook is removed.
                eventListener = myGameObject.AddComponent<UIEventListener>();
                eventListener.onPress += OnPress;
            }

            protected void OnPress(GameObject go, bool isDown)
            {
                // While pressed, the title is tinted RGB 254,255,174 and the background uses the
                // active paper sprite; on release both go back to white and the inactive sprite.
                titleSprite.color = isDown ? new Color(254f / 255f, 1f, 174f / 255f, 1) : Color.white;
                sprite.spriteName = isDown ? "bg_paper_active" : "bg_paper_noActive";
            }

            public void Hide()
            {
                myGameObject.SetActive(false);
            }

            public void Dispose()
            {
                eventListener.onPress -= OnPress;
            }
        }

        /// <summary>
        /// Shows a mission name plus one icon child per MissionType value. The constructor needs a
        /// child named "Type" plus each enum value's name, for example "TypeFoo" for a value Foo.
        /// </summary>
        public class CurrentMissionStrategy : Strategy
        {
            protected UILabel missionTitle;
            protected Dictionary<MissionType, GameObject> missionTypes = new Dictionary<MissionType, GameObject>();

            public CurrentMissionStrategy(Transform transform)
                : base(transform)
            {
                missionTitle = myTransform.Find("Label").GetComponent<UILabel>();
                foreach (MissionType missionType in Enum.GetValues(typeof(MissionType)))
                    missionTypes.Add(missionType, myTransform.Find("Type" + missionType).gameObject);
            }

            protected void SetMissionType(MissionType missionType)
            {
                // Activates only the icon whose key matches and deactivates all the others.
                foreach (KeyValuePair<MissionType, GameObject> kvp in missionTypes)
                    kvp.Value.SetActive(kvp.Key == missionType);
            }

            public override void Render()
            {
                myGameObject.SetActive(true);
                // Reads the current camp mission id from User and its master data.
                Master.Mission mission = Master.Mission.Get(User.Instance.camp_mission.mission_id.Value);
                missionTitle.text = mission.name;
                SetMissionType(mission.MissionType);
            }

            public override void Select()
            {
                // Single throws unless exactly one user mission and exactly one category match.
                // The mission and its category are passed to the mission block before it is
                // pushed.
                Model.Mission mission =
                    GlobalObject.Instance.UserMissions.Single(
                        m => m.mission_id == User.Instance.camp_mission.mission_id.Value);
                Model.MissionCategory missionCategory =
                    GlobalObject.Instance.UserMissionCategories.Single(
                        mc => mc.category_id == mission.Master.category_id);

                missionBlock.SetCategory(missionCategory);
                missionBlock.SetInitSelectedMission(mission);

                missionBlock.PushTo(true);
            }
        }

        /// <summary>
        /// Shown when no category is open to choose; selecting it goes to the category list.
        /// </summary>
        public class NoMissionCategorySelectedStrategy : Strategy
        {
            public NoMissionCategorySelectedStrategy(Transform transform)
                : base(transform)
            {
            }

            public override void Render()
            {
                myGameObject.SetActive(true);
            }

            public override void Select()
            {
                missionCategoryBlock.PushTo(true);
            }
        }

        /// <summary>
        /// Reuses the current mission panel's label and type icons but reads UserNextMissionId. The
        /// heading uses one text for mission id 1 and another for every other id.
        /// </summary>
        public class NextMissionStrategy : CurrentMissionStrategy
        {
            protected UILabel titleLabel;

            public NextMissionStrategy(Transform transform)
                : base(transform)
            {
                // The heading label sits under the Title child, next to the title sprite that the
                // base class tints.
                titleLabel = transform.Find("Title/Label").GetComponent<UILabel>();
            }

            public override void Render()
            {
                myGameObject.SetActive(true);
                Master.Mission mission = Master.Mission.Get(GlobalObject.Instance.UserNextMissionId);

                if (mission.mission_id == 1)
                    titleLabel.text = "最初にやること";
                else
                    titleLabel.text = "次にやること";

                missionTitle.text = mission.name;
                SetMissionType(mission.MissionType);
            }

            public override void Select()
            {
                Model.Mission mission =
                    GlobalObject.Instance.UserMissions.Single(m => m.mission_id == GlobalObject.Instance.UserNextMissionId);
                Model.MissionCategory missionCategory =
                    GlobalObject.Instance.UserMissionCategories.Single(
                        mc => mc.category_id == mission.Master.category_id);

                missionBlock.SetCategory(missionCategory);
                missionBlock.SetInitSelectedMission(mission);

                missionBlock.PushTo(true);
            }
        }
    }
}
