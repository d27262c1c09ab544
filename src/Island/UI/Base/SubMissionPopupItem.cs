/*
 * Draws one sub-mission row inside a popup. Create instantiates the prefab under a parent with
 * unit scale, and Awake finds its label and two markers. Render shows the sub-mission name and
 * turns on the Clear marker when clear_flag is 1, or the Diamond marker when it is 0. Any other
 * value shows neither marker.
 */
using UnityEngine;

namespace Island.UI.Base
{
	public class SubMissionPopupItem : MyMonoBehaviour
	{
		protected UILabel label;

		protected GameObject clear;

		protected GameObject diamond;

		public static SubMissionPopupItem Create(Transform parent)
		{
			GameObject gameObject = Util.Instantiate("Prefabs/NewUI/Base/SubMissionPopupItem");
			// Unit scale is set again after reparenting so the row is not scaled by its new
			// parent.
			gameObject.transform.parent = parent;
			gameObject.transform.localScale = Vector3.one;
			return gameObject.GetComponent<SubMissionPopupItem>();
		}

		protected override void Awake()
		{
			base.Awake();
			this.label = base.GetComponent<UILabel>();
			this.clear = base.cachedTransform.Find("Clear").gameObject;
			this.diamond = base.cachedTransform.Find("Diamond").gameObject;
		}

		public void Render(Island.Model.Mission.SubMission model)
		{
			this.label.text = model.Master.name;
			this.clear.SetActive(model.clear_flag == 1);
			this.diamond.SetActive(model.clear_flag == 0);
		}

		public void Show()
		{
			base.myGameObject.SetActive(true);
		}

		public void Hide()
		{
			base.myGameObject.SetActive(false);
		}
	}
}
