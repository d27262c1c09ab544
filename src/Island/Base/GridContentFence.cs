/*
 * Runs a fenced pen of domestic animals on the base grid. Selecting the pen either passes through
 * to the normal combine selection, when an animal is tapped or a recipe has status 2, or offers to
 * add an animal for items, with diamonds making up any shortfall. The combine lifecycle hooks
 * drive every animal's animation (hungry when idle, moving while processing, completion when
 * finished). A lazily created CompleteCombineItem shows finished outputs until they are collected.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;
using System.Linq;

using Island.UI;
using Island.UI.Base;
using Island.Master;

namespace Island.Base {
	public class GridContentFence : AbstractGridContentConvert {
		/// <summary>
		/// Spawned by SupplementAnimals; the list only grows.
		/// </summary>
		protected List<DomesticAnimal> animals = new List<DomesticAnimal >();
		/// <summary>
		/// Created on the first finished combine and reused afterwards; Collect removes recipes
		/// from it.
		/// </summary>
		protected CompleteCombineItem outputs;
        protected CombineSlot combineSlot;

        public UnityEngine.Transform Container
        {
            get;
            private set;
        }

		protected override void Awake() {
			base.Awake();

            if (IsBase)
            {
                combineSlot = GameObject.Find("UI Root/Camera").transform.FindChild("CombineSlot").GetComponent<CombineSlot>();
            }

            // An empty child named Container is placed at the pen's origin with unit scale and
            // exposed through the Container property.
            var go = new UnityEngine.GameObject();
            go.transform.parent = myTransform;
            go.transform.localPosition = UnityEngine.Vector3.zero;
            go.transform.localScale = UnityEngine.Vector3.one;
            go.name = "Container";
            this.Container = go.transform;
		}

        public override void SetModel(Island.Model.Content model)
        {
            base.SetModel(model);
            // Loading a model spawns animals up to the model's count.
            SupplementAnimals();
        }
        
		public override void Select() {
			// In the default base state, every collider under the pointer is tested; isHit is true
			// if any belongs to one of this pen's own animals.
			if (IsBase && this.Model.State == Island.Model.Content.FacilityState.Default) {
				Ray ray;
				ray = BaseCamera.Instance.Camera.ScreenPointToRay(Input.mousePosition);
				RaycastHit[] hits;
				hits = Physics.RaycastAll(ray);
				bool isHit = hits.Any(hit => {
					var animal = hit.collider.gameObject.GetComponent<DomesticAnimal>();
					return animal != null && animals.Contains(animal);
				});
				Debug.Log("isHit: " + isHit);
				if (isHit) {
					// Each of the three listed object ids has its own sound; any other id plays
					// nothing.
					switch (Model.obj_id) {
					case 3060001:
						SoundManager.Instance.PlaySE("Sounds/Base/SE/9");
						break;

					case 3060002:
						SoundManager.Instance.PlaySE("Sounds/Base/SE/10");
						break;

					case 3060003:
						SoundManager.Instance.PlaySE("Sounds/Base/SE/11");
						break;
					}
				}

				// タップしたのが動物かどうか
				// かつ 動物が完成していたら
				if ( isHit || recipes.Any(r => r.status == 2)) {
					base.Select();
				} else {
					// もし動物を足せるなら
					if (this.Model.animal_cnt < this.Model.Master.animal_cnt_max) {
						var needItems = this.Model.Master.animal_make_item.ToArray().ToList();
						ItemOrDiamondPopup.Create().SetTitle(this.Model.DomesticAnimalName + "を呼ぶ")
							.SetTextGetter(diamondCount => {
							if (diamondCount > 0) {
								return string.Format("足りないアイテムをダイヤ{0}個で補って{1}を呼びますか？", diamondCount, this.Model.DomesticAnimalName);
							} else {
								return string.Format("このアイテムを使って\n{0}を呼びますか？", this.Model.DomesticAnimalName);
							}
						})
							.SetNeedItems(needItems).SetPositive("呼ぶ", () =>
									{
							// If the items and diamonds cannot be consumed, it returns before
							// Fragments.Pop, so the popup stays open and no animal is added.
							if (!GlobalObject.Instance.UserWarehouse.ConsumeItemWithDiamond (needItems, 1)) {
								return;
							}

							// The popup closes, the model count rises by one, and
							// SupplementAnimals then spawns the matching animal object.
							Fragments.Pop();
							this.Model.AddAnimal(1);
							SupplementAnimals();
						}).PushTo(true);
					} else {
					MessageNotice.Instance.Show("既に"  + this.Model.DomesticAnimalName + "がいっぱいです");
					}
				}
			} else {
				base.Select();
			}
		}

		protected override void ShowCombineMenu() {
			var sorted = from r in Master.Recipe.Recipes
				where r.obj_id == Model.obj_id where r.need_user_lv <= Singleton<Island.Model.User>.Instance.user_info.lv orderby r.need_user_lv, r.combine_id
					select r;
            var recipes = sorted.ToList();
            // The combine slot receives the unlocked recipes together with the current animal
            // count.
            combineSlot.Show(this, recipes, Model.animal_cnt);
		}

        protected override void HideCombineMenu()
        {
            combineSlot.Hide();
        }

        protected override void OnCombineIdle()
        {
            base.OnCombineIdle();
            foreach (var animal in this.animals)
            {
                animal.Hungry();
            }
        }

        protected override void OnCombineProcessing(Island.Model.Recipe recipe)
        {
            base.OnCombineProcessing(recipe);
            foreach (var animal in this.animals)
            {
                animal.Moving();
            }
        }

		protected override void OnCombineFinish(Island.Model.Recipe recipe) {
			base.OnCombineFinish(recipe);
            foreach (var animal in this.animals)
            {
                animal.Completion();
            }

            if (outputs == null)
            {
                var go = Util.Instantiate("Prefabs/Effects/CompleteCombineItem");
                go.transform.position = myTransform.position;
                go.transform.localScale = UnityEngine.Vector3.one;
                outputs = go.GetComponent<CompleteCombineItem>();
                outputs.Init(this);
            }
            outputs.Add(recipe);
		}

        protected override bool Collect(Island.Model.Recipe recipe)
        {
            var collected = base.Collect(recipe);
            if (collected)
            {
                outputs.Remove(recipe);
            }
            return collected;
        }

		protected void SupplementAnimals() {
			Debug.Log("動物生成");
			// The visible count is capped at 5; a model count of 7 shows 5 animals.
			int num = Mathf.Clamp(Mathf.CeilToInt((float)this.Model.animal_cnt), 0,5);

			// Only the shortfall is created: 3 existing animals with a target of 5 adds 2, and
			// surplus animals are never removed.
			if (animals.Count < num) {
				for (int i = 0, iMax = num - animals.Count; i < iMax; i++) {
					var animal = DomesticAnimal.Create(this);
					animals.Add(animal);
				}
			}
		}
	}
}
