/*
 * Lets the user pick a facility to build: three category buttons each map by index to a group of
 * FacilityType values in CategoryTypes. Choosing a category highlights its button, copies its
 * label into the list title, filters level-1 facility master data and fills a pooled grid of
 * ResourceIcons. Clicking an icon either shows a level notice or initializes the detail block and
 * pushes it. Every show starts with no category selected and the list hidden. Icon click
 * subscriptions live in onRenderListDisposables, which is replaced on each render, so handlers
 * from an earlier list never fire.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Island.Master;
using Island.Model;
using FacilityType = Island.Model.Content.FacilityType;
using System.Linq;
using UniRx;

namespace Island.UI.Base
{
    /// <summary>
    /// 施設を取得、作る時のデザインに敷き詰める
    /// </summary>
    public class FacilityBuildBlock : AbstractBlock
    {
        /// <summary> カテゴリー</summary>
        protected UIButton[] categories;

        /// <summary> カテゴリーのラベル</summary>
        protected UILabel[] categoryLabels;

        /// <summary> かてごりーのスプライト</summary>
        protected UISprite[] categorySprites;

        /// <summary> タイトル</summary>
        protected UILabel title;

        /// <summary> スクロールビュー</summary>
        protected UIScrollView scrollView;

        /// <summary> グリッド</summary>
        protected UIGrid grid;

        /// <summary> グリッドの変形</summary>
        protected Transform gridTransform;

        /// <summary> リスト</summary>
        protected GameObject list;

        /// <summary> 施設ビルド詳細</summary>
        protected FacilityBuildDetailBlock detailBlock;

        /// <summary>
        /// Entry i belongs to button Category{i}; the three entries match Range(0, 3) in Awake. For
        /// example, index 1 lists Convert, Avatar and GroupCombine together.
        /// </summary>
        protected static readonly List<FacilityType[]> CategoryTypes = new List<FacilityType[]>
        {
            new FacilityType[] {FacilityType.Farm, FacilityType.Animal},
            new FacilityType[] {FacilityType.Convert, FacilityType.Avatar, FacilityType.GroupCombine},
            new FacilityType[] {FacilityType.Decoration},
        };

        /// <summary> アイコン</summary>
        protected List<ResourceIcon> icons = new List<ResourceIcon>();

        /// <summary> リスト描画時の購読</summary>
        protected CompositeDisposable onRenderListDisposables = new CompositeDisposable();

        public override string Title { get { return "建てたいものを選ぼう"; } }

        /// <summary>
        /// レイアウト設定
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            detailBlock = FindObjectOfType<FacilityBuildDetailBlock>();

            // Builds the buttons Category0 to Category2, and each one calls SelectCategory with
            // its captured index. ToArray runs the query once here, so each button is subscribed
            // exactly once.
            categories = Enumerable.Range(0, 3)
                .Select(i => new
                {
                    index = i,
                    transform = transform.Find("Frame/Categories/Category" + i),
                })
                .Select(anon =>
                {
                    var category = anon.transform.GetComponent<UIButton>();
                    category.AsClickObservable()
                        .Subscribe(_ =>
                        {
                            SelectCategory(anon.index);
                        })
                        .AddTo(disposables);
                    return category;
                })
                .ToArray();
            
            // The labels and sprites are built from categories, so index i refers to the same
            // button in all three arrays.
            categoryLabels = categories
                .Select(c => c.transform.Find("Name"))
                .Select(t => t.GetComponent<UILabel>())
                .ToArray();

            categorySprites = categories
                .Select(c => c.GetComponent<UISprite>())
                .ToArray();

            title = transform.Find("Frame/List/Title/Label").GetComponent<UILabel>();
            list = transform.Find("Frame/List").gameObject;
            scrollView = transform.Find("Frame/List/ScrollView").GetComponent<UIScrollView>();
            grid = transform.Find("Frame/List/ScrollView/Grid").GetComponent<UIGrid>();
            gridTransform = grid.transform;

            // Registering the first composite with disposables means it is disposed with the block
            // even if no list is ever rendered.
            onRenderListDisposables.AddTo(disposables);
        }

        /// <summary>
        /// 事前準備
        /// </summary>
        protected override IObservable<Unit> PrepareFromBeforeShow()
        {
            // Resets the highlights and hides the list so that each show starts with nothing
            // selected.
            DeselectCategory();
            return base.PrepareFromBeforeShow();
        }


        /// <summary>
        /// Selects the category.
        /// </summary>
        /// <param name="index">Index.</param>
        protected virtual void SelectCategory(int index)
        {
            FacilityType[] category = CategoryTypes[index];

            for (int i = 0; i < categorySprites.Length; i++)
            {
                categorySprites[i].spriteName = i == index ? "bg_paper_active" : "bg_paper_noActive";
            }

            title.text = categoryLabels[index].text;

            // Keeps level-1 facilities whose obj_type is in the category and that either have
            // buildable 1 or share an obj_id with an entry in the user's store map. They are
            // sorted by required level, then obj_id; two facilities needing Lv3 with ids 12 and 7
            // list 7 first.
            var facilities =
                Island.Master.Facility.GetsByLv(1).Where(
                    f => category.AsSafeEnumerable().Contains((FacilityType)f.obj_type))
                    .Where(f => f.buildable == 1 || GlobalObject.Instance.UserStoreMapModel.Any(c => c.obj_id == f.obj_id))
                    .OrderBy(f => f.need_user_lv)
                    .ThenBy(f => f.obj_id)
                    .ToArray();
            RenderList(facilities);
            ShowList();
        }

        /// <summary>
        /// カテゴリーの選択を解除
        /// </summary>
        protected void DeselectCategory()
        {
            for (int i = 0; i < categorySprites.Length; i++)
            {
                categorySprites[i].spriteName = "bg_paper_noActive";
            }
            HideList();
        }

        /// <summary>
        /// Selects the facility.
        /// </summary>
        /// <param name="facility">Facility.</param>
        /// <param name="isItemLack">If set to <c>true</c> is item lack.</param>
        /// <param name="isKnow">If set to <c>true</c> is know.</param>
        protected void SelectFacility(Island.Master.Facility facility, bool isItemLack, bool isKnow)
        {
            // Below the required user level, only a notice with that level is shown and the detail
            // block is not opened.
            if (!isKnow)
            {
                MessageNotice.Instance.Show(string.Format("Lv{0}になると建てる事ができるよ！", facility.need_user_lv));
                return;
            }

            detailBlock.Init(facility);
            Fragments.Push(detailBlock, true);
        }

        /// <summary>
        /// アイテムリストのレンダリング
        /// </summary>
        /// <param name="facilities">Facilities.</param>
        protected void RenderList(Island.Master.Facility[] facilities)
        {
            // Drops the click subscriptions from the previous render before new ones are added,
            // and registers the new composite with the block's disposables.
            onRenderListDisposables.Dispose();
            onRenderListDisposables = new CompositeDisposable();
            onRenderListDisposables.AddTo(disposables);

            // The icon pool only grows. With 5 icons and 8 facilities, 3 are created and all 8 are
            // shown; a later list of 2 hides icons 2 through 7.
            int count = facilities.Count();
            if (icons.Count < count)
            {
                for (int i = 0, length = count - icons.Count; i < length; i++)
                {
                    var icon = ResourceIcon.Create(gridTransform, false, false, false, false);
                    icons.Add(icon);
                }
            }
            for (int i = 0; i < icons.Count; i++)
            {
                var icon = icons[i];

                if (i < count)
                {
                    Island.Master.Facility facility = facilities[i];
                    icon.Show();
                    // Both flags are worked out at render time and captured by the click handler,
                    // so they are not recomputed when the icon is clicked.
                    bool isItemLack = !GlobalObject.Instance.UserWarehouse.CanConsumeItem(facility.item_pairs);
                    bool isKnow = facility.need_user_lv <= User.Instance.user_info.lv;
                    icon.Render(facility, isItemLack, isKnow, 0, ResourceIcon.AmountType.None);
                    icon.OnClick
                        .Subscribe(_ =>
                        {
                            SelectFacility(facility, isItemLack, isKnow);
                        })
                        .AddTo(onRenderListDisposables);
                }
                else
                {
                    icon.Hide();
                }
            }
            // The grid is repositioned and the scroll view reset because the icon count and
            // visibility have just changed.
            grid.repositionNow = true;
            scrollView.ResetPosition();
        }

        /// <summary>
        /// リストを見る
        /// </summary>
        protected void ShowList()
        {
            // Turning the list off and on again runs its disable and enable cycle even when it is
            // already active.
            list.SetActive(false);
            list.SetActive(true);
        }

        /// <summary>
        /// リストを非表示
        /// </summary>
        protected void HideList()
        {
            // Clears the title so that no stale category name remains while no category is
            // selected.
            title.text = null;
            list.SetActive(false);
        }
    }
}
