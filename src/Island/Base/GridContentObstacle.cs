/*
 * Handles an obstacle tile on the island grid. Every obstacle shares one static FarmPopup, which
 * the first Awake creates under the UI camera. Selecting an obstacle shows the popup. When
 * ShowObstacle returns false, a message names the first item in del_item_pairs. RemoveFromGrid
 * acts only when Model.Remove succeeds: it takes the tile off the grid, plays a removal effect and
 * grants del_exp experience at the obstacle's position.
 */
using System.Linq;
using UnityEngine;
using UniRx;
using static Island.Model.Content;
using Island.Model.Quest;

namespace Island.Base
{
	public class GridContentObstacle : GridContent
	{
		/// <summary>
		/// Static, so later obstacles reuse the popup instead of creating another one.
		/// </summary>
		protected static UI.Base.FarmPopup popup;
		// Use this for initialization
		protected override void Awake()
		{
			base.Awake();
			if (popup == null)
			{
				var obj = Island.Util.Instantiate("Prefabs/UI/FarmPopup");
				var UIroot = GameObject.Find("UI Root/Camera");
				obj.name = "unko";
				obj.transform.parent = UIroot.transform;
				popup = obj.GetComponent<UI.Base.FarmPopup>();
			}
		}

		public override void Select()
		{
			base.Select();
			// A false result triggers a message naming the first item in del_item_pairs, if that
			// list has one.
			var result = popup.ShowObstacle(this);

			if (result == false)
			{
				var item = Model.Master.del_item_pairs.FirstOrDefault();
				if (item != null)
				{
					UI.MessageNotice.Instance.Show(string.Format("{0}を持っていません", Master.Item.Get(item.item_id).name));
				}
			}
		}

		public override void Unselect()
		{
			base.Unselect();
			popup.Hide();
		}

		public override void RemoveFromGrid()
		{
			// 障害物を取り除く
			bool removeReuslt = Model.Remove();

			// The grid removal, the effect and the experience gain all depend on Model.Remove
			// returning true.
			if (removeReuslt)
			{
				base.RemoveFromGrid();
				// 障害物破壊エフェクト
				GameObject effectObj = Island.Util.Instantiate("FX/802901_object_remove");
				effectObj.transform.position = myTransform.position;
				effectObj.transform.localScale = Vector3.one;
				// 障害物解除で拡張EXPゲット
				Singleton<Island.Model.User>.Instance.AddExp(Model.Master.del_exp, myTransform.position);
			}
		}
	}
}
