/*
 * Popup window showing a stage's name and guide text on the world map. Create spawns it from a
 * prefab, SetParam picks the layout and fills the labels, and callers push it. Start wires the
 * buttons so each pops the popup; OK also asks the map manager to open the dream-note view and
 * then deactivates the popup.
 */
using System;

using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
	/// <summary>
	/// ワールドマップで表示するメッセージウィンドウ
	/// </summary>
	public class WorldMapMessage : AbstractPopup
	{
		public const int UNLOCK = 0;
		public const int LOCK = 1;
		public UILabel m_lblName;
		public UILabel m_lblMessage;
		public GameObject m_objOk;
		public GameObject m_objNg;
		public GameObject m_objNext;
		public GameObject m_objLock;
		public GameObject m_objGuide;
		private WorldMapManager m_parent;
		/// <summary>
		/// Holds the three button subscriptions made in Start.
		/// </summary>
		protected CompositeDisposable disposables = new CompositeDisposable ();
		private UIButton m_btnOk;
		private UIButton m_btnNg;
		private UIButton m_btnNext;


		public static WorldMapMessage Create ()
		{
			GameObject o = Util.Instantiate ( "Prefabs/NewUI/WorldMap/WorldMapMessagePopup" );
			return o.GetComponent<WorldMapMessage> ();
		}


		private void Start ()
		{
			m_btnOk = m_objOk.GetComponent<UIButton> ();
			m_btnNg = m_objNg.GetComponent<UIButton> ();
			m_btnNext = m_objNext.GetComponent<UIButton> ();

			m_parent = FindObjectOfType<WorldMapManager> ();

			m_btnOk.AsClickObservable ()
				.Subscribe ( _ => {
					Fragments.Pop ( 1, false );
					m_parent.OpenGetherDreamNote ();
					gameObject.SetActive(false);
				} ).AddTo ( disposables );

			m_btnNg.AsClickObservable ()
				.Subscribe ( _ => {
					Fragments.Pop ( 1, false );
				} ).AddTo ( disposables );

			m_btnNext.AsClickObservable ()
				.Subscribe ( _ => {
					Fragments.Pop ( 1, false );
				} ).AddTo ( disposables );
		}

		public WorldMapMessage SetParam ( int type, string name, string message, bool mesLock )
		{
			Vector3 scrollPos = m_objGuide.transform.localPosition;
			// UNLOCK shows the Ok and Ng buttons and places the guide at y -10; any other type
			// hides both and places it at y -40.
			if ( type == UNLOCK ) {
				m_objOk.SetActive ( true );
				m_objNg.SetActive ( true );
				scrollPos.y = -10f;
			} else {
				m_objOk.SetActive ( false );
				m_objNg.SetActive ( false );
				scrollPos.y = -40f;
			}
			m_objGuide.transform.localPosition = scrollPos;
			// The lock icon follows mesLock, independently of type.
			m_objLock.SetActive ( mesLock );
			// A null name falls back to a fixed placeholder label.
			m_lblName.text = name != null ? name : "未開地";
			m_lblMessage.text = message;
			return this;
		}

		public void Open ()
		{
			gameObject.SetActive(true);
		}
	}
}
