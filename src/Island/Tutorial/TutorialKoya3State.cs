/*
 * Runs one scripted camp tutorial step: the player upgrades the home object, receives randomly
 * chosen avatar items, changes clothes, opens a gift from the information panel and is shown a
 * book before the step reports completion. StartCampSequence starts the random item pick in the
 * background and begins the camera intro. Each stage after that is reached through a one-shot
 * callback set by the stage before it (input manager hooks, OnShown/OnHidden, single-click
 * observables), and each handler clears itself when it fires. The chosen item ids and the
 * avatar-change hashtable are kept in fields until EndOfSequence sends them with the clear
 * request.
 */
namespace Island.Tutorial
{
    using CielaSpike;
    using Island.Master;
    using Island.UI;
    using Island.UI.Base;
    using System.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine;

    public partial class TutorialKoya3State : TutorialCampStateBase
    {
        /// <summary>
        /// Holds the chosen item ids, one per avatar type. The coroutine assigns the same list it
        /// later emits, so this field and the streamed value are one list.
        /// </summary>
        private List<int> AvatarIds = new List<int>();
        private TutorialGridContentHome Koya;
        private GridContentMovingMenu movingmenu;
        /// <summary>
        /// Replays the chosen id list, so AvaterGet can subscribe long after the background pick
        /// has finished and still receive it.
        /// </summary>
        private IObservable<List<int>> avatarstream;
        private UIButton cache;
        private TutorialMissionCategoryBlock missionCategoryBlock;

        /// <summary>
        /// Set only by msgChangeAvatar and passed unchanged to the clear request in EndOfSequence.
        /// </summary>
        private Hashtable avatarchangehash;

        private Navi navi;

        private void CameraWork()
        {
            // Close look and orbit around the home object, then zoom out after 4 seconds; the navi
            // line and the pointing step wait until the zoom has finished.
            tutorialcamerawork.LookCloseAt(Koya.transform, true);
            tutorialcamerawork.RotateAround(Koya.transform, false);
            Observable.Timer(TimeSpan.FromSeconds(4))
                .SelectMany(_ => tutorialcamerawork.ZoomOutFrom(Koya.transform, 4f))
                .SelectMany(_ => NaviCharaSpeakThenHide(Selifs.Koya3.hajimari))
                .Subscribe(() => {
                    this.PointKoya();
                })
                .AddTo(temporaryDisposables);
        }

        private void PointKoya()
        {
            missionheadline.ChangeWords("プロローグ　[0800ff]ワラのござ[-]をアップグレードしよう！")
                .Show();
            yajirushi3d.SetAnimation(BillboardYajirushi.AnimeType.UpDownLong)
                .ShowOn(Koya.gameObject, -130f, Vector3.zero);
            // From here, opening the moving menu on the home object narrows it to the upgrade
            // button, and closing it puts the 3D arrow back on the home object.
            inputManager.onMovingMenuAppear = OnMovingMenuAppear2;
            inputManager.onMovingMenuDisappear = OnMovingMenuDisappear2;
            inputManager.onUpgradePopupAppear = onUpgradePopupAppear;
        }

        private void onUpgradePopupAppear(BuildConfirmPopup popup)
        {
            // The moving menu hooks set here are cleared again by AfterUpgradeSelected, called at
            // the end of this method, so the menu is not hooked once the upgrade popup is up.
            inputManager.onMovingMenuAppear = OnMovingMenuAppear;
            inputManager.onMovingMenuDisappear = OnMovingMenuDisappear;
            yajirushi2d.Hide();
            CrystalButtonEnable(false);
            // Hiding close and disabling the crystal button leaves the popup's own button, which
            // gets a new 2D arrow, as the only way forward.
            popup.HideClose();
            Yajirushi2d.Create().ShowAt(popup.buttonLabel.gameObject, 90);
            AfterUpgradeSelected();
        }

        protected void OnMovingMenuAppear2(GridContentMovingMenu menu)
        {
            // Every menu button is disabled first, so only Upgrade can be pressed.
            menu.EnableAll(false);
            menu.EnableUpgradeButton(true);
            var upgradeButton = Extention.FindDeep(menu.gameObject, "Upgrade", true);
            yajirushi2d.ShowAt(upgradeButton, 0);
            yajirushi3d.Hide();
        }

        protected void OnMovingMenuDisappear2(GridContentMovingMenu menu)
        {
            yajirushi2d.Hide();
            yajirushi3d.SetAnimation(BillboardYajirushi.AnimeType.UpDownLong)
                .ShowOn(Koya.gameObject, -130f, Vector3.zero);
        }

