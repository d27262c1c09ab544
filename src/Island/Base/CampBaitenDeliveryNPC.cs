/*
 * Camp NPC for kiosk deliveries. Create spawns the character prefab and attaches this component to
 * the model. CheckRareNPC asks the server for a rare kiosk NPC, then registers and spawns it if
 * the server returns one. The model's Step moves it through Come, Stay and Return. Come walks it
 * from ComeFrom to a random cell near a home and sets Stay. Stay schedules Return for return_date,
 * and Return removes the model from the global list. Selecting the NPC while it stays opens a
 * popup that is kept for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Island.Model;
using Island.Task;
using UnityEngine;
using UniRx;
using Island.UI.Base;

namespace Island.Base {
    public class CampBaitenDeliveryNPC : CampNPC<BaitenDeliveryNpc> {

        protected BaitenDeliveryNpcPopup popup;

        public static void Create(BaitenDeliveryNpc model) {
            // A null model spawns nothing.
            if (model == null) {
                return;
            }

            var prefab = Pool.Load<GameObject>("Prefabs/Base/Character");// 読み込み
            var obj = Instantiate(prefab) as GameObject;
            CampBaitenDeliveryNPC campBaitenDeliveryNpc = obj.AddComponent<CampBaitenDeliveryNPC>();
            Debug.Log("visit=" + model.visit_date);
            campBaitenDeliveryNpc.Setup(model);
        }

        /// <summary>
        /// With doCreate false the request is still sent, but its response is ignored.
        /// </summary>
        public static void CheckRareNPC(bool doCreate) {
            API.CheckRareNpc().Subscribe(respose => {
                if (doCreate) {
                    JsonData json = respose.GetJson();

                    JsonData rareKinoskJson = json["rare_kiosk"];
                    List<BaitenDeliveryNpc> kinoskRare = JsonMapper.ToObject<List<BaitenDeliveryNpc>>(rareKinoskJson.ToJson());
                    // Yields null for an empty list and throws if the list has more than one
                    // entry.
                    BaitenDeliveryNpc rareKinousk = kinoskRare.SingleOrDefault();
                    if (rareKinousk != null) {
                        // NPCデータを登録
                        GlobalObject.Instance.UserBaitenDeliveryNpcs.Add(rareKinousk);

                        // NPCモデルを作る
                        Create(rareKinousk);
                    }
                }
            });
        }

        protected override void Come() {
            // 「レアNPCが来た」効果音を鳴らす
            if (this.model.rare_flag == 0) {
                SoundManager.Instance.PlaySE("Sounds/Base/SE/12");
            } else {
                SoundManager.Instance.PlaySE("Sounds/Base/SE/91");
            }
            new ActionTask(() => {
                    // 「どこから来たのか」のCellを取っておく
                    Cell comeFrom = grid.GetCellByPosition(ComeFrom);

                    // 表示
                    Show();// 誰もいないところにアバターを出す

                    // 始点に配置
                    PlaceAtImmediate(grid.GetCellByPosition(ComeFrom));

                    // The target defaults to the arrival cell. It changes only when at least one
                    // Home facility exists, and this guard also keeps Aggregate below from running
                    // on an empty sequence.
                    List<GridContent> contents = grid.Contents.Values.ToList();
                    Cell to = comeFrom;
                    if (0 < contents.Where(c => c.Model.Type == Content.FacilityType.Home).Count()) {
                        IEnumerable<Cell> shufleCells =
                                contents
                                        .Where(c => c.Model.Type == Content.FacilityType.Home)
                                        .Select<GridContent, IEnumerable<Cell>>(c => c.GetDelegateCells(3))
                                        .Aggregate(
                                                (a, b) => {
                                                    // Cells from all homes are merged into one sequence.
                                                    // Distinct drops cells shared by neighbouring homes,
                                                    // and Shuffle randomises which cell is taken first.
                                                    return a.Concat(b);
                                                }
                                        )
                                        .Distinct()
                                        .Shuffle();

                        // Falls back to the arrival cell when the homes yield no cells.
                        to = shufleCells.Count() != 0 ? shufleCells.FirstOrDefault() : comeFrom;
                    }
                    // Finally sets Stay whether the walk completes or errors, for example when
                    // MoveAlongPath throws because the goal is outside the grid.
                    return WalkAlongPath(to.GetPosition())
                        .Finally(() => {
                            model.Step.Value = Island.Model.DeliveryNpcBase.Steps.Stay;
                        });
                })
                .SetTag( "Come")
                .AddTo(taskManager);
        }

        protected override void Stay() {
            base.Stay();

            // 一定時間立ったら帰る

            Observable.Timer(DateTime.Parse(model.return_date) - Timer.NowDateTime())
                    .Subscribe(t => {
                        model.Step.Value = Island.Model.DeliveryNpcBase.Steps.Return;
                    });
        }

        protected override void Return() {
            base.Return();
            // The model is removed from the global list after the base return handling.
            GlobalObject.Instance.UserBaitenDeliveryNpcs.Remove(model);
        }

        public override void Select() {
            base.Select();

            if (model.Step.Value == Island.Model.DeliveryNpcBase.Steps.Stay) {
                // The popup is built once and pushed again on later selections. It opens only
                // while the step is Stay.
                if (popup == null) {
                    popup = BaitenDeliveryNpcPopup.Create().Init(model, this);
                }
                popup.PushTo();
            }
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            // The popup is a separate object, so it is destroyed together with this NPC.
            if (popup != null) Destroy(popup.gameObject);
        }
    }
}
