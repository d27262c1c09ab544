/*
 * Tracks one user's combine job: which master recipe it runs, on which user object, how many
 * times, what it yields and when it completes. One constructor starts a new job through the API
 * and then takes the server's id, completion time and output once the response arrives. Another
 * constructor rebuilds a running job from a known start time without calling the API. Times are
 * stored as a string and parsed on demand. CombineBegin and CombineFinish set the completion flag
 * and status.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UniRx;
using LitJson;

using Island.Master;

namespace Island.Model
{
	public class Recipe
	{
		public int id;
		public int combine_id;
		public int user_obj_id;
		public int status;
		public string complete_date;
		public List<ItemPair> item_list;
		public int combine_amount;

		/// <summary>
		/// Run count chosen when the job is created. It is zero for jobs built by the parameterless
		/// constructor, where combine_amount supplies the count instead.
		/// </summary>
		private int useRecipeCount;

		public ReactiveProperty<bool> IsWaiting { get; private set; }
		public bool IsCompleted { get; private set; }

		public int UseRecipeCount
		{
			// Takes whichever count is larger; for example, combine_amount 3 with useRecipeCount 0
			// gives 3.
			get { return Mathf.Max(combine_amount, useRecipeCount); }
		}

        /// <summary>
        /// 開始時刻
        /// </summary>
        public DateTime? StartDate
        {
            get
            {
                var completeDate = this.CompleteDate;
                if(completeDate == null) {
                    return null;
                }
                // The start is derived backwards from completion by the need time of the recipe's
                // count. For example, a completion at 12:01:00 with need_time 30 and a count of 2
                // gives 12:00:00.
                return ((DateTime)completeDate).AddSeconds(-Master.need_time * UseRecipeCount);
            }
            set
            {
                var startDate = (DateTime)value;
                this.CompleteDate = startDate.AddSeconds(Master.need_time * UseRecipeCount);
            }
        }

        /// <summary>
        /// 終了時刻
        /// </summary>
		public DateTime? CompleteDate
		{
			// A null or empty complete_date means there is no completion time. Otherwise the
			// string is parsed with the current culture, which matches the format the setter's
			// ToString writes.
			get { return string.IsNullOrEmpty(complete_date) ? (DateTime?)null : DateTime.Parse(complete_date); }
			set { complete_date = value.ToString(); }
		}

		public Recipe()
		{
			IsWaiting = new ReactiveProperty<bool>(false);
		}

        /// <summary>
        /// 合成開始
        /// </summary>
        public Recipe(int combine_id, int user_obj_id, int useRecipeCount, int tension, int outputFactor) : this()
		{
			this.combine_id = combine_id;
			this.user_obj_id = user_obj_id;
			this.useRecipeCount = useRecipeCount;
			this.status = 1;//-> inprogress
			// A local placeholder id, used until the start response supplies user_combine_id.
			this.id = Island.Timer.NowUnixTime();
			// Output amounts scale by both the run count and the factor; for example, amount 2,
			// count 3 and factor 2 give 12.
			this.item_list = Master.out_item_pairs.Select(item => new ItemPair(item.item_id, item.amount * useRecipeCount * outputFactor)).ToList();

			var request = API.CombineStart(user_obj_id, combine_id, useRecipeCount);
			request.Subscribe(r => OnCombineStartEnd(r));
			// A local estimate: the request's time plus the master need time. OnCombineStartEnd
			// replaces it with the server's complete_date, and IsWaiting stays true until that
			// happens.
			this.complete_date = Island.Timer.UnixTimeToDateTime(request.UnixTime + Master.CalculateNeedTime(tension, useRecipeCount)).ToString();
			this.IsWaiting.Value = true;
		}

        /// <summary>
        /// 既存データを反映
        /// </summary>
		public Recipe(int combine_id, int user_obj_id, int useRecipeCount, int tension, int outputFacotr, DateTime startCombineAt) : this()
		{
			this.combine_id = combine_id;
			this.user_obj_id = user_obj_id;
			this.useRecipeCount = useRecipeCount;
			this.status = 1;//-> inprogress
			this.id = Island.Timer.NowUnixTime();
			this.item_list = Master.out_item_pairs.Select(item => new ItemPair(item.item_id, item.amount * useRecipeCount * outputFacotr)).ToList();
			// Rebuilds the job from a known start without calling the API, so IsWaiting stays
			// false and the id keeps its local time value.
			this.complete_date = startCombineAt.AddSeconds(Master.CalculateNeedTime(tension, useRecipeCount)).ToString();
		}

		public enum Type { Produce, Converte }

		/// <summary>
		/// A recipe of a joint (group) combine facility produces; every other recipe converts.
		/// </summary>
		public Type recipe_type
		{
			get
			{
				// A combine id whose facility has no master entry counts as Converte.
				var facility = Island.Master.Facility.Get(Master.obj_id);
				return facility != null && facility.obj_type == (int)Content.FacilityType.GroupCombine ? Type.Produce : Type.Converte;
			}
		}

		public Island.Master.Recipe Master
		{
			// Looked up again on every access rather than cached.
			get { return Island.Master.Recipe.Get(combine_id); }
		}

		/// <summary>
		/// Overwrites the placeholder id, the estimated completion and the locally computed output
		/// with the server's values, then clears IsWaiting.
		/// </summary>
		private void OnCombineStartEnd(RequestObject request)
		{
			var response = request.GetJson();
			this.id = (int)response["user_combine_id"];
			this.complete_date = (string)response["complete_date"];
			this.item_list = JsonMapper.ToObject<List<ItemPair>>(response["out_item_pairs"].ToJson());
			this.IsWaiting.Value = false;
		}

		public void CombineBegin()
		{
			this.IsCompleted = false;
		}

		public void CombineFinish()
		{
			// Status and IsCompleted change only locally; no request is sent here.
			this.status = 2;//-> wait
			this.IsCompleted = true;
		}

		public void CombineComplete()
		{
			var request = API.CombineComplete(this.user_obj_id, this.id);
		}

		public override string ToString()
		{
			return String.Format("id: {0}, combine_id: {1}, user_obj_id: {2}, status: {3}",
			id, combine_id, user_obj_id, status);
		}
	}
}