        private void AfterUpgradeSelected()
        {
            inputManager.onMovingMenuAppear = null;
            inputManager.onMovingMenuDisappear = null;
            // Both handlers clear themselves on first call. The order is: upgrade finishes, a tap
            // arrow appears, the tap on completion hides it, and then the level-up window's close
            // runs the next dialogue.
            Koya.OnUpgradeEnd = () => {
                Debug.Log("Koya.OnUpgradeEnd");
                Koya.OnUpgradeEnd = null;
                yajirushi3d.SetAnimation(BillboardYajirushi.AnimeType.Tap).ShowOn(Koya.gameObject, -100f);
            };

            Koya.OnTapUponComplete = () => {
                Debug.Log("Koya.OnTapUponComplete");
                Koya.OnTapUponComplete = null;
                yajirushi3d.Hide();
                // Assumes a UserLevelUp is present at this point; if FindObjectOfType returns
                // null, the next line throws.
                var levelupui = UnityEngine.Object.FindObjectOfType<UserLevelUp>();
                levelupui.OnClosed = () => {
                    levelupui.OnClosed = null;
                    this.ConsecutiveSelifImmediate(Selifs.Koya3.afterupgrade)
                        .Subscribe(() => {
                            AvaterGet();
                        })
                        .AddTo(this.disposablesOnDestroy);
                };
            };
        }

        private void AvaterGet()
        {
            // Content selection is locked while the item-get effect plays and is unlocked again in
            // AfterAvatarGet.
            avatarstream.Subscribe(() => {
                Debug.Log("avatarstream");
                inputManager.SelectableContent(false);
                AvatarIds.ForEach(id => {
                    Debug.Log(id);
                });
                // Passes the field rather than the emitted value; both refer to the same list.
                tutorialFx.AvatarGet(AvatarIds).Subscribe(__ => {
                    AfterAvatarGet();
                }).AddTo(disposablesOnDestroy);
            }).AddTo(disposablesOnDestroy);
        }

        private void AfterAvatarGet()
        {
            missionheadline.ChangeWords("プロローグ 服を着替えよう！")
                .Show();
            var pinmenu = baseuiManager.PinterestMenu;
            inputManager.SelectableContent(true);
            // The pin menu is disabled, so the fan menu is the way into the avatar screen.
            pinmenu.Enable(false);

            NaviCharaSpeakThenHide(Selifs.Koya3.preavatar)
            .Subscribe(_ => {
                var fanmenu = UnityEngine.Object.FindObjectOfType<Island.UI.Quest.FanMenu>();
                // Icons were all disabled in StartCampSequence. Only index 2 is re-enabled here,
                // so the list must hold at least three icons.
                fanmenu.WhenShownImmediate
                     .Subscribe(iconlist => {
                         iconlist[2].IsEnabled = true;
                         iconlist[2].transform.Enable(true);
                         iconlist[2].transform.EnableLabelToo(true);
                         yajirushi2d.ShowAt(iconlist[2].gameObject, -150);
                     })
                     .AddTo(disposablesOnDestroy);
                inputManager.SelectContent(baseuiManager.gridContentHome);
                // Opening the avatar equipment block moves the tutorial on to AvatarButtonPushed.
                baseuiManager.avatarEquipmentBlock.OnShown = AvatarButtonPushed;
            });
        }

        private void AvatarButtonPushed()
        {
            Debug.Log("AvatarButtonPushedAvatarButtonPushedAvatarButtonPushed");
            yajirushi2d.Hide();
            baseuiManager.PinterestMenu.onHidden = null;
            baseuiManager.avatarEquipmentBlock.OnShown = null;

            // The Esthetic tab is turned off, which keeps the player on the equipment view.
            Extention.Enable(Util.NGUIFind("AvatarEquipmentBlock/Frame/View/Esthetic").transform, false);

            // Back stays disabled for the 1-second wait and the dialogue. The hidden hook is only
            // set once back is enabled again, so leaving the screen before then cannot skip ahead.
            titleplate.SetBackButtonEnable2(false);

            Observable.Timer(TimeSpan.FromSeconds(1))
                .SelectMany(_ => ConsecutiveSelifImmediate(Selifs.Koya3.avatar))
                .Subscribe(() => {
                    titleplate.SetBackButtonEnable2(true);
                    baseuiManager.avatarEquipmentBlock.OnHidden = CamebackToCampFromAvatarMenu;
                })
                .AddTo(disposablesOnDestroy);
        }

