/*
 * Holds an X-by-Z table of cells built from a map model and one scene component per content entry,
 * and converts world positions to cell indices. Awake must run before SetModel, which fills the
 * cell lists it creates. SetModel runs as a coroutine that yields whenever a step passes a 16 ms
 * budget. It builds the cells, places each content, then resumes each recipe on the content whose
 * model id matches. Update ticks every registered content each frame, and OnDestroy disposes them
 * all.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Component = UnityEngine.Component;
using Object = UnityEngine.Object;
using Island.Model;
using UniRx;
using Model = Island.Model;

namespace Island.Base
{
	public class Grid : MonoBehaviour
	{
		public readonly Subject<GridContent> OnBuildStart = new Subject<GridContent>();
		public readonly Subject<GridContent> OnBuildEnd = new Subject<GridContent>();
		public readonly Subject<GridContent> OnBuildCompletedByTap = new Subject<GridContent>();
		public readonly Subject<GridContent> OnCombineStart = new Subject<GridContent>();
		public readonly Subject<GridContent> OnCombineEnd = new Subject<GridContent>();

		public bool IsDisposed { get; private set; }

		private static GameObject instantiateGridContent;

		private List<List<Cell>> cells;
		/// <summary>
		/// X and Z read and write the map model directly, so they are usable only after SetModel
		/// has assigned mapModel.
		/// </summary>
		public int X { get { return mapModel.X; } set { mapModel.X = value; } }
		public int Z { get { return mapModel.Z; } set { mapModel.Z = value; } }
		private Dictionary<GameObject, GridContent> contents;
		MapModel<Model.Content> mapModel;
		public MapModel<Model.Content> MapModel { get { return mapModel; } }
		Recipes<Recipe> recipeModel;

		Transform myTransform;
		Transform gridContentsTransform;

		/// <summary>
		/// Loaded on first access and then kept in a static field, so every Grid clones the same
		/// template in CreateGridContent.
		/// </summary>
		static GameObject InstantiateGridContent {
			get {
				if (instantiateGridContent == null) {
					instantiateGridContent = Util.Instantiate ("Prefabs/Base/GridContent");
				}
				return instantiateGridContent;
			}
			set {
				instantiateGridContent = value;
			}
		}
		public List<List<Cell>> Cells { get { return this.cells; } }
		public Dictionary<GameObject, GridContent> Contents { get { return this.contents; } }

		void Awake ()
		{
			myTransform = transform;
			gridContentsTransform = myTransform.Find ("GridContents");
			cells = new List<List<Cell>> ();
			contents = new Dictionary<GameObject, GridContent> ();
		}

		void Update ()
		{
			// Contents must not be added or removed from inside ManagedUpdate, because a
			// Dictionary throws when changed during enumeration.
			foreach (var item in contents) {
				item.Value.ManagedUpdate ();
			}
		}

		public IEnumerator SetModel (MapModel<Model.Content> mapModel, Recipes<Recipe> recipeModel, Action<float> onProgress = null, IObserver<Unit> observer = null)
		{
			this.mapModel = mapModel;
			this.recipeModel = recipeModel;
			
			double frameBudget = 16;
			var stopwatch = new System.Diagnostics.Stopwatch ();
			stopwatch.Start ();
			
			for (var i = 0; i < X; i++) {
				List<Cell> column = new List<Cell> (Z);
				cells.Add (column);
				for (int z = 0; z < Z; z++) {
					Cell cell = new Cell (this, i, z);
					column.Add (cell);
				}
				
				if (onProgress != null) {
					// The cell phase reports progress from 0 to 0.1. For example, X = 10 and i = 5
					// gives 0.05.
					onProgress (0.1f * i / X); 
				}
				
				// The budget is checked once per finished column, so one column is never split
				// across frames.
				if (stopwatch.Elapsed.TotalMilliseconds > frameBudget) {
					yield return null;
					stopwatch.Reset ();
					stopwatch.Start ();
				}
			}
			
			int count = 0;
			int contentsCount = mapModel.Count ();
			foreach (Model.Content model in mapModel) {
				if (stopwatch.Elapsed.TotalMilliseconds > frameBudget) {
					yield return null;
					stopwatch.Reset ();
					stopwatch.Start ();
				}

				var gridContent = CreateGridContent (model);
				
				bool success = gridContent.AddToGrid ();
				
				// If the first placement fails, AddToGrid is called again and its result is not
				// checked. The user is shown a message, and a bug report with both models
				// serialized is sent.
				if (!success) {
					gridContent.AddToGrid();
					Util.Message ("[x: " + model.x_1 + ", y: " + model.y_1 + ", obj_id: " + model.obj_id + "]" + "　に設置しているオブジェクトが重なっています。消化しましたので、一度アプリを閉じてサーバーおよびアプリに同期させた後、オブジェクトを配置しなおしてください。");
					var reason = new Reason.CanNotAddContent("mapModel = " + ConvertUtil.ToJson(mapModel) + "recipeModel = " + ConvertUtil.ToJson(recipeModel) + "Content.id = " + model.id + "　Content.location_x = " + model.x_1 + "　Content.location_y = " + model.y_1 + "　Content.obj_id = " + model.obj_id + "　Content.Type = " + model.Type);
					BugReportSender.Instance.SendBugReports(reason);
				}
				
				if (onProgress != null) {
					// The content phase reports from 0.1 to 0.2. When the model is empty, this
					// loop body never runs, so contentsCount is never a divisor.
					onProgress (0.1f + 0.1f * count++ / contentsCount); 
				}
			}

			foreach (Recipe recipe in recipeModel) {
				
				// Single throws when no content, or more than one content, has the recipe's
				// user_obj_id.
				GridContent gridContent = contents.Values.Single (c => c.Model.id == recipe.user_obj_id);
				
				switch (recipe.recipe_type) {
				case Recipe.Type.Produce:
					// A content with a running recipe has its DrawOrder lowered by one before its
					// combine is resumed.
					gridContent.DrawOrder -= 1;
					if (gridContent is GridContentGroupCombine) {
						var groupCombine = gridContent as GridContentGroupCombine;
						groupCombine.ResumeCombine (recipe);
					} else {
						// エラーログ
						Paragraph.Open ("ERROR", "contents is not GridContentGroupCombine", ConvertUtil.ToJson (contents) + "recipe.user_obj_id = " + recipe.user_obj_id);

						// Recipeはいるのに、それをユーザーが持っていない
						Paragraph.Open("600", "", ConvertUtil.ToJson(recipe) + ConvertUtil.ToJson(contents));
					}
					break;
				case Recipe.Type.Converte:
					gridContent.DrawOrder -= 1;
					AbstractGridContentConvert gridContentConvert = gridContent as AbstractGridContentConvert;
					gridContentConvert.ResumeCombine (recipe);
					break;
				}
			}
			
			// The observer is signalled only once, after all cells, contents and recipes are
			// handled.
			if (observer != null) {
				observer.OnNext (Unit.Default);
				observer.OnCompleted ();
			}
		}

		public void Each (Action<int, int> callback)
		{
			for (int x = 0; x < X; x++) {
				for (int z = 0; z < Z; z++) {
					callback (x, z);
				}
			}
		}

		void DeleteCellReference (GridContent g)
		{
			foreach (var cell in g.Cells) {
				// Each occupied cell is emptied and the content's cell list is cleared, so neither
				// side keeps a reference to the other.
				cell.Content = null;
			}
			
			g.Cells.Clear ();
		}

		void MoveContentToCell (GridContent content, Cell cell)
		{
			// Only the content's coordinates change; cell occupancy is not updated here.
			content.X = cell.X;
			content.Z = cell.Z;
		}

		// positionの座標がcontentの中心になるように設置する
		public void MoveContentToPosition (GridContent content, Vector3 position)
		{
			// The corner offset is added before the lookup, so the cell found is the content's
			// anchor cell, not the cell under position.
			Vector3 toLeftCorner = content.GetToLeftCorner ();
			MoveContentToCell (content, GetCellByPosition (position + toLeftCorner));
		}

		Cell GetCellWithShortestDistance (Cell from, List<Cell> destinations)
		{
			Cell destination = null;
			// X * Z is the starting bound on Manhattan distance. The method returns null if
			// destinations is empty. On a tie, the first cell in the list wins. For example, from
			// (2,3) to (5,1) is 3 + 2 = 5.
			int distance = (X) * (Z);
			foreach (Cell item in destinations) {
				int tempDistance = Mathf.Abs (item.X - from.X) + Mathf.Abs (item.Z - from.Z);
				if (tempDistance < distance) {
					distance = tempDistance;
					destination = item;
				}
			}
			return destination;
		}

		public Cell GetCellByPosition (Vector3 position)
		{
			// Each world unit spans two cells, and the grid is centred on the origin. With X = 20,
			// x = 0 gives round(9.75) = 10, and x = -5 gives round(-0.25) = 0. The result is
			// passed through Util.Range with 0 and X - 1.
			int x = Util.Range (Mathf.RoundToInt (position.x * 2 + X / 2f - 0.25f), 0, X - 1);
			int z = Util.Range (Mathf.RoundToInt (position.z * 2 + Z / 2f - 0.25f), 0, Z - 1);
			return cells [x] [z];
		}

		public List<Cell> GetCellsByPosition (Vector3 position, int n = 1)
		{
			Cell cell = GetCellByPosition (position);
			List<Cell> cells = new List<Cell> (){cell};
			// The ranges run from cell - n to cell + n - 1, so n = 1 covers the 2x2 block at
			// x-1..x and z-1..z. Indices outside the map are skipped, and the centre cell, added
			// first, is not added twice.
			for (int x = cell.X - n; x < cell.X + n; x++) {
				for (int z = cell.Z - n; z < cell.Z + n; z++) {
					if (0 <= x && x < (MapModel.X) && 0 <= z && z < (MapModel.Z)) {
						Cell nextCell = this.cells [x] [z];
						if (cell != nextCell) {
							cells.Add (nextCell);
						}
					}
				}
			}
			return cells;
		}

		public GridContent GetContentByGameObject (GameObject go)
		{
			// Returns null for objects that are not registered.
			return contents.ContainsKey (go) ? contents [go] : null;
		}

		public bool ContentExist (GridContent g)
		{
			return contents.ContainsValue (g);
		}
		
		public GridContent CreateGridContent (Model.Content model)
		{			
			var gameObject = Object.Instantiate (InstantiateGridContent) as GameObject;
			GridContent gridContent = null;

			// The subclass added is chosen by FacilityType. Any other type logs obj_id and throws.
			switch (model.Type) {
			case Model.Content.FacilityType.Home:
				gridContent = gameObject.AddComponent<GridContentHome> ();
				break;
			case Model.Content.FacilityType.Farm:
				gridContent = gameObject.AddComponent<GridContentFarm> ();
				break;
			case Model.Content.FacilityType.Animal:
				gridContent = gameObject.AddComponent<GridContentFence> ();
				break;
			case Model.Content.FacilityType.Avatar:
				gridContent = gameObject.AddComponent<GridContentAvatar> ();
				break;
			case Model.Content.FacilityType.Convert:
				gridContent = gameObject.AddComponent<GridContentConvert> ();
				break;
			case Model.Content.FacilityType.GroupCombine:
				gridContent = gameObject.AddComponent<GridContentGroupCombine> ();
				break;
			case Model.Content.FacilityType.Obstacle:
				gridContent = gameObject.AddComponent<GridContentObstacle> ();
				break;
			case Model.Content.FacilityType.Trash:
				gridContent = gameObject.AddComponent<GridContentTrash> ();
				break;
			case Model.Content.FacilityType.Decoration:
				gridContent = gameObject.AddComponent<GridContentDecoration> ();
				break;
			default:
				Debug.Log (model.obj_id);
				throw new Exception ("No class found");
			}

			// The object is parented under GridContents before Setup and SetModel run.
			gameObject.transform.parent = gridContentsTransform;

			gridContent.Setup ();
			gridContent.SetModel (model);

			return gridContent;
		}
		
		public void RemoveContentReference (GridContent g)
		{
			// The dictionary entry, keyed by the content's GameObject, is removed only when
			// present. Cell references are cleared in every case.
			if (contents.ContainsValue (g)) {
				contents.Remove (g.gameObject);						
			}
			DeleteCellReference (g);
		}

		void OnDestroy ()
		{
			// 循環参照を完全に排除する
			mapModel = null;
			recipeModel = null;
			// Every remaining content is disposed before the dictionary is cleared, and only then
			// is IsDisposed set.
			foreach (var content in contents.Values) {
				content.Dispose ();
			}
			contents.Clear ();
			IsDisposed = true;
		}
	}
}
