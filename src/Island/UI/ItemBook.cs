/*
 * Drives the collection screen: on show it swaps the BGM, asks API.GetAchieve for achievement
 * data, and when that arrives fills the page's achievement list and builds one genre row per entry
 * in genres. Progress is counted from items the user owns, matched against the fixed genre and
 * sub-category label tables and the per-sub-category target counts. Genre rows call back into
 * CheckSelect and ShowItemPage, which drive the shared ItemBookPage. On hide the BGM is popped,
 * the generated rows are destroyed, and item ids the page marked as checked are sent through
 * API.SendCheckedNewItems.
 */
using Island.Master;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace Island.UI
{
	public class ItemBook : AbstractBlock
	{
		/// <summary>
		/// Genre headings indexed by zero-based genre id; the server's one-based category1 maps to
		/// genres[category1 - 1].
		/// </summary>
		protected List<string> genres = new List<string>{
			"道具",
			"動物",
			"植物",
			"鉱物",
			"料理",
			"漂流物",
			"衣類"
		};
		/// <summary>
		/// Five sub-category button labels per genre, in the same order as genres, with line breaks
		/// for the buttons; index j corresponds to category2 = j + 1.
		/// </summary>
		protected List<string[]> btnLabels = new List<string[]>{
			new string[]{"狩り", "釣り", "伐採",  "採掘",  "その他"},
			new string[]{"陸の\n生物",  "海の\n生物",  "空の\n生物",  "昆虫", "その他\n生物"},
			new string[]{"木",  "花",  "果物", "葉・茎",  "その他\n植物"},
			new string[]{"石",  "鉱石",  "宝石",  "金属", "その他\n鉱物"},
			new string[]{"煮物", "焼き物", "干物・\n燻製", "揚げ物", "その他\n料理"},
			new string[]{"漂流1","漂流2", "漂流3", "漂流4", "漂流5"},
			new string[]{"トッ\nプス",     "ボト\nムス",     "シュ\nーズ",     "アクセ\nサリー", "服の\n作り方"}
		};
		/// <summary>
		/// Same labels as btnLabels without line breaks, used for achievement titles and the page
		/// sub-heading.
		/// </summary>
		protected List<string[]> subLabels = new List<string[]>{
			new string[]{"狩り", "釣り", "伐採",  "採掘",  "その他"},
			new string[]{"陸の生物",  "海の生物",  "空の生物",  "昆虫", "その他生物"},
			new string[]{"木",  "花",  "果物", "葉・茎",  "その他植物"},
			new string[]{"石",  "鉱石",  "宝石",  "金属", "その他鉱物"},
			new string[]{"煮物", "焼き物", "干物・燻製", "揚げ物", "その他料理"},
			new string[]{"漂流1","漂流2", "漂流3", "漂流4", "漂流5"},
			new string[]{"トップス", "ボトムス", "シューズ", "アクセサリー", "服の作り方"}
		};

		/// <summary>
		/// Distinct owned items rebuilt by ShowCategories and read by ShowItemPage, so ShowItemPage
		/// needs ShowCategories to have run first.
		/// </summary>
		protected List<Item> knowItems;
		/// <summary>
		/// Looks up scene objects and loads the genre row prefab once; BG is found from the scene
		/// root rather than under this block and starts hidden.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			BG = GameObject.Find("UI Root/Camera/ItemBookBg").gameObject;
			BG.SetActive (false);
			page = myTransform.Find("Frame/Page").GetComponent<ItemBookPage>();
			ScrollGo = myTransform.Find("Frame/ScrollView").gameObject;
			Scroll = ScrollGo.GetComponent<UIScrollView>();
			GridTransform = ScrollGo.transform.Find("Grid");
			Grid = GridTransform.GetComponent<UIGrid>();
			Check = myTransform.Find("Frame/Check").gameObject;
			listPrefab = Pool.Load<GameObject>("Prefabs/NewUI/ItemBook/ItemBookGenre");
		}
		/// <summary>
		/// Holds the API and frame-timer subscriptions so OnDestroy can cancel them.
		/// </summary>
		protected CompositeDisposable disposables = new CompositeDisposable();

		public override string Title { get { return "コレクション"; } }

		protected ItemBookPage page;

		protected GameObject listPrefab;
		protected UIGrid Grid;
		protected Transform GridTransform;
		protected GameObject ScrollGo;
		protected UIScrollView Scroll;

		protected GameObject Check;
		protected GameObject BG;
		/// <summary>
		/// The page stays hidden behind the loading overlay until API.GetAchieve answers; the base
		/// observable returned here is not tied to that request.
		/// </summary>
		protected override IObservable<Unit> PrepareFromBeforeShow(){
			//BGMを変える
			SoundManager.Instance.PushBGM("Sounds/Base/BGM/bgm_itembook", 2.0f);

			Loading.Instance.Show();
			BG.SetActive (true);
			page.gameObject.SetActive (false);
			Check.SetActive (false);

		  var observable = base
				.PrepareFromBeforeShow();

			var request = API.GetAchieve();
			request.Subscribe(
				(req) => {
					// The achievement list is filled before ShowCategories builds the genre rows.
					Loading.Instance.Hide();
					setAchieveData(req.GetJson());
					page.gameObject.SetActive(true);

					ShowCategories();

				}
			).AddTo(disposables);
			return observable;
		}

		/// <summary>
		/// Turns each u_collection_list entry into three parallel lists sharing one index: display
		/// strings, the reward as a ResourcePair, and the numeric keys ItemBookAchieve sends back
		/// when claiming.
		/// </summary>
		protected void setAchieveData(LitJson.JsonData json){
			List<Dictionary<string,string>> list = new List<Dictionary<string,string>>();
			List<ResourcePair> resourcePairs = new List<ResourcePair>();
			List<Dictionary<string,int>> keys = new List<Dictionary<string,int>>();

			for (int i = 0; i < json["u_collection_list"].Count; i++) {
				int category1 = int.Parse(json["u_collection_list"][i]["category1"].ToString());
				int category2 = int.Parse(json["u_collection_list"][i]["category2"].ToString());
				int value = int.Parse(json["u_collection_list"][i]["value"].ToString());

				string cat;
				int itemNum;
				// category2 of 0 marks a whole-genre goal: category1 2 with category2 0 is titled
				// genres[1] and counts every warehouse item of category1 2, while category2 3 is
				// titled subLabels[1][2] and counts only that sub-category.
				if (category2 == 0) {
					cat = genres [category1 - 1];
					itemNum = GlobalObject.Instance.UserWarehouse.GetReadOnlySubset(item => item.category1 == category1, true).Count();
				} else {
					cat = subLabels [category1 - 1][category2 - 1];
					itemNum = GlobalObject.Instance.UserWarehouse.GetReadOnlySubset(item => (item.category1 == category1 && item.category2 == category2), true).Count();
				}


				ItemCollectionReward reward = ItemCollectionReward.Get (category1, category2, value);

				// ResourcePair is built from a Photon Hashtable, so the reward's three fields are
				// copied into one.
				ExitGames.Client.Photon.Hashtable j = new ExitGames.Client.Photon.Hashtable();
				j["resource_type"] = reward.resource_type;
				j ["resource_id"] = reward.resource_id;
				j ["amount"] = reward.amount;

				ResourcePair r = new ResourcePair (j);
				string rName = r.GetName ();
				// Diamond and coin rewards get fixed display names in place of GetName.
				if (r.resource_type == ResourceType.Diamond) {
					rName = "ダイヤ";
				} else if (r.resource_type == ResourceType.Coin) {
					rName = "コイン";
				}


				Dictionary<string,string> temp = new Dictionary<string, string> () {
					{ "category", cat },
					{ "value", json ["u_collection_list"] [i] ["value"].ToString () },
					{ "status", json ["u_collection_list"] [i] ["status"].ToString () },
					{ "rewardName", rName},
					{ "rewardAmount", reward.amount.ToString ()},
					{ "currentNum", itemNum.ToString()}
				};
				list.Add (temp);
				resourcePairs.Add (r);
				keys.Add (new Dictionary<string, int> () {
					{ "category1", category1 },
					{ "category2", category2 },
					{ "value", value }
				});
			}
			page.SetAchieveList (list, resourcePairs, keys);		
		}

		/// <summary>
		/// Target item count per sub-category, rows indexed by genre and columns by sub-category; a
		/// genre's total is its row sum, e.g. row 0 gives 7+13+7+15+19 = 61.
		/// </summary>
		protected static int[,] counts = new int[,]{
			{7, 13, 7, 15, 19},
			{7, 7, 7, 10, 14},
			{7, 7, 7, 11, 14},
			{7, 6, 7, 11, 31},
			{7, 7, 7, 7, 31},
			{1, 1, 1, 1, 1},
			{7, 7, 7, 7, 3}
		};

		private void ShowCategories(){
			ScrollGo.SetActive (true);

			// Warehouse and rucksack ids are merged and deduplicated, so an item held in both
			// places counts once.
			var list = GlobalObject.Instance.UserWarehouse.GetIntegratedItemList (true)
				.Union(GlobalObject.Instance.UserRucksack.GetIntegratedItemList (true))
				.Select(pair => pair.item_id)
				.Distinct()
				.Select(item_id => Item.Get(item_id));
			knowItems = list.ToList<Item>();

			// Rows are placed 130 units apart by hand, then Grid.Reposition lays them out after
			// the loop.
			for (int i = 0; i < genres.Count(); i++) {
				GameObject obj = Instantiate (listPrefab) as GameObject;
				ItemBookGenre ibg = obj.GetComponent<ItemBookGenre> ();
				obj.transform.parent = GridTransform;
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = new Vector3 (0f, -130 * i, 0);

				//集めるべきアイテムのかず
				int currentTotalNum = 0;
				for (int j = 0; j < btnLabels [i].Count (); j++) {
					currentTotalNum += counts [i, j];
				}

				var subItemList = knowItems.Where (r => r.category1 == i + 1).ToList<Item>();
				//名前、アイテムの数をセット
				ibg.genreName.text = genres [i];
				ibg.genreNum.text = subItemList.Count()+"/"+currentTotalNum;
				// The completion ratio picks the medal icon; with 30 known of 61, 30/61 ≈ 0.49
				// gives the middle tier, and the float cast keeps it from being integer division.
				ibg.SetCompIcon ((float)subItemList.Count () / currentTotalNum);

				ibg.SetData (i, this, btnLabels [i]);
			}
			Grid.Reposition ();


			IObserver<long> sampleObserver = Observer.Create<long>(
				i=>{
				},
				ex => {}, // 例外発生時の処理
				() => {
					// シーケンスが修了したらShowItemPage（0,0）を表示させるように
					ShowItemPage(0, 0);
				}
			);
			// Waits ten frames, then on completion opens the first sub-category of the first
			// genre; the per-frame and error handlers do nothing.
			Observable.EveryUpdate ().Take(10)
				.Subscribe(sampleObserver).AddTo(disposables);

		}
		public void CheckSelect(Vector3 position){
			// Deactivating before activating re-triggers the marker's enable callbacks even when
			// it is already shown, then it moves to the touched button.
			Check.SetActive (false);
			Check.SetActive (true);
			Check.transform.position = position;
		}
		public void RemoveCheck(){
			Check.SetActive (false);
		}

		/**
     * アイテムページを表示
     * @param int genre_id, int sub_id
     */
		public void ShowItemPage (int genre_id, int sub_id) {

			// Forces the info tab before filling it; genre_id and sub_id are zero-based, so (1, 2)
			// selects category1 2 and category2 3 and shows its count against counts[1, 2] = 7.
			page.switchTab ();

			var currentItemList = knowItems.Where (r => r.category1 == genre_id + 1 && r.category2 == sub_id + 1).ToList<Item>();

			page.CategoryName.text = genres [genre_id];
			page.subNum.text = currentItemList.Count () + "/" + counts [genre_id, sub_id];
			page.subName.text = subLabels [genre_id] [sub_id];
			page.ShowIcons (genre_id, sub_id);
		}

		protected override IObservable<Unit> PrepareToBeforeHide(){
			// Pops the BGM pushed in PrepareFromBeforeShow.
			SoundManager.Instance.PopBGM ();

			var observable = base
				.PrepareToBeforeHide();

			// Once the base hide sequence emits, the genre rows are detached and destroyed;
			// GetChild(0) is used each pass because detaching the first child shifts the rest
			// down.
			observable.Subscribe(_ => {
				int childNum = GridTransform.childCount;
				for (int c = 0; c < childNum; c++) {
					Transform child = GridTransform.GetChild(0);
					child.parent = null;
					BG.SetActive(false);
					DestroyImmediate(child.gameObject);
				}

				ScrollGo.SetActive(false);
				hideScrollView();
			});

			//New!!のアイテムをチェック
			if (page.checkedItems != string.Empty) {
				// checkedItems ends with a comma, so the last character is cut: "12,34," is sent
				// as "12,34".
				string item_ids = page.checkedItems.Substring (0, page.checkedItems.Length - 1);
				var checkItems = API.SendCheckedNewItems (item_ids);
			}

			return observable;
		}
		/// <summary>
		/// Detaches and destroys whatever grid children remain, then re-lays out the grid.
		/// </summary>
		private void hideScrollView(){
			int childNum = GridTransform.childCount;
			for (int c = 0; c < childNum; c++) {
				if (GridTransform.GetChild (c).transform.parent != null) {
					GridTransform.GetChild (c).transform.parent = null;
				}
				Destroy (GridTransform.GetChild (c).gameObject);
			}
			Grid.Reposition ();
		}

		protected void OnDestroy(){
			// Cancels the achievement request and the frame timer if they are still running when
			// the block is destroyed.
			disposables.Dispose ();
		}
	}
}