        private void CamebackToCampFromAvatarMenu()
        {
            baseuiManager.avatarEquipmentBlock.OnHidden = null;
            var disposables = new CompositeDisposable();
            baseuiManager.EnablePinterestButton(false);
            yajirushi2d.Hide();
            ConsecutiveSelifImmediate(Selifs.Koya3.comebackfromavatar).Subscribe(() => {
                // Content is locked until the information block opens, so the info button is the
                // only target.
                inputManager.SelectableContent(false);
                missionheadline.ChangeWords("プロローグ ギフトボックスからプレゼントを受け取ろう！")
                    .Show();
                var infoButton = baseuiManager.infoButton;
                baseuiManager.EnableInfoButton(true);
                yajirushi2d.ShowAt(infoButton.gameObject, 90);
                // Take(1) means only the first click hides the arrow; opening the block itself is
                // caught through OnShown.
                infoButton.gameObject.GetComponent<UIButton>().AsClickObservable().Take(1)
                    .Subscribe(_ => {
                        yajirushi2d.Hide();
                    })
                    .AddTo(disposablesOnDestroy);
                baseuiManager.informationBlock.OnShown = () => {
                    inputManager.SelectableContent(true);
                    baseuiManager.informationBlock.OnShown = null;
                    Oshirase();
                };
            }).AddTo(disposables);
        }

        private void Oshirase()
        {
            titleplate.SetBackButtonEnable2(false);
            var informationBlock = UnityEngine.Object.FindObjectOfType<InformationBlock>();
            var informationButtons = this.baseuiManager.informationBlock.transform.Find("Frame/Buttons");
            // Information and Friend are disabled, which leaves Gift as the only button to press.
            Extention.Enable(informationButtons.Find("Information").transform, false);
            Extention.Enable(informationButtons.Find("Friend").transform, false);
            Transform giftWindow = informationButtons.Find("Gift");
            yajirushi2d.ShowAt(giftWindow.gameObject);
            UIButton giftButton = giftWindow.GetComponent<UIButton>();
            giftButton.AsClickObservable()
                .Take(1)
                .Subscribe(_ => {
                    GiftIsClicked();
                })
                .AddTo(disposablesOnDestroy);
        }

        private void GiftIsClicked()
        {
            yajirushi2d.Hide();
            titleplate.SetBackButtonEnable2(true);

            // The gift window is now open, so closing the information block continues with the
            // book sequence.
            baseuiManager.informationBlock.OnHidden = CamebackToCampFromPresentBox;
        }

        private void CamebackToCampFromPresentBox()
        {
            missionheadline.Hide();
            baseuiManager.informationBlock.OnHidden = null;
            // Both objects are created inactive, and the animation and SetActive calls below
            // reveal them.
            GameObject book = thisInstantiate("Prefabs/Tutorial/Dreamnote/Dreamnote");
            GameObject flash02 = thisInstantiate("Prefabs/Tutorial/Dreamnote/flash02");

            TutorialYumenoteButton button = TutorialYumenoteButton.Instance;
            ConsecutiveSelifImmediate(Selifs.Koya3.yumebook)
                .Subscribe(tuple => {
                    // The dialogue emits a tuple for each step. When Item1 is 3 the book opens;
                    // when it is 10 the book closes, the flash activates and, after 0.5 seconds,
                    // the button moves. Each branch then releases the navi's halt state so the
                    // dialogue can continue.
                    if (tuple.Item1 == 3) {
                        book.GetComponent<NGUITweenAnimation>().Show().Subscribe(_ => {
                            varNaviCharaL.ReleaseHaltState();
                        }).AddTo(this.disposablesOnDestroy);
                    }
                    else if (tuple.Item1 == 10) {
                        book.GetComponent<NGUITweenAnimation>().Hide()
                        .Do(_ => { flash02.SetActive(true); })
                        .Delay(TimeSpan.FromSeconds(0.5))
                        .SelectMany(_ => button.Moving())
                        .Subscribe(_ => {
                            varNaviCharaL.ReleaseHaltState();
                        });
                    }
                },
                () => {
                    // The step finishes only when the dialogue stream completes.
                    EndOfSequence();
                })
                .AddTo(this.disposablesOnDestroy);
        }

        override protected void OnDestroy()
        {
            base.OnDestroy();
        }

        private void msgChangeAvatar(object param)
        {
            // The "as" cast yields null when param is not a Hashtable, and that null would then go
            // into the clear request.
            Hashtable _params = param as Hashtable;
            avatarchangehash = _params;
            Debug.Log(avatarchangehash);
        }

        protected override void PrepareForSomethingBeforeStart()
        {
            Island.UI.InventoryNotification invenotification;
            invenotification = Util.NGUIFindDeep("InventoryNotification", true)
                .GetComponent<Island.UI.InventoryNotification>();
            // Cancels any pending inventory notification before the step begins.
            invenotification.CancelNotification();
        }

