/*
 * Drives a delivery-requesting NPC on the camp grid, building on the step handling in CampNPC.
 * Create loads the shared character prefab, attaches this component and calls Setup, after which
 * changes to model.Step are routed into the overrides here. On arrival it plays a sound chosen by
 * rare_flag and queues a task that fetches the NPC's data from the server and merges it into the
 * model. The task then places the NPC at the arrival point, walks it toward a random cell near a
 * Home, and sets the step to Stay. Selecting it while it stays opens one lazily created popup,
 * which is destroyed with the NPC.
 */
using System.Collections.Generic;

using UnityEngine;

using UniRx;
using System.Linq;

using Island.Model;
using Island.Task;

namespace Island.Base
{
    /**
     * 納品依頼主キャラクター
     */
    public class CampDeliveryNPC : CampNPC<DeliveryNpc>
    {
        /// <summary>
        /// Created on the first Select during Stay and reused afterwards; OnDestroy destroys its
        /// GameObject.
        /// </summary>
        protected UI.Base.DeliveryNpcPopup popup;
        
        public CampDeliveryNPC()
        {
        }
        
        public static void Create(Island.Model.DeliveryNpc model)
        {   
            GameObject playerPreview = Pool.Load<GameObject>("Prefabs/Base/Character");
            var myGameObject = Object.Instantiate(playerPreview) as GameObject;
            
            //CampDeliveryNPCのプロパティを作る
            var deliveryNpc = myGameObject.AddComponent<CampDeliveryNPC>();
            
            // Setup registers the step subscription; without it none of the overrides below are
            // ever called.
            deliveryNpc.Setup(model);
        }
        
        protected override void Come()
        {
            if (model.rare_flag == 0)
                SoundManager.Instance.PlaySE("Sounds/Base/SE/12");
            else
                SoundManager.Instance.PlaySE("Sounds/Base/SE/91");
            
            var task = new ActionTask(() => {
                // The returned observable is the task body: request, import and walk run in
                // sequence, and Finally sets the step to Stay whenever the walk sequence
                // terminates.
                return API.CheckRareNpc(model.delivery_no).SelectMany(request => {
                    // レアNPCの時データ取得
                    var current = grid.GetCellByPosition(ComeFrom);
                    var json = request.GetJson();
                    var npcModel = LitJson.JsonMapper.ToObject<DeliveryNpc>(json["delivery"].ToJson());
                    // The fetched delivery object is imported into the model already held by this
                    // component rather than replacing the reference.
                    model.Import(npcModel);
                    
                    Show();
                    PlaceAtImmediate(grid.GetCellByPosition(ComeFrom));
                    Cell dest = current;
                    // With no Home at all, the NPC stays on the arrival cell.
                    if (grid.Contents.Values.Any(content => content.Model.Type == Island.Model.Content.FacilityType.Home))
                    {
                        // Gathers cells within range 3 of every Home, removes duplicates and
                        // shuffles, so each visit picks a random spot.
                        var ca = grid.Contents.Values
                            .Where(content => content.Model.Type == Island.Model.Content.FacilityType.Home)
                            .Select<GridContent, IEnumerable<Cell>>(content => content.GetDelegateCells(3))
                            .Aggregate((a, b) => a.Concat(b)).Distinct().Shuffle();
                        // Example: two Homes whose range-3 cells overlap yield one list without
                        // repeats, and the first shuffled cell is the target; an empty list falls
                        // back to the arrival cell.
                        dest = ca.Count() != 0 ? ca.FirstOrDefault() : current;
                    }
                    return WalkAlongPath(dest.GetPosition()).Finally(() => {
                        model.Step.Value = DeliveryNpc.Steps.Stay;
                    });
                });
            });
            // Setup clears all tasks on every step change, so this task lives only while the step
            // stays Come.
            task.SetTag("Come").AddTo(taskManager);
        }

        protected override void Stay()
        {
            base.Stay();
            Island.Tutorial.Kinou.Explain(Tutorial.Setsumei.npcnouhin, true);
        }

        protected override void Return()
        {
            base.Return();
            // Drops this delivery from the global list as soon as the NPC starts leaving; the
            // walk-away task queued by base.Return still runs.
            GlobalObject.Instance.UserDeliveryNpcs.Remove(model);
        }
        
        public override void Select()
        {
            base.Select();
            
            // In other steps only the base class handling applies.
            if (model.Step.Value == DeliveryNpc.Steps.Stay)
            {
                if (popup == null)
                {
                    popup = UI.Base.DeliveryNpcPopup.Create().SetNPC(this);
                }
                popup.PushTo();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (popup != null)
            {
                Destroy(popup.gameObject);
            }
        }
    }
}
