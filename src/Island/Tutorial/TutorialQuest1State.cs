/*
 * Runs the first tutorial quest. It builds a two-tile map with three fixed items on the start tile
 * and a hidden boar, then drives a scripted sequence from the intro dialogue to the quest clear.
 * StartQuestSequence saves the camera and player poses, plays the intro line and hands off to
 * Scene1. A chain of timers and observables then steps through Scene2 to Scene6, each step
 * starting when an animation or boar run completes. Scene6 leads into Explain, which flies the
 * camera to the gate, restores the saved poses and starts the item pickup phase. Each pickup
 * removes its item from Items, and the goal tile clears the quest only once Items is empty, after
 * which EndOfSequence reports the items to the API.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Island.Quest;
using Island.Quest.State.Player;
using Island.UI;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Island.Tutorial {
    /// <summary>
    /// チュートリアルクエスト1
    /// プロローグ 落ちているものを拾いながらゴールを目指そう！
    /// </summary>
    public class TutorialQuest1State : TutorialQuestStateBase {
        #region private fields
        List<Tuple<Navi, Action>> words; // 最初の説明
        Tuple<Navi, Action> previous;   // 直前の説明

        /// <summary>
        /// Item definitions built by PrepareForMapData. EndOfSequence reports every entry here, and
        /// only OnDestroy clears the list.
        /// </summary>
        List<QuestFixedItemModel> ItemModels;
        /// <summary>
        /// Spawned items still waiting to be picked up. Each finished pickup removes its entry, and
        /// an empty list is what lets the goal check clear the quest.
        /// </summary>
        List<QuestFixedItem> Items;

        /// <summary>
        /// Assigned asynchronously in OnMapLoadBeforeShow and kept inactive until Scene2. Scene6
        /// destroys its GameObject once it has run off.
        /// </summary>
        TutorialAnimal boar;
        Transform transStartgate;   // 開始地点の転送
        Transform transGoalgate;    // ゴール地点の転送

        GameObject olookat; // カメラワーク用。ゴール地点に向けるオブジェクト

        PosRot posrotcamroot;   // カメラの親オブジェクトの初期状態の位置、回転
        PosRot posrotgameobj;   // TrackingCamera 下の GameObject の初期状態の位置、回転
        PosRot posrotcamera;    // メインカメラの初期状態の位置、回転
        PosRot posrotplayer;    // プレイヤーの初期状態の位置、回転
        #endregion

        /// <summary>
        /// Starting with empty lists keeps ForEach and Clear usable even before PrepareForMapData
        /// replaces ItemModels.
        /// </summary>
        public TutorialQuest1State() {
            ItemModels = new List<QuestFixedItemModel>();
            Items = new List<QuestFixedItem>();
            words = new List<Tuple<Navi, Action>>();
        }

        #region Movie
        void MovieStart() {
            Scene1();
        }

        void MovieEnd() {
            Explain();
        }

        void suggestGate(Action onfinished = null) {
            // Camera path to the goal gate. The first pose is wherever the camera is now, followed
            // by five fixed world poses ending near the gate.
            var posrots = new PosRot[] {
                questCameraWork.currentposrot,
                new PosRot(new Vector3(-3.6f, 3f, 16f),new Vector3(0, 202, 0)),
                new PosRot(new Vector3(-11f, 3f, -9f), new Vector3(0, 122, -20)),
                new PosRot(new Vector3(1.8f, 1.3f, -15f), new Vector3(15.0f, 180, 0)),
                new PosRot(new Vector3(1.8f, 1.3f, -22.5f), new Vector3(0, 180, 0)),
                new PosRot(new Vector3(1.8f, 1.3f, -18f),new Vector3(0, 180, 0)),
            };

            // Each segment is given a sliding window of four poses, with the first and last poses
            // repeated at the ends. Each segment starts only when the previous step emits. The
            // timed steps add up to 0.7 + 1.4 + 0.7 + 0.35 + 0.5 + 1 = 4.65 seconds before
            // onfinished runs.
            questCameraWork.CatmullRomCameraTransform(posrots[0], posrots[0], posrots[1], posrots[2], 0.7f)
            .SelectMany(_ =>
                questCameraWork.CatmullRomCameraTransform(posrots[0], posrots[1], posrots[2], posrots[3], 1.4f))
            .SelectMany(_ =>
                questCameraWork.CatmullRomCameraTransform(posrots[1], posrots[2], posrots[3], posrots[4], 0.7f, true))
            .SelectMany(_ =>
                questCameraWork.CatmullRomCameraTransform(posrots[2], posrots[3], posrots[4], posrots[5], 0.35f, true))
            .SelectMany(_ =>
            {
                // Between the fourth and final segments the camera parent shakes for 0.5 seconds
                // with the noise effect on. The timer holds the chain until the shake has run its
                // length.
                questCameraWork.NoiseFx = true;
                questCameraWork.mainquestcameraparent.DOShakePosition(0.5f, 1f);
                return Observable.Timer(TimeSpan.FromSeconds(0.5));
            })
            .SelectMany(_ =>
            {
                // Noise is switched back off and the jitter mode changed before the last segment
                // settles on the final pose.
                questCameraWork.NoiseFx = false;
                questCameraWork.ChangeJitterSetting((int)JiiterMode.Setting2);
                return questCameraWork.CatmullRomCameraTransform(posrots[3], posrots[4], posrots[5], posrots[5], 1f, true);
            })
            .Subscribe(_ =>
            {
                onfinished.Call();
            }).AddTo(disposablesOnDestroy);
        }

        void suggestRoad(Action onfinished = null) {
            // The camera rig is parented to the player mesh, so turning the mesh toward olookat
            // over 2 seconds also swings the camera, while CloseToParent runs over the same 2
            // seconds.
            questCameraWork.mainquestcameraparent.parent = tutorialPlayer.meshParent;
            tutorialPlayer.meshParent.DOLookAt(olookat.transform.position, 2f, AxisConstraint.None);
            questCameraWork.CloseToParent(2f).Subscribe(_ => {
                onfinished.Call();
            }).AddTo(disposablesOnDestroy);
        }

        void Scene1() {
            cutManager.NextTemp();
            // After the 1 second fade-in, the player is pushed backwards every frame until
            // accumulated deltaTime reaches 0.8 seconds. At 60 frames per second that is about 48
            // frames of Vector3.back * 0.1 input.
            TransitionManager.Instance.FadeIn(1f).Subscribe(() =>
            {
                Observable.EveryUpdate()
                .Select(_ => Time.deltaTime)
                .Scan(0f, (a, b) => a + b)
                .TakeWhile(elapsed => elapsed < 0.8f)
                .Subscribe(_ => {
                    // プレイヤーを後ろ下に移動させつつ、カメラは引いて行く
                    Player.LocalPlayer.NextInput = Vector3.back * 0.1f;
                }, () => {
                    // プレイヤーを驚かせる
                    var state = new StateVariable(Player.LocalPlayer, (player) => {
                        int id = player.Animation.Play("Alarmed");
                        return player.Animation.Observe(AnimationTimings.End, id)
                            .Select(pid => Unit.Default);
                    });
                    // The StateVariable plays Alarmed and completes at its End timing. Scene2 is
                    // started by a separate 1.5 second timer, not by the animation finishing.
                    Player.LocalPlayer.SetState(state);

                    Observable.Timer(TimeSpan.FromSeconds(1.5)).Subscribe(_ => {
                        Scene2();
                    });
                });
            });
        }

        void Scene2() {
            Debug.Log("Scene2");

            // The boar has been inactive since OnMapLoadBeforeShow. The smoke effect is parented
            // to it 1.1 units behind its origin, so it travels with the boar.
            boar.gameObject.SetActive(true);
            var fxsmoke = Util.Instantiate("Prefabs/Effects/Fx_Smoke");
            fxsmoke.transform.parent = boar.Transform;
            fxsmoke.transform.localPosition = new Vector3(0, 0, -1.1f);
            var cut = CameraCut.Create(Island.Util.FindChild(boar.MeshParent, "Mouth"), Vector3.up * 0.8f, Quaternion.Euler(317.27f, 0, 0), 0);
            cut.isTemp = true;
            cutManager.ChangeCut(cut);
            // Each RunTo target is a Lerp from the boar's current position toward the player, so
            // the charge closes in step by step. With the boar at (8,0,12) and the player at the
            // origin, 0.3 gives (5.6,0,8.4). Scene4 then halves the remaining gap to (2.8,0,4.2),
            // and Scene5 covers 80% of what is left, reaching (0.56,0,0.84).
            boar.RunTo(Vector3.Lerp(boar.Transform.position, Player.LocalPlayer.Position, 0.3f), 4f)
            .Subscribe(_ => {
                Scene3();
            });
        }

        void Scene3() {
            cutManager.NextTemp();

            // The start and end rotations are captured once, so the turn aims at where the boar
            // stood when Scene3 began.
            var start = Player.LocalPlayer.MeshTransform.rotation;
            var end = Quaternion.LookRotation(boar.Transform.position - Player.LocalPlayer.Position);

            // elapsed / 0.5 stays below 1, because TakeWhile drops the frame whose total reaches
            // 0.5. The last Lerp therefore lands just short of end.
            Observable.EveryUpdate()
            .Select(_ => Time.deltaTime)
            .Scan(0f, (a, b) => a + b)
            .TakeWhile(elapsed => elapsed < 0.5f)
            .Subscribe(elapsed => {
                // プレイヤーからイノシシに向けて振り返る
                Player.LocalPlayer.MeshTransform.rotation = Quaternion.Lerp(start, end, elapsed / 0.5f);
            }, () => {
                // ガクっとなる
                var state = new StateVariable(Player.LocalPlayer, (player) => {
                    SoundManager.Instance.PlaySE("Sounds/Common/SE/49", 0f, false, true);
                    int id = player.Animation.Play("Surprise");
                    return player.Animation.Observe(AnimationTimings.End, id)
                        .Select(pid => Unit.Default);
                });
                Player.LocalPlayer.SetState(state);
                // Scene4 is scheduled by a fixed 1 second timer, whatever the length of the
                // Surprise animation.
                Observable.Timer(TimeSpan.FromSeconds(1.0)).Subscribe(_ => {
                    Scene4();
                });
            });
        }

        void Scene4() {
            var cut = CameraCut.Create(Island.Util.FindChild(boar.MeshParent, "Mouth"), new Vector3(-0.03257992f, 1.108879f, 0.7684927f), Quaternion.Euler(46.1f, 180, 0f), 38);
            cut.isTemp = true;
            cutManager.ChangeCut(cut);
            SoundManager.Instance.PlaySE("Sounds/Quest/SE/58");
            boar.RunTo(Vector3.Lerp(boar.Transform.position, Player.LocalPlayer.Position, 0.5f), 4f)
            .Subscribe(_ => {
                Scene5();
            });
        }

        void Scene5() {
            var cut = CameraCut.Create(Island.Util.FindChild(boar.MeshParent, "Mouth"), new Vector3(-1.692601f, 1.216645f, 0.5136776f), Quaternion.Euler(25.46041f, 111.8855f, 315.9274f), 0);
            cut.isTemp = true;
            cutManager.ChangeCut(cut);
            boar.RunTo(Vector3.Lerp(boar.Transform.position, Player.LocalPlayer.Position, 0.8f), 6.5f)
            .Subscribe(_ => {
                Scene6();
            });
        }

        void Scene6() {
            SoundManager.Instance.PlaySE("Sounds/Quest/SE/58");
            cutManager.NextTemp();
            effectCamera.Impact();
            // The mesh's local yaw is set to 63 degrees so the fall animation plays from a fixed
            // facing. The StateVariable then chains the backward fall, a 1 second pause and the
            // sit animation, and completes when the sit animation ends.
            Player.LocalPlayer.MeshTransform.localRotation = Quaternion.Euler(0, 63, 0);
            var state = new StateVariable(Player.LocalPlayer, (player) => {
                int id1 = player.Animation.Play("201933_DownBackwards");
                return player.Animation.Observe(AnimationTimings.End, id1)
                    .Select(pid => Unit.Default)
                    .Delay(TimeSpan.FromSeconds(1.0f))
                    .SelectMany(_ => {
                        int id2 = player.Animation.Play("100935_SitHuggingKnee");
                        return player.Animation.Observe(AnimationTimings.End, id2)
                            .Select(p => Unit.Default);;
                    });
            });
            Player.LocalPlayer.SetState(state);

            // The target lies 16 units from the boar along its direction to the player, so the
            // boar passes the player's position and keeps going. With the boar 1 unit away, it
            // ends about 15 units beyond the player.
            boar.RunTo(boar.Transform.position + (Player.LocalPlayer.Position - boar.Transform.position).normalized * 16, 6.5f)
            .Subscribe(_ => {
                UnityEngine.Object.Destroy(boar.gameObject); // 帰っていくイノシシ
                // ナビー：あの野郎、逃げやがった...
                NaviCharaSpeakThenHide(Selifs.Quest1.inoshishi).Subscribe(__ => {
                    cutManager.ChangeCut(null);
                    MovieEnd();
                });
            }).AddTo(temporaryDisposables);
        }
        #endregion

        #region Explain
        /// <summary>
        /// The action attached to the line just shown runs before the queue advances, so a line's
        /// action fires when the Navi is clicked past it. Once the queue is empty, the Navi
        /// character is hidden instead.
        /// </summary>
        void OnClickNavi() {
            Debug.Log("OnClickNavi");
            if(previous != null && previous.Item2 != null) {
                previous.Item2();
            }

            if (!ShowNextNavi()) {
                NaviCharaHide();
            }
        }

        /// <summary>
        /// Appends to the queue and immediately shows its head. If lines were already queued, the
        /// line shown is the oldest queued one, not one of those just added.
        /// </summary>
        void AddNaviWords(params Tuple<Navi,Action>[] added) {
            words.AddRange(added);
            ShowNextNavi();
        }

        /// <summary>
        /// Treats words as a first-in, first-out queue. It takes the first entry, removes it,
        /// records it in previous for OnClickNavi, and returns false only when nothing is left.
        /// </summary>
        bool ShowNextNavi() {
            var first = words.FirstOrDefault();
            if(first != null) {
                words.Remove(first);
                previous = first;
                NaviCharaSpeak(first.Item1);
                return true;
            } else {
                return false;
            }
        }
        #endregion

        protected override void PrepareForMapData() {
            #region クエストデータ
            // Builds the quest layout locally: a start tile at (1,1) and a goal tile at (1,2) that
            // share one tile code, neither with drops.
            stageStart = new Model.Quest.StageStart() {
                clear_type = QuestMissionType.TutorialQuestX,
                tile_list = new List<QuestMapTile> {
                    new QuestMapTile() {
                        dropped_item_list = new List<DropItemModel>(),
                        drop_item_list = new List<QuestItemModel>(),
                        start_flag = (int)Island.Quest.StartFlag.START,
                        tile_code = "tutorial_1010_0",
                        x = 1,
                        y = 1
                    },
                    new QuestMapTile() {
                        dropped_item_list = new List<DropItemModel>(),
                        drop_item_list = new List<QuestItemModel>(),
                        goal_flag = 1,
                        tile_code = "tutorial_1010_0",
                        x = 1,
                        y = 2
                    },
                }
            };
            #endregion
            #region クエスト固定アイテム
            // All three fixed items sit on the start tile, one of each material with amount 1, and
            // each carries the line spoken after it is picked up. ItemPickupScene relies on there
            // being exactly one Kinoeda entry here.
            ItemModels = new List<QuestFixedItemModel>() {
                new QuestFixedItemModel() {
                    tile = stageStart.tile_list[0],    // 左鳥居側
                    item = new ItemPair(Const.Kinoeda, 1),
                    position = new Vector3(-8, 0, -2.5f),
                    selifWhenPickup = Selifs.Quest1.itemone
                },
                new QuestFixedItemModel() {
                    tile = stageStart.tile_list[0],
                    item = new ItemPair(Const.Wara, 1),
                    position = new Vector3(-7, 0, -11f),
                    selifWhenPickup = Selifs.Quest1.itemtwo
                },
                new QuestFixedItemModel() {
                    tile = stageStart.tile_list[0],
                    item = new ItemPair(Const.Asa, 1),
                    position = new Vector3(6, 0, -15),
                    selifWhenPickup = Selifs.Quest1.itemthree
                },
            };
            #endregion
        }

        protected override void OnMapLoadBeforeShow() {
            // Depends on PrepareForMapData having filled ItemModels and stageStart. Every item is
            // grouped under one new parent object, and Items gets the same entries that pickups
            // later remove.
            var oItems = new GameObject("QuestFixedItems");
            ItemModels.ForEach(m => {
                var item = QuestFixedItem.Create(m);
                Items.Add(item);
                item.transform.parent = oItems.transform;
            });

            //モデルの生成
            var observable = TutorialAnimal.Create(Const.InoshishiId);
            // The boar arrives through an observable, so boar stays null until it emits. It is
            // then placed on the start tile at (8,0,12) and hidden until Scene2 activates it.
            observable.Subscribe(animal => {
                boar = animal;
                boar.CurrentTile = stageStart.tile_list[0];
                boar.Transform.position = new Vector3(8, 0, 12);
                boar.gameObject.SetActive(false);
            }).AddTo(disposablesOnDestroy);
        }

        protected override void StartQuestSequence() {
            Debug.Log("StartQuestSequence");

            // ナビー：あの野郎、しゅんそく使いやがった……
            MapManager.OnStart.Subscribe(_ => {
                NaviCharaSpeakThenHide(Selifs.Quest1.onstartgate);
            }).AddTo(temporaryDisposables);

            // クリア条件を満たしてた場合は進入を許可
            // OnBeforeMoveTile設定するだけだと他のチュートリアルクエストでの干渉があるので注意すること
            MapManager.OnBeforeMoveTile = (tile) => {
                Debug.Log("OnBeforeMoveTile");
                OnGoalBeforeItemObtained();
                return false;
            };

            transStartgate = GameObject.Find("Fx_Gateway_start").transform;

            // ゴール地点転送を作る
            transGoalgate = GameObject.Find("Fx_Gateway_arrow_White").transform;
            // The arrow gate is swapped for the goal gate effect. The new object is given the
            // arrow's parent and reset locally, and only then is the arrow destroyed.
            var go = GameObject.Find("Fx_Gateway_arrow_White");
            transGoalgate = Util.Instantiate("FX/Fx_Gateway_goal").transform;
            transGoalgate.parent = go.transform.parent;
            transGoalgate.ResetLocally();
            GameObject.DestroyImmediate(go);


            // カメラを回転するテクニックを凝ってみた。
            olookat = new GameObject();
            // The look target sits at (-3, y, 12), with y taken from the player mesh's current
            // height.
            olookat.transform.position = new Vector3(-3, tutorialPlayer.meshParent.transform.position.y, 12);
            tutorialPlayer.staminalossper2sec = 0;

            NaviCharaL.Instance.SetBgClear();

            // SavePos must run here, before the cutscene moves the player and camera, because
            // Explain's ResetPos restores these poses.
            SavePos();

            // Begining runs only after the intro line completes, and it starts the cutscene chain.
            NaviCharaSpeakThenHide(Selifs.Quest1.intro)
            .Subscribe(_ => {
                Begining();
            }).AddTo(disposablesOnDestroy);

            tutorialPlayer.bugfix_dontshowtarget = true;
        }

        // 導入会話が終わったところから
        // Scene1へ飛ぶ
        void Begining() {
            UnDelegateAllInput();
            MovieStart();
        }

        // Scene1終了
        // ナビー：私から離れないで！ボスキャンドルが消えちゃうから…
        void Explain() {
            questCameraWork.MakeCameraWorkReady();

            // onfinished runs after the gate flyover. While FadeInFx emits, it switches jitter
            // off, resets the camera and restores the poses saved by SavePos. Only when the fade
            // completes does the suggestgoal line play, followed by the headline and
            // ItemPickupScene.
            Action onfinished = () => {
                BackgroundRenderExtention.FadeInFx(fadetexture,questCameraWork.currentmaincamposrot)
                .Subscribe(_=>{
                    questCameraWork.ChangeJitterSetting((int)JiiterMode.Off);
                    questCameraWork.ResetImmediately(false);
                    ResetPos();
                }, () => {
                    // ナビー：ここから出るには、あそこにある門からワープするんだ！
                    ConsecutiveSelifImmediate(Selifs.Quest1.suggestgoal)
                    .Subscribe(() => {
                        missionheadline.ChangeWords("プロローグ 落ちているものを拾いながら[ff0000]ゴールを目指そう！").Show();
                        ItemPickupScene();
                    }).AddTo(disposablesOnDestroy);

                }).AddTo(disposablesOnDestroy);
            };

            UnDelegateAllInput();
            suggestGate(onfinished);
        }

        void PrepareForPickUP(QuestFixedItem item) {
            // Each item gets its own CompositeDisposable, so the delayed line and the list removal
            // are disposed once that item's pickup sequence finishes.
            var ldisposables = new CompositeDisposable();
            // After a 1 second delay the item's own pickup line plays. The item is removed from
            // Items only when that line completes, so the goal check counts an item as collected
            // only after its line.
            item.onPickUp = (fixeditem) => {
                // 拾うまで操作できないように
                UnDelegateAllInput();

                // 以下のセリフを喋る
                Observable.Timer(TimeSpan.FromSeconds(1.0))
                .SelectMany(_ => NaviCharaSpeakThenHide(fixeditem.selifWhenPickup))
                .Subscribe(() => {
                    // リストから対象のアイテムを削除する
                    Items.Remove(fixeditem);

                    ldisposables.Dispose();
                }).AddTo(ldisposables);
            };
        }

        void ItemPickupScene() {
            // 近くに阻むアイテムカメラワーク遷移 ナビチャ
            var kinoeda = Items.Where(i => i.itempair.item_id == Const.Kinoeda).Single();

            // Once the sensor with its 5f range fires for the player, input is withdrawn, the
            // effect camera moves to the branch, the preitempickup line plays and the camera
            // resets. Each step starts when the previous one emits.
            kinoeda.SensorAround(5f, Player.LocalPlayer)
            .Do(_ => UnDelegateAllInput())
            .SelectMany(_ => effectCamera.CloseTo(kinoeda))
            .SelectMany(_=>NaviCharaSpeakThenHide(Selifs.Quest1.preitempickup))
            .SelectMany(_=>effectCamera.ResetPosition())
            .Subscribe(() => {
                // isPickupReady is set on every item still listed only after this introduction,
                // and input is handed back at the same point.
                Items.ForEach(i => i.isPickupReady = true);

                // アイテムを全て拾うか、ゴールに到達して終えるまで永続禁止
                // ゴールに行くとイベントが発生するので、そこでepilogueを発生させてないのはそのため
                DelegateAllInput();
            }).AddTo(disposablesOnDestroy);

            // The pickup handlers are wired immediately, before the sensor fires.
            Items.ForEach(i => {
                // セットしておく
                PrepareForPickUP(i);
            });
        }

        void OnGoalBeforeItemObtained() {
            // An empty Items list means every pickup has finished its line. For example, with one
            // item left Count is 1, and the popup asking for all items is shown instead.
            if(Items.Count == 0) {
                NaviCharaSpeakThenHide(Selifs.Quest1.aroundGate)
                .SelectMany(_ => {
                    UnDelegateAllInput();

                    tutorialStageEffectManager.Text = "ゴール！";
                    missionheadline.Hide();
                    // Input is withdrawn and the headline hidden before the clear animation, which
                    // is given a one-player mission.
                    return tutorialStageEffectManager.QuestClearAnimation(new Master.Mission() { max_player = 1 });
                })
                .Subscribe(() => {
                    // EndOfSequence builds its own stream and does not read this argument.
                    EndOfSequence(null);
                }).AddTo(disposablesOnDestroy);
            } else {
                TextPopup.Create()
                .SetTitle("クリア条件")
                .SetText("アイテムをすべて拾ってください。")
                .SetPositive("確認", () => {
                    Fragments.Pop();
                })
                .PushTo();
            }
        }

        // api呼び出し
        protected override void EndOfSequence(IObservable<Unit> stream) {
            // Reports every defined item as (item_id, amount) pairs, not only those picked up.
            // With the models above that is three pairs, each with amount 1.
            var itemlist = ItemModels.Select(i => new Tuple<int, int>(i.item.item_id, i.item.amount)).ToArray();
            var apistream = API.TutorialCleared3(itemlist)
            .Select(_ => Unit.Default);
            // The incoming stream is not used. The API call, mapped to Unit, is passed to the base
            // instead.
            base.EndOfSequence(apistream);
        }

        protected override void OnDestroy() {
            // Both lists are emptied before the base teardown runs.
            ItemModels.Clear();
            Items.Clear();
            base.OnDestroy();
        }

        #region カメラワーク用時間
        void SavePos() {
            // カメラの親オブジェクトの初期状態の位置、回転
            var lcamroot = GameObject.FindObjectOfType<TrackingCamera>().transform;
            posrotcamroot = new PosRot(lcamroot.position, lcamroot.eulerAngles);

            // TrackingCamera 下の GameObject の初期状態の位置、回転
            var lgameobj = lcamroot.transform.Find("GameObject");
            posrotgameobj = new PosRot(lgameobj.position, lgameobj.eulerAngles);

            // メインカメラの初期状態の位置、回転
            var lcam = lgameobj.transform.Find("Camera");
            posrotcamera = new PosRot(lcam.position, lcam.eulerAngles);

            // プレイヤーの初期状態の位置角度
            posrotplayer = new PosRot(tutorialPlayer.transform.position, tutorialPlayer.meshParent.eulerAngles);
        }

        void ResetPos() {
            // cameraroot
            var lcamroot = GameObject.FindObjectOfType<TrackingCamera>().transform;
            lcamroot.position = posrotcamroot.position;
            lcamroot.eulerAngles = posrotcamroot.eulerangles;
            
            // gameobj
            var lgameobj = lcamroot.transform.Find("GameObject");
            lgameobj.position = posrotgameobj.position;
            lgameobj.eulerAngles = posrotgameobj.eulerangles;

            // cam
            var lcam = Camera.main.transform;
            lcam.position = posrotcamera.position;
            lcam.eulerAngles = posrotcamera.eulerangles;

            // player
            tutorialPlayer.transform.position = posrotplayer.position;
            tutorialPlayer.meshParent.eulerAngles = posrotplayer.eulerangles;
        }
        #endregion
    }
}
