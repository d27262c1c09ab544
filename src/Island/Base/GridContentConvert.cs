/*
 * Drives a crafting facility on the island grid: it opens a recipe menu filtered by facility id
 * and user level, plays a per-facility effect and animation while crafting runs, and keeps a
 * floating marker of finished outputs. The effect object and the output marker are created on
 * first use, then reused and toggled rather than rebuilt. Animation stops once every recipe on the
 * facility is completed, and a successful collect removes that recipe from the marker.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;
using UniRx;
using Island.Model;
using Island.Master;
using Island.UI.Base;
using Island.Tutorial;

namespace Island.Base
{
	public class GridContentConvert : AbstractGridContentConvert
	{
		/// 製作物のアイコンを表示するスロット
		protected CombineSlot combineSlot;
		protected CompleteCombineItem outputs;
		protected nk_Island_FacilitiesAnime facilityAnime;
		protected GameObject combineEffect;


		protected override void Awake()
		{
			base.Awake();
			if (IsBase)
			{
				// Looked up by scene path only when IsBase; on other instances combineSlot stays
				// null.
				combineSlot = GameObject.Find("UI Root/Camera").transform.FindChild("CombineSlot").GetComponent<CombineSlot>();
			}
		}

		protected override IObservable<Unit> Load3DModel()
		{
			var obs = base.Load3DModel();
			// Read one frame after the model load emits, so the child lookup sees the loaded
			// model; until then facilityAnime is null and AnimeStart/AnimeStop do nothing.
			obs.DelayFrame(1).Subscribe(_ =>
			{
				facilityAnime = GetComponentInChildren<nk_Island_FacilitiesAnime>();
			});
			return obs;
		}

		protected override void ShowCombineMenu()
		{
			// Example: at user level 5, a recipe needing level 3 comes before one needing 5, one
			// needing 6 is dropped, and equal levels are ordered by combine_id.
			var getRecipes = Master.Recipe.Recipes
				.Where(r => r.obj_id == Model.obj_id)
				.Where(r => r.need_user_lv <= Singleton<User>.Instance.user_info.lv)
				// 並び替え1. 必要LV
				// 並び替え2. レシピの生産先ID（おそらく製作物毎）
				.OrderBy(r => r.need_user_lv)
				.ThenBy(r => r.combine_id).ToList();

			combineSlot.Show(this, getRecipes, Model.Master.input_recipe_cnt);

			// Only this one facility id opens a tutorial explanation after the menu is shown.
			switch(this.Model.obj_id){
			case 3040015:
				Kinou.Explain(Setsumei.gousei, true);
				break;
			default:
				break;
			}
		}

		protected override void HideCombineMenu()
		{
			combineSlot.Hide();
		}

		protected override void OnCombineBegin(Model.Recipe recipe, bool isResume)
		{
			base.OnCombineBegin(recipe, isResume);

			// The effect is built on the first combine and only reactivated afterwards; ids not
			// listed leave combineEffect null, so the lookup repeats on each start with no effect.
			if (combineEffect == null)
			{
				var effect = string.Empty;
				switch (model.obj_id)
				{
					case 3040002:
						effect = "ActiveEffect_saw";
						break;
					case 3040003:
						effect = "ActiveEffect_hammer";
						break;
					case 3040001:
						effect = "ActiveEffect_scissors";
						break;
					case 3040004:
						effect = "ActiveEffect_knife";
						break;
					case 3080003:
						effect = "ActiveEffect_bucket";
						break;
					case 3080001:
						effect = "ActiveEffect_heatwave";
						break;
					case 3040005:
					case 3080002:
						effect = "ActiveEffect_smoke";
						break;
					case 3040007:
						effect = "ActiveEffect_mortar";
						break;
					case 3050002:
						effect = "ActiveEffect_wateringCan";
						break;
					case 3050003:
						effect = "ActiveEffect_bee";
						break;
					case 3040014:
						effect = "ActiveEffect_saw";
						break;
				}
				if (effect != string.Empty)
				{
					combineEffect = Util.Instantiate("Prefabs/Effects/" + effect);
					combineEffect.AddComponent<ActiveEffect>().Init(myGameObject);
				}
			}
			else
			{
				combineEffect.SetActive(true);
			}

			AnimeStart();
		}

		protected override void OnCombineFinish(Model.Recipe recipe)
		{
			// The sound plays only when status is 1, and it is checked before the base finish
			// handling runs.
			if (recipe.status == 1){
				SoundManager.Instance.PlaySE("Sounds/Base/SE/83");
			}
			base.OnCombineFinish(recipe);

			// Created at the facility's position on the first finish and reused for every later
			// finished recipe.
			if (outputs == null)
			{
				var obj = Util.Instantiate("Prefabs/Effects/CompleteCombineItem");
				obj.transform.position = this.myTransform.position;
				obj.transform.localScale = Vector3.one;
				outputs = obj.GetComponent<CompleteCombineItem>();
				outputs.Init(this);
			}
			outputs.Add(recipe);

			// Effect and animation keep running while any recipe on the facility is still
			// incomplete.
			if(recipes.All(r => r.IsCompleted))
			{
				if (combineEffect != null)
				{
					combineEffect.SetActive(false);
				}
				AnimeStop();
			}
		}

		protected override bool Collect(Model.Recipe recipe)
		{
			var ret = base.Collect(recipe);
			// Only a successful base collect removes the recipe from the output marker.
			if(ret){
				outputs.Remove(recipe);
			}
			return ret;
		}

		protected void AnimeStart()
		{
			if (facilityAnime != null)
			{
				facilityAnime.AnimeStart();
			}
		}

		protected void AnimeStop()
		{
			if (facilityAnime != null)
			{
				facilityAnime.AnimeStop();
			}
		}
	}
}
