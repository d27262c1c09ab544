/*
 * Drives a grid-editing scene: facilities are picked from a fixed button list, placed by dragging,
 * committed or cancelled through menus, and exported as a tab-separated list. Start finds scene
 * objects and wires touch and button handlers. It then posts a server request, and the response
 * builds empty user map and recipe models for the grid. Touch handlers share touchStarted,
 * cameraMoveTouchStarted, dragContent and selectedContent. Only one facility is dragged at a time,
 * and starting a new drag first ends or cancels the old one.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using LitJson;
using System.Linq;
using Island.Base;
using Island.Model;
using Island.UI.Base;

namespace Island.Tool
{
	public class BaseInit : MonoBehaviour
	{
		private const string DIR_OUTPUT = "Capture";
		/// <summary>
		/// Relative to the working directory; each export overwrites it.
		/// </summary>
		private const string PATH_OUTPUT = "Capture/output.txt";

		private HttpClient httpClient;

		private BaseCamera baseCamera;
		private Grid grid;

		private GameObject objGrid;
		private GridContent touchContent;
		private GridContent dragContent;
		private GridContentBuildingMenu gridContentBuildingMenu;
		private GridContentMovingMenu gridContentMovingMenu;
		private GridContent selectedContent;

		/// <summary>
		/// Each id needs a scene object named Facility plus the id, carrying a UIButton. The list
		/// is filled in Awake so that Delegates can use it from Start.
		/// </summary>
		private List<int> listObjId = new List<int>();
		/// <summary>
		/// touchStarted spans one single-finger touch from start to up. cameraMoveTouchStarted
		/// marks that this touch pans the camera rather than the dragged facility.
		/// </summary>
		private bool touchStarted;
		private bool touchMoved;
		private bool cameraMoveTouchStarted;


		/// <summary>
		/// Read once in Start and used to scale pinch deltas.
		/// </summary>
		private float dpi;


		private Dictionary<int, UIButton> dicObjButton = new Dictionary<int, UIButton>();
		private UIButton btnOutput;

		private void Awake()
		{

			listObjId.Add (4010001);
			listObjId.Add (4010002);
			listObjId.Add (4010003);
			listObjId.Add (4010004);
			listObjId.Add (4010005);
			listObjId.Add (4010006);
			listObjId.Add (4010007);
			listObjId.Add (4010008);
			listObjId.Add (4010009);

		}

		private void Start()
		{
			baseCamera = FindObjectOfType<BaseCamera>();
			grid = FindObjectOfType<Grid>();


			objGrid = GameObject.Find("ObjList/ScrollPanel/Grid");
			btnOutput = GameObject.Find("OutputButton").GetComponent<UIButton>();

			// Runs after btnOutput is found, because Delegates binds its click handler.
			Delegates();

			dpi = Screen.dpi;

			WWWForm form = new WWWForm();
			httpClient =gameObject.AddComponent<HttpClient>();
			httpClient.HttpResponseReceived += OnReceivedTop;
			httpClient.Post( "http://island.sydabex.jp/Top/index", form );
		}

		// ______________________________________________________________
		public void Delegates()
		{
			// Both tap handlers are subscribed to SimpleTap, so every tap reaches each of them.
			EasyTouch.On_SimpleTap += OnClickGridContent;
			EasyTouch.On_SimpleTap += OnClickGround;
			EasyTouch.On_TouchStart += OnTouchStart;
			EasyTouch.On_Swipe += OnDragMove;
			EasyTouch.On_Drag += OnDragMove;
			EasyTouch.On_TouchUp += OnTouchUp;
			EasyTouch.On_PinchIn += On_PinchIn;
			EasyTouch.On_PinchOut += On_PinchOut;
			EasyTouch.On_LongTapStart += OnFacilityLongTapStart;


			foreach (int id in listObjId)
			{
				var button = GameObject.Find("Facility" + id);

				var btn = button.GetComponent<UIButton>();
				dicObjButton.Add(id,btn);
				EventDelegate.Add(btn.onClick,OnClickFacilityButton);

			}

			//建物出力
			EventDelegate.Add(btnOutput.onClick,OnClickOutputButton);
		}

		// ______________________________________________________________
		//服务器返回顶数据
		private void OnReceivedTop(System.Object sender, System.EventArgs e)
		{
			WWW response = ((HttpClient)sender).GetResponse();

			if (string.IsNullOrEmpty(response.error))
			{
				Debug.Log("response:" + response.text);

				JsonData jsonData = JsonMapper.ToObject(response.text);

				// Models are built unless the response has install_flag equal to 1; a missing key
				// counts as not set.
				if (!(Util.JsonDataContainsKey(jsonData, "install_flag") && (int)jsonData["install_flag"] == 1))
				{
					MapModel<Content> mapUser = new MapModel<Content>();
					mapUser.SetUser(User.Instance.user_info);
					GlobalObject.Instance.UserMapModel = mapUser;
					Recipes<Recipe> recipes = new Recipes<Recipe>();
					GlobalObject.Instance.UserRecipeModel = recipes;

					StartCoroutine(grid.SetModel(GlobalObject.Instance.UserMapModel, GlobalObject.Instance.UserRecipeModel));
				}
			}
			else
			{
				Debug.Log("request failed");
				Debug.Log(response.error);
			}

			// The client is removed after success or failure, so each Start sends one request.
			Destroy(httpClient);
			httpClient = null;
		}

		// ______________________________________________________________
		//选择设施
		private void Select(GridContent facility)
		{
			//建物是否已被选择
			if (selectedContent != null)
				selectedContent.Unselect();

			selectedContent = facility;
			selectedContent.Select();
		}

		// ______________________________________________________________
		//选择设施非选择状态
		private void Unselect()
		{
			// Only unmarks the content; selectedContent still refers to it.
			if (selectedContent != null)
				selectedContent.Unselect();
		}

		// ______________________________________________________________

		private void OnClickFacilityButton()
		{
			Debug.Log("click button");

			// Maps the clicked button back to its id; if UIButton.current matches no entry, the
			// default pair gives id 0.
			var id = dicObjButton.FirstOrDefault(x => x.Value == UIButton.current).Key;

			Debug.Log("click:" + id);

			Content content = new Content(id);
			//新建造生成中的建筑
			content.Master.obj_type = 304;

			GridContent gridContent = grid.CreateGridContent(content);

			//画面中央点和Y位置零交差位置计算
			Vector3 touchPosition = baseCamera.ScreenPositionToYZeroPosition(new Vector2(Screen.width / 2, Screen.height / 2));

			//移动到光标位置
			grid.MoveContentToPosition(gridContent, touchPosition);

			//可否设置设施并拖动
			DragGridContentStart(gridContent);

			//建物建设菜单
			gridContentBuildingMenu = gridContent.PrepareForBuilding(false);

			// The new content is treated as Moving, so a ground tap commits it through
			// OnClickGround.
			gridContent.Model.State = Content.FacilityState.Moving;



			// The building menu is created after DragGridContentStart because ending or cancelling
			// an earlier drag there calls HideGridContentMenu, which clears
			// gridContentBuildingMenu. Yes commits the placement and No cancels it.
			gridContentBuildingMenu.OnYes += DragGridContentEnd;
			gridContentBuildingMenu.OnNo += DragGridContentCancel;


		}

		/// <summary>
		/// Writes one line per grid content: x, y, obj_id and a constant 1, tab-separated. For
		/// example, content at (3, 5) with obj_id 4010002 gives 3, 5, 4010002 and 1 separated by
		/// tabs.
		/// </summary>
		private void OnClickOutputButton()
		{

			Debug.Log("Output");

			if(!Directory.Exists(DIR_OUTPUT))
			{
				Directory.CreateDirectory(DIR_OUTPUT);
			}

			// Shift_JIS is only available from GetEncoding once the code-pages provider is
			// registered.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			Encoding encoding = Encoding.GetEncoding("Shift_JIS");

			StreamWriter writer = new StreamWriter(PATH_OUTPUT,false,encoding);

			foreach(var pair in grid.Contents)
			{
				var c = pair.Value.Model;
				Debug.Log("obj_id:" + c.obj_id + "x:" + c.x_1 + " y:" + c.y_1  );

				writer.WriteLine(c.x_1 + "\t" + c.y_1  +"\t" + c.obj_id+ "\t" + 1);

			}

			writer.Close();


		}




		// ______________________________________________________________
		//设施点击
		private void OnClickGridContent(Gesture gesture)
		{
			// While a facility is being dragged, taps do not change the selection.
			if (dragContent != null) return;

			//选择点击处的某一建物
			GridContent gridContent = GetHitGridContentFar(gesture.position);

			if (gridContent != null)
			{
				//选择设施
				Select(gridContent);
			}
		}

		// ______________________________________________________________
		//设施以外点击
		private  void OnClickGround(Gesture gesture)
		{
			//点击处的碰撞测试
			RaycastHit hit;
			// Taps that miss the Ground layer do nothing, not even unselect.
			if (!baseCamera.Raycast("Ground", gesture.position, out hit)) return;

			// A ground tap during a drag in Building, Completion or Moving state commits it; other
			// states leave the drag as is.
			if (dragContent != null)
			{
				//设施准备中状态的判断
				switch (dragContent.Model.State)
				{
					case Content.FacilityState.Building:
					case Content.FacilityState.Completion:
					case Content.FacilityState.Moving:
						DragGridContentEnd(dragContent);
						break;
				}
			}

			//设施非选择状态
			Unselect();
		}

		// ______________________________________________________________
		//位置关系中，最先距离近的建物
		private GridContent GetHitGridContentFar(Vector2 screenPosition)
		{
			RaycastHit[] hits = baseCamera.RaycastAll("Object", screenPosition);
			if (hits.Length == 0) return null;

			// The hit with the greatest distance is taken. If the grid has no content for that
			// collider, a GridContent on the collider itself is returned, which may be null.
			RaycastHit hit = hits.OrderByDescending(h => h.distance).FirstOrDefault();

			GridContent content = grid.GetContentByGameObject(hit.collider.gameObject);

			return content != null ? content : hit.collider.gameObject.GetComponent<GridContent>();
		}

		// ______________________________________________________________
		//画面点击操作开始时
		private void OnTouchStart(Gesture gesture)
		{
			//3点以上局部扩张（2点以下开始）
			if (gesture.touchCount != 1) return;

			// Further touch starts are ignored until OnTouchUp clears touchStarted.
			if (!touchStarted)
			{
				touchStarted = true;
				touchMoved = false;

				//点击了碰撞方框测试的位置
				touchContent = null;
				GridContent gridContent = GetHitGridContentFar(gesture.position);


				// The touching colour is shown only when no drag is active; OnTouchUp restores it.
				if ((dragContent == null) && (gridContent != null))
				{
					gridContent.ChangeToTouchingColor(false);
					touchContent = gridContent;
				}


				//碰撞方框处理
				RaycastHit[] hits = baseCamera.RaycastAll("Object", gesture.position);
				bool isDragContentHit = false;
				if (dragContent != null)
				{
					foreach (RaycastHit hit in hits)
					{
						if (hit.collider.gameObject == dragContent.gameObject)
						{
							isDragContentHit = true;
							break;
						}
					}
				}

				// A touch that starts on the dragged facility moves it. Every other touch,
				// including any touch with no drag active, pans the camera.
				if ((dragContent != null) &&　isDragContentHit)
				{
					//可否拖动
				}
				else
				{
					cameraMoveTouchStarted = true;
				}
			}
		}

		// ______________________________________________________________
		//画面滑动操作开始时
		private void OnDragMove(Gesture gesture)
		{
			if (gesture.touchCount != 1) return;

			if (touchStarted)
			{
				//没有操作
				if (gesture.deltaPosition == Vector2.zero) return;

				touchMoved = true;

				// The facility follows the finger only if the touch began on it.
				if (!cameraMoveTouchStarted && dragContent != null)
				{
					DragGridContentMove(gesture.position);
				}
				else
				{
					baseCamera.Drag(gesture);
				}
			}
		}

		// ______________________________________________________________
		//画面点击吗结束时（上画面，$item可选（建设）编辑画面和选择角色画面中被调用）
		private void OnTouchUp(Gesture gesture)
		{
			if (touchStarted)
			{
				//点击位置的物体的颜色
				if (touchContent != null)
				{
					touchContent.ChangeToDefaultColor(false);
				}

				// touchMoved is not reset here; it is set again in the next touch's start.
				touchStarted = false;
				cameraMoveTouchStarted = false;
			}
		}

		// ______________________________________________________________
		//设施拖动开始（习得）
		private void DragGridContentStart(GridContent content)
		{
			Debug.Log("DragGridContentStart");

			//拖动设施判断
			if (dragContent != null)
			{
				// An unfinished drag is resolved first: one still in PrepareForBuilding is
				// cancelled, and any other state is committed.
				switch (dragContent.Model.State)
				{

					case Content.FacilityState.PrepareForBuilding:
						Debug.Log("cancel");
						DragGridContentCancel(dragContent);
						break;
					default:
						DragGridContentEnd(dragContent);
						break;
				}
			}

			//画面移动操作开始时
			cameraMoveTouchStarted = false;

			dragContent = content;

			dragContent.DragStart();
			Select(content);
		}

		// ______________________________________________________________
		//设施拖动中相应位置
		private void DragGridContentMove(Vector2 screenPosition)
		{
			if (dragContent == null) return;

			RaycastHit hit;
			//碰撞方框位置测试
			if (!baseCamera.RaycastThrough("Ground", screenPosition, out hit)) return;

			// Skipped when the ray through the ground finds no point, leaving the facility where
			// it was.
			grid.MoveContentToPosition(dragContent, hit.point);
		}

		// ______________________________________________________________
		//设施拖动结束 or 设施建设
		private void DragGridContentEnd(GridContent content)
		{
			// Works on dragContent, not on the argument. If AddToGrid refuses the spot,
			// PrepareForBuilding content keeps dragging and content in other states is cancelled.
			if (dragContent != null)
			{
				//设施setting状态确认（习得）
				if (dragContent.AddToGrid())
				{

					HideGridContentMenu();
					dragContent.DragEnd();

					switch (dragContent.Model.State)
					{
						case Content.FacilityState.PrepareForBuilding://初期状态，这个时候应该没有时间概念
							break;
						case Content.FacilityState.PrepareForRestore://读取状态，，由Grid执行，
							//生成中的状态
							break;
					}

					dragContent = null;
				}
				else
				{
					if (dragContent.Model.State != Content.FacilityState.PrepareForBuilding)
					{
						DragGridContentCancel(content);
					}
				}
			}
		}

		// ______________________________________________________________
		//设施拖动中止 or 新建造中
		private void DragGridContentCancel(GridContent content)
		{
			if (dragContent != null)
			{
				HideGridContentMenu();

				//如果在生成过程中
				if (grid.ContentExist(dragContent))
				{
					//回到原位置，setup状态
					dragContent.RevertMove();
					dragContent.DragEnd();
				}
				else
				{
					//新建造中的话直接删除
					DestroyImmediate(dragContent.gameObject);
				}

				dragContent = null;
			}
		}

		// ______________________________________________________________
		//菜单调用_拖动
		private void OnFacilityLongTapStart(Gesture gesture)
		{
			GridContent gridContent = null;

			gridContent = GetHitGridContentFar(gesture.position);
			// Long taps on nothing, on the facility already being dragged, or on Completion
			// content are ignored.
			if (gridContent == null || gridContent == dragContent || gridContent.Model.State == Content.FacilityState.Completion) return;

			//拖到设施可否判断（检查）
			DragGridContentStart(gridContent);

			//建物拖动菜单
			gridContentMovingMenu = gridContent.PrepareForMoving();

			gridContentMovingMenu.OnRotation += OnRotation;
			gridContentMovingMenu.OnStore += OnStore;
		}

		// ______________________________________________________________
		//菜单调用_旋转
		private void OnRotation(GridContent content)
		{
			content.Rotate();
		}

		// ______________________________________________________________
		//菜单调用_缩小（取消，设施显示画面，仓库存储）
		private void OnStore(GridContent content)
		{
			//本地执行（命令列表还没做）
			DestroyImmediate(content.gameObject);

			// The content is removed locally only, before the menu handlers are detached.
			HideGridContentMenu();
		}

		// ______________________________________________________________
		//设施菜单隐藏
		private void HideGridContentMenu()
		{
			// Handlers are removed before each reference is cleared, so a later menu gets only the
			// handlers attached to it.
			if (gridContentMovingMenu != null)
			{
				gridContentMovingMenu.Hide();
				gridContentMovingMenu.OnRotation -= OnRotation;
				gridContentMovingMenu.OnStore -= OnStore;
				gridContentMovingMenu = null;
			}

			if (gridContentBuildingMenu != null)
			{
				gridContentBuildingMenu.OnYes -= DragGridContentEnd;
				gridContentBuildingMenu.OnNo -= DragGridContentCancel;
				gridContentBuildingMenu.Hide();
				gridContentBuildingMenu = null;
			}
		}

		// ______________________________________________________________
		//寄过放大（缩小）
		private void On_PinchIn(Gesture gesture)
		{
			// The pinch delta is divided by dpi/326; at 652 dpi the scale is 2, so a deltaPinch of
			// 10 zooms by 5.
			float scale = dpi / 326;
			int delta = Mathf.RoundToInt(gesture.deltaPinch / scale);
			baseCamera.ZoomOut(delta,gesture);
		}

		// ______________________________________________________________
		//成果放大
		private void On_PinchOut(Gesture gesture)
		{
			float scale = dpi / 326;
			int delta = Mathf.RoundToInt(gesture.deltaPinch / scale);
			baseCamera.ZoomIn(delta,gesture);
		}
	}

}
