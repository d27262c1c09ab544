/*
 * Runs a one-tile tutorial quest in which stamina drains while the player collects placed items, a
 * Yashinomi item appears once stamina falls low, and eating it through the fan menu leads to a
 * Satsumaimo pickup and then a return to the start gate. PrepareForMapData builds the tile and
 * item models, and StartQuestSequence places the items and plays the opening dialogue, which ends
 * by calling SetUp to wire the stamina observers for the low-stamina, refill-to-500 and
 * zero-stamina branches. The items list and the gate subscriptions held in startdisposable are
 * shared state. Pickups shrink the list, and the gate handler either takes the failure path or
 * hands over what is left and clears the quest. EndOfSequence reports the placed items plus the
 * Satsumaimo reward to the server before the base class finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using System.Linq;
using DG.Tweening;
using System;
using Island;
using Island.Quest;
using Island.UI.Quest;
using Island.Model.Quest;


namespace Island.Tutorial
{
    public class TutorialYashinomiState : TutorialQuestStateBase
    {
        /// <summary>
        /// Z value that splits the map in two for YashinomiCreate: a player below it gets pbl or
        /// pbr, a player at or above it gets pub or puu.
        /// </summary>
        const float borderz = 4.9f;

        /// <summary>
        /// Upper candidate used when the player's z is at least borderz but below 12.
        /// </summary>
        private readonly Vector3 puu = new Vector3(-8, 0, 16.5f);
        /// <summary>
        /// Upper candidate used when the player's z is 12 or more.
        /// </summary>
        private readonly Vector3 pub = new Vector3(-4, 0, 11.0f);

        /// <summary>
        /// Lower candidate used when the player's x is below 2.
        /// </summary>
        private readonly Vector3 pbr = new Vector3(10, 0, -10);
        /// <summary>
        /// Lower candidate used when the player's x is 2 or more.
        /// </summary>
        private readonly Vector3 pbl = new Vector3(-8, 0, -10);

        /// <summary>
        /// Fixed spot where SatsumaimoPickUpScene places its item.
        /// </summary>
        private readonly Vector3 pc = new Vector3(2, 0, -10);

        /// <summary>
        /// Live items still lying on the map; PickUpItem and the Satsumaimo pickup handler remove
        /// entries, and OnComeBackToStartGate gives whatever remains to the rucksack.
        /// </summary>
        List<QuestFixedItem> items = new List<QuestFixedItem>();

        /// <summary>
        /// Holds the MapManager.OnStart handlers; the low-stamina branch disposes and replaces it
        /// so reaching the gate does nothing until eating the Yashinomi subscribes again.
        /// </summary>
        private CompositeDisposable startdisposable = new CompositeDisposable();

        /// <summary>
        /// The five hand-placed items; also reported to the server in EndOfSequence.
        /// </summary>
        private QuestFixedItemModel[] itemModels;

        private ItemPair itempairSatsumaimo;
        private ItemPair itempairYashinomi;

        private GlobalFog fog;

        /// <summary>
        /// Set only by SatsumaimoPickUpScene; arriving at the gate while it is false takes the
        /// goalwithoutitem path instead of clearing.
        /// </summary>
        private bool isReadytoComback = false;

        TutorialFlashFx06 flash06;

        /// <summary>
        /// Set by ChangeCameraAngleToDead so YashinomiEat knows the camera must be restored after
        /// stamina is refilled.
        /// </summary>
        bool isDeadAngle;

        /// <summary>
        /// Saved isPickupReady of the Kinomarubou item, kept across a disable/enable pair of
        /// ItemPickupEnable calls.
        /// </summary>
        bool cachebool;

        protected override void PrepareForMapData()
        {
            // Builds the single-tile stage and the fixed item models; every model points at that
            // one tile.
            this.missionheadline.ChangeWords("プロローグ 『草原』を歩いて色々　探してみよう！").Show();

            // Adds 500 to the user's stamina before the quest starts.
            this.user.AddStamina(500);

            stageStart = new StageStart()
            {
                clear_type = QuestMissionType.TutorialQuestX,
                tile_list = new List<QuestMapTile>()
                {
                    new QuestMapTile()
                    {
                        // The only tile, marked as the start tile at grid position 1,1.
                        dropped_item_list = new List<DropItemModel>(),
                        drop_item_list = new List<QuestItemModel>(),
                        start_flag = (int)Island.Quest.StartFlag.START,
                        tile_code = "tutorial_1000_0",
                        x = 1,
                        y = 1
                    }
                }
            };

            this.itemModels = new QuestFixedItemModel[]
            {
                new QuestFixedItemModel()
                {
                    // Each pickup of these items goes through PickUpItem, which drops the item
                    // from the items list.
                    tile = stageStart.tile_list[0],
                    item = new ItemPair(Const.Kinomarubou, 5),
                    onPickUp = PickUpItem,
                    position = new Vector3(-10, 0, 17),
                },
                new QuestFixedItemModel()
                {
                    tile = stageStart.tile_list[0],
                    item = new ItemPair(Const.Tsukaisuteligher, 1),
                    onPickUp = PickUpItem,
                    position = new Vector3(4, 0, -1),
                },
                new QuestFixedItemModel()
                {
                    tile = stageStart.tile_list[0],
                    item = new ItemPair(Const.Oretaita, 5),
                    onPickUp = PickUpItem,
                    position = new Vector3(0, 0, -16),
                },
                new QuestFixedItemModel()
                {
                    tile = stageStart.tile_list[0],
                    item = new ItemPair(Const.Kinoeda, 1),
                    onPickUp = PickUpItem,
                    position = new Vector3(12, 0, -12),
                },
                new QuestFixedItemModel()
                {
                    tile = stageStart.tile_list[0],
                    item = new ItemPair(Const.Wara, 1),
                    onPickUp = PickUpItem,
                    position = new Vector3(-9, 0, -12),
                },
            };

            // Reward pairs used later: the Satsumaimo appears after the refill, the Yashinomi
            // appears on low stamina and is granted on exhaustion.
            this.itempairSatsumaimo = new ItemPair(Const.Satsumaimo, 5);
            this.itempairYashinomi = new ItemPair(Const.Tokudaiyashinomi, 1);

        }

        protected override void OnMapLoadBeforeShow()
        {
            // Looks up the GlobalFog component on the lowerResolutionCamera child of the main
            // camera.
            fog = Camera.main.transform.Find("lowerResolutionCamera").GetComponent<GlobalFog>();
        }
        protected override void StartQuestSequence()
        {
            // Stamina does not drain during the opening; OtherItemsPickUpScene switches the loss
            // on once the player nears the Kinomarubou item.
            tutorialPlayer.staminalossper2sec = 0;

            this.varNaviCharaL.SetBgClear();

            // At dialogue index 2 a flash points at the Stamina node in the Header, and its
            // callback releases the navigator's halt so the dialogue continues; SetUp runs only
            // after the whole dialogue completes.
            this.ConsecutiveSelifImmediate(Selifs.Yashinomi.sugu).Subscribe(tuple =>
            {
                if (tuple.Item1 == 2)
                {
                    var t = Util.NGUIFindDeep("Header", includeInactive: true).transform.Find("Stamina");
                    flash06 = TutorialFlashFx06.Create().Words("スタミナだよ").ShowAt(t, () =>
                    {
                        varNaviCharaL.ReleaseHaltState();
                    });
                }
            }, () =>
            {
                SetUp();
            });

            // Items are placed right away, in parallel with the dialogue rather than after it.
            this.OtherItemsPickUpScene();

            // Keeps the target marker hidden; the Yashinomi pickup flow turns it back on.
            tutorialPlayer.bugfix_dontshowtarget = true;

        }

        void ItemPickupEnable(bool isenable)
        {
            // Despite the variable name this looks up the Kinomarubou item, whose readiness is
            // managed separately by the sensor in OtherItemsPickUpScene.
            var satsumaimo = items.Where(i => i.itempair.item_id == Const.Kinomarubou).FirstOrDefault();
            // Disabling saves the Kinomarubou item's current readiness before everything is
            // switched off.
            if (isenable == false && satsumaimo != null)
            {
                this.cachebool = satsumaimo.isPickupReady;
            }
            foreach (var i in items)
            {
                //isenableならsatsumaimo以外はenableにする
                //isenable == falseならすべてdisableにする
                i.isPickupReady = isenable;
            }

            // Enabling turns all items on, then puts the Kinomarubou item back to its saved state,
            // so an item still waiting for its sensor stays unpickable.
            if (isenable && satsumaimo != null)
            {
                satsumaimo.isPickupReady = this.cachebool;
            }

        }

        private void SetUp()
        {
            // Arriving at the start gate is handled here until the low-stamina branch disposes
            // startdisposable.
            MapManager.OnStart.Subscribe(_ =>
            {
                //姿勢制御などを元に戻す
                this.OnComeBackToStartGate();

            }).AddTo(this.startdisposable);

            // Fires once when stamina reaches 1000/6, about 166.67. For example, draining 50 every
            // 2 seconds from 500 gives 450, 400 ... 150, so the seventh tick, 14 seconds in,
            // triggers it.
            tutorialPlayer.Stamina.Where(value =>
            {
                return value <= 1000f / 6f;
            }).Take(1).Subscribe((value) =>
            {
                //シークレットアイテム取得不可
                tutorialPlayer.InterruptPickUp();
                // Clears any current target and keeps the marker hidden while the Yashinomi
                // sequence plays.
                tutorialPlayer.Untarget();
                tutorialPlayer.bugfix_dontshowtarget = true;
                //ヤシの実出現
                var itemYashinomi = this.YashinomiCreate();

                // All other items become unpickable and the camera slider is locked while the
                // Yashinomi is introduced.
                this.ItemPickupEnable(isenable: false);
                this.cameraslider.Disable();

                // Dropping the gate handlers means reaching the start gate does nothing until the
                // eat flow subscribes again.
                startdisposable.Dispose();
                startdisposable = new CompositeDisposable();
                //姿勢制御
                this.LookAroundAnime(itemYashinomi).SelectMany(_ =>
                {
                    // The speech starts only after LookAroundAnime has finished and emitted its
                    // single value.
                    return NaviCharaSpeakThenHide(Selifs.Yashinomi.staminaone);
                }).Subscribe(_ =>
                {
                    // After the look-around and speech, only tap input stays delegated and the
                    // Yashinomi becomes pickable with its arrow always shown.
                    inputManager.UnDelegatesExceptTap();
                    itemYashinomi.isPickupReady = true;
                    itemYashinomi.IsAlwaysShowYajirushi = true;
                    cameraslider.Enable();
                }).AddTo(this.disposablesOnDestroy);

                // Picking up the Yashinomi starts the eat tutorial: speech, an arrow over the
                // player, then the fan menu steps in YashinomiEat.
                itemYashinomi.onPickUp = item =>
                {
                    itemYashinomi = null;
                    inputManager.DelegatesExceptTap();
                    tutorialPlayer.Untarget();
                    //ミッション通知
                    NaviCharaSpeakThenHide(Selifs.Yashinomi.yashinomipickup).Subscribe(_ =>
                    {
                        // dontHide keeps the fan menu open while the player is guided through its
                        // icons.
                        var fanmenu = UnityEngine.Object.FindObjectOfType<FanMenu>();
                        fanmenu.dontHide = true;
                        inputManager.UnDelegatesExceptTap();
                        // Arrow above the player, removed in onTarget once the player is tapped.
                        var tmpyajirushi = QuestBillboardYajirushi.Create().ShowOn(this.tutorialPlayer.gameObject, 110);
                        tutorialPlayer.bugfix_dontshowtarget = false;
                        // Runs once: it clears itself, restores input delegation, removes the
                        // arrow and calls UnDelegateExceptNavi.
                        tutorialPlayer.onTarget = () =>
                        {
                            tutorialPlayer.onTarget = null;
                            inputManager.DelegatesExceptTap();
                            UnityEngine.Object.DestroyImmediate(tmpyajirushi);
                            this.UnDelegateExceptNavi();
                        };

                        // Only the first showing of the fan menu starts the eat flow; icons are
                        // disabled first so YashinomiEat can enable just the one it points at.
                        fanmenu.WhenShown.Take(1).Subscribe(__ =>
                        {
                            this.FanIconsEnable(false, true);
                            // When eating completes, all input returns and the gate handler is
                            // registered again, which is what lets the quest finish.
                            this.YashinomiEat(() =>
                            {
                                this.DelegateAllInput();
                                this.MapManager.OnStart.Subscribe(___ =>
                                {
                                    this.OnComeBackToStartGate();

                                }).AddTo(this.startdisposable);
                            });
                        }).AddTo(this.disposablesOnDestroy);

                    });
                };
                //ヤシの実を食べる流れ
                (
                    //スタミナ500になった時
                    tutorialPlayer.Stamina.Where(stamina =>
                    {
                        // After eating, the Satsumaimo scene starts the first time stamina equals
                        // exactly 500, after the afteryahinomieat speech.
                        return stamina == 500;

                    }).Take(1).SelectMany(_ =>
                    {
                        return NaviCharaSpeakThenHide(Selifs.Yashinomi.afteryahinomieat);
                    })

                ).Subscribe(_ =>
                {
                    //サツマイモ取得シーン
                    this.SatsumaimoPickUpScene();

                }).AddTo(this.disposablesOnDestroy);

            }).AddTo(this.disposablesOnDestroy);

            //スタミナ切れ
            var isdead = tutorialPlayer.Stamina.DistinctUntilChanged().Select(stamina =>
            {
                // Stamina 0 switches to the dead camera, hides fan menu icons once the menu shows,
                // and grants a Yashinomi if the rucksack cannot already consume one.
                if (stamina == 0)
                {
                    this.ChangeCameraAngleToDead();
                    //アイコン消す
                    var fanmenu = UnityEngine.Object.FindObjectOfType<FanMenu>();
                    fanmenu.dontHide = true;
                    
                    IDisposable ldis = null;
                    // The subscription disposes itself on the first emission, so icons are
                    // disabled only for that first showing.
                    ldis = fanmenu.WhenShown.Subscribe(_ =>
                    {
                        this.FanIconsEnable(false, true);
                        ldis.Dispose();
                    });

                    // シークレットアイテム追加
                    var item = this.itempairYashinomi;

                    if (!GlobalObject.Instance.UserRucksack.CanConsumeItem(item))
                    {
                        GlobalObject.Instance.UserRucksack.Add(item, tutorialPlayer.Position);
                    }
                }

                // Zero stamina waits one second and other values pass at once; Switch drops a
                // pending timer if stamina changes meanwhile, and the follow-up check makes isdead
                // true only if stamina is still 0 when the second has passed.
                return (stamina == 0) ? Observable.Timer(TimeSpan.FromSeconds(1)) : Observable.Return(value: 0L);

            }).Switch().Select(_ => tutorialPlayer.Stamina.Value == 0).ToReactiveProperty(tutorialPlayer.Stamina.Value == 0);

            // The reactive property emits only on changes, so each new drop to 0 plays the
            // exhausted speech and then starts the eat flow, without a completion callback.
            isdead.Where(isdeadsub => isdeadsub)
            .SelectMany(_ =>
            {
                return NaviCharaSpeakThenHide(Selifs.Yashinomi.exhausted);

            }).Subscribe(_ =>
            {
                this.YashinomiEat();

            }).AddTo(this.disposablesOnDestroy);
        }

        private void ChangeCameraAngleToDead()
        {
            // The flag lets YashinomiEat restore the camera later, and item pickups are blocked
            // while the player is down.
            this.isDeadAngle = true;
            this.ItemPickupEnable(isenable: false);

            questCameraWork.MakeCameraWorkReady();
            // Camera changes are made inside the fade callback so the jump is hidden.
            this.fadetexture.FadeInFx(questCameraWork.currentmaincamposrot).Subscribe(_ =>
            {
                // Identity rotation, so wall and campos below are just the mesh forward direction
                // scaled by 1.8.
                var camrot = Quaternion.Euler(0f, 0f, 0f);
                Debug.Log(tutorialPlayer.meshParent.transform.localEulerAngles);
                Debug.Log(tutorialPlayer.meshParent.transform.forward);
                var forward = tutorialPlayer.meshParent.transform.forward;
                Debug.Log(forward);
                var wall = camrot * forward * 1.8f;
                RaycastHit hit;

                //みたい方向のほうを向く（壁にビームがめりこむ演出を防ぐ）
                if (Physics.Raycast(tutorialPlayer.transform.position, wall, out hit, wall.magnitude))
                {
                    Debug.Log("Raycast hit to" + hit.transform.name);
                    // A hit within 1.8 units in front means the camera would sit inside a wall, so
                    // the mesh is turned 180 degrees to face the open side.
                    tutorialPlayer.meshParent.localEulerAngles += new Vector3(0, 180, 0);
                }

                forward = tutorialPlayer.meshParent.transform.forward;
                // Camera parent goes 1.8 units along the (possibly turned) mesh forward from the
                // player, looks back at the player, then is set to height 1 and pitch 17.
                var campos = camrot * forward * 1.8f + tutorialPlayer.Position;
                questCameraWork.mainquestcameraparent.position = campos;
                questCameraWork.mainquestcameraparent.LookAt(tutorialPlayer.transform);

                questCameraWork.mainquestcameraparent.SetPosY(1);
                questCameraWork.mainquestcameraparent.SetRotX(17f);
                questCameraWork.mainquestcamera.camera.fieldOfView = 30f;

                Util.WhileElapsed(1.0f).Subscribe(elapsed =>
                {
                    // Over one second the field of view goes from 30 to 60 and roll from 0 to 8.5;
                    // at elapsed 0.5 that is 45 and 4.25, and completion snaps to the final
                    // values.
                    questCameraWork.mainquestcamera.camera.fieldOfView = 30 + 30 * elapsed;
                    questCameraWork.mainquestcameraparent.SetRotZ(8.5f * elapsed);
                },()=> {
                    questCameraWork.mainquestcamera.camera.fieldOfView = 60;
                    questCameraWork.mainquestcameraparent.SetRotZ(8.5f);
                }).AddTo(this.disposablesOnDestroy);

                questCameraWork.ChangeJitterSetting((int)JiiterMode.Dead);

            },() => {

            }).AddTo(this.disposablesOnDestroy);
        }

        /// <summary>
        /// Undo of ChangeCameraAngleToDead: behind a fade it resets the camera and player and
        /// re-enables pickups, then calls ondone when the fade completes.
        /// </summary>
        private void ResetCameraAngleForDead(Action ondone)
        {
            this.fadetexture.FadeInFx(questCameraWork.currentmaincamposrot).Subscribe(_ =>
            {
                questCameraWork.ResetImmediately(isplayertoo: true);
                ItemPickupEnable(isenable: true);
            }, () => {
                Extention.Call(ondone);
            }).AddTo(this.disposablesOnDestroy);
        }

        private QuestFixedItem YashinomiCreate()
        {
            // Spawned unpickable; the low-stamina branch enables it after LookAroundAnime and the
            // speech.
            var item = QuestFixedItem.Create(stageStart.tile_list[0], this.itempairYashinomi);
            item.isPickupReady = false;

            //プレイヤーに近い場所にヤシの実を出現させる
            var p = tutorialPlayer.transform.position;

            Vector3 insertpos = new Vector3();
            // Example: a player at (5,0,0) has z below 4.9 and x at least 2, so pbl (-8,0,-10) is
            // chosen.
            if (p.z < borderz)
            {
                if (p.x >= 2)
                {
                    insertpos = this.pbl;
                }
                else
                {
                    insertpos = this.pbr;
                }
            }
            else
            {
                if (p.z >= 12)
                {
                    insertpos = this.pub;
                }
                else
                {
                    insertpos = this.puu;
                }
            }

            Debug.Log("magnitude" + (insertpos - p).magnitude);
            // Targets farther than 5 units are pulled onto the line toward them at distance 5. For
            // the example, the distance is about 16.4, so the item lands near (1.04,0,-3.05).
            if ((insertpos - p).magnitude > 5)
            {
                item.transform.position = (insertpos - p).normalized * 5 + tutorialPlayer.transform.position;
            }
            else
            {
                item.transform.position = insertpos;
            }
            return item;
        }

        private void OnComeBackToStartGate()
        {
            // Shows the arrival text on every visit, whatever the outcome.
            this.tutorialStageEffectManager.Text = "スタート地点に到着";

            if (this.isReadytoComback == false)
            {
                //何も拾わずに戻った
                Debug.Log("isReadytoComback == false");
                //ミッション失敗
                NaviCharaSpeakThenHide(Selifs.Yashinomi.goalwithoutitem);
            }
            else
            {
                // Items still on the map are handed to the rucksack after a speech, then the clear
                // animation runs and EndOfSequence follows.
                if (items.Count != 0)
                {
                    this.NaviCharaSpeakThenHide(Selifs.Yashinomi.selifItemAgeru).Subscribe(_ =>
                    {
                        var itempairs = this.items.Select(i => i.itempair);

                        GlobalObject.Instance.UserRucksack.Add(itempairs, this.tutorialPlayer.Position);
                        Island.UI.MessageNotice.Instance.Show("特別にアイテムを拾ってもらいました");

                        this.missionheadline.Hide();
                        // Input is removed before the clear animation so the player cannot act
                        // while the quest ends.
                        this.UnDelegateAllInput();
                        tutorialStageEffectManager.QuestClearAnimation(new Island.Master.Mission() { max_player = 1 }).Subscribe(() =>
                        {
                            this.EndOfSequence();
                        });
                    }).AddTo(this.disposablesOnDestroy);

                }
                else
                {
                    this.missionheadline.Hide();
                    this.UnDelegateAllInput();
                    tutorialStageEffectManager.QuestClearAnimation(new Island.Master.Mission() { max_player = 1 }).Subscribe(() =>
                    {
                        this.EndOfSequence();
                    });
                }
            }
        }

        /// <summary>
        /// Guides the player through the fan menu: the use icon, then the rucksack icon, then the
        /// Yashinomi icon; ondone runs after the Yashinomi is chosen and, in the dead state, after
        /// the camera is restored.
        /// </summary>
        private void YashinomiEat(Action ondone = null)
        {
            var fanmenu = UnityEngine.Object.FindObjectOfType<FanMenu>();
            Action OnRuckSelected = () =>
            {
                // Runs once the rucksack menu opens and locates the icon whose texture is named
                // item_1032151.
                FanIcon[] icons = UnityEngine.Object.FindObjectsOfType<FanIcon>();

                //リュックだったらやしのみだけ選択可能
                FanIcon yashinomiicon = null;
                foreach (var icon in icons)
                {
                    var texture = icon.transform.Find("Container/Icon/Texture").GetComponent<UITexture>();
                    // If several icons match, the last one found wins.
                    if (texture.mainTexture != null && texture.mainTexture.name == "item_1032151")
                    {
                        yashinomiicon = icon;
                    }
                }

                yashinomiicon.EnableWithListner(true);
                // やじるしも追加
                Yajirushi2d yajirushi2 = Yajirushi2d.Create().ShowAt(yashinomiicon.gameObject, 0);

                // Clicking the icon removes the arrow, clears the handler, lets the menu hide
                // again, re-enables all icons and closes the menu.
                yashinomiicon.OnClicked = () =>
                {
                    Debug.Log("ヤシのみが押された");
                    UnityEngine.Object.DestroyImmediate(yajirushi2.gameObject);
                    yashinomiicon.OnClicked = null;
                    fanmenu.dontHide = false;
                    this.FanIconsEnable(true, true);
                    fanmenu.Hide();
                    
                    // In the dead state, ondone waits until user stamina is exactly 500, then the
                    // camera is reset; ldis2 is disposed from within that callback so it runs only
                    // once.
                    if (this.isDeadAngle)
                    {
                        this.isDeadAngle = false;
                        CompositeDisposable ldis2 = new CompositeDisposable();
                        this.user.Stamina.DistinctUntilChanged().Where(_ => {
                            return user.Stamina.Value == 500;
                        }).Subscribe(_ => {
                            ResetCameraAngleForDead(()=> {
                                ldis2.Dispose();
                                ldis2 = null;
                                Extention.Call(ondone);
                            });
                        }).AddTo(ldis2);
                    }
                    else
                    {
                        // Normal path: pickups come back right away and ondone runs immediately.
                        this.ItemPickupEnable(isenable: true);
                        Extention.Call(ondone);
                    }
                };
            };

            // アイコンを押して、食べるを選択

            var useicon = UnityEngine.Object.FindObjectsOfType<FanIcon>().Single(icon2=> {

                    // Single requires exactly one icon labelled つかう and throws otherwise.
                    var label = icon2.transform.Find("Container/CategoryType").GetComponent<UILabel>();
                    return label.text == "つかう";
                });

            useicon.EnableWithListner(true);

            Yajirushi2d yajirushi= Yajirushi2d.Create().ShowAt(useicon.gameObject, 0);

            // The next showing of the fan menu means the use step was chosen; the arrow moves to
            // the icon labelled リュック.
            fanmenu.WhenShown.Subscribe(_ =>
            {
                Debug.Log("食べるが押された");
                UnityEngine.Object.DestroyImmediate(yajirushi.gameObject);
                this.FanIconsEnable(false, true);
                var icon2 = UnityEngine.Object.FindObjectsOfType<FanIcon>().First(icon3 => {
                    var label = icon3.transform.Find("Container/CategoryType").GetComponent<UILabel>();
                    return label.text == "リュック";
                });
                icon2.EnableWithListner(true);
                yajirushi = Yajirushi2d.Create().ShowAt(icon2.gameObject, 0);

                // Called before the inner subscription is added to temporaryDisposables.
                this.ResetTemporaryDisposable();

                // The following showing means the rucksack was opened, which hands control to
                // OnRuckSelected.
                fanmenu.WhenShown.Subscribe(__ =>
                {
                    UnityEngine.Object.DestroyImmediate(yajirushi.gameObject);
                    Debug.Log("リュックが押された");
                    //リュックメニューが押された
                    OnRuckSelected();
                    this.ResetTemporaryDisposable();
    
                }).AddTo(this.temporaryDisposables);

            }).AddTo(this.temporaryDisposables);
        }

        private void SatsumaimoPickUpScene()
        {
            // From here on, arriving at the gate clears the quest instead of taking the
            // goalwithoutitem path.
            this.isReadytoComback = true; 

            var satsumaimo = QuestFixedItem.Create(stageStart.tile_list[0], this.itempairSatsumaimo);
            this.items.Add(satsumaimo);
            satsumaimo.onPickUp = satumaimo =>
            {
                // Removed first so the item is never handed over again at the gate, even when
                // stamina is 0 and the rest is skipped.
                this.items.Remove(satsumaimo);

                if (this.tutorialPlayer.Stamina.Value == 0)
                {
                    return;
                }

                this.cameraslider.Disable();
                // At dialogue index 3 the effect camera moves close to the start gate and back
                // before the navigator's halt is released; afterwards the slider is enabled and
                // the headline switches to the return-to-start goal.
                this.ConsecutiveSelifImmediate(Selifs.Yashinomi.satsumaimopickup).Subscribe(tuple =>
                {
                    if (tuple.Item1 == 3)
                    {
                        var gate = UnityEngine.GameObject.Find("Fx_Gateway_start").transform;

                        this.effectCamera.CloseTo(gate).SelectMany(_ =>
                        {
                            return this.effectCamera.ResetPosition();
                        }).Subscribe(_ =>
                        {
                            varNaviCharaL.ReleaseHaltState();
                        }).AddTo(this.disposablesOnDestroy);
                    }
                }, () =>
                {
                    this.cameraslider.Enable();
                    this.missionheadline.ChangeWords("プロローグ 落ちている物を拾いながら[ff0000]スタート地点に戻ろう！").Show();
                });

            };
            // Placed at pc and pickable at once, unlike the other staged items.
            satsumaimo.transform.position = pc;
            satsumaimo.isPickupReady = true;

        }

        private void OtherItemsPickUpScene()
        {
            //アイテム配置
            foreach (var itemModel in itemModels)
            {
                // Every placed item starts pickable and is tracked in items.
                var item = QuestFixedItem.Create(itemModel);
                item.isPickupReady = true;
                items.Add(item);
            }

            #region のこりアイテムを徐々に有効 & やじるしを消す（一カ所でも拾うとほかのアイテムはやじるし出ない）
            // Only the Kinomarubou item is held back until the player comes near it.
            var choice = items.Where(i => i.itempair.item_id == Const.Kinomarubou).FirstOrDefault();
            choice.isPickupReady = false;

            // Once SensorAround with 5 and the player emits, the ochiteruyo speech plays, then
            // stamina starts draining at 50 per 2 seconds and the item becomes pickable.
            choice.SensorAround(5, tutorialPlayer).SelectMany(_ =>
            {
                return this.NaviCharaSpeakThenHide(Selifs.Yashinomi.ochiteruyo);
            }).Subscribe(_ =>
            {
                tutorialPlayer.staminalossper2sec = 50;
                choice.isPickupReady = true;
            }).AddTo(this.disposablesOnDestroy);
            #endregion

        }

        #region private

        /// <summary>
        /// Plays a look-toward-the-item cutscene and returns an observable that emits one value and
        /// completes after the closing fade; input is removed for its duration.
        /// </summary>
        private IObservable<Unit> LookAroundAnime(QuestFixedItem questfixeditem)
        {
            this.UnDelegateAllInput();

            var subject = new Subject<Unit>();

            var meshParent = tutorialPlayer.meshParent.transform;
            var tPlayer = tutorialPlayer.transform;
            var cam = questCameraWork.mainquestcamera.transform;
            // Current camera pose, used as the starting point for the opening fade.
            PosRot posrot = new PosRot(cam.position, cam.eulerAngles);

            Observable.Return(Unit.Default)
            .SelectMany(_ =>
            {
                return this.fadetexture.FadeInFx(posrot);
            }).Do(_ => {
                Debug.Log("kkkk1");
                // Behind the fade, the player mesh is turned to face the new item.
                meshParent.LookAt(questfixeditem.transform.position);
            })
            .Subscribe(_ =>
            {
                Debug.Log("kkkk2");

                questCameraWork.MakeCameraWorkReady();
                questCameraWork.attachCameraOnHeadOf(tutorialPlayer);

                var currentrot = meshParent.localEulerAngles;
                // Starts 40 degrees to one side, sweeps to -45 over 3 s, back to -30 over 1 s,
                // then snaps to the facing yaw in 0.5 s.
                meshParent.localEulerAngles = currentrot + new Vector3(0, 40, 0);
                var m1 = meshParent.DORotate(currentrot + new Vector3(0, -45, 0), 3);
                var m2 = meshParent.DORotate(currentrot + new Vector3(0, -30, 0), 1);
                var m3 = meshParent.DORotate(currentrot, 0.5f).SetEase(Ease.InBack)
                .OnComplete(() => { tutorialFx.EnableIntensiveLine(true); });
                // Dashes 60 percent of the way to the item in 0.5 s. For example, a player at
                // (0,0,0) and an item at (5,0,0) ends at (3,0,0), with intensive lines shown only
                // during the dash.
                var m4 = tPlayer.DOMove(Vector3.Lerp(tutorialPlayer.transform.position, questfixeditem.transform.position, 0.6f)
                    , 0.5f).SetEase(Ease.InBack).OnComplete(() => { tutorialFx.EnableIntensiveLine(false); });
                var sequence = DOTween.Sequence();
                sequence.Append(m1).Append(m2).Append(m3).Append(m4).SetAutoKill(true)
                .OnComplete(() => {
                    // After the 5-second sequence, a fade hides the camera reset; only then is
                    // input returned and the subject completed.
                    this.fadetexture.FadeInFx(questCameraWork.currentposrot).Subscribe(__ =>
                    {
                        this.DelegateAllInput();
                        questCameraWork.ResetImmediately(isplayertoo: true);
                        subject.OnNext(Unit.Default);
                        subject.OnCompleted();
                    }).AddTo(this.disposablesOnDestroy);
                });
            });

            return subject.AsObservable();
        }
        #endregion

        /// <summary>
        /// Callback for the placed items; removing the entry means the gate hand-over skips items
        /// already collected.
        /// </summary>
        private void PickUpItem(QuestFixedItem item)
        {
            items.Remove(item);
        }

        /// <summary>
        /// Hides the flash and headline, then reports the five placed items plus 5 Satsumaimo, six
        /// (item_id, amount) tuples, through TutorialCleared5; the response pops the BGM and
        /// becomes a Unit stream handed to the base class.
        /// </summary>
        protected override void EndOfSequence(IObservable<Unit> stream = null)
        {
            if (flash06 != null)
            {
                flash06.Hide();
            }

            this.missionheadline.Hide(); 
            var itemModels = new List<QuestFixedItemModel>()
            {
                new QuestFixedItemModel()
                {
                    item = new ItemPair(Const.Satsumaimo, 5),
                }
            };
            var _itemModels = this.itemModels.Concat(itemModels);
            var tuples = _itemModels.Select(i => new Tuple<int, int>(i.item.item_id, i.item.amount)).ToArray();

            //TutorialCleared5通信
            base.EndOfSequence(API.TutorialCleared5(tuples).Select(res =>
            {
                SoundManager.Instance.PopBGM();

                return Unit.Default;
            }));
        }

        void LateUpdate()
        {            
        }

        protected override void OnDestroy()
        {
            // Disposes the gate handlers here, since they are not held in disposablesOnDestroy.
            this.items.Clear();
            this.startdisposable.Dispose();
            base.OnDestroy();
        }
    }
}
