/*
 * Creates small button menus under the UI camera and keeps them over a camp facility: each
 * LateUpdate maps the facility's world position through the base camera to the screen, then back
 * into UI space. Subclasses find their buttons in Awake and forward clicks as events carrying the
 * tracked facility. Hide destroys the menu, so a new one is created for each use.
 */
using UnityEngine;
using Island.Base;

namespace Island.UI.Base
{
	/// <summary>
	/// A menu that floats over a camp facility on the UI camera while the player handles it.
	/// </summary>
	public abstract class GridContentMenu : MyMonoBehaviour
	{
		protected GridContent target;

		protected static T CreateMenu<T>(string path) where T : GridContentMenu
		{
			var go = Util.Instantiate(path);
			// Setting transform.parent keeps the world transform, so the scale is reset to one
			// afterwards to give the prefab its own size under the UI camera.
			go.transform.parent = GameObject.Find("UI Root/Camera").transform;
			go.transform.localScale = Vector3.one;
			return go.GetComponent<T>();
		}

		protected UIButton Button(string path)
		{
			var button = myTransform.Find(path).GetComponent<UIButton>();
			return button;
		}

		public void SetTrackingTarget(GridContent content)
		{
			target = content;
			// Positions the menu at once instead of waiting for the next LateUpdate, so it does
			// not show for a frame at its prefab position.
			LateUpdate();
		}

		protected void LateUpdate()
		{
			if (target == null || BaseCamera.Instance == null || UICamera.mainCamera == null) return;
			var pos = BaseCamera.Instance.Camera.WorldToScreenPoint(target.Transform.position);
			// The depth from the 3D camera is dropped; only the screen x and y carry over to the
			// UI camera.
			pos.z = 0;
			myTransform.position = UICamera.mainCamera.ScreenToWorldPoint(pos);
		}

		public void Hide()
		{
			target = null;
			Destroy(myGameObject);
		}
	}

	/// <summary>
	/// Rotate, store and upgrade buttons over a facility being moved.
	/// </summary>
	public class GridContentMovingMenu : GridContentMenu
	{
		public event System.Action<GridContent> OnRotation;
		public event System.Action<GridContent> OnStore;
		public event System.Action<GridContent> OnUpgrade;

		UIButton rotation, store, upgrade;

		public static GridContentMovingMenu Create()
		{
			return CreateMenu<GridContentMovingMenu>("Prefabs/NewUI/Base/GridContentMovingMenu");
		}

		protected override void Awake()
		{
			base.Awake();
			rotation = Button("Rotation/Button");
			store = Button("Store/Button");
			upgrade = Button("Upgrade/Button");
			// Handlers receive whatever target is set at click time, which is null before
			// SetTrackingTarget and after Hide.
			EventDelegate.Add(rotation.onClick, () => { if (OnRotation != null) OnRotation(target); });
			EventDelegate.Add(store.onClick, () => { if (OnStore != null) OnStore(target); });
			EventDelegate.Add(upgrade.onClick, () => { if (OnUpgrade != null) OnUpgrade(target); });
		}

		public void EnableAll(bool enable)
		{
			rotation.isEnabled = store.isEnabled = upgrade.isEnabled = enable;
		}

		public void EnableUpgradeButton(bool enable)
		{
			upgrade.isEnabled = enable;
		}
	}

	/// <summary>
	/// Yes / no buttons over a facility being placed (built, restored or dumped).
	/// </summary>
	public class GridContentBuildingMenu : GridContentMenu
	{
		public event System.Action<GridContent> OnYes;
		public event System.Action<GridContent> OnNo;

		UIButton yes, no;

		public static GridContentBuildingMenu Create()
		{
			return CreateMenu<GridContentBuildingMenu>("Prefabs/NewUI/Base/GridContentBuildingMenu");
		}

		protected override void Awake()
		{
			base.Awake();
			yes = Button("Yes/Button");
			no = Button("No/Button");
			EventDelegate.Add(yes.onClick, () => { if (OnYes != null) OnYes(target); });
			EventDelegate.Add(no.onClick, () => { if (OnNo != null) OnNo(target); });
		}

		public void EnableNo(bool enable)
		{
			no.isEnabled = enable;
		}
	}
}
