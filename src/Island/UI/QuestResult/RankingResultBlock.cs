/*
 * Shows a quest-result ranking of up to five players, each on its own board built from child
 * objects under Frame. Init supplies the user list. Before the block is shown, Render sorts the
 * players by stamina help plus clear items, fills the boards, and returns an observable that waits
 * for every avatar to load. Once the base show completes, Animate reveals each board's plate in
 * turn and then runs each board's Motion, which reveals the reward icons after a delay and plays
 * the avatar's celebration.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using UniRx;
using DG.Tweening;
using Island.Model.Quest;

namespace Island.UI.QuestResult
{
    // ランキングリザルトブロック
    public class RankingResultBlock : AbstractBlock
    {
        // ランキング対象のプレイヤーボード(表示順で並んでる)
        protected class PlayerBoard
        {
            protected Transform myTransform;
            protected GameObject myGameObject;
            protected ResourceIcon[] icons;
            protected UITexture texture;
            protected GameObject plate;
            protected UILabel playerName;
            protected UILabel lv;
            protected GameObject friend;
            protected UISprite tension;
            protected UILabel stamina;
            protected UILabel item;
            protected AvatarCamera cam;
            /// <summary>
            /// One-based place taken from the board's position in Awake, not from the sorted data.
            /// </summary>
            protected int ranking;
            /// <summary>
            /// Set only by Render; Motion reads it, so it stays null on boards that were hidden
            /// instead of rendered.
            /// </summary>
            protected StageClear.UserData data;

            // コンストラクタ
            public PlayerBoard(Transform t, int ranking)
            {
                this.ranking = ranking;
                myTransform = t;
                myGameObject = myTransform.gameObject;
                // Index 0 wraps Container1 and index 1 wraps Container0, so the first reward is
                // drawn in Container1.
                icons = new[]{ResourceIcon.Create(myTransform.Find("Container1"), false, false, false, false),
                              ResourceIcon.Create(myTransform.Find("Container0"), false, false, false, false)};
                texture = myTransform.Find("Texture").GetComponent<UITexture>();
                plate = myTransform.Find("Plate").gameObject;
                playerName = myTransform.Find("Plate/PlayerName").GetComponent<UILabel>();
                lv = myTransform.Find("Plate/Lv").GetComponent<UILabel>();
                friend = myTransform.Find("Plate/Friend").gameObject;
                tension = myTransform.Find("Plate/Tension/Sprite").GetComponent<UISprite>();
                stamina = myTransform.Find("Plate/Sprite/Stamina/Label").GetComponent<UILabel>();
                item =  myTransform.Find("Plate/Sprite/Item/Label").GetComponent<UILabel>();
            }

            // 表示
            public IObservable<Unit> Render(StageClear.UserData data)
            {
                this.data = data;
                playerName.text = data.user_info.name;
                lv.text = string.Format("Lv {0}", data.user_info.lv);
                friend.SetActive(data.user_info.status == Island.Model.Friend.FriendStatus.Friend);
                tension.spriteName = Util.GetTensionSpriteName(Util.ConvertTensionToTensionLv(data.user_info.tension));
                stamina.text = data.stamina_help_cnt.ToString();
                item.text = data.clear_item_cnt.ToString();
                // The avatar camera is sized to the texture's current width, and the UITexture is
                // then resized to match whatever texture the camera delivers.
                cam = AvatarCamera.Create(data.user_info.looks, data.user_info.avatar, texture.width);
                cam.Texture.Subscribe(t => {
                    texture.mainTexture = t;
                    texture.width = t.width;
                    texture.height = t.height;
                });
                // Each icon has its reward drawn if one exists at the same index, but it is hidden
                // either way so Motion can reveal it later. A missing or null reward leaves the
                // icon hidden.
                for(int i=0;i<icons.Length;i++){
                    if (i < data.quest_reward.Length) {
                        var x = data.quest_reward[i];
                        if (x != null) {
                            icons[i].Render(x, ResourceIcon.AmountType.Default);
                        }
                    }
                    icons[i].Hide();
                }
                // Callers wait on this stream to know the avatar has finished loading.
                return cam.Character.Loader.Changed;
            }

            // 非表示
            public void Hide()
            {
                myGameObject.SetActive(false);
            }

            // ポップ
            public void Pop()
            {
                // Hidden boards never got data, so this method and Motion return early for them.
                if (!myGameObject.activeSelf) return;
                plate.SetActive(true);
            }

            // モーション
            public void Motion()
            {
                if (!myGameObject.activeSelf) return;
                for(int i=0;i<icons.Length;i++){
                    if (i < data.quest_reward.Length) {
                        var x = data.quest_reward[i];
                        if (x != null) {
                            var icon = icons[i];
                            // An ItemGet effect is spawned at the icon's spot. After 1.8 seconds a
                            // sound plays, the icon grows from zero to full size with an
                            // overshoot, and the effect shrinks away, both over 0.5 seconds.
                            var prefab = Pool.Load<GameObject>("Prefabs/NewUI/QuestResult/ItemGet");
                            var go = Instantiate(prefab) as GameObject;
                            go.transform.parent = icons[i].transform.parent;
                            go.transform.localPosition = icons[i].transform.localPosition;
                            go.transform.localScale = Vector3.one;
                            // The tick is dropped if icon compares equal to null by then.
                            Observable.Timer(TimeSpan.FromSeconds(1.8))
                                .Where(_ => icon != null)
                                .Subscribe(_ => {
                                    SoundManager.Instance.PlaySE("Sounds/Common/SE/32");
                                    icon.transform.localScale = Vector3.zero;
                                    icon.Show();
                                    icon.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
                                    go.transform.DOScale(Vector3.zero, 0.5f);
                                });
                        }
                    }
                }
                // The first-ranked board plays Joy; every other board plays Clap1 and Clap2.
                if (ranking == 1) {
                    cam.Character.Animate ("Joy", true);
                } else {
                    cam.Character.Animate (new[]{"Clap1", "Clap2"}, false);
                }
            }
        }

        protected GameObject button;
        protected PlayerBoard[] boards;
        protected StageClear.UserData[] user_list;
        protected int user_id;
        /// <summary>
        /// Each read wraps the button's clicks in a new observable.
        /// </summary>
        public IObservable<UIButton> OnButton { get { return button.GetComponent<UIButton>().AsClickObservable(); } }

        // 初期化
        protected override void Awake()
        {
            base.Awake();
            button = transform.Find("Frame/Button").gameObject;
            // Boards come from Frame/Player0 to Frame/Player4 and get ranks 1 to 5 in that order.
            boards = Enumerable.Range(0, 5)
                .Select(i => new PlayerBoard(transform.Find("Frame/Player" + i), i + 1))
                .ToArray();
            Background = TextureBg.BgType.None;
        }
        
        // 引数
        public void Init(StageClear.UserData[] user_list, int user_id)
        {
            // Must run before the block is shown, since PrepareFromBeforeShow renders from
            // user_list.
            this.user_list = user_list;
            this.user_id = user_id;
        }

        // 表示時に入力制限する
        public override bool CanBack
        {
            get
            {
                return false;
            }
        }

        // 表示前準備
        protected override IObservable<Unit> PrepareFromBeforeShow()
        {
            return Render();
        }
        
        // 表示
        protected override IObservable<Unit> Show(bool fromBefore)
        {
            var f = base.Show(fromBefore);
            // Animation starts only after the base show emits.
            f.Subscribe(_ => {
                StartCoroutine(Animate());
            });
            return f;
        }
        
        protected IObservable<Unit> Render()
        {
            // Starting from an already-emitted Unit, each Zip waits for one value from every
            // board's stream, so c fires once all shown avatars have loaded. With no users it
            // fires at once.
            var c = Observable.Return(Unit.Default);
            // Example: totals of 3+2 and 1+6 put the second user first, since 7 is more than 5.
            var users = user_list.OrderByDescending(u => u.stamina_help_cnt + u.clear_item_cnt)
                .ToArray();
            for(int i=0;i<boards.Length;i++) {
                var board = boards[i];
                // Users beyond five are ignored, and boards past the user count are hidden.
                if (i < user_list.Length) {
                    var user = users[i];
                    c = Observable.Zip(c, board.Render(user), (a, b) => Unit.Default);
                } else {
                    board.Hide();
                }
            }
            return c;
        }
        
        // アニメーション
        protected IEnumerator Animate()
        {
            // Each board, hidden or not, costs a 0.1 second wait, so the five boards pop over
            // about half a second before any Motion starts.
            foreach(var board in boards) {
                board.Pop();
                yield return new WaitForSeconds(0.1f);
            }
            foreach(var board in boards) {
                board.Motion();
            }
        }
    }
}
