using System.Collections;
using System.Linq;
using UnityEngine;

namespace Island.UI.Base
{
	public partial class WorldMapManager
	{
		/// <summary>
		/// Fills the stage pointers from their hooks: the first stage is always open, stage n opens with the dream
		/// note category n.
		/// </summary>
		private IEnumerator InitWorldMapPointer ()
		{
			yield return null;
			for (int i = 0; i < MAX_STAGE; i++) {
				var hook = m_objPointerHook [i];
				var view = hook != null ? hook.GetComponentInChildren<WorldMapPointView> () : null;
				m_viewPointer [i] = view;
				if (view == null) continue;
				view.m_parent = this;
				bool opened = i == 0 || GlobalObject.Instance.UserMissionCategories.Any (c => c.category_id == i + 1 && c.Opened);
				view.SetParam (i, view.m_lblStageName.text != "" ? view.m_lblStageName.text : null, !opened);
			}
		}
	}
}
