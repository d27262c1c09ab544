/*
 * Tutorial grid content for the home, farm and ranch. It extends GridContent with callbacks that
 * fire on selection, unselection, item sorting, eating, upgrade start and end, and build or
 * upgrade completion. Selecting the base in its Default state opens a fan menu with four entries:
 * item sorting, eating, avatar and status. The eat entry compares current stamina and tension with
 * their maxima before using an item. It warns when the item would do nothing, asks first when it
 * would only partly apply, and otherwise uses it at once. Each successful use fires
 * OnYashinomiSelected. Awake is guarded so setup runs once.
 */
using System;
using UnityEngine;
using Island.UI;
using Island.UI.Base;
using Island.UI.Quest;
using Island.Base;
using Island.Master;
using Island.Model;
using static Island.Model.Content;
using Island.Model.Quest;
using System.Linq;
using UniRx;
using DG.Tweening;

namespace Island.Tutorial
{
    /// <summary>
    /// 小屋や農地や牧場の制御を司る
    /// </summary>
    public class TutorialGridContentHome : GridContent
    {
        public System.Action OnSelected;
        public System.Action OnUnSelected;
        public System.Action OnItemSeiriSelected;
        public System.Action OnYashinomiSelected;
        public System.Action OnUpgradeSelected;
        public System.Action OnUpgradeEnd;
        public System.Action OnTapUponComplete;

        protected InventoryBlock inventory;
        protected StatusDetailBlock status;
        protected AvatarEquipmentBlock avatarEquipmentBlock;
        /// <summary>
        /// Set by the first Awake, so later calls, including nanchatteAwake, return early.
        /// </summary>
        private bool AwakeFlag;

        public void nanchatteAwake()
        {
            Awake();
        }

        protected override void Awake()
        {
            if (AwakeFlag)
            {
                return;
            }
            AwakeFlag = true;

            base.Awake();
            //ここ以下三つでnullが何故かあるのでif文
            if (IsBase)
            {
                inventory = UnityEngine.GameObject.Find("UI Root/Camera").transform.FindChild("InventoryBlock").GetComponent<InventoryBlock>();
                status = UnityEngine.GameObject.Find("UI Root/Camera").transform.FindChild("StatusDetailBlock").GetComponent<StatusDetailBlock>();
                avatarEquipmentBlock = UnityEngine.GameObject.Find("UI Root/Camera").transform.FindChild("AvatarEquipmentBlock").GetComponent<AvatarEquipmentBlock>();
            }
        }

