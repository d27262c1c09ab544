/*
 * Runs a farm plot on the base grid: seedlings or fertilizer are dragged from a fan menu onto a
 * plot, planting starts a combine (recipe), and the crop model is swapped through growth stages
 * until a harvest particle shows and the crop can be collected. The static Farms map links each
 * plot's GameObject to its component, so a raycast during a drag can find which plot the icon is
 * over. ShowCombineMenu builds the drag subscriptions and stores them in onHideDisposables.
 * HideCombineMenu disposes them, so the two must be called in pairs. The growth-stage fields are
 * reset when a combine begins and again on collect.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;
using System.Linq;
using Island.UI;
using Island.UI.Base;
using Island.UI.Quest;
using Island.Model.Quest;
using Island.Master;

namespace Island.Base
{
    public class GridContentFarm : AbstractGridContentConvert
    {
        /// <summary>
        /// Growth stages run from level 1 while growing to level 4 when finished, and the level is
        /// used as the suffix of the crop prefab path.
        /// </summary>
        protected const int FarmFirstLv = 1;
        protected const int FarmCompleteLv = 4;

        /// <summary>
        /// Shared by every farm instance, keyed by the farm's GameObject. Entries are added in
        /// Awake and removed in OnDestroy, so a raycast hit's collider object maps straight to its
        /// farm.
        /// </summary>
        protected static Dictionary<GameObject, GridContentFarm> Farms = new Dictionary<GameObject, GridContentFarm>();

        /// <summary>
        /// Stage of the model currently shown; 0 means no growth model has been loaded for the
        /// running combine yet.
        /// </summary>
        protected int farmLv = 0;
        /// <summary>
        /// The crop model currently under modelContainer; Instantiate3DModel replaces it and
        /// Collect destroys it.
        /// </summary>
        protected GameObject crop;
        protected float durationPerLv;

        protected GameObject readyToHarvestParticle;

        protected GameObject doHarvestParticle;

        protected ManureBillboard manureBillboard;

        protected FanMenu fanMenu;

        /// <summary>
        /// Holds every subscription made in ShowCombineMenu. HideCombineMenu disposes it and swaps
        /// in a fresh instance so the next menu opening starts empty.
        /// </summary>
        protected CompositeDisposable onHideDisposables = new CompositeDisposable();

        protected InputManager inputManager;

        protected override void Awake()
        {
            base.Awake();

            if (IsBase)
            {
                // Only base-mode plots look up the shared fan menu in the UI hierarchy.
                fanMenu = GameObject.Find("UI Root/Camera").transform.FindChild("FanMenu").GetComponent<FanMenu>();
            }
            // Dictionary.Add throws on a duplicate key, so each GameObject can register only once.
            Farms.Add(myGameObject, this);
            inputManager = GameObject.FindObjectOfType<InputManager>();
        }

        public override void SetModel (Island.Model.Content model)
        {
            base.SetModel(model);

            // A plot loaded with fertilizer already applied shows its billboard straight away.
            if (Model.manured_value != 0)
            {
                ShowManureBillboard();
            }
        }

        public override void Select()
        {
            // The remaining-time display is shown only in the default state when the first queued
            // recipe has status 1.
            if (     IsBase
                  && this.Model.State == Island.Model.Content.FacilityState.Default
                  && recipes.Count != 0
                  && recipes.First().status == 1
               )
            {
                ShowFarmRemainingTime();
            }
            base.Select();
        }

        protected override bool CanShowCombineMenu()
        {
            // The menu is offered only while no recipe is queued, so a plot grows one crop at a
            // time.
            return recipes.Count == 0;
        }

        protected override void ShowCombineMenu()
        {
            // Recipes of this object type that the user's level unlocks, ordered by required
            // level, then combine_id.
            var sorted = from r in Master.Recipe.Recipes
                         where r.obj_id == Model.obj_id
                         where r.need_user_lv <= Singleton<Island.Model.User>.Instance.user_info.lv
                         orderby r.need_user_lv, r.combine_id
                         select r;

            var dragEnable = true;

            // First input item of each recipe, in recipe order; it both selects the seedlings and
            // sets their menu order.
            List<int> inItems = (from r in sorted
                           select r.in_item_pairs.First().item_id).ToList();

            // Fertilizer items are those with manured_flag 1. Unlike the seedling subset, this
            // call passes false for the second argument.
            var manureSubset = GlobalObject.Instance.UserWarehouse.GetReadOnlySubset(item => item.manured_flag == 1, false);
            var subset =
                GlobalObject.Instance.UserWarehouse.GetReadOnlySubset((master) => inItems.Contains(master.item_id), includeAmountZero: true);

            // Seedlings are ordered by their position in inItems, so the menu follows the recipe
            // order above.
            subset.Sort((a, b) => {
                int aIndex = inItems.IndexOf(a.item_id);
                int bIndex = inItems.IndexOf(b.item_id);
                return aIndex < bIndex ? -1 : 1;
            });

            // --- 苗または肥料のドラッグ&ドロップを可能にする ---
            fanMenu.CanDragStart = (model) => model.Item != null;

            // ドラッグ開始で一時的にタッチを無効にし、ドラッグ終了で有効に戻す
            Observable
                .Merge(
                    fanMenu.OnLongTapDragStart.Select(_ => false),
                    fanMenu.OnLongTapDragEnd.Select(_ => true)
                )
                .Subscribe(EasyTouch.SetEnabled)
                .AddTo(onHideDisposables);

            // ドラッグ開始されたら、アイコンを縮小させる
            fanMenu.OnLongTapDragStart
                .SelectMany(_ => fanMenu.OnLongTapDragMove)
                .Skip(1)
                .Take(1)
                .TakeUntil(fanMenu.OnLongTapDragEnd)
                .Repeat()
                .Subscribe(a => a.Item2.ToSmall())
                .AddTo(onHideDisposables);

            // Moveサイクルでは連続的で、Stop・Endで場所の変更は終わる。
            // MoveからStop・Endまでの間ドラッグ対象が存在する位置を、ドロップ毎にリストアップする。
            var currentDragTargets = fanMenu.OnLongTapDragMove
                .Where(tuple => dragEnable)
                .Where(tuple => tuple.Item2.Model.Type == FanMenuEntity.EntityType.Item);

            // MoveからStop・Endまでの間に農場に被る事象を取得する。
            currentDragTargets
                .SelectMany(tuple =>
                {
                    // タップ位置から ray をとばしレイキャスト
                    var ray = BaseCamera.Instance.Camera.ScreenPointToRay(tuple.Item1);
                    var hits = Physics.RaycastAll(ray, float.MaxValue, (1 << 18));

                    // 農場にヒットしたものを列挙し、その農場とアイコンを返す。
                    return hits
                        .Where(hit => Farms.ContainsKey(hit.collider.gameObject))
                        .Select(hit => new { farm = Farms[hit.collider.gameObject], entity = tuple.Item2 });
                })
                .SkipWhile(anon => anon.farm != this) // 自分の農場と重なるまでは読み飛ばす
                .Subscribe(anon =>
                {
                    // Items in the fertilizer subset are applied as fertilizer; any other dragged
                    // item is treated as a seedling to plant.
                    if (manureSubset.Contains(anon.entity.Model.Item))
                    {
                        // 肥料なら投入する
                        anon.farm.Manure(anon.entity.Model.Item.item_id);
                    }
                    else
                    {
                        // 苗なら植え付ける（確認が終わるまでドラッグを無効にする）
                        dragEnable = false;
                        // The recipe is looked up by the dragged seedling as its output item.
                        var master = Master.Recipe.GetByOutItem(anon.entity.Model.Item.item_id);
                        // Output is scaled by fertilizer: manured_value 0 gives Math.Max(1, 0) =
                        // 1, and manured_value 2 gives 4.
                        anon.farm.CanStartCombine(master, 1)
                            .Finally(() => dragEnable = true)
                            .Where(canStartCombine => canStartCombine)
                            .Subscribe(_ => anon.farm.StartCombine(master, 1, Math.Max(1, anon.farm.Model.manured_value * 2)))
                            .AddTo(onHideDisposables);
                    }
                })
                .AddTo(onHideDisposables);

            // Two tabs, seedlings then fertilizer, each backed by its subset; both per-entity
            // functions return an observable of 0.
            var fanMenuAdapter = new FanMenuAdapter(
                new FanMenuAdapter("苗", (IInventory)subset, (entity) => Observable.Return<float>(0)),
                new FanMenuAdapter("肥料", (IInventory)manureSubset, (entity) => Observable.Return<float>(0))
            );
            fanMenu.Show(fanMenuAdapter, true);
            Tutorial.Setsumei tutorial1 = Tutorial.Setsumei.seisan;
            Island.Tutorial.Kinou.Explain(tutorial1, true);
        }
        
        protected override void HideCombineMenu()
        {
            fanMenu.Hide();
            // Disposing ends the drag subscriptions from ShowCombineMenu, including the one that
            // toggles EasyTouch.
            onHideDisposables.Dispose();
            onHideDisposables = new CompositeDisposable();
        }

        public override bool StartCombine(Master.Recipe master, int useRecipeCount, int outputFactor = 1)
        {
            var result = base.StartCombine(master, useRecipeCount, outputFactor);
            if (result)
            {
                // Sound and billboard hiding happen only when the base class actually started the
                // combine.
                SoundManager.Instance.PlaySE("Sounds/Base/SE/22");
                HideManureBillboard();
            }
            return result;
        }

        protected override void OnCombineBegin(Island.Model.Recipe recipe, bool isResume)
        {
            base.OnCombineBegin(recipe, isResume);

            // Resetting to 0 makes the first processing tick load a model, since nextLv is always
            // at least 1.
            farmLv = 0;
            // Growth is split into three equal stages; need_time 300 gives 100 seconds per level.
            durationPerLv = (float)recipe.Master.need_time / 3.0f;
        }

        protected override void OnCombineProcessing(Island.Model.Recipe recipe)
        {
            base.OnCombineProcessing(recipe);
            // レベル分け
            DateTime now = Timer.NowDateTime();
            float sec = (float)recipe.Master.need_time;
            // With 150 s of 300 gone, nextLv = 1 + floor(150 / 100) = 2.
            float elapsed = sec - (float)(recipe.CompleteDate - now).Value.TotalSeconds;
            int nextLv = FarmFirstLv + Mathf.FloorToInt(elapsed / durationPerLv);
            
            // The model is reloaded only when the stage rises, not on every processing tick; level
            // 4 is reached only once elapsed time equals need_time.
            if (nextLv > farmLv)
            {
                farmLv = nextLv;
                Instantiate3DModel(recipe.Master.in_item_pairs[0].item_id, farmLv);
            }
        }

        protected override void OnCombineFinish(Island.Model.Recipe recipe)
        {
            base.OnCombineFinish(recipe);

            // 完成したら収穫できるよってやつ
            if (readyToHarvestParticle == null)
            {
                // The ready particle is created once as a child of the plot, then reused by
                // toggling it active.
                var container = Util.Instantiate("FX/Fx_Harvest02");
                container.transform.position = myTransform.position;
                container.transform.parent = myTransform;
                container.transform.localScale = Vector3.one;
                readyToHarvestParticle = container;
            }
            else
            {
                readyToHarvestParticle.SetActive(true);
            }

            // The finished model.
            farmLv = FarmCompleteLv;
            Instantiate3DModel(recipe.Master.in_item_pairs[0].item_id, farmLv);
        }

        protected void ShowFarmRemainingTime()
        {
            var recipe = recipes.FirstOrDefault();
            if (recipe != null)
            {
                var endDateTime = recipe.CompleteDate.Value;
                // Start is derived back from completion; a crop completing 300 s from now with
                // need_time 300 is shown as starting now.
                var startDateTime = endDateTime.AddSeconds(-1.0 * recipe.Master.need_time);
                RemainingTime.Instance.Show(this, startDateTime, endDateTime);
            }
        }
        
        protected override bool Collect(Island.Model.Recipe recipe)
        {
            var collected = base.Collect(recipe);
            if (collected)
            {
                // Growth state is cleared so the next planting starts from stage 0 with no crop
                // model.
                durationPerLv = 0;
                farmLv = 0;
                Destroy(crop);
                crop = null;

                // Hides the particle that OnCombineFinish created or reactivated.
                readyToHarvestParticle.SetActive(false);
            }
            return collected;
        }

        public void Harvest()
        {
            // Harvest acts only when the first queued recipe has status 2.
            if (recipes.Count != 0
                && recipes.First().status == 2
                )
            {
                SoundManager.Instance.PlaySE("Sounds/Base/SE/82",
                                             loop: false);
                {
                    if (doHarvestParticle == null)
                    {
                        // The effect is parented to the UI camera and created once. Later harvests
                        // switch it off and on again to replay it.
                        doHarvestParticle = Util.Instantiate("prefabs/NewUI/Base/harvest01");
                        doHarvestParticle.transform.parent = UICamera.mainCamera.transform;
                        doHarvestParticle.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        doHarvestParticle.SetActive(false);
                        doHarvestParticle.SetActive(true);
                    }
                    // The plot's world position is projected through the base camera to screen
                    // space, its depth is zeroed, and it is mapped into UI world space so the
                    // effect appears over the plot.
                    Vector3 pos = BaseCamera.Instance.Camera.WorldToScreenPoint(myTransform.position);
                    pos.z = 0;
                    Vector3 worldPos = UICamera.mainCamera.ScreenToWorldPoint(pos);
                    doHarvestParticle.transform.position = worldPos;
                }

                Collect(recipes.First());
            }
        }

        public void Manure(int item_id)
        {
            var itemPair = new ItemPair(item_id, 1);
            // もし肥料が投入可能なら
            if (GlobalObject.Instance.UserWarehouse.CanConsumeItem(itemPair)
                && Model.Manure(item_id))
            {
                SoundManager.Instance.PlaySE("Sounds/Base/SE/22");
                // PlantCrop effect is started for this plot with the fertilizer item id.
                var go = Util.Instantiate("Prefabs/Effects/PlantCrop");
                var plantCrop = go.GetComponent<PlantCrop>();
                plantCrop.Init(this, item_id);

                GlobalObject.Instance.UserWarehouse.ConsumeItem(itemPair);

                ShowManureBillboard();
            }
        }

        protected void ShowManureBillboard()
        {
            // The billboard is created once, as a child at the plot's origin, and then only shown
            // or hidden.
            if (manureBillboard == null)
            {
                var go = Util.Instantiate("Prefabs/UI/Base/ManureBillboard");
                go.transform.parent = myTransform;
                go.transform.localPosition = Vector3.zero;
                manureBillboard = go.GetComponent<ManureBillboard>();
            }
            manureBillboard.Show();
        }

        protected void HideManureBillboard()
        {
            if (manureBillboard != null)
            {
                manureBillboard.Hide();
            }
        }

        protected void Instantiate3DModel(int item_id, int lv)
        {
            // The old model is destroyed at once, while the new one arrives asynchronously and is
            // stored in crop by the callback.
            if (crop != null)
            {
                Destroy(crop);
            }
            // For item 100 at level 2 this loads "Prefabs/Base/Farms/farm_100_2".
            Pool.LoadFromBundleAsync<GameObject>(string.Format("Prefabs/Base/Farms/farm_{0}_{1}", item_id, lv))
                .Subscribe(prefab => {
                    var go = Instantiate(prefab) as GameObject;
                    go.transform.parent = this.modelContainer;
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition = Vector3.zero;
                    crop = go;
                });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unregistering keeps drag raycasts from resolving to a destroyed plot.
            Farms.Remove(myGameObject);
        }
    }
}
