/*
 * Builds the combine menu for an avatar facility from recipes linked to items the user holds, not
 * from recipes tied to the facility.
 */
using System.Linq;
using Island.Master;
using Island.Model;

namespace Island.Base
{
	public class GridContentAvatar : GridContentConvert
	{
		protected override void ShowCombineMenu(){
			var avatarRecipes = GlobalObject.Instance.UserWarehouse
				.Where(item => 0 < item.amount)
				.Where(item => 0 != Master.Item.Get(item.item_id).avatar_combine_id)
				// 自己が所持しているアバター専用コンテンツの生産レシピをピックアップ
				.Select(item => Master.Recipe.Get(Master.Item.Get(item.item_id).avatar_combine_id))
				// ユーザーレベルが必要レベル以上のレシピをピックアップ
				.Where(r => r.need_user_lv <= Singleton<User>.Instance.user_info.lv)
				// 並び替え1. 必要LV
				// 並び替え2. レシピの生産先ID（おそらく製作物毎）
				.OrderBy(r => r.need_user_lv)
				.ThenBy(r => r.combine_id)
				.ToList()
			;

			// Same slot call as the base facility menu, so only the recipe source differs.
			combineSlot.Show(this, avatarRecipes, Model.Master.input_recipe_cnt);
		}
	}
}