        public override void Select()
        {
            // The menu opens only for the base in its Default state, while base.Select runs in
            // every case.
            if (IsBase && Model.State == FacilityState.Default)
            {
                var menu_seiri = new FanMenuAdapter(new FanMenuEntity.SingleContent(1, "アイテム整理"), (entity) =>
                {
                    inventory.PushTo(true);
                    FanMenu.Instance.Hide();
                    Extention.Call(OnItemSeiriSelected);
                    return Observable.Return(0f);
                });

                // Offers only warehouse items with positive stamina or positive tension.
                var menu_tabenyu = new FanMenuAdapter("食べる", GlobalObject.Instance.UserWarehouse.GetReadOnlySubset((item) => (0 < item.stamina || 0 < item.tension)), (entity) =>
                {
                    var item = Master.Item.Get(entity.Item.item_id);
                    var stamina = User.Instance.Stamina.Value;
                    var tension = User.Instance.Tension.Value;
                    // For an item that restores both stats there are three cases. Both stats full
                    // only shows a warning. One full asks before using the item. Neither full uses
                    // it immediately.
                    if (0 < item.stamina && 0 < item.tension) // スタミナとテンションを回復するアイテム
                    {
                        if (stamina == Constants.StaminaMax && tension == Constants.TensionMax) // 両方とも満タン
                        {
                            MessageNotice.Instance.Show("もうスタミナとテンションは満タンだ！");
                            return Observable.Return(0f);
                        }
                        else if (stamina == Constants.StaminaMax || tension == Constants.TensionMax) // どちらか満タン
                        {
                            // For example, stamina at StaminaMax with tension below its max picks
                            // the tension-only message.
                            var message = (stamina == Constants.StaminaMax) ? "スタミナはもう満タンだけど\nテンションだけ回復する？" : "テンションはもう満タンだけど\nスタミナだけ回復する？";
                            // A plain Subject stays silent while the popup is open. Confirming
                            // sends 0.5, then the subject completes or errors with the UseItem
                            // result. Cancelling is hidden, so the popup cannot be closed without
                            // using the item.
                            var subject = new Subject<float>();
                            TextPopup.Create().SetTitle("アイテム使用").SetText(message).SetPositive("使う", () =>
                            {
                                subject.OnNext(0.5f);
                                GlobalObject.Instance.UserWarehouse.UseItem(new ItemPair(entity.Item.item_id), false).Subscribe((r) =>
                                {
                                #region tutorial用

                                        Extention.Call(OnYashinomiSelected);
                                    
                                #endregion
                                    subject.OnCompleted();
                                }, (e) =>
                                                               {
                                    subject.OnError(e);
                                });
                                // The popup is popped as soon as the request starts, not when it
                                // finishes.
                                Island.UI.Fragments.Pop(1, false);
                            }).HideClose().PushTo(true);
                            return subject.AsObservable();
                        }
                        else
                        {
                            // BehaviorSubject hands 0.5 to the subscriber immediately, then
                            // completes on a successful UseItem or passes on its error.
                            var subject = new BehaviorSubject<float>(0.5f);
                            GlobalObject.Instance.UserWarehouse.UseItem(new ItemPair(entity.Item.item_id), false).Subscribe((r) =>
                            {
                            #region tutorial用

                                    Extention.Call(OnYashinomiSelected);
                                
                            #endregion
                                subject.OnCompleted();
                            }, (e) =>
                                                           {
                                subject.OnError(e);
                            });
                            return subject.AsObservable();
                        }
                    }
                    else if (0 < item.stamina || 0 < item.tension) // どちらか一方を回復するアイテム
                    {
                        // A single-stat item is refused only when its own stat is full; for
                        // example, a stamina item still applies while tension is full.
                        if (0 < item.stamina && stamina == Constants.StaminaMax) // 対象がスタミナかつスタミナ満タン
                        {
                            MessageNotice.Instance.Show("スタミナが満タンだ！");
                            return Observable.Return(0f);
                        }
                        else if (0 < item.tension && tension == Constants.TensionMax) // 対象がテンションかつテンション満タン
                        {
                            MessageNotice.Instance.Show("テンションが満タンだ！");
                            return Observable.Return(0f);
                        }
                        else
                        {
                            var subject = new BehaviorSubject<float>(0.5f);
                            GlobalObject.Instance.UserWarehouse.UseItem(new ItemPair(entity.Item.item_id), false).Subscribe((r) =>
                            {
                                #region tutorial用

                                Extention.Call(OnYashinomiSelected);
                                    
                                #endregion
                                subject.OnCompleted();
                            }, (e) =>
                            {
                                subject.OnError(e);
                            });
                            return subject.AsObservable();
                        }
                    }
                    // Reached only for an item with neither stat positive, which the warehouse
                    // filter above already excludes.
                    return Observable.Return(0f);
                });

                var menu_avatar = new FanMenuAdapter(new FanMenuEntity.SingleContent(1, "アバター"), (entity) =>
                {
                    avatarEquipmentBlock.PushTo(true);
                    FanMenu.Instance.Hide();

                    return Observable.Return(0f);
                });

                var menu_status = new FanMenuAdapter(new FanMenuEntity.SingleContent(2, "ステータス"), (entity) =>
                {
                    status.PushTo(true);
                    FanMenu.Instance.Hide();
                    return Observable.Return(0f);
                });

              	var menu = new FanMenuAdapter(menu_seiri, menu_tabenyu, menu_avatar, menu_status);
                FanMenu.Instance.Show(menu, false);
                Debug.Log("OnSelected0");
                // OnSelected fires after the fan menu is shown but before base.Select runs.
                Extention.Call(OnSelected);
            }
            base.Select();
        }

        public override void Unselect()
        {
            // OnUnSelected fires before the base unselect, and the fan menu is hidden afterwards.
            Extention.Call(OnUnSelected);
            base.Unselect();
            //基地のみ表示だから
            if (IsBase)
            {
                FanMenu.Instance.Hide();
                
            }
        }

        /// <summary>
        /// unselectのestroy処理調整だけだよ
        /// </summary>
        public void nanchatteUnselect()
        {
            // Behaves like Unselect but skips OnUnSelected, so handlers hooked there do not run.
            base.Unselect();
            if (IsBase)
            {
                FanMenu.Instance.Hide();
            }
        }


        public override void SetModel(Island.Model.Content model)
        {
            // Only assigns the field; the base SetModel is not called.
            this.model = model;
        }

        /// <summary>
        /// 引っ越し
        /// </summary>
        /// <returns></returns>
        public override GridContentMovingMenu PrepareForMoving()
        {
            return base.PrepareForMoving();
        }

        public override bool UpgradeStart()
        {

            Debug.Log("upgrade selected");
            bool ret = base.UpgradeStart();

            // OnUpgradeSelected fires only when the base accepted the upgrade.
            if (ret)
            {
                Extention.Call(OnUpgradeSelected);
            }

            return ret;
        }

        protected override void UpgradeEnd()
        {
            Debug.Log("upgrade done");
            base.UpgradeEnd();
            // OnUpgradeEnd fires after the base has finished its end-of-upgrade work.
            Extention.Call(OnUpgradeEnd);
        }

        protected override void BuildCompletion()
        {
            Debug.Log("BuildCompletion");
            base.BuildCompletion();
            Debug.Log(OnTapUponComplete);
            // Build completion and upgrade completion both fire the same OnTapUponComplete
            // callback, each after the base handling.
            Extention.Call(OnTapUponComplete);
        }

        protected override void UpgradeCompletion()
        {
            Debug.Log("UpgradeCompletion");
            base.UpgradeCompletion();
            Extention.Call(OnTapUponComplete);
        }
    }
}
