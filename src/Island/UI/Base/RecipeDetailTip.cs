/*
 * Shows a recipe's output item with its warehouse amount, and up to five input items, each
 * rendered with the warehouse amount against the amount the recipe needs. Awake creates the icons,
 * and Init is then called for each recipe.
 */
using UnityEngine;
using System.Linq;
using Island.Master;
using Island.Model;

namespace Island.UI.Base
{
	public class RecipeDetailTip : MyMonoBehaviour
	{
		protected ResourceIcon target;
		protected ResourceIcon[] icons;

		protected Island.Master.Recipe recipe;

		protected override void Awake()
		{
			base.Awake();
			
			target = ResourceIcon.Create(myTransform.Find("Target"), false, false, false, false);
			icons = Enumerable.Range(0, 5)
				.Select(i => myTransform.Find("Recipe/Grid/ResourceIconContainer" + i + string.Empty))
				.Select(t => ResourceIcon.Create(t, false, false, true, false))
				.ToArray();
		}
		
		public void Init(Island.Master.Recipe recipe)
		{
			this.recipe = recipe;
			
			// Only the first output pair is shown, and First throws if the recipe has no output
			// pairs.
			var outitem = recipe.out_item_pairs.First().item_id;
			
			target.Render(new ItemPair(outitem, GlobalObject.Instance.UserWarehouse.GetItemAmount(outitem)), 0, ResourceIcon.AmountType.Bottom);
			
			// Slots beyond the recipe's inputs are hidden, e.g. 3 inputs show icons 0 to 2 and
			// hide 3 and 4; inputs past the fifth are not shown.
			for (int i=0; i<icons.Length; i++)
			{
				var icon = icons[i];
				if (i < recipe.in_item_pairs.Count) 
				{
					var pair = recipe.in_item_pairs[i];
					
					var amount = GlobalObject.Instance.UserWarehouse.GetItemAmount(pair.item_id);
					icon.Render(new ItemPair(pair.item_id, amount), pair.amount, ResourceIcon.AmountType.ShowNeed);
					icon.Show();
				}
				else 
				{
					icon.Hide();
				}
			}
		}
		
		public void Show()
		{
			myGameObject.SetActive(true);
		}
		
		public void Hide()
		{
			myGameObject.SetActive(false);
		}
		
		protected void OnDestroy()
		{
			recipe = null;
		}
	}
}
