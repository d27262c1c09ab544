/*
 * Builds and sends every call this client makes to the game server, one static method per call.
 * Each public method packs its arguments into a fresh Hashtable whose keys are the server's field
 * names and hands it, with a fixed URL, to AddRequest. While the tutorial is unfinished or debug
 * mode is on, AddRequest first asks APIMock for a local answer. Otherwise it wraps the call in a
 * RequestObject and runs it through a static one-at-a-time pipeline. Only one request is in flight
 * in runningReqeust, later ones wait in requestQueue, and each finish or failure starts the next
 * in arrival order. ClearRequestQueue disposes the running request and everything waiting.
 */
using System;
using UniRx;
using SydaBex;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Island{
/// <summary>
/// All request methods are static and share static state. The component side only keeps the
/// instance pointer current through Awake and OnDestroy.
/// </summary>
public class API : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it points at the most recently awakened live
	/// component, or null.
	/// </summary>
	private static API instance;
	/// <summary>
	/// Filled in Awake with the component's own gameObject.
	/// </summary>
	private GameObject myGameObject;
	/// <summary>
	/// Declared as IObservable over a Subject, so code holding this field through its declared type
	/// can subscribe but not publish.
	/// </summary>
	public static IObservable<RequestObject> OnSuccess = new Subject<RequestObject>();
	/// <summary>
	/// Requests that arrived while another was running, oldest first. TryRunRequest appends to the
	/// end, and CheckQueue takes from the front.
	/// </summary>
	private static List<RequestObject> requestQueue = new List<RequestObject>(); // 実行待ちキュー
	/// <summary>
	/// The single request now in flight, or null when idle. Every start and every queue decision in
	/// TryRunRequest hinges on this being null.
	/// </summary>
	private static RequestObject runningReqeust; // 実行中のリクエスト

	/// <summary>
	/// Builds the component on demand. AddComponent on a new, active GameObject runs Awake at once,
	/// and Awake assigns instance, so the value returned is already set.
	/// </summary>
	private static API Instance{get{
		if(instance == null){
			// インスタンスが立っていないときは強制的に立てる
			new GameObject ("API").AddComponent<API> ();
		}
		return instance;
	}}
	
	public static RequestObject RequestDebug(string url, Hashtable hash) {
		// Sends any URL and table given, so it still passes the mock check and waits its turn in
		// the queue like every named call.
		return AddRequest(url, hash);
	}
	#region common
	/// <summary>
	/// ユーザーのチェック
	/// </summary>
	public static RequestObject CheckUser(){
		// Calls with no arguments still send an empty table. AddRequest and RequestObject always
		// receive a non-null Hashtable.
		Hashtable parameters = new Hashtable();
		return AddRequest("http://game-server.example/Top/checkUser", parameters);
	}
	
	/// <summary>
	/// アセット取得チェック
	/// </summary>
	public static RequestObject Asset(){
		Hashtable parameters = new Hashtable();
		return AddRequest("http://game-server.example/Asset/index", parameters);
	}
	#endregion

	#region TOP
	/// <summary>
	/// トップ画面を開いたとき
	/// </summary>
	public static RequestObject Top(string encryptd_reg_id, string hashed_reg_id){
		Hashtable parameters = new Hashtable();
		// Keys must match the server's field names exactly, so they are kept spelled as they are
		// here.
		parameters["encryptd_reg_id"] = encryptd_reg_id;
		parameters["hashed_reg_id"] = hashed_reg_id;
		return AddRequest("http://game-server.example/Top/index", parameters);
	}
	#endregion
	
	#region name
	/// <summary>
	/// ユーザー情報取得 
	/// </summary>
	public static RequestObject GetUserData() {
		Hashtable parameters = new Hashtable();
		return AddRequest("http://game-server.example/Top/getUserData", parameters);
	}

	/// <summary>
	/// キャンプのアイテム一覧取得
	/// </summary>
	public static RequestObject GetCampItemList() {
		Hashtable parameters = new Hashtable();
		return AddRequest("http://game-server.example/Top/getCampItemList", parameters);
	}

	/// <summary>
	/// ユーザー名変更 
	/// </summary>
	public static RequestObject ChangeName( string name ){
		Hashtable parameters = new Hashtable();
		parameters["name"] = name;
		return AddRequest("http://game-server.example/Top/changeName", parameters);
	}
	
	/// <summary>
	/// ユーザーコメント変更
	/// </summary>
	public static RequestObject ChangeComment( string comment ){
		Hashtable parameters = new Hashtable();
		parameters["comment"] = comment;
		return AddRequest("http://game-server.example/Top/changeComment", parameters);
	}

	/// <summary>
	/// ユーザー名をチェック
	/// </summary>
	public static RequestObject CheckName(string name) {
		Hashtable parameters = new Hashtable();
		parameters["name"] = name;
		return AddRequest ("http://game-server.example/Top/checkName", parameters);
	}

	/// <summary>
	/// 最低起動バージョンチェック
	/// </summary>
	public static RequestObject CheckIosOnRequest() {
		Hashtable parameters = new Hashtable();
		return AddRequest ("http://game-server.example/Top/checkIosOnRequest", parameters);
	}

	#endregion
	
	#region information
	/// <summary>
	/// 運営からのお知らせ一覧を取得
	/// </summary>
	public static RequestObject Information(int page, int count = 6){
		Hashtable parameters = new Hashtable();
		// Add, unlike the indexer, throws on a duplicate key. That cannot happen in a table
		// created one line above.
		parameters.Add("page", page);
		return AddRequest("http://game-server.example/Information/index", parameters);
	}
	
	/// <summary>
	/// 運営からのお知らせを既読にする
	/// </summary>
	public static RequestObject InformationRead(int id){
		Hashtable parameters = new Hashtable();
		parameters.Add("info_id", id);
		return AddRequest("http://game-server.example/Information/readinfo", parameters);
	}
	#endregion

	#region Mission
	/// <summary>
	/// ミッション一覧取得
	/// </summary>
	public static RequestObject Mission (){
		Hashtable parameters = new Hashtable();
		return AddRequest ("http://game-server.example/Mission/index", parameters);
	}
	
	/// <summary>
	/// クエスト受注(新規受注)
	/// </summary>
	/// <param name="mission_id">ミッションid</param>
	public static RequestObject SelectQuestMission (int mission_id){
		Hashtable parameters = new Hashtable();
		// Both mission selections send the same mission_id key; only the endpoint tells the server
		// which kind is meant.
		parameters ["mission_id"] = mission_id;
		return AddRequest ("http://game-server.example/Mission/selectQuestMission", parameters);
	}
	#endregion

	/// <summary>
	/// ゲームで選んだミッションを登録(新規ミッション登録)
	/// </summary>
	/// <param name="mission_id">ミッションid</param>
	public static RequestObject SelectCampMission (int mission_id){
		// Same parameter shape as SelectQuestMission, posted to a different endpoint.
		Hashtable parameters = new Hashtable();
		parameters ["mission_id"] = mission_id;
		return AddRequest ("http://game-server.example/Mission/selectCampMission", parameters);
	}


	/// <summary>
	/// クエスト受注メンテチェック
	/// </summary>
	public static RequestObject CheckQuestMaintenance(){
		Hashtable parameters = new Hashtable();
		return AddRequest ("http://game-server.example/Mission/checkQuestMaintenance", parameters);
	}

	/// <summary>
	/// ゲームスタート
	/// </summary>
	public static RequestObject CampIndex (){
		// This overload and the one below share one endpoint. Here the table has no stamina key at
		// all, rather than a zero.
		Hashtable parameters = new Hashtable();
		return AddRequest ("http://game-server.example/Camp/index", parameters);
	}	

	/// <summary>
	/// ゲームスタート
	/// </summary>
	/// <param name="stamina">Stamina.</param>
	public static RequestObject CampIndex (int stamina)
	{
		Hashtable parameters = new Hashtable();
		// The stamina value is sent unchanged, with no range check.
		parameters ["stamina"] = stamina;
		return AddRequest ("http://game-server.example/Camp/index", parameters);
	}
	

	   

	/// <summary>
	/// 報酬受け取り
	/// </summary>
	public static RequestObject UnlockCategoryCoin(int category_id){
		Hashtable parameters = new Hashtable();
		parameters["category_id"] = category_id;
		return AddRequest("http://game-server.example/Mission/unlockCategoryCoin", parameters);
	}
	
	/// <summary>
	/// オブジェクトの作成
	/// </summary>
	/// <param name="obj_id">オブジェクトID</param>
	/// <param name="x">位置X</param>
	/// <param name="y">位置Y</param>
	public static RequestObject BuildStart(int obj_id, int x, int y){
		Hashtable parameters = new Hashtable();
		// Placement starts from obj_id, while the build, upgrade, move and storage calls below all
		// name the object by user_obj_id.
		parameters["obj_id"] = obj_id;
		parameters["x"] = x;
		parameters["y"] = y;
		return AddRequest("http://game-server.example/Camp/buildStart", parameters);
	}
	
	/// <summary>
	/// オブジェクトの構築
	/// </summary>
	/// <param name="user_obj_id"></param>
	public static RequestObject BuildComplete(int user_obj_id){
		Hashtable parameters = new Hashtable();
		// Takes only user_obj_id; any timing or cost check is left to the server.
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/buildComplete", parameters);
	}
	
	/// <summary>
	/// オブジェクトの即時構築
	/// </summary>
	/// <param name="user_obj_id"></param>
	public static RequestObject BuildImmediateComplete(int user_obj_id){
		// Writes a fixed marker to the Unity log before the request is queued.
		Debug.Log ("BuildImmediateComplete");
		Hashtable parameters = new Hashtable();
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/buildImmediateComplete", parameters);
	}
	
	/// <summary>
	/// オブジェクトのアップグレード開始
	/// </summary>
	/// <param name="user_obj_id"></param>
	public static RequestObject UpgradeStart(int user_obj_id){
		Hashtable parameters = new Hashtable();
		// Same single-key table as BuildComplete, aimed at the upgrade endpoint.
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/upgradeStart", parameters);
	}
	
	/// <summary>
	/// オブジェクトのアップグレード終了
	/// </summary>
	/// <param name="user_obj_id"></param>
	public static RequestObject UpgradeComplete(int user_obj_id){
		Hashtable parameters = new Hashtable();
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/upgradeComplete", parameters);
	}
	
	/// <summary>
	/// オブジェクトの即時アップグレード完了
	/// </summary>
	/// <param name="user_obj_id"></param>
	public static RequestObject UpgradeImmediateComplete(int user_obj_id){
		Debug.Log ("BuildImmediateComplete");
		Hashtable parameters = new Hashtable();
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/upgradeImmediateComplete", parameters);
	}
	
	/// <summary>
	/// オブジェクトの移動
	/// </summary>
	/// <param name="user_obj_id">ユーザーDBに記載されているオブジェクトID</param>
	/// <param name="x">位置X</param>
	/// <param name="y">位置Y</param>
	/// <param name="direction">向き</param>
	public static RequestObject MoveObject(int user_obj_id, int x, int y, int direction){
		Hashtable parameters = new Hashtable();
		// All four values go out as given; x, y and direction are not clamped or validated here.
		parameters["user_obj_id"] = user_obj_id;
		parameters["x"] = x;
		parameters["y"] = y;
		parameters["direction"] = direction;
		return AddRequest("http://game-server.example/Camp/moveObject", parameters);
	}

	/// <summary>
	/// オブジェクトの撤去
	/// </summary>
	/// <param name="user_obj_id">ユーザーDBに記載されているオブジェクトID</param>
	public static RequestObject RemoveObject(int user_obj_id){
		Hashtable parameters = new Hashtable();
		// RemoveObject and Remove below post the same key to the same endpoint, so either produces
		// the same request.
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/removeObject", parameters);
	}
	
	/// <summary>
	/// オブジェクトの格納
	/// </summary>
	/// <param name="user_obj_id">ユーザーDBに記載されているオブジェクトID</param>
	public static RequestObject Store(int user_obj_id){
		Hashtable parameters = new Hashtable();
		// Store and Restore differ in key: storing names the placed object by user_obj_id,
		// restoring names it by store_obj_id plus new coordinates.
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/storeObj", parameters);
	}
	
	/// <summary>
	/// 格納したオブジェクトの再配置
	/// </summary>
	public static RequestObject Restore(int store_obj_id,int x, int y){
		Hashtable parameters = new Hashtable();
		// A stored object is identified by store_obj_id, not user_obj_id, when it is put back.
		parameters["store_obj_id"] = store_obj_id;
		parameters["x"] = x;
		parameters["y"] = y;
		return AddRequest("http://game-server.example/Camp/restoreObj", parameters);
	}

	/// <summary>
	/// 撤去
	/// </summary>
	public static RequestObject Remove(int user_obj_id){
		Hashtable parameters = new Hashtable();
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/removeObject", parameters);
	}

	/// <summary>
	/// 追肥
	/// </summary>
	/// <param name="user_obj_id">ユーザーDBに記載されているオブジェクトID</param>
	/// <param name="item_id">使用アイテムID</param>
	public static RequestObject UseManure(int user_obj_id, int item_id){
		Hashtable parameters = new Hashtable();
		// Sends the target object and the item to spend together; the item is not checked against
		// inventory here.
		parameters["user_obj_id"] = user_obj_id;
		parameters["item_id"] = item_id;
		return AddRequest("http://game-server.example/CampObj/useManure", parameters);
	}
	
	#region 配合
	/// <summary>
	/// オブジェクトの配合
	/// </summary>
	/// <param name="user_obj_id"></param>
	/// <param name="combine_id"></param>
	/// <param name="combine_amount"></param>
	public static RequestObject CombineStart(int user_obj_id, int combine_id, int combine_amount){
		Hashtable parameters = new Hashtable();
		// Three plain integers; combine_amount is not bounded on the client.
		parameters["user_obj_id"] = user_obj_id;
		parameters["combine_id"] = combine_id;
		parameters["combine_amount"] = combine_amount;
		return AddRequest("http://game-server.example/CampObj/combineStart", parameters);
	}
	
	/// <summary>
	/// オブジェクトの配合終了
	/// </summary>
	/// <param name="user_obj_id"></param>
	/// <param name="user_combine_id"></param>
	public static RequestObject CombineComplete(int user_obj_id, int user_combine_id){
		Hashtable parameters = new Hashtable();
		// Completion is keyed by user_combine_id alongside the object, so a single object can be
		// named with different combine entries.
		parameters["user_obj_id"] = user_obj_id;
		parameters["user_combine_id"] = user_combine_id;
		return AddRequest("http://game-server.example/CampObj/combineComplete", parameters);
	}
	
	/// <summary>
	/// オブジェクトの配合即時完了
	/// </summary>
	/// <param name="user_obj_id"></param>
	/// <param name="user_combine_id"></param>
	public static RequestObject CombineImmediateComplete(int user_obj_id, int user_combine_id){
		Hashtable parameters = new Hashtable();
		parameters["user_obj_id"] = user_obj_id;
		parameters["user_combine_id"] = user_combine_id;
		return AddRequest("http://game-server.example/CampObj/combineImmediateComplete", parameters);
	}
	
	// 配合スロットの数を増やす
	public static RequestObject CombineStockCntUp(int user_obj_id){
		Hashtable parameters = new Hashtable();
		// CombineStockCntUp and CombineInputCntUp send the same single key and differ only by
		// endpoint.
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/CampObj/combineStockCntUp", parameters);
	}

	// 配合の投入数を増やす
	public static RequestObject CombineInputCntUp(int user_obj_id){
		Hashtable parameters = new Hashtable();
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/CampObj/combineInputCntUp", parameters);
	}

	/// <summary>
	/// 合同配合が開始しているかどうか取得
	/// </summary>
	public static RequestObject GetGroupCombineList(){
		// This overload and the next share an endpoint. Without an argument, host_user_id is
		// absent from the table rather than sent as zero.
		Hashtable parameters = new Hashtable();
		return AddRequest("http://game-server.example/CampObj/indexCoCombine", parameters);
	}
	
	/// <summary>
	/// 合同配合が開始しているかどうか取得
	/// </summary>
	public static RequestObject GetGroupCombineList(int host_user_id){
		Hashtable parameters = new Hashtable();
		// Passing a host id asks the same endpoint about that host's joint combine.
		parameters["host_user_id"] = host_user_id;
		return AddRequest("http://game-server.example/CampObj/indexCoCombine", parameters);
	}

	/// <summary>
	/// 合同配合の詳細情報
	/// </summary>
	public static RequestObject GetGroupCombineUnit(int host_user_id, int co_combine_id){
		Hashtable parameters = new Hashtable();
		// A joint combine is addressed by the pair host_user_id and co_combine_id, which the
		// following joint-combine calls also use.
		parameters["host_user_id"] = host_user_id;
		parameters["co_combine_id"] = co_combine_id;
		return AddRequest("http://game-server.example/CampObj/getCoCombineUnit", parameters);
	}

	/// <summary>
	/// 合同配合にアイテムを出品
	/// </summary>
	public static RequestObject InputGroupCombineItem(int hostid, int co_id, ItemPair pair){
		Hashtable parameters = new Hashtable();
		parameters["host_user_id"] = hostid;
		parameters["co_combine_id"] = co_id;
		// ItemPair is flattened into two separate fields. A null pair would throw here before
		// anything is queued.
		parameters["item_id"] = pair.item_id;
		parameters["amount"] = pair.amount;
		return AddRequest ("http://game-server.example/CampObj/inputCoCombine", parameters);
	}
	
	/// <summary>
	/// 合同配合を取り消す
	/// </summary>
	public static RequestObject cancelGroupCombine(int hostid, int co_id, int index){
		Hashtable parameters = new Hashtable();
		parameters["host_user_id"] = hostid;
		parameters["co_combine_id"] = co_id;
		// Cancelling names the host, while kicking below names the target user by target_user_id;
		// both pick the slot through index.
		parameters["index"] = index;
		return AddRequest ("http://game-server.example/CampObj/cancelCoCombine", parameters);
	}
	
	public static RequestObject kickGroupCombine(int kick_user_id, int co_id, int index){
		Hashtable parameters = new Hashtable();
		// The kicked user goes under target_user_id, the same key the friend calls use for another
		// player.
		parameters["target_user_id"] = kick_user_id;
		parameters["co_combine_id"] = co_id;
		parameters["index"] = index;
		return AddRequest ("http://game-server.example/CampObj/kickCoCombine", parameters);
	}

	/// <summary>
	/// 合同配合申請を送る
	/// </summary>
	public static RequestObject sendHelpCoCombine(int co_id, int who){
		Hashtable parameters = new Hashtable();
		// The who argument is sent under the key send_type, unchanged.
		parameters["send_type"] = who;
		parameters["co_combine_id"] = co_id;
		return AddRequest ("http://game-server.example/CampObj/askReliefCoCombine", parameters);
	}

	/// <summary>
	/// 配合完成したので報酬を受け取る
	/// </summary>
	public static RequestObject getItemCoCombine(int host_id, int co_id){
		Hashtable parameters = new Hashtable();
		// Collecting the reward uses the same host and combine pair as GetGroupCombineUnit.
		parameters["host_user_id"] = host_id;
		parameters["co_combine_id"] = co_id;
		return AddRequest ("http://game-server.example/CampObj/getItemCoCombine", parameters);
	}

	public static RequestObject startCoCombine(int user_obj_id, int co_combine_id){
		Hashtable parameters = new Hashtable();
		// Starting a joint combine ties it to one of the caller's own objects through user_obj_id,
		// with no host id.
		parameters["user_obj_id"] = user_obj_id;
		parameters["co_combine_id"] = co_combine_id;
		return AddRequest ("http://game-server.example/CampObj/startCoCombine", parameters);
	}
	#endregion


	/// <summary>
	/// 畜舎からアイテム制作
	/// </summary>
	/// <param name="user_obj_id">ユーザーDBに記載されているオブジェクトID</param>
	public static RequestObject MakeAnimal(int user_obj_id){
		Hashtable parameters = new Hashtable();
		// Only the object id is sent; what the animal object makes is decided by the server.
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/CampObj/makeAnimal", parameters);
	}


	/// <summary>
	/// トラッシュの撤去
	/// </summary>
	public static RequestObject RemoveTrash(int user_obj_id){
		Hashtable parameters = new Hashtable();
		parameters["user_obj_id"] = user_obj_id;
		return AddRequest("http://game-server.example/Camp/removeTrash", parameters);
	}
	
	/// <summary>
	/// トラッシュ増殖チェック
	/// </summary>
	public static RequestObject CheckIncreaseTrash(){
		Hashtable parameters = new Hashtable();
		// No parameters: the trash check is decided entirely by the server.
		return AddRequest("http://game-server.example/Camp/checkIncreaseTrash", parameters);
	}
	/// <summary>
	/// キャンプ画面拡張チェック
	/// </summary>
	public static RequestObject ChkExpandQuest(){
		Hashtable parameters = new Hashtable();
		// ChkExpandQuest and ExpandQuest post to the same endpoint. A check_flag of 1 asks for a
		// check only, while 0 below performs the expansion.
		parameters ["check_flag"] = 1;
		return AddRequest ("http://game-server.example/Item/expandQuest", parameters);
	}
	
	/// <summary>
	/// キャンプ画面拡張
	/// </summary>
	public static RequestObject ExpandQuest(){
		Hashtable parameters = new Hashtable();
		// Same endpoint as ChkExpandQuest; the 0 flag is the only difference.
		parameters ["check_flag"] = 0;
		return AddRequest ("http://game-server.example/Item/expandQuest", parameters);
	}
	
	/// <summary>
	/// キャンプ画面アイテム破棄
	/// </summary>
	public static RequestObject DiscardCamp(int item_id, int amount){
		Hashtable parameters = new Hashtable();
		// DiscardCamp, DiscardQuest and UseItem build identical item_id and amount tables and
		// differ only by endpoint.
		parameters ["item_id"] = item_id;
		parameters ["amount"] = amount;
		return AddRequest ("http://game-server.example/Item/discardCamp", parameters);
	}
	
	/// <summary>
	/// クエスト画面アイテム破棄
	/// </summary>
	public static RequestObject DiscardQuest(int item_id, int amount){
		Hashtable parameters = new Hashtable();
			parameters ["item_id"] = item_id;
			parameters ["amount"] = amount;
		return AddRequest ("http://game-server.example/Item/discardQuest", parameters);
	}
	
	/// <summary>
	/// クエスト画面アイテム使用
	/// </summary>
	public static RequestObject UseItem(int item_id, int amount){
		Hashtable parameters = new Hashtable();
			parameters ["item_id"] = item_id;
			parameters ["amount"] = amount;
		return AddRequest ("http://game-server.example/Item/useItem", parameters);
	}
	
	/// <summary>
	/// 収集品取得チェック
	/// </summary>
	public static RequestObject GetAchieve(){
		Hashtable parameters = new Hashtable();
		return AddRequest ("http://game-server.example/Item/collection", parameters);
	}

	/// <summary>
	/// クエスト画面アイテム-新着既読情報の送信
	/// </summary>
	/// <param name="checkedItems">既読アイテムIDの文字列</param>
	public static RequestObject SendCheckedNewItems( string checkedItems ){
		Hashtable parameters = new Hashtable();
		// The string is forwarded untouched, so the caller must already have joined the item ids
		// in the form the server reads.
		parameters ["item_id_list"] = checkedItems;
		return AddRequest ("http://game-server.example/Item/checkNewItem", parameters);
	}

	/// <summary>
	/// 収集品受け取り
	/// </summary>
	/// <param name="category">カテゴリ1</param>
	/// <param name="sub_category">カテゴリ2</param>
	/// <param name="amount">数値</param>
	public static RequestObject ReceiveCollectionReward(int category, int sub_category, int amount) {
		var parameters = new Hashtable();
		
		// The method's names are not the wire names: category goes out as category1, sub_category
		// as category2, and amount as value.
		parameters["category1"] = category;
		parameters["category2"] = sub_category;
		parameters["value"] = amount;

		return AddRequest("http://game-server.example/Item/receiveCollectionReward", parameters);
	}



	/// <summary>
	/// ともだち訪問
	/// </summary>
	/// <param name="target_user_id">訪問ユーザーID</param>
	public static RequestObject VisitCamp(int target_user_id) {
		Hashtable parameters = new Hashtable();
		// Only the target user id is sent; visiting needs no other state from this class.
		parameters ["target_user_id"] = target_user_id;
		return AddRequest ("http://game-server.example/Friend/visitCamp", parameters);
	}
	/// <summary>
	/// ともだち一覧取得
	/// </summary>
	/// <param name="page">読み込んでいるページ</param>
	/// <param name="nofollow">フォローしていないユーザーを取得</param>
	public static RequestObject GetFriendList(int page, bool nofollow){
		var parameters = new Hashtable();
		// Pages below 1 are raised to 1. For example, 0 or -3 becomes 1, and 5 stays 5.
		parameters["page"] = (page < 1) ? 1 : page;
		// The bool goes out as an integer, true as 1 and false as 0.
		parameters["nofollow"] = nofollow ? 1 : 0;
		return AddRequest ("http://game-server.example/Friend/getFriendList", parameters);
	}
	
	/// <summary>
	/// ともだち検索
	/// </summary>
	/// <param name="page">読み込んでいるページ</param>
	/// <param name="query">検索文字列(ユーザー名 or ユーザーID)</param>
	public static RequestObject SearchFriend(int page, string query) {
		var parameters = new Hashtable();
		// Same clamp as GetFriendList. The keyword is sent as given, and may be null or empty.
		parameters ["page"] = (page < 1) ? 1 : page;
		parameters ["keyword"] = query;
		return AddRequest("http://game-server.example/Friend/search", parameters);
	}
	
	/// <summary>
	/// マイアイランドフォロー
	/// </summary>
	/// <param name="target_user_id">フォローしたいユーザーのユーザーID</param>
	/// <param name="on">（off=0, on=1）</param>
	public static RequestObject FriendFollow(int target_user_id, bool on) {
		Hashtable parameters = new Hashtable();
		parameters ["target_user_id"] = target_user_id;
		// Turns the bool into the 1 or 0 the doc comment describes for on.
		parameters ["on"] = on ? 1 : 0;
		return AddRequest ("http://game-server.example/Friend/follow", parameters);
	}
	
	/// <summary>
	/// 新着フォロワー取得
	/// </summary>
	public static RequestObject GetNewFollower(){
		Hashtable parameters = new Hashtable();
		return AddRequest ("http://game-server.example/Friend/getNewFollower", parameters);
	}
	
	/// <summary>
	/// オフラインユーザーステータス取得
	/// </summary>
	/// <param name="user_id">ユーザーID</param>
	public static RequestObject GetUserStatus(int user_id){
		Hashtable parameters = new Hashtable();
		// The id travels under user_id here, unlike the target_user_id key the other friend calls
		// use.
		parameters["user_id"] = user_id;
		return AddRequest ("http://game-server.example/Friend/getUserStatus", parameters);
	}

	/// <summary>
	/// 他人のアイランドでゴミをわざ捨て
	/// </summary>
	public static RequestObject DumpTrash(int target_user_id, int item_id, int x, int y){
		Hashtable parameters = new Hashtable();
		// Dumping trash sends both the target player and map coordinates with the item to drop.
		parameters ["target_user_id"] = target_user_id;
		parameters ["item_id"] = item_id;
		parameters ["x"] = x;
		parameters ["y"] = y;
		return AddRequest ("http://game-server.example/Friend/dumpTrash", parameters);
	}

	/// <summary>
	/// 他人のアイランドで捨てられたゴミの片づけ
	/// </summary>
	public static RequestObject GetItemFromTrash(int user_obj_id, int target_user_id){
		Hashtable parameters = new Hashtable();
		// The trash object and the island's owner are sent together, since the object lies on
		// another user's island.
		parameters ["user_obj_id"] = user_obj_id;
		parameters ["target_user_id"] = target_user_id;
		return AddRequest ("http://game-server.example/Friend/getItemFromTrash", parameters);
	}


	/// <summary>
	/// ニックName登録処理
	/// </summary>
	/// <param name="name">昵称</param>
	public static RequestObject RegisterUser(string name,int sex,int hair,int eyebrow,int eye,int mouth,int skin_color,int eye_color,int hair_color) {
		string url;
		Hashtable parameters = new Hashtable();
		// The endpoint depends on tutorial state. In the Register step, registration goes to the
		// tutorial endpoint tagged scene 2; otherwise it goes to the normal registration endpoint
		// with no scene key.
		if(GameManager.TutorialStateNo == TutorialState.Register){
			url = "http://game-server.example/Tutorial/index";
			parameters ["scene"] = 2;
		}else{
			url = "http://game-server.example/Top/registUser";
		}
		// The name and looks fields below are filled the same way whichever endpoint was chosen.
		parameters ["name"] = name;
		parameters ["sex"] = sex;
		parameters ["hair"] = hair;
		parameters ["eyebrow"] = eyebrow;
		parameters ["eye"] = eye;
		parameters ["mouth"] = mouth;
		parameters ["skin_color"] = skin_color;
		parameters ["eye_color"] = eye_color;
		parameters ["hair_color"] = hair_color;

		return AddRequest (url, parameters);
	}

	/// <summary>
	/// アバター変更処理
	/// </summary>
	/// <param name="hat">帽子</param>
	/// <param name="accessory">アクセサリー</param>
	/// <param name="tops">上半身</param>
	/// <param name="bottoms">下半身</param>
	/// <param name="one_piece">上下つながってるやつ</param>
	/// <param name="shoes">靴</param>
	public static RequestObject AvatarChange(	int hat, int face, int full_face,
	                                  		int tops, int bottoms, int one_piece,
	                                  		int shoes, int accessory){
		Hashtable parameters = new Hashtable();
		// Each slot goes out under an ava_ prefixed key, the same keys TutorialCleared8 reads from
		// its hash.
		parameters ["ava_hat"] = hat;
		parameters ["ava_face"] = face;
		parameters ["ava_full_face"] = full_face;
		parameters ["ava_tops"] = tops;
		parameters ["ava_bottoms"] = bottoms;
		parameters ["ava_one_piece"] = one_piece;
		parameters ["ava_shoes"] = shoes;
		parameters ["ava_accessory"] = accessory;
		// Logs the hat and shoes values as sent, after the table is filled.
		Debug.Log (parameters ["ava_hat"]);
		Debug.Log (parameters ["ava_shoes"]);
		return AddRequest ("http://game-server.example/Avatar/change", parameters);
	}
	
	/// <summary>
	/// 見た目変更処理
	/// </summary>
	public static RequestObject LooksChange(	int sex, int hair, int eyebrow, int eye,
	                                  		    int mouth, int skin_color, int eye_color,
	                                  		     int hair_color){
		Hashtable parameters = new Hashtable();
		// Same looks keys as RegisterUser, without the name.
		parameters ["sex"] = sex;
		parameters ["hair"] = hair;
		parameters ["eyebrow"] = eyebrow;
		parameters ["eye"] = eye;
		parameters ["mouth"] = mouth;
		parameters ["skin_color"] = skin_color;
		parameters ["eye_color"] = eye_color;
		parameters ["hair_color"] = hair_color;
		return AddRequest ("http://game-server.example/Looks/change", parameters);
	}



	// 売店で購入
	public static RequestObject BaitenDeliveryNpcBuy(int kiosk_no, int resource_id, int amount, int resource_type){
		Hashtable parameters = new Hashtable();
		// The four keys pick a kiosk, what to buy, how many and of which kind. No price or stock
		// is checked here.
		parameters["kiosk_no"] = kiosk_no;
		parameters["resource_id"] = resource_id;
		parameters["amount"] = amount;
		parameters ["resource_type"] = resource_type;
		return AddRequest("http://game-server.example/KioskDealer/buy", parameters);
	}

	// 売店のレアNPCチェック
	public static RequestObject CheckRareNpc(){
		// This overload and CheckRareNpc(int) share a name but go to different endpoints. Calling
		// with or without a delivery number decides which server route is hit.
		Hashtable parameters = new Hashtable();
		return AddRequest("http://game-server.example/KioskDealer/checkRareNpc", parameters);
	}

	#region 受注クエスト
	// 受注クエストの納品
	public static RequestObject DeliveryNpcDeliver(int delivery_no){
		Hashtable parameters = new Hashtable();
		// Deliver and cancel send the same single delivery_no key to sibling endpoints.
		parameters["delivery_no"] = delivery_no;
		return AddRequest("http://game-server.example/DeliveryDealer/deliver", parameters);
	}

	// クエスト受注のキャンセル
	public static RequestObject DeliveryNpcCancel(int delivery_no){
		Hashtable parameters = new Hashtable();
		parameters["delivery_no"] = delivery_no;
		return AddRequest("http://game-server.example/DeliveryDealer/cancel", parameters);
	}

	// 他への受注チェック
	public static RequestObject CheckRareNpc(int delivery_no){
		Hashtable parameters = new Hashtable();
		// The int overload of CheckRareNpc sends delivery_no to the delivery endpoint, not the
		// kiosk one.
		parameters["delivery_no"] = delivery_no;
		return AddRequest("http://game-server.example/DeliveryDealer/checkRareNpc", parameters);
	}
	#endregion

	// 時間切れ
	public static RequestObject TimeUp(){
		Hashtable parameters = new Hashtable();
		// No parameters: timing out is reported to the server with an empty table.
		return AddRequest("http://game-server.example/Accident/timeup", parameters);
	}
	#region 配布アイテム
	/// <summary>
	/// 配布アイテムの一覧を取得する
	/// </summary>
	/// <param name="page">配布アイテムのページ</param>
	public static RequestObject PresentBoxIndex(int page, int count = 6){
		var parameters = new Hashtable ();
		parameters ["page"] = page;
		// Unlike Information, this call sends count, so the default of 6 reaches the server when
		// the caller omits it.
		parameters ["count"] = count;
		return AddRequest ("http://game-server.example/PresentBox/index", parameters);
	}
	
	/// <summary>
	/// 配布アイテムを受け取る
	/// </summary>
	/// <param name="id_list">受け取る配布アイテムのID</param>
	public static RequestObject PresentBoxReceive(List<int> id_list){
		var parameters = new Hashtable ();
		// The ids are joined with commas; for example, [3, 10, 42] becomes "3,10,42" and an empty
		// list becomes an empty string. A null list throws before anything is queued.
		parameters ["id_list"] = string.Join (",", id_list.ConvertAll<string>(x => x.ToString ()).ToArray ());
		return AddRequest ("http://game-server.example/PresentBox/receive", parameters);
	}
	#endregion
		
	/// <summary>
	/// 購入確認一覧を取得する
	/// </summary>
	/// <param name="age_type">利用者の年齢</param>
	public static RequestObject BillingIndex(int age_type){
		var parameters = new Hashtable ();
		parameters ["age_type"] = age_type;
		return AddRequest ("http://game-server.example/Billing/index", parameters);
	}
	
	/// <summary>
	/// 購入前の確認を行う
	/// </summary>
	/// <param name="product_id">商品ID</param>
	public static RequestObject BillingConfirm(string product_id){
		var url = "http://game-server.example/Billing/confirm";
				// The platform suffix is always appended, so the confirm request goes to the
				// Android form of the endpoint.
				url += "Android";
		var parameters = new Hashtable ();
		parameters ["product_id"] = product_id;
		return AddRequest (url, parameters);
	}

	/// <summary>
	/// 購入された商品の情報をサーバーへ送る
	/// </summary>
	/// <param name="purchase">Android Purchase</param>
	public static RequestObject BillingPurchase(Purchase purchase){
		Hashtable parameters = new Hashtable();
		// Receipt fields are copied one-to-one from Purchase. Building the URL in between does not
		// matter, since it is read only by AddRequest at the end.
		parameters["receipt_id"] = purchase.receipt_id;
		parameters["receipt_data"] = purchase.receipt_data;
		var url = "http://game-server.example/Billing/purchase";
		// Same fixed Android suffix as BillingConfirm.
		url += "Android";
		parameters["signature"] = purchase.signature;
		parameters["order_id"] = purchase.order_id;
		parameters["product_id"] = purchase.product_id;
		parameters["purchase_time"] = purchase.purchase_time;
		parameters["purchase_state"] = purchase.purchase_state;
		return AddRequest (url, parameters);
	}

	/// <summary>
	/// 購入ショップ一覧を取得します。
    /// </summary>
	public static RequestObject ShopCoin(){
		var parameters = new Hashtable ();
		return AddRequest ("http://game-server.example/ShopCoin/index", parameters);
	}

	/// <summary>
	/// お金を購入
	/// </summary>
	public static RequestObject PurchaseCoin(int product_id){
		var parameters = new Hashtable ();
		// The coin purchase takes an integer product_id, where BillingConfirm sends a string one.
		parameters ["product_id"] = product_id;		
		return AddRequest("http://game-server.example/ShopCoin/purchase", parameters);
	}

	/// <summary>
	/// クエストクリア
	/// </summary>
	public static RequestObject IsClear(string room_name){
		var parameters = new Hashtable ();
		// The room name is forwarded as given.
		parameters ["room_name"] = room_name;
		return AddRequest("http://game-server.example/Quest/isClear", parameters);
	}

	#region チュートリアル
	/// <summary>
	/// メニュー
	/// </summary>
	public static RequestObject TutorialCleared1(int c1, int c2, int c3){
		// All TutorialCleared methods post to one endpoint, and only the scene number tells the
		// steps apart. RegisterUser supplies scene 2 from the same endpoint.
		var parameters = new Hashtable (){
			{ "scene", 1 }
		};
		return AddRequest("http://game-server.example/Tutorial/index", parameters);
	}
	/// <summary>
	/// クエスト画面
	/// </summary>
	public static RequestObject TutorialCleared3(params Tuple<int, int>[] items){
		// Only the scene number goes into the table; the items array is not added to it.
		var parameters = new Hashtable (){
			{ "scene", 3 }
		};
		return AddRequest("http://game-server.example/Tutorial/index", parameters);
	}
	/// <summary>
	/// アイテム配置
	/// </summary>
	public static RequestObject TutorialCleared4(float x, float y){
		// Step 4 places the object named by Constants.HomeObjId, with float coordinates where the
		// camp calls use ints.
		var parameters = new Hashtable (){
			{ "scene", 4 },
			{ "obj_id", Constants.HomeObjId },
			{ "x", x },
			{ "y", y }
		};
		return AddRequest("http://game-server.example/Tutorial/index", parameters);
	}
	/// <summary>
	/// アイテム配合
	/// </summary>
	public static RequestObject TutorialCleared5(params Tuple<int, int>[] items){
		// Like step 3, the table carries only the scene number.
		var parameters = new Hashtable (){
			{ "scene", 5 }
		};
		return AddRequest("http://game-server.example/Tutorial/index", parameters);
	}
	/// <summary>
	/// アイテム追肥
	/// </summary>
	public static RequestObject TutorialCleared6(){
		// Steps 6 and 7 send nothing but their scene number.
		var parameters = new Hashtable (){
			{ "scene", 6 }
		};
		return AddRequest("http://game-server.example/Tutorial/index", parameters);
	}
	/// <summary>
	/// アイテム使用
	/// </summary>
	public static RequestObject TutorialCleared7(){
		var parameters = new Hashtable (){
			{ "scene", 7 }
		};
		return AddRequest("http://game-server.example/Tutorial/index", parameters);
	}
	/// <summary>
	/// アバター変更
	/// </summary>
	public static RequestObject TutorialCleared8(Hashtable avatarchangehash, params int[] a){
		var parameters = new Hashtable (){
			{ "scene", 8 }
		};
		// Each extra id is numbered from 1. For example, a = {12, 7} adds avatar_id_1 = 12 and
		// avatar_id_2 = 7, and an empty array adds none.
		for(int i = 0, max = a.Length; i < max; i++){
			parameters [string.Format ("avatar_id_{0}", i + 1)] = a [i];
		}
		// The home object id is sent with the avatar step as well as with step 4.
		parameters ["obj_id"] = Constants.HomeObjId;
		// Values are copied from the caller's hash by key. A key missing there reads as null from
		// Hashtable, so the field is sent as null rather than skipped.
		parameters["ava_hat"] = avatarchangehash["ava_hat"];
		parameters["ava_face"] = avatarchangehash["ava_face"];
		parameters["ava_full_face"] = avatarchangehash["ava_full_face"];
		
		parameters["ava_tops"] = avatarchangehash["ava_tops"];
		parameters["ava_bottoms"] = avatarchangehash["ava_bottoms"];
		parameters["ava_one_piece"] = avatarchangehash["ava_one_piece"];
		
		parameters["ava_shoes"] = avatarchangehash["ava_shoes"];
		parameters["ava_accessory"] = avatarchangehash["ava_accessory"];
		// Logs the same two slots as AvatarChange does.
		Debug.Log (parameters ["ava_hat"]);
		Debug.Log (parameters ["ava_shoes"]);
		return AddRequest("http://game-server.example/Tutorial/index", parameters);
	}
	#endregion

	/// <summary>
	/// プッシュ通知許可API
	/// </summary>
	/// <param name="sw">Switch.</param>
	public static RequestObject OptionPushSwitch(int sw){
		var parameters = new Hashtable ();
		// The int is sent unchanged under on, so the caller decides which values mean enabled.
		parameters["on"] = sw;
		return AddRequest ("http://game-server.example/Option/push", parameters);
	}
	#region リクエストの追加
	/// <summary>
	/// リクエストを追加
	/// </summary>
	private static RequestObject AddRequest(string url, Hashtable parameter){
		// チュートリアル終了まで、またはデバッグ時はローカルモック
		if(GameManager.TutorialStateNo < TutorialState.End || GameManager.IsDebug){
			// Before the tutorial ends, or in debug, a non-null mock answer is returned straight
			// away. It skips the queue, so it neither waits behind runningReqeust nor blocks later
			// calls. A null from the mock falls through to a real request.
			RequestObject ro = APIMock.Request(url, parameter);
			if(ro != null){
				return ro;
			}
		}
		// The caller gets this object whether it starts now or waits in the queue, so the return
		// does not mean the request has run.
		var requestObject = new RequestObject(url, parameter);
		TryRunRequest(requestObject);
		return requestObject;
	}
	private static void TryRunRequest(RequestObject request){
		// Idle means this request runs now; busy means it is appended and left untouched until
		// CheckQueue reaches it.
		if(runningReqeust == null){
			// APIリクエスト実行
			runningReqeust = request;
			// Values emitted by Run are ignored here; only the end of the stream matters, and it
			// frees the slot.
			request.Run().Subscribe(_ => {
			}, e => {
				// Errors free the slot and advance the queue just like completion does, so one
				// failed call does not stall the requests behind it.
				runningReqeust = null;
				CheckQueue();
			}, () => {
				runningReqeust = null;
				CheckQueue();
			});
		}else{
			// キューに追加
			requestQueue.Add(request);
		}
	}
	/// <summary>
	/// リクエストキューを処理
	/// </summary>
	private static void CheckQueue(){
		// FirstOrDefault gives the oldest waiting request, or null when the queue is empty. In
		// that case nothing happens and the pipeline stays idle.
		var request = requestQueue.FirstOrDefault();
		if(request != null){
			// Removed before running, so a request is never both waiting and running.
			requestQueue.Remove(request);
			// CheckQueue is called only after runningReqeust was set back to null, so this call
			// starts the request at once rather than queueing it again.
			TryRunRequest(request);
		}
	}
	
	/// <summary>
	/// リクエストをキャンセル
	/// </summary>
	public static void ClearRequestQueue(){
		// Disposes the in-flight request and frees the slot. The next AddRequest then starts
		// immediately instead of waiting.
		if(runningReqeust != null){
			runningReqeust.Dispose();
			runningReqeust = null;
		}
		// Every waiting request is disposed before the list is emptied, so none of them is ever
		// run.
		foreach(var request in requestQueue){
			request.Dispose();
		}
		requestQueue.Clear();
	}
	#endregion
	void Awake(){
		// Awake is the only place instance is assigned, so the Instance getter depends on it
		// running during AddComponent.
		instance = this;
		myGameObject = gameObject;
	}

	void OnDestroy(){
		// Clearing the pointer lets the next Instance read build a fresh component.
		instance = null;
	}
}
}
