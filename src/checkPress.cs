/*
 * Disables map drag-scrolling while more than one finger is down on a press, and re-enables it
 * once all touches end.
 */
using UnityEngine;

using Island.Base;
using Island.UI.Base;

public class checkPress:MonoBehaviour
{
	public BoxCollider m_uiBoxCollider;
	public UIDragScrollView m_uiDragScrollView;
	public WorldMapManager m_parent;

	private bool m_swPress = false;

	private void Start ()
	{
		
	}

	private void Update ()
	{
		recoverCollider ();
	}

	void OnPress ( bool isDown )
	{
		bool isOn = true;
		
		if ( EasyTouch.GetTouchCount () > 1 ) {
			isOn = false;
		}
		m_uiDragScrollView.enabled = isOn;
		m_swPress = true;
		if ( isDown ) {
			// The start of a press also stops every stage pointer's tween through the map manager.
			m_parent.On_SimpleTapWorldMap(null);
		}
	}

	public void recoverCollider()
	{
		if( m_swPress ) {
			if ( EasyTouch.GetTouchCount () == 0 ) {
				m_uiDragScrollView.enabled = true;
				m_swPress = false;
			}
		}
	}
}
