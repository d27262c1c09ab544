/*
 * Runs the world map screen: a pinch-zoomable, drag-scrollable map of stage pointers whose taps
 * open guide popups. Enabling the object resets the scroll, subscribes the pinch handlers, spawns
 * the cloud effect and starts the tutorial and pointer coroutines; disabling removes the
 * subscriptions and the effect. The pinch handlers only change m_mapScale within limits that
 * SetMapScaleLimit recomputes each frame. Update applies that scale to the map, and LateUpdate
 * clamps the scroll offset to the 2048-unit map. Show and Hide toggle the EasyTouch NGUI mode and
 * the background, and Hide deactivates the object behind a fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UniRx;
using UnityEngine;

using DG.Tweening;
using Island.Base;
using Island.Master;
using Island.Tutorial;

namespace Island.UI.Base
{
	public partial class WorldMapManager:AbstractBlock
	{
		/// <summary>
		/// Number of stage slots; the pointer arrays and GUIDE are indexed by stage index 0 to 10.
		/// </summary>
		private const int MAX_STAGE = 11;
		protected string titleText;
		/// <summary>
		/// 1-based id of the last unlocked stage whose guide was opened; dispGuideMessage sets it
		/// to index + 1.
		/// </summary>
		public static int selStageId = 1;
		
		public override string Title {
			get {
				return titleText;
			}
		}

		private Transform myTransform;
		private GameObject cameraAndSky;

		/// <summary>
		/// Set when the dream-note view is opened from the map popup, and cleared again in Show.
		/// </summary>
		public static bool swWorldMap;
		private bool m_fWaitFade;

		public override bool swScroll {
			get {
				return false;
			}
		}

		protected UIButton position;
		protected DreamNoteBlock dreamNoteBlock;
		protected MissionBlock missionBlock;
		protected CombineSlot combineSlot;

		public GameObject m_objMapScreen;
		public GameObject m_objMapScale;
		public GameObject m_objScrollView;
		public GameObject[] m_objPointerHook = new GameObject[MAX_STAGE];
		public BoxCollider m_uiBoxCollider;
		public UIScrollView m_uiScrollView;

		private WorldMapPointView[] m_viewPointer = new WorldMapPointView[MAX_STAGE];
		public WorldMapMessage m_message;
		/// <summary>
		/// True while this object is enabled: set in OnEnable and cleared in OnDisable.
		/// </summary>
		public static bool disp;
		private UIPanel panel;

		private void Awake ()
		{
			base.Awake ();

			myTransform = transform;
			cameraAndSky = GameObject.Find ( "CameraAndSky" );
			dreamNoteBlock = FindObjectOfType<DreamNoteBlock> ();
			missionBlock = FindObjectOfType<MissionBlock> ();
			combineSlot = GameObject.Find ( "UI Root/Camera" ).transform.FindChild ( "CombineSlot" ).GetComponent<CombineSlot> ();
		}

		/// <summary>
		/// Reference height used until Start reads the UIRoot manual height.
		/// </summary>
		const float TOUCH_REF_SCREEN_HEIGHT = 1136;
		/// <summary>
		/// Guide text per stage, indexed like m_viewPointer; locked stages other than index 0 show
		/// a fixed hint instead.
		/// </summary>
		private string[] GUIDE = new string[]{"木々の隙間から差し込む光と\n小鳥のさえずりが心地よい草原","太陽の光が海岸を照らし\nキラキラとまぶしく輝く海岸","あまりの高さに頂上が見えない\n根性を試される鉄壁の崖","危険な動植物に溢れる密林\n濃い霧が更に危険度を増幅させる","虹が出る時　水面上にも虹が現れ\n虹の円ができる神秘な湖","雲を真下に見ることができる\nまるで空の上にいるような夢の山路","マンモスが氷付けされていそうな\n見ているだけで凍える洞窟","頂上を目指すたび\n滝越しに見える世界に\n心が洗礼されてゆく滝","説明Ｉ３４５６７８９０１２３４\n５６７８９０１２３４５６７８９","説明Ｊ３４５６７８９０１２３４\n５６７８９０１２３４５６７８９","説明Ｋ３４５６７８９０１２３４\n５６７８９０１２３４５６７８９"};
		private float m_rootScreenHeight = TOUCH_REF_SCREEN_HEIGHT;
		private float m_mapScaleMin;
		private float m_mapScaleMax;
		private float m_mapScale;
		private GameObject m_objCloudEnter;
		/// <summary>
		/// While false, dispGuideMessage does nothing; OnEnable and Show set it, and Hide and
		/// closePopup clear it.
		/// </summary>
		private bool m_swViewMessage;

		private void Start ()
		{
			base.Start ();
			// ウィンドウ幅でマップ拡大縮小率を算出する。
			UIRoot rs = NGUITools.FindInParents<UIRoot> ( myGameObject );
			m_rootScreenHeight = rs.manualHeight;
			m_easyTouch = FindObjectOfType<EasyTouch> ();
			SetMapScaleLimit ();
			// Starts fully zoomed in, at twice the minimum scale.
			m_mapScale = m_mapScaleMax;
			// OnEnable has already run by now, so the map is deactivated here and the UI that
			// OnEnable hid is shown again.
			gameObject.SetActive ( false );
			if ( UIManager.Instance != null ) {
				UIManager.Instance.ShowAll ();
			}
			Debug.Log ( "uiRoot.manualHeight = " + rs.manualHeight );

		}

		/// <summary>
		/// ダイアログからワールドマップを開く
		/// </summary>
		private void goWorldMap ()
		{
			// 自身がアクティブとしていることをstaticで覚える
			swWorldMap = true;

			// Headerとダイアポップを表示させるためにPushする
			Fragments.Push ( missionBlock );

			// 背景を見えなくする
			TextureBg.Instance.SetBackground ( TextureBg.BgType.None );

		}

		private EasyTouch m_easyTouch;
		private void Update ()
		{
			// The limits are recomputed every frame to follow screen size changes; m_mapScale
			// itself is clamped only in the pinch handlers.
			SetMapScaleLimit ();
			Vector3 scale = m_objMapScale.transform.localScale;
			scale.x = m_mapScale;
			scale.y = m_mapScale;
			m_objMapScale.transform.localScale = scale;

		}

		private void LateUpdate ()
		{
			Vector3 scrollPos = m_objScrollView.transform.localPosition;
			float ratio = ( float )Screen.width / ( float )Screen.height;
			float parentHalfWidth;
			float parentHalfHeight;
			UIPanel myPanel = m_objScrollView.GetComponent<UIPanel> ();
			// The scroll view may move by half of the amount the 2048-unit map exceeds the clip
			// area on each axis; a clip width of 640 gives a range of ±704 on x.
			parentHalfHeight = ( 2048f - myPanel.clipRange.w ) / 2f;
			parentHalfWidth = ( 2048f - myPanel.clipRange.z ) / 2f;

			if ( 0 - parentHalfWidth >= scrollPos.x ) {
				scrollPos.x = 0 - parentHalfWidth;
			} else if ( parentHalfWidth <= scrollPos.x ) {
				scrollPos.x = parentHalfWidth;
			}
			if ( 0 - parentHalfHeight >= scrollPos.y ) {
				scrollPos.y = 0 - parentHalfHeight;
			} else if ( parentHalfHeight <= scrollPos.y ) {
				scrollPos.y = parentHalfHeight;
			}
			m_objScrollView.transform.localPosition = scrollPos;

		}

		public void dispGuideMessage ( int idx,bool posLock )
		{
			Debug.Log ( "■dispGuideMessage" );
			if ( !m_swViewMessage ) {
				return;
			}

			// Unlocked stages get the UNLOCK layout with their guide text and record selStageId
			// (idx 2 gives 3); locked stages get the LOCK layout, and only index 0 keeps its guide
			// text.
			if ( !posLock ) {
				IFragmentExtensions.PushTo ( WorldMapMessage.Create ().SetParam (
					WorldMapMessage.UNLOCK, m_viewPointer [idx].m_lblStageName.text, GUIDE [idx], posLock ), false );
				selStageId = idx + 1;
			} else {
				IFragmentExtensions.PushTo ( WorldMapMessage.Create ().SetParam (
					WorldMapMessage.LOCK, m_viewPointer [idx].m_lblStageName.text, idx != 0 ? "夢ブックをいっぱい達成すると\n行けるようになるよ！" : GUIDE [idx], posLock ), false );
			}

		}
		protected void closePopup(){
			m_swViewMessage = false;
		}

		/// <summary>
		/// マップサイズを制限する
		/// </summary>
		private void SetMapScaleLimit ()
		{
			Vector3 scale = m_objMapScreen.transform.localScale;
			// In portrait, the minimum scale is the root height over 2048; in landscape it is
			// multiplied by the aspect ratio. For height 1136 on 1136x640, that is 0.555 × 1.775 ≈
			// 0.985, with a maximum of about 1.97.
			if ( Screen.width < Screen.height ) {
				m_mapScaleMin = m_rootScreenHeight / 2048f;
			} else {
				float ratio = ( float )Screen.width / ( float )Screen.height;
				m_mapScaleMin = ( m_rootScreenHeight / 2048f ) * ratio;
			}
			m_mapScaleMax = m_mapScaleMin * 2.0f;
		}

		protected override IObservable<Unit> Show ( bool fromBefore )
		{
			swWorldMap = false;
			m_swViewMessage = true;
			titleText = string.Format ( "ワールドマップ" );
			// Hide switches this back on.
			m_easyTouch.enabledNGuiMode = false;

			TextureBg.Instance.Hide ( false );
			combineSlot.Hide ();

			base.Show ( fromBefore );

			return Observable.Return ( Unit.Default );
		}

		private IEnumerator putTutorial ()
		{
			// The tutorial explanation appears two seconds after the map is enabled.
			yield return new WaitForSeconds ( 2f ); Kinou.Explain ( Setsumei.worldmap, true );
		}

		public void OpenGetherDreamNote ()
		{
			goWorldMap ();
		}

		protected override IObservable<Unit> Hide ( bool toBefore )
		{
			m_swViewMessage = false;

			Debug.Log ( "■　Hide" );
			titlePlate.Hide ();
			m_easyTouch.enabledNGuiMode = true;

			// Stays false until the fade-out completes, then turns true as the fade-in starts.
			m_fWaitFade = false;
			// After the fade-out, raises OnHidden, deactivates the map (which runs OnDisable),
			// restores the UI and background, and fades back in; the method returns without
			// waiting for this.
			TransitionManager.Instance.FadeOut ( 1 ).Subscribe ( d => {
				OnHidden.Call ();
				myGameObject.SetActive ( false );
				UIManager.Instance.ShowAll ();
				m_fWaitFade = true; TransitionManager.Instance.FadeIn ();
				TextureBg.Instance.Hide ( true );
			} );

			return Observable.Return ( Unit.Default );
		}

		/// <summary>
		/// There is no separate hide animation; the fade in Hide provides the transition.
		/// </summary>
		protected override IObservable<Unit> HideAnimation ( bool toBefore )
		{
			Debug.Log ( "■　HideAnimation" );
			return Observable.Return ( Unit.Default );
		}

		private void OnEnable ()
		{
			disp = true;
			m_swViewMessage = true;
			Vector3 scrollPos = m_objScrollView.transform.localPosition;
			// Each enable resets the scroll to x 0, y -75.
			scrollPos.x = 0f; scrollPos.y = -75.0f;
			m_objScrollView.transform.localPosition = scrollPos;
			TextureBg.Instance.SetBackground ( TextureBg.BgType.None );
			// Matched by removals in OnDisable.
			EasyTouch.On_PinchIn += On_PinchInWorldMap;
			EasyTouch.On_PinchOut += On_PinchOutWorldMap;
			EasyTouch.On_PinchEnd += On_PinchEndWorldMap;

			// The cloud effect is parented to the map at its origin with unit scale, and destroyed
			// in OnDisable.
			var o = Pool.Load<GameObject> ( "Prefabs/Effects/Cloud_Enter" );
			m_objCloudEnter = Instantiate ( o, myTransform.position, Quaternion.identity ) as GameObject;
			m_objCloudEnter.transform.parent = gameObject.transform;
			m_objCloudEnter.transform.localScale = new Vector3 ( 1f, 1f, 1f );
			m_objCloudEnter.transform.localPosition = Vector3.zero;

			StartCoroutine ( putTutorial () );
			StartCoroutine ( InitWorldMapPointer () );

			if ( UIManager.Instance != null ) {
				UIManager.Instance.HideAll ();
			}
		}

		private void OnDisable ()
		{
			EasyTouch.On_PinchIn -= On_PinchInWorldMap;
			EasyTouch.On_PinchOut -= On_PinchOutWorldMap;
			EasyTouch.On_PinchEnd -= On_PinchEndWorldMap;
			Destroy ( m_objCloudEnter );
			m_objCloudEnter = null;
			disp = false;
		}
		private void On_PinchInWorldMap ( Gesture gesture )
		{
			Debug.Log ( "■　pinch in" );
			// Zoom changes by frame time times pinch delta over 5; a delta of 60 at 1/60 s changes
			// the scale by 0.2.
			float value = Time.deltaTime * gesture.deltaPinch / 5f;
			m_mapScale -= value;
			if ( m_mapScale < m_mapScaleMin ) {
				m_mapScale = m_mapScaleMin;
			}
		}
		private void On_PinchOutWorldMap ( Gesture gesture )
		{
			Debug.Log ( "■　pinch out" );
			float value = Time.deltaTime * gesture.deltaPinch / 5f;
			m_mapScale += value;
			if ( m_mapScale > m_mapScaleMax ) {
				m_mapScale = m_mapScaleMax;
			}
		}
		private void On_PinchEndWorldMap ( Gesture gesture )
		{
			Debug.Log ( "■　pinch end" );
		}

		public void On_SimpleTapWorldMap ( GameObject obj )
		{
			Debug.Log ( "■　SimpleTap" );
			// Stops the tween on every pointer except the one whose name plate matches obj;
			// passing null stops all of them.
			foreach ( var view in m_viewPointer ) {
				if ( view.m_objNamePlate == obj ) {
					continue;
				}

				view.activePointer ( false );
			}
		}
	}
}
