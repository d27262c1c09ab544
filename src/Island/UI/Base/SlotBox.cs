/*
 * Box that Slot spawns for each boxed set: it shows the item's icon, and its Position is where the
 * filled icons fly.
 */
using UnityEngine;

namespace Island.UI.Base
{
	public class SlotBox : MyMonoBehaviour
	{
		protected Icon icon;
		public Vector3 Position { get { return transform.position; } }
		protected override void Awake()
		{
			base.Awake ();
			icon = this.transform.Find ("Icon").GetComponent<Icon> ();
		}

		public void Render ( Island.Master.Item recipe )
		{
			icon.Render(recipe);
		}
	}
}
