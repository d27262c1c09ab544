/*
 * Shows the confirmation block for one facility before it is placed. It displays the facility's
 * name, description, needed items, coin, cost and build time, along with the user's current cost
 * and placement count. Below that it lists stored instances of the same facility that can be put
 * back. The caller sets the facility with Init, and PrepareFromBeforeShow then renders the detail
 * and the list. Pressing the new-build plate runs Build and pressing a stored plate runs Restore;
 * each checks limits and either shows a notice or emits a tuple through OnSelect, whose flag is
 * false for a new build and true for a restore, then calls Fragments.PopAll.
 */
using System;
using System.Collections.Generic;
using Island.Base;
using Island.Master;
using Island.Model;
using System.Linq;
using UniRx;
using UnityEngine;


/// <summary>
/// 施設を建てる前に使用した時の施設設定モーダルUI
/// </summary>
namespace Island.UI.Base
{
    public class FacilityBuildDetailBlock : AbstractBlock
    {        
        protected UILabel title;
        protected ResourceIcon facilityIcon;
        protected UILabel description;
        protected UIGrid itemGrid;
        /// <summary>
        /// A fixed pool of five icons created in Awake; needed items beyond the fifth are not
        /// shown.
        /// </summary>
        protected List<ResourceIcon> items;
        protected GameObject noItems;
        
        protected UILabel coin;
        protected UILabel cost;
        protected UILabel time;
        
        protected UILabel currentCost;
        protected UILabel currentPlacementCount;
        
        protected UIScrollView scrollView;
        protected UIGrid grid;
        protected Transform gridTransform;
        protected GameObject newPlate;
        protected UIButton newButton;

        /// <summary>
        /// Set by Init and read by every render step, Build and Restore, so it must be set before
        /// the block is shown.
        /// </summary>
        protected Facility selected;

        /// <summary>
        /// Emits (false, new Content) from Build or (true, stored Content) from Restore.
        /// </summary>
        protected Subject<Tuple<bool, Content>> onSelect = new Subject<Tuple<bool, Content>>();
        public IObservable<Tuple<bool, Content>> OnSelect{get{ return onSelect.AsObservable();}}

        /// <summary>
        /// Pool of stored-facility plates; it only grows, and surplus plates are hidden rather than
        /// destroyed.
        /// </summary>
        protected List<FacilityBuildDetailRestorePlate> plates = new List<FacilityBuildDetailRestorePlate>();
                
        /// <summary>
        /// Holds the plate subscriptions of the latest render, so a re-render drops them instead of
        /// stacking a second Restore handler on each plate.
        /// </summary>
        protected CompositeDisposable onRenderDisposables = new CompositeDisposable();
        
        public override string Title
        {
            get{ return "この施設にする?";}
        }

        protected override void Awake()
        {
            base.Awake();
            
            title = myTransform.Find("Frame/Container/Title/Label").GetComponent<UILabel>();
            facilityIcon = ResourceIcon.Create(myTransform.Find("Frame/Container/Paper/ResourceIconContainer"));            
            description = myTransform.Find("Frame/Container/Paper/Description").GetComponent<UILabel>();
            
            itemGrid = myTransform.Find("Frame/Container/Items").GetComponent<UIGrid>();            
            // The five item icons are created up front and shown or hidden per facility by
            // RenderDetail.
            items = Enumerable.Range(0, 5).Select(i =>
            {
                var item = ResourceIcon.Create(itemGrid.transform);
                item.SetWidth(92);

                return item;
            }).ToList();
            
            noItems = myTransform.Find("Frame/Container/NoItems").gameObject;        
            
            coin = myTransform.Find("Frame/Container/Coin/Value").GetComponent<UILabel>();
            cost = myTransform.Find("Frame/Container/Cost/Value").GetComponent<UILabel>();
            time = myTransform.Find("Frame/Container/Time/Value").GetComponent<UILabel>();

            currentCost = myTransform.Find("Frame/Info/CostValue").GetComponent<UILabel>();
            currentPlacementCount = myTransform.Find("Frame/Info/PlaceCountValue").GetComponent<UILabel>();
            
            scrollView = myTransform.Find("Frame/List/ScrollView").GetComponent<UIScrollView>();
            grid = myTransform.Find("Frame/List/ScrollView/Grid").GetComponent<UIGrid>();
            gridTransform = grid.transform;
            newPlate = myTransform.Find("Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate").gameObject;
            newButton = myTransform.Find("Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate/Container/Button").GetComponent<UIButton>();
            // The new-build button calls Build directly; the delegate is removed again in
            // OnDestroy.
            EventDelegate.Add(newButton.onClick, Build);
            
        }
        
        public void Init(Facility facility)
        {
            selected = facility;
        }
        
        protected override IObservable<Unit> PrepareFromBeforeShow()
        {
            // Renders from the selected field before the base preparation runs, so Init must have
            // been called first.
            Render(selected);
            
            return base.PrepareFromBeforeShow();
        }
                
        protected void Render(Facility facility)
        {
            // In UniRx a disposed CompositeDisposable disposes anything added later at once, so a
            // fresh one is created after clearing the old subscriptions. It is tied to the block's
            // disposables so it is also cleared on teardown.
            onRenderDisposables.Dispose();
            onRenderDisposables = new CompositeDisposable();
            onRenderDisposables.AddTo(disposables);
            
            // Both render steps read the selected field, not the argument.
            RenderDetail();
            RenderList();
        }

