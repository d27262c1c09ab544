/*
 * Tutorial version of the build menu. It accepts category selection only for index 1, the home
 * category. For that index it lists level-1 home facilities sorted by required user level, then by
 * id. Each accepted selection is reported on WhenCategorySelected. Awake is guarded by a flag, so
 * the manual nanchatteAwake call and Unity's own call run base setup once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Island.Master;
using static Island.Model.Content;
using UniRx;
using Island.UI.Base;
using System.Linq;

namespace Island.Tutorial
{
    public class TutorialFacilityBuildBlock : FacilityBuildBlock
    {
        private bool nanchatteFlag;

        /// <summary>
        /// Emits after the list is rendered, and only ever emits index 1.
        /// </summary>
        private Subject<int> whenCategorySelected = new Subject<int>();
        public IObservable<int> WhenCategorySelected { get { return whenCategorySelected.AsObservable(); } }

        /// <summary>
        /// SelectCategory reads only the entry at index 1 (Home), since every other index returns
        /// early.
        /// </summary>
        protected static readonly List<FacilityType[]> tutorialCategoryTypes = new List<FacilityType[]>
        {
            new[] {FacilityType.Farm, FacilityType.Animal},
            new[] {FacilityType.Home},
            new[] {FacilityType.Decoration},
        };

        /// <summary>
        /// プレハブでのawakeを行うのみ
        /// </summary>
        public void nanchatteAwake()
        {
            Awake();
        }

        protected override void Awake()
        {
            if(nanchatteFlag)
                return;
            nanchatteFlag = true;
            base.Awake();
        }


        protected override void Start()
        {
            base.Start();
        }

        public void ButtonExceptCategory1Enable(bool enable)
        {
            Debug.Log(enable);
            // Toggles the categories named Category0 and Category2 by child name, leaving
            // Category1 as it is.
            Extention.Enable(Extention.FindDeep(gameObject, "Category0", true).transform, enable);
            Extention.Enable(Extention.FindDeep(gameObject, "Category2", true).transform, enable);
        }

        protected override IObservable<Unit> PrepareFromAfterShow()
        {
            Debug.Log("why not come here");
            return base.PrepareFromAfterShow();
        }

        public void tutorialSelectCategory()
        {
            SelectCategory(1);
        }

        /// <summary>
        /// ここでチュートリアル用のカテゴリーを指定
        /// </summary>
        /// <param name="index"></param>
        protected override void SelectCategory(int index)
        {
            // Every index but 1 is ignored, so tapping another category leaves the list unchanged.
            if(index != 1)
            {
                return;
            }
            var category = tutorialCategoryTypes[index];
            var page1 = Facility.GetsByLv(1)
                .Where((f) => category.AsSafeEnumerable().Contains((FacilityType)f.obj_type));
            title.text = categoryLabels[index].text;
            //プロセスの順番的にShowListより先にしとく
            ShowList();
            // For example, two facilities with need_user_lv 1 come before one with 2, and ties are
            // ordered by obj_id.
            RenderList(page1.OrderBy((f) => f.need_user_lv).ThenBy((f) => f.obj_id).ToArray());
            whenCategorySelected.OnNext(index);
        }

        /// <summary>
        /// チュートリアルでもFindでいけるようにgetter
        /// </summary>
        /// <returns></returns>
        public Island.UI.ResourceIcon GetKoyaIcon()
        {
            return icons[0];
        }
    }
}
