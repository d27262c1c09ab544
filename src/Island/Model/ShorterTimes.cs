using System;
using System.Linq;
using UniRx;
using Island.Base;

namespace Island.Model
{
	/// <summary>
	/// Finishing a build, upgrade or combine at once for diamonds: one diamond for each started 10 minutes left.
	/// </summary>
	public static class ShorterTimes
	{
		public const int SecondsPerCrystal = 600;

		public static int GetCrystalAmount(int seconds)
		{
			return seconds <= 0 ? 0 : (seconds + SecondsPerCrystal - 1) / SecondsPerCrystal;
		}

		public static int GetCrystalAmount(DateTime completeDate)
		{
			return GetCrystalAmount((int)Math.Ceiling((completeDate - Timer.NowDateTime()).TotalSeconds));
		}

		/// <summary>
		/// Sends the finish-now request for what the facility is doing (its earliest running combine, else its
		/// build or upgrade); false when there is nothing to finish or too few diamonds. The diamonds the server
		/// took are taken here too and the completion comes due at once.
		/// </summary>
		public static bool DoShorterTimes(GridContent content)
		{
			var model = content.Model;
			var recipe = (content is AbstractGridContentConvert || content is GridContentGroupCombine)
				? GlobalObject.Instance.UserRecipeModel.Where(r => r.user_obj_id == model.id && r.status == 1 && r.CompleteDate != null)
					.OrderBy(r => r.CompleteDate).FirstOrDefault()
				: null;
			DateTime? completeDate = recipe != null ? recipe.CompleteDate : model.CompleteDate;
			bool building = model.State == Content.FacilityState.Building, upgrading = model.State == Content.FacilityState.Upgrading;
			if (completeDate == null || (recipe == null && !building && !upgrading)
				|| !User.Instance.CanConsumeDiamond(GetCrystalAmount(completeDate.Value))) {
				return false;
			}
			var request = recipe != null ? API.CombineImmediateComplete(model.id, recipe.id)
				: building ? API.BuildImmediateComplete(model.id) : API.UpgradeImmediateComplete(model.id);
			request.Subscribe(r => {
				User.Instance.ConsumeDiamond(new DiamondSub(r.GetJson()));
				if (recipe != null) {
					recipe.CompleteDate = Timer.NowDateTime();
				} else {
					model.CompleteDate = Timer.NowDateTime();
				}
			});
			return true;
		}
	}
}