        protected void RenderDetail()
        {
            title.text = selected.name;
        
            description.text = selected.description;

            facilityIcon.HideName();
            // The second argument is true when the warehouse cannot supply all of the facility's
            // item_pairs.
            facilityIcon.Render(selected, !GlobalObject.Instance.UserWarehouse.CanConsumeItem(selected.item_pairs), true);
        
            // 必要アイテム
            for (int i = 0; i < items.Count; i++)
            {            
                var item = items[i];
                // Example: with two item pairs, icons 0 and 1 show the owned amount against the
                // needed amount, and icons 2 to 4 are hidden.
                if (i < selected.item_pairs.Count)
                {
                    item.Show();

                    ItemPair pair = selected.item_pairs[i];
                    var amount = GlobalObject.Instance.UserWarehouse.GetItemAmount(pair.item_id);
                    
                    item.Render(new ItemPair(pair.item_id, amount), pair.amount, ResourceIcon.AmountType.ShowNeed);
                }
                else
                {
                    item.Hide();
                }
            }
            
            // The no-items object is shown when the facility needs no items.
            noItems.SetActive(selected.item_pairs.Count == 0);
        
            coin.text = selected.need_coin.ToString();
            cost.text = selected.cost.ToString();
            time.text = Util.SecondsToFormattedString(selected.need_time);
        
            currentCost.text = String.Format("{0}/{1}", GlobalObject.Instance.UserMapModel.Cost, GlobalObject.Instance.UserMapModel.MaxCost);
            // Counts the map contents with the same obj_id against the maximum placement count for
            // that obj_id at the user's current level, e.g. "2/3".
            currentPlacementCount.text = String.Format("{0}/{1}", GlobalObject.Instance.UserMapModel.Where(c => c.obj_id == selected.obj_id).Count(), UserLv.Get(Singleton<User>.Instance.user_info.lv).GetMaxPlacementCount(selected.obj_id));
            // The grid is repositioned because icons were shown or hidden.
            itemGrid.repositionNow = true;      
        }

        protected void RenderList()
        {
            // The new-build plate appears only when buildable equals 1.
            newPlate.SetActive(selected.buildable == 1);
            // Stored contents with the same obj_id, ordered by obj_lv and then by animal_cnt.
            var restores = GlobalObject.Instance.UserStoreMapModel
                                       .Where(c => c.obj_id == selected.obj_id)
                                       .OrderBy(c => c.obj_lv)
                                       .ThenBy(c => c.animal_cnt);
            
            var length = restores.Count();
            // Example: with 2 plates and 5 stored contents, 3 plates are instantiated under the
            // grid; a later render with 1 stored content shows the first plate and hides the other
            // 4.
            if (plates.Count < length)
            {
                for (int i = 0, size = length - plates.Count; i < size; i++)
                {
                    var p = Util.Instantiate("Prefabs/NewUI/Base/FacilityBuildDetailRestorePlate");
                    p.transform.parent = gridTransform;
                    p.transform.localScale = Vector3.one;
                    var plate = p.GetComponent<FacilityBuildDetailRestorePlate>();

                    plates.Add(plate);
                }
            }

            for (int i = 0; i < plates.Count; i++)
            {
                var plate = plates[i];
                if (i < length)
                {
                    var target = restores.ElementAt(i);
                    plate.Show();
                    plate.Render(target);
                    
                    // These subscriptions go to onRenderDisposables so the next Render removes
                    // them.
                    plate.OnSelect.Subscribe(Restore).AddTo(onRenderDisposables);
                }
                else
                {
                    plate.Hide();
                }
            }

            
            grid.repositionNow = true;
            // The scroll position resets because the list length may have changed.
            scrollView.ResetPositionOnNextUpdate();
        }

        protected void Build()
        {
            var newContent = new Content(selected.obj_id);
            Reason.CanNotBuildContent reason;
            // Only a ShortUserLv failure stops here; any other CanBuild reason falls through to
            // the CanAddTo check on the user's map.
            if (!newContent.CanBuild(out reason))
            {
                if (reason == Reason.CanNotBuildContent.ShortUserLv)
                {
                    MessageNotice.Instance.Show(Reason.ToDisplayString(reason));
                    return;
                }
            }
            Reason.CanNotAddContent reason2;
            if (!newContent.CanAddTo(GlobalObject.Instance.UserMapModel, out reason2))
            {
                MessageNotice.Instance.Show(Reason.ToDisplayString(reason2));
                return;
            }
            // The false flag marks a new build.
            onSelect.OnNext(new Tuple<bool, Content>(false, newContent));
            Fragments.PopAll();
        }
        
        protected void Restore(Content model)
        {
            // Both checks use the selected facility's cost and obj_id; the plate's Content is only
            // passed on.
            if (!GlobalObject.Instance.UserMapModel.IsEnoughCost(selected.cost))
            {
                MessageNotice.Instance.Show("コストオーバーです");
                return;
            }

            if (!GlobalObject.Instance.UserMapModel.IsEnoughMaxPlacementCount(selected.obj_id))
            {
                MessageNotice.Instance.Show("この施設はこれ以上建てられません");
                return;   
            }
            
            // The true flag marks a restore of the stored Content.
            onSelect.OnNext(new Tuple<bool, Content>(true, model));
            Fragments.PopAll();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            EventDelegate.Remove(newButton.onClick, Build);
        }
    }
}