        protected override void StartCampSequence()
        {
            Koya = GetCustomizedKoya();
            // Calling this starts the background pick at once, so the result is usually ready long
            // before AvaterGet subscribes.
            avatarstream = SelectRandomAvatars();
            varNaviCharaL.SetBgClear();
            var fanmenu = UnityEngine.Object.FindObjectOfType<Island.UI.Quest.FanMenu>();
            // Every fan menu icon is disabled here; AfterAvatarGet re-enables only index 2.
            fanmenu.WhenShownbugfix
.        Subscribe(iconlist => {
                foreach (var item in iconlist) {
                    item.IsEnabled = false;
                    item.transform.Enable(false);
                    item.transform.EnableLabelToo(false);
                }
            }).AddTo(disposablesOnDestroy);
            CameraWork();
            bugfix();
        }
        private void bugfix()
        {
        }
        protected override void EndOfSequence(IObservable<Unit> stream = null)
        {
            // The clear request sends the stored avatar-change hashtable and the chosen ids. Its
            // result is mapped to Unit and handed to the base class to finish the step.
            IObservable<Unit> tutoiarlclear = API.TutorialCleared8(avatarchangehash, AvatarIds.ToArray()).Select(_ => Unit.Default);
            FoxPlugin.sendLtv(4995);
            GameManager.Instance.AdWords.SendEventTracking("YOUR_ADWORDS_CONVERSION_ID", "YOUR_ADWORDS_CONVERSION_LABEL");
            base.EndOfSequence(tutoiarlclear);
        }

        private IObservable<List<int>> SelectRandomAvatars()
        {
            var disposables = new CompositeDisposable();
            // A ReplaySubject that holds a single value and then completes gives late subscribers
            // the same list.
            var subject = new ReplaySubject<List<int>>();
            Observable.FromAsyncCoroutine<List<int>>((observer)
                => this.coroutineSelectRandomAvatars(observer)).Subscribe(
                    aiids => {
                        subject.OnNext(aiids);
                        subject.OnCompleted();
                    }
                    );
            return subject.AsObservable();
        }

        private IEnumerator coroutineSelectRandomAvatars(IObserver<List<int>> observer)
        {
            // Thread Ninja switches: the filtering runs off the main thread, and each Avatar.Get
            // call returns to Unity first.
            yield return Ninja.JumpBack;
            List<int> avataritemids = new List<int>();
            // Ids are added in this order, so the finished list holds five ids: hat, tops,
            // bottoms, accessory, shoes.
            var types = new AvatarType[] {
                        AvatarType.Hat,
                        AvatarType.Tops,
                        AvatarType.Bottoms,
                        AvatarType.Accessory,
                        AvatarType.Shoes,
                    };
            foreach (var type in types) {
                yield return Ninja.JumpToUnity;
                var avaters = Avatar.Get(type);
                yield return Ninja.JumpBack;
                // An entry is kept when its sex matches the user or is 3, its avatar_id is not a
                // multiple of 10, its item rarity is at most 3, and it is not on the excluded id
                // lists; those lists differ for male and female users.
                var items = avaters.Where(avatar => (avatar.sex == user.user_info.looks.sex || avatar.sex == 3) && avatar.avatar_id % 10 != 0)
                        .Select(avatar => Item.GetByAvatarId(avatar.avatar_id))
                        .Where(item => item.rarity <= 3)
                        .Where(item => item.item_id != 302010003)
                        .Where(item => {
                            if (user.user_info.looks.sex == Island.Model.Gender.Male) {
                                if (item.item_id == 1071765 || item.item_id == 1071779 || item.item_id == 1071838) {
                                    return false;
                                }
                            }
                            else if (user.user_info.looks.sex == Island.Model.Gender.Female) {
                                if (item.item_id == 1071844 || item.item_id == 1071838) {
                                    return false;
                                }

                            }
                            return true;
                        })
                        .ToArray();


                var rand = new System.Random();
                // Each type must leave at least one item after filtering. With an empty array,
                // Next(0) returns 0 and items[0] throws.
                var num = rand.Next(items.Length);
                avataritemids.Add(items[num].item_id);
                AvatarIds = avataritemids;

            }

            // The result is emitted back on the Unity thread.
            yield return Ninja.JumpToUnity;
            observer.OnNext(avataritemids);
            observer.OnCompleted();
        }

        GameObject thisInstantiate(string path)
        {
            var obj = Island.Util.Instantiate(path);
            obj.SetActive(false);
            // The new object is parented under TutorialObjs and its local transform is reset, so
            // it sits at that parent's origin.
            obj.transform.parent = Util.NGUIFindDeep("TutorialObjs", true).transform;
            obj.transform.ResetLocally();

            return obj;
        }
    }
}
