/*
 * Runs recipe crafting for a grid facility: starting, tracking, finishing and collecting the
 * recipes held in its local list. Each ManagedUpdate calls UpdateCombine, which sends each recipe
 * to the processing or finish hook by its status and completion date. StartCombine and
 * ResumeCombine add recipes through OnCombineBegin and check them at once. Selecting the facility
 * collects the first status-2 recipe into the warehouse or opens the subclass's crafting menu, and
 * popups confirm line extension and material shortfalls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Island.Model;
using static Island.Model.Content;
using Island.UI;
using Island.UI.Base;
using UniRx;
using UnityEngine;

namespace Island.Base
{
	public abstract class AbstractGridContentConvert : GridContent
	{
		#region 製作レシピ

		#region 表示

		/// <summary>
		/// Recipes owned by this facility; status 1 is checked against CompleteDate, and status 2
		/// is what Select and Collect treat as collectable.
		/// </summary>
		protected List<Recipe> recipes = new List<Recipe>();

		protected abstract void ShowCombineMenu();

		protected abstract void HideCombineMenu();

		public readonly ReactiveProperty<bool> IsRunning = new ReactiveProperty<bool>(false);

		/// <summary>
		/// Emits the new combine_stock_max after each successful line extension.
		/// </summary>
		public IObservable<int> OnExtendCombineStockMax => onExtendCombineStockMax.AsObservable();

		protected Subject<int> onExtendCombineStockMax = new Subject<int>();

		#endregion

		public override void ManagedUpdate()
		{
			base.ManagedUpdate();
			UpdateCombine();
		}

		protected void UpdateCombine()
		{
			var now = Timer.NowDateTime();
			if (recipes.Count == 0)
			{
				OnCombineIdle();
			}
			else
			{
				foreach (var recipe in recipes)
				{
					// A status-1 recipe whose completion time has not yet passed is still running;
					// any other recipe not yet marked complete goes to the finish hook.
					if (recipe.status == 1 && recipe.CompleteDate != null && now < recipe.CompleteDate.Value)
					{
						OnCombineProcessing(recipe);
						continue;
					}

					if (!recipe.IsCompleted) OnCombineFinish(recipe);
				}
			}
		}

		public override void Select()
		{
			// Only the base facility in its default state collects or opens the menu; base.Select
			// runs in every case.
			if (IsBase && Model.State == FacilityState.Default)
			{
				if (recipes.Any(r => r.status == 2))
				{
					var recipe = recipes.First(r => r.status == 2);
					if (Collect(recipe))
					{
						Debug.Log("アイテム回収成功");
					}
					else
					{
						OnCouldNotCollect(recipe);
						Debug.Log("アイテム回収失敗");
					}
				}
				else if (CanShowCombineMenu())
				{
					ShowCombineMenu();
				}
			}

			base.Select();
		}

		public override void Unselect()
		{
			base.Unselect();
			if (IsBase) HideCombineMenu();
		}

		//制作ライン追加
		public void ConfirnExtendCombineStockMax()
		{
			// Example: with combine_stock_max at 3, this reads index 4, the cost of the fourth
			// line.
			var diamondCount =
				Constants.CombineLineExtendNeedDiamond[Model.combine_stock_max +
				                                       1]; // combine_stock_max + 1番目の要素が新しい要素+追加コスト, combine_stock_maxに4つめの要素を入れたい時、combine_stock_max=3、indexは4
			var reason = Reason.CanNotExtendCombineStockMax.None;
			// A diamond shortfall still opens the popup; the extend call inside then fails and
			// shows the reason with the cost.
			if (model.CanExtendCombineStockMax(out reason) || reason == Reason.CanNotExtendCombineStockMax.ShortDiamond)
			{
				DiamondPopup.Create()
					.SetTitle("ライン拡張")
					.SetDiamond(diamondCount)
					.SetText(string.Format("ダイヤを{0}個使ってラインを拡張しますか？", diamondCount))
					.SetPositive("拡張する", () =>
					{
						if (model.ExtendCombineStockMax(out reason))
						{
							// Plays the sound only when diamonds were actually spent.
							if (diamondCount != 0) SoundManager.Instance.PlaySE("Sounds/Common/SE/25");
							onExtendCombineStockMax.OnNext(model.combine_stock_max);
							Fragments.Pop();
						}
						else MessageNotice.Instance.Show(string.Format(Reason.ToDisplayString(reason), diamondCount));
					})
					.PushTo();
			}
			else
				MessageNotice.Instance.Show(string.Format(Reason.ToDisplayString(reason), diamondCount));
		}

		public IObservable<bool> CanStartCombine(Master.Recipe master, int useRecipeCount)
		{
			// Counts this facility's running recipes across the user's recipe model, not just the
			// local list.
			var combinedCount = GlobalObject.Instance.UserRecipeModel
				.Where(r => r.user_obj_id == Model.id && r.status == 1)
				.Count();
			if (Model.combine_stock_max <= combinedCount || Model.State != FacilityState.Default)
			{
				return Observable.Return(false);
			}

			var canCombineCount =
				GlobalObject.Instance.UserWarehouse.CanCombineRecipeCount(master);
			// Example: materials for 2 runs and a request for 3 open the popup, listing each input
			// amount times 3.
			if (canCombineCount < useRecipeCount)
			{
				// The Subject does not replay, so the caller must subscribe before the user
				// answers the popup.
				var ret = new Subject<bool>();
				SubstitutePopup.Create()
					.SetTitle("素材がたりません")
					.SetTopText("必要な素材がたりないよ")
					.SetNeedItems(master.in_item_pairs.Select(item => new ItemPair(item.item_id, item.amount * useRecipeCount)))
					.SetBottomText("ダイヤを使って　すぐにつくりはじめる？")
					.SetPositive(() =>
					{
						ret.OnNext(true);
						ret.OnCompleted();
						Fragments.Pop();
					})
					.SetClose(() =>
					{
						ret.OnNext(false);
						ret.OnCompleted();
						Fragments.Pop();
					})
					.PushTo();
				return ret.AsObservable();
			}

			return Observable.Return(true);
		}

		public virtual bool StartCombine(Master.Recipe master, int useRecipeCount, int outputFactor = 1)
		{
			if (!Model.CanStartCombine())
				return false;

			var recipe = GlobalObject.Instance.UserRecipeModel.Create(master, Model.id, useRecipeCount, Singleton<User>.Instance.Tension.Value, outputFactor);
			if (recipe == null)
				Debug.LogError("アイテムが足りないか、そんなレシピはありません");
			else
			{
				Model.StartCombine(recipe);
				// Begins the recipe and runs UpdateCombine right away, so an already due recipe
				// finishes in the same call.
				ResumeCombine(recipe, false);
			}

			return recipe != null;
		}

		protected void ResumeCombine(Recipe recipe, bool isResume)
		{
			OnCombineBegin(recipe, isResume);
			UpdateCombine();
		}

		// 中断したアイテム作成モードの再開
		// 作ったものをここのmodelとユーザーデータに追加しないといけない
		public void ResumeCombine(Recipe recipe)
		{
			// Restores an interrupted recipe without replaying the start animation.
			ResumeCombine(recipe, true);
		}

		public void RecipesClear()
		{
			recipes.Clear();
		}

		// 制作ラインに表示するか
		protected virtual bool CanShowCombineMenu()
		{
			int finishedRecupeCount = recipes.Where(r => r.status == 2).Count();
			// True only when no recipe is waiting to be collected.
			return finishedRecupeCount == 0;
		}

		// レシピによる作成を行っていない
		protected virtual void OnCombineIdle()
		{
		}

		// レシピによる作成を開始する
		protected virtual void OnCombineBegin(Recipe recipe, bool isResume)
		{
			recipes.Add(recipe);

			recipe.CombineBegin();

			IsRunning.Value = true;

			Grid.OnCombineStart.OnNext(this);

			if (!isResume)
				StartCoroutine(CombineBeginAnimation(recipe));

			if (IsBase)
			{
				// Only the latest recipe's notifications are kept; earlier registrations are
				// disposed.
				pushDisposable?.Dispose();
				pushDisposable = new CompositeDisposable();
				LocalPushController.Instance.Register(recipe.CompleteDate.Value, LocalPushController.Timing.After30Minutes, LocalPushController.Priority.First, "アイテムが出来たよ！", "作成していたアイテムが出来上がったよ！\n見に行ってみよう！")
					.AddTo(pushDisposable);
				LocalPushController.Instance.Register(recipe.CompleteDate.Value, LocalPushController.Timing.After24Hours, LocalPushController.Priority.First, "アイテムが出来たよ！", "アイテムはもう出来上がっているんだし\n新しいアイテムを作りにキャンプへ行こう！")
					.AddTo(pushDisposable);
			}
		}

		// レシピによる作成を開始する
		protected IEnumerator CombineBeginAnimation(Recipe recipe)
		{
			// 作成開始
			foreach (var item in recipe.Master.in_item_pairs)
			{
				// 槽の上空から入力アイテムのオブジェクトを投入
				var go = Util.Instantiate("Prefabs/Effects/PlantCrop");
				
				// Drops one effect per input item pair, 0.2 seconds apart.
				var crop = go.GetComponent<PlantCrop>();
				crop.Init(this, item.item_id);

				yield return new WaitForSeconds(0.2f);
			}
		}

		// レシピによる作成が進行中である
		protected virtual void OnCombineProcessing(Recipe recipe)
		{
		}

		// レシピによる作成が完了している
		protected virtual void OnCombineFinish(Recipe recipe)
		{
			recipe.CombineFinish();

			// Stays true while another recipe is still status 1.
			IsRunning.Value = recipes.Any(r => r.status == 1);

			Grid.OnCombineEnd.OnNext(this);

			if (pushDisposable != null)
			{
				// Cancels the pending completion notifications once the item is done.
				pushDisposable.Dispose();
				pushDisposable = null;
			}
		}

		// レシピで作られたactive_itemを回収する
		// 戻り値はレシピによる作成を完了したか
		protected virtual bool Collect(Recipe recipe)
		{
			//受け取り対象は完成してるもので、アニメの再生が終わった物
			if (recipe != null
			    && recipes.Contains(recipe)
			    && recipe.status == 2
			    && !recipe.IsWaiting.Value
			    && GlobalObject.Instance.UserWarehouse.Add(recipe.item_list, myTransform.position))
			{
				recipe.CombineComplete();

				//排水アイテムが混じっている場合にのみ演出を行う
				if (recipe.item_list.Any(pair => Constants.TrashList.Any(p => p.item_id == pair.item_id)))
				{
					Island.Tutorial.Kinou.Explain(Island.Tutorial.Setsumei.gomi, true);
				}

				//オビンゴが新たに生成できるようになったら、チュートリアルを挟む
				if (recipe.item_list.Any(pair => pair.item_id == 1010106))
				{
					Island.Tutorial.Kinou.Explain(Island.Tutorial.Setsumei.campkakucyou, true);
				}

				// Experience goes to the user before the recipe leaves both the user model and the
				// local list.
				int exp = DiaEffectManager.Instance.GetRewardCurrentExp(recipe.Master.exp);
				Singleton<User>.Instance.AddExp(exp, myTransform.position);
				GlobalObject.Instance.UserRecipeModel.Remove(recipe);
				recipes.Remove(recipe);

				return true;
			}

			return false;
		}

		// レシピで作られたactive_itemを回収できなかった
		protected virtual void OnCouldNotCollect(Recipe recipe)
		{
			MessageNotice.Instance.Show("倉庫が一杯です");
		}

		#endregion
	}
}
