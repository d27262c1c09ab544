/*
 * Plays a guide scenario as pages of bird dialogue, each page optionally showing an item icon,
 * reading every page from the Scenario master by scenario ID and order ID. Init loads page 1 and
 * sets a one-second delay. Update then passes the queued text to the typewriter once that delay
 * has run out. checkPage reads the next order each time it is called. When no page is found, it
 * appends the scenario ID to GameManager.fGuideScenario and saves that string to PlayerPrefs.
 * Start caches the overlay button and the bird's tween scales, which LockBird uses.
 */
using Island.Master;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UniRx;
using UnityEngine;

namespace Island.UI.QuestResult
{
	public class GuideScenarioManager : AbstractBlock
	{
		const int NUM_SCN_IDLE = 0;
		const int NUM_SCN_WAIT = 1;
		const int NUM_SCN_CLOSE = 2;

		public Island.Tutorial.TypeWriterFx m_textPlane;
		public GuideScenarioItemView m_viewItem;
		public Island.Tutorial.Bird m_clsBird;

		private float m_scaleToX = 0;
		private float m_scaleToY = 0;
		private float m_scaleFromX = 0;
		private float m_scaleFromY = 0;
		private TweenScale m_clsTweenScale;
		private SpriteRenderer m_clsSpriteRender;

		public int m_scenarioID;

		private int m_orderID;

		protected GameObject button;

		public override bool CanBack
		{
			get { return false; }
		}

		public IObservable<UIButton> OnButton
		{
			get
			{
				// button is assigned in Start, so this is usable only after Start has run.
				return button.GetComponent<UIButton>().AsClickObservable();
			}
		}

		void Start()
		{
			// The block starts hidden; Animate makes it active again once the base Show emits.
			gameObject.SetActive(false);
			base.Start();
			button = cachedTransform.Find("Overlay").gameObject;

			m_clsBird.Play(Island.Tutorial.Bird.Anime.Normal);
			m_clsTweenScale = m_clsBird.objs[0].GetComponent<TweenScale>();
			m_clsSpriteRender = m_clsBird.objs[0].GetComponent<SpriteRenderer>();
			Vector3 p;
			p = m_clsTweenScale.from;
			var p2 = m_clsTweenScale.to;
			m_scaleToX = p2.x;
			m_scaleToY = p2.y;
			m_scaleFromX = p.x;
			m_scaleFromY = p.y;
			Background = TextureBg.BgType.None;
		}

		/// <summary>
		/// Together these act as a one-item queue: SecnarioReader stores the text, and Update
		/// writes it when the timer allows.
		/// </summary>
		float m_waitTimer = 0;
		string m_sendText = "";
		void Update()
		{
			// After Init, the first page waits about one second of frames. Later pages queued by
			// checkPage find the timer already at zero and are written on the next frame.
			if (m_waitTimer > 0)
			{
				m_waitTimer -= Time.deltaTime;
				if (m_waitTimer > 0)
					return;
			}

			if (!string.IsNullOrEmpty(m_sendText))
			{
				m_textPlane.Write(m_sendText);
				m_sendText = "";
			}
		}

		public void Init(int id)
		{
			Debug.Log("■init:" + id);
			// An ID of 0 is ignored, leaving any earlier scenario state in place.
			if (id == 0)
			{
				return;
			}
			m_scenarioID = id;
			// m_orderID holds the next order to read: 2 after page 1 loads, or 0 if page 1 is
			// missing.
			m_orderID = SecnarioReader(m_scenarioID, 1);
			m_waitTimer = 1;
		}

		private int SecnarioReader(int scenario_id, int order_id)
		{
			Debug.Log("SecnarioReader");
			var scn = Island.Master.Scenario.Get(scenario_id, order_id);
			Debug.Log("SecnarioReader:scn = " + scn);
			if (scn == null)
			{
				// 0 tells callers that no page exists at this order.
				return 0;
			}
			Debug.Log("SecnarioReader:set:" + m_clsBird);
			m_sendText = scn.chara_text;
			m_clsBird.Play((Island.Tutorial.Bird.Anime)scn.chara_img_id);
			Debug.Log("SecnarioReader:view item:" + m_viewItem + ":" + scn.resource_id);
			// An item icon is shown only when both the resource type and the resource ID are
			// non-zero.
			if (scn.resource_type != 0 && scn.resource_id != 0)
			{
				m_viewItem.SetItem(new int[] { scn.resource_id });
			}
			else
			{
				m_viewItem.ClearItem();
			}
			Debug.Log("SecnarioReader close");
			return order_id + 1;
		}

		void LockBird()
		{
			// Setting the tween target to its start scale stops it from growing, and the sprite is
			// dimmed to half brightness.
			m_clsTweenScale.to.x = m_scaleFromX;
			m_clsTweenScale.to.y = m_scaleFromY;
			m_clsSpriteRender.color = new Color(0.5f, 0.5f, 0.5f);
			m_clsBird.Play(Island.Tutorial.Bird.Anime.Normal);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		protected override IObservable<Unit> Show(bool fromBefore)
		{
			Debug.Log("■　Show");
			var iobservable = base.Show(fromBefore);
			iobservable.Subscribe(_ =>
			{
				StartCoroutine(Animate());
			});
			return iobservable;
		}

		protected IEnumerator Animate()
		{
			gameObject.SetActive(true);
			yield return null;
		}

		public bool checkAlreadyRead(int id)
		{
			Debug.Log("checkAlreadyRead : " + GameManager.fGuideScenario);
			return true;
		}

		public bool checkPage()
		{
			// 0 means Init never accepted a scenario.
			if (m_scenarioID == 0) return false;
			m_orderID = SecnarioReader(m_scenarioID, m_orderID);
			Debug.Log("checkPage:" + m_orderID);
			// Once a lookup finds no page, the scenario is recorded as read; for example, "3,"
			// with ID 7 becomes "3,7,".
			if (m_orderID == 0)
			{
				GameManager.fGuideScenario = GameManager.fGuideScenario + m_scenarioID + ",";
				PlayerPrefs.SetString("GuideScenarioFlag", GameManager.fGuideScenario);
				return true;
			}
			return false;
		}
	}
}
