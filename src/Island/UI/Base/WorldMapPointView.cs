/*
 * One stage marker on the world map: a pointer with a name plate and a lock icon. SetParam fills
 * it in. Start wires the pointer so a tap first stops every other pointer's tween through the
 * parent, then asks for the guide popup and starts its own tween; the message button only asks for
 * the popup. The current lock icon state decides which popup layout the parent shows.
 */
using System;
using UnityEngine;

using UniRx;
using Island.Base;

namespace Island.UI.Base
{
	public class WorldMapPointView : AbstractBlock
	{
		public UILabel m_lblStageName;
		public GameObject m_objNamePlate;
		public GameObject m_objLock;
		public UISprite m_SprPointer;
		public UIButton m_btnPointer;
		public UIButton m_btnMessage;
		public TweenPosition m_twnPointer;
		public WorldMapManager m_parent;
		public  int m_index;

		private void Start ()
		{
		
			m_twnPointer.enabled = false;
			m_objNamePlate.SetActive ( true );

			m_btnPointer.AsClickObservable ()
				.Subscribe ( _ => {
					m_parent.On_SimpleTapWorldMap( m_objNamePlate );
					m_parent.dispGuideMessage (m_index, m_objLock.activeSelf );

					activePointer(true);
				} ).AddTo ( blockDisposables );
			
			m_btnMessage.AsClickObservable ()
				.Subscribe ( _ => {
					m_parent.dispGuideMessage (m_index, m_objLock.activeSelf );
				} ).AddTo ( blockDisposables );
		}

		/// <summary>
		/// パラメータをセットする
		/// </summary>
		/// <param name="index">ナンバリング</param>
		/// <param name="name">ステージ名</param>
		/// <param name="posLock">ステージのロック/アンロック。</param>
		public void SetParam(int index, string name, bool posLock)
		{
			m_index = index;
			m_lblStageName.text = name != null ? name : "未開地";
			m_objLock.SetActive ( posLock );
			// Index 0 never looks locked: its lock icon is scaled to zero and it always uses the
			// yellow sprite, even though posLock still sets m_objLock active.
			if (index != 0) {
				m_SprPointer.spriteName = posLock ? "icon_mapPointBlue" : "icon_mapPoint_yellow";
			} else {
				Vector3 lockScale = m_objLock.transform.localScale;
				lockScale.x = lockScale.y = lockScale.z = 0f;
				m_objLock.transform.localScale = lockScale;
				m_SprPointer.spriteName = "icon_mapPoint_yellow";
			}
		}

		public void activePointer(bool sw)
		{
			m_twnPointer.enabled = sw;
			// Turning off stops only the tween; the name plate stays visible.
			if (sw) {
				m_objNamePlate.SetActive (sw);
			}
		}

		public void ClosePop()
		{
		}
	}

}
