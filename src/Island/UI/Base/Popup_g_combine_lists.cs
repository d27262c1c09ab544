/*
 * Shows group-combine entries from GroupCombine.cache as rows in two tabbed lists, CombineList and
 * IraiList, each bundled as a TabSet of grid, scroll view and tab sprites. Awake finds both by
 * child path, wires both tab buttons to SwitchTab and starts on CombineList. Show calls Redraw,
 * and Update rebuilds the current tab about once a second to refresh countdowns. ShowTabSet
 * replaces the old rows with one row per matching entry, setting status text, timers and item
 * icons, and may create and resume a Recipe for the host. Row taps open panels on the content
 * given to Init.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Island;
using Island.Base;
using Island.Model;
using Island.UI.Base;

using UnityEngine;

namespace Island.UI.Base
{
    public class Popup_g_combine_lists : Popup
    {
        /// <summary>
        /// Selects which TabSet is current; ShowTabSet also filters entries by it, sending tabType
        /// 0 to CombineList and tabType 1 to IraiList.
        /// </summary>
        protected enum Tab { CombineList, IraiList }
        /// <summary>
        /// Holds the scene objects of one tab and shows or hides them together; TabOn, TabOff and
        /// TabBg may be null and are skipped then, while Scroll, ScrollBg and Grid are required.
        /// </summary>
        protected class TabSet
        {
            public Tab Tab;
            public UIGrid Grid;
            public Transform GridTransform;
            public GameObject Scroll;
            public GameObject ScrollBg;
            public GameObject TabOn;
            public GameObject TabOff;
            public GameObject TabBg;
            public UIButton TabButton;
            /// <summary>
            /// Starts true, so a tab reads as changed until it is first shown; Show clears it, and
            /// Hide clears it only once Show has run at least once.
            /// </summary>
            private bool hasChanged = true;
            public bool HasChanged { get { return hasChanged; } }
            private bool isFirstShowed;
            public void Show()
            {
                hasChanged = false;
                isFirstShowed = true;
                Scroll.SetActive(true);
                ScrollBg.SetActive(true);
                if (TabOn != null) TabOn.SetActive(true);
                if (TabOff != null) TabOff.SetActive(false);
                if (TabBg != null) TabBg.SetActive(true);
                // Turning smooth animation off for this one Reposition makes freshly built rows
                // snap into place instead of sliding in; it is turned back on for later moves.
                Grid.animateSmoothly = false;
                Grid.Reposition();
                Grid.animateSmoothly = true;
            }
            public void Hide()
            {
                if (isFirstShowed) hasChanged = false;
                Scroll.SetActive(false);
                ScrollBg.SetActive(false);
                if (TabOn != null) TabOn.SetActive(false);
                if (TabOff != null) TabOff.SetActive(true);
                if (TabBg != null) TabBg.SetActive(false);
            }
            private void OnAdd(ItemPair itempair, Vector3? position)
            {
                hasChanged = true;
            }
            private void OnConsume(IEnumerable<ItemPair> pairs)
            {
                hasChanged = true;
            }
        }

        protected Dictionary<Island.UI.Base.Popup_g_combine_lists.Tab, TabSet> tabSets = new Dictionary<Tab, TabSet>();

        /// <summary>
        /// Refreshed from GroupCombine.cache on every ShowTabSet and read as lists[i], so its keys
        /// are expected to run from 0 to Count-1; any other key set makes lists[i] throw
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<int, GroupCombine> lists;
        protected Island.UI.Base.Popup_g_combine_lists.Tab currentTab;

        protected GridContentGroupCombine content;
        public GridContentGroupCombine Content { get { return content; } }

        protected GameObject listPrefab; // 素材リストプレハブ
        protected GameObject iconPrefab; // リスト内部素材プレハブ
        protected Transform GridTransform;
        protected GameObject helpMark;

        protected override void Awake()
        {
            base.Awake();

            listPrefab = Pool.Load<GameObject>("Prefabs/UI/GroupCombineList");
            iconPrefab = Pool.Load<GameObject>("Prefabs/UI/GroupCombineListIcon");

            var tabset = new TabSet
            {
                Grid = this.transform.FindChild("Frame/ScrollViewCombineList/Grid").GetComponent<UIGrid>(),
                GridTransform = this.transform.FindChild("Frame/ScrollViewCombineList/Grid"),
                Scroll = this.transform.FindChild("Frame/ScrollViewCombineList").gameObject,
                ScrollBg = this.transform.FindChild("Frame/bg_combineList").gameObject,
                TabOn = this.transform.FindChild("Frame/Tab/combine_on").gameObject,
                TabOff = this.transform.FindChild("Frame/Tab/combine_off").gameObject,
                TabBg = this.transform.FindChild("Frame/TabBgCombine").gameObject,
                TabButton = this.transform.FindChild("Frame/Tab/combine_off").GetComponent<UIButton>()
            };
            tabSets.Add(Tab.CombineList, tabset);
            // The button comes from the off sprite, the one visible while this tab is inactive, so
            // clicking it calls SwitchTab and makes this tab current.
            EventDelegate.Add(tabset.TabButton.onClick, new EventDelegate.Callback(this.SwitchTab));

            var tabset2 = new TabSet
            {
                Grid = this.transform.FindChild("Frame/ScrollViewIraiList/Grid").GetComponent<UIGrid>(),
                GridTransform = this.transform.FindChild("Frame/ScrollViewIraiList/Grid"),
                Scroll = this.transform.FindChild("Frame/ScrollViewIraiList").gameObject,
                ScrollBg = this.transform.FindChild("Frame/bg_iraiList").gameObject,
                TabOn = this.transform.FindChild("Frame/Tab/irai_on").gameObject,
                TabOff = this.transform.FindChild("Frame/Tab/irai_off").gameObject,
                TabBg = this.transform.FindChild("Frame/TabBgIrai").gameObject,
                TabButton = this.transform.FindChild("Frame/Tab/irai_off").GetComponent<UIButton>()
            };
            tabSets.Add(Tab.IraiList, tabset2);
            EventDelegate.Add(tabset2.TabButton.onClick, new EventDelegate.Callback(this.SwitchTab));

            helpMark = this.transform.FindChild("Frame/Tab/icon_import").gameObject;

            this.currentTab = Tab.CombineList;
            // Only the IraiList set is hidden here; the CombineList set is filled and shown later,
            // by Show through Redraw or by the first Update.
            this.HideTabSet(tabset2);
        }
        /// <summary>
        /// Starts at 0, so the first Update always rebuilds; afterwards a rebuild happens once more
        /// than 1.0 second has passed, e.g. last 100.2 and now 101.3 gives 1.1 and rebuilds.
        /// </summary>
        protected double lastUnixTime;
        protected void Update()
        {
            double nowUnixTime = Timer.NowUnixTimeDouble();
            // List のカウントダウン更新 1sec delay
            if (1.0 < nowUnixTime - lastUnixTime)
            {
                // Rebuilds every row of the current tab, not only the timer labels, so the whole
                // grid is recreated each second.
                ShowTabSet(tabSets[currentTab]);
                lastUnixTime = nowUnixTime;
            }
        }

        protected void SwitchTab()
        {
            // The outgoing tab is hidden before the flip, so only the new tab's scroll view stays
            // active.
            HideTabSet(tabSets[currentTab]);
            switch (this.currentTab)
            {
                case Tab.CombineList: this.currentTab = Tab.IraiList; break;
                case Tab.IraiList: this.currentTab = Tab.CombineList; break;
            }
            ShowTabSet(tabSets[currentTab]);
        }

        /// <summary>
        /// The panel depends on the row's status, which ShowTabSet may have overridden to 3 for
        /// rejected rows or expired rows with no other members, and on flgComplete, which is set
        /// once a completed combine's timer has run out; statuses matching neither branch do
        /// nothing.
        /// </summary>
        protected void OnTapItem(GroupCombineList glist)
        {
            // 新規立ち上げ / 実行中 / 投入中は組み合わせパネル立ち上げる
            if (glist.status == (int)Island.Model.GroupCombine.ListState.new_create ||
                glist.status == (int)Island.Model.GroupCombine.ListState.ready || // 0, 1   
                (glist.status == (int)Island.Model.GroupCombine.ListState.complete && !glist.flgComplete))
            {
                // Scans the cached list by index for the row's co_combine_id and calls
                // PutCombinePanel for each match.
                for (int i = 0; i < lists.Count; i++)
                {
                    if (lists[i].co_combine_id == glist.co_combine_id) {
                        content.PutCombinePanel(lists[i]);
                    }
                }
            }
            //　完了済み / 中止済みはアイテム受け取りパネル立ち上げる
            else if (glist.status == (int)Island.Model.GroupCombine.ListState.canceled || 
                     (glist.status == (int)Island.Model.GroupCombine.ListState.complete && glist.flgComplete))
            {
                content.GetItemPanel(glist);
            }
        }

        public void Init(GridContentGroupCombine content)
        {
            this.content = content;
        }

        /// <summary>
        /// 現在のタブからやりなおし
        /// </summary>
        public void Redraw()
        {
            if (currentTab == Tab.IraiList)
            {
                SwitchTab();
            }
            else
            {
                ShowTabSet(tabSets[currentTab]);
            }
        }

        public override void Show(IStackable current, params System.Action[] callback)
        {
            base.Show(current, callback);
            Redraw();
        }

        protected void ShowTabSet(Island.UI.Base.Popup_g_combine_lists.TabSet set)
        {
            lists = GroupCombine.cache;
            // Recreated so that it holds only the colliders of the rows built below.
            boxColliders = new List<BoxCollider>();

            for (int i = 0; i < set.GridTransform.childCount; i++)
            {
                Destroy(set.GridTransform.GetChild(i).gameObject);
            }
            // Destroy takes effect only at the end of the frame, so detaching now keeps the old
            // rows out of the grid before new rows are added and repositioned.
            set.GridTransform.DetachChildren();

            // 受けとりボタンを表示するかの判定
            if (lists.Where(r => r.Value.tabType == 1).Count() == 0)
            {
                helpMark.SetActive(false);
            }
            else
            {
                helpMark.SetActive(true);
            }

            // Counts cache entries owned by the current user; it is used only by the placeholder
            // skip below.
            int hostOwnCount = lists.Where(r => r.Value.user_id == User.Instance.user_info.user_id).Count();

            for (int i = 0; i < lists.Count; i++)
            {

                // 依頼タブと合成一覧タブそれぞれの情報をフィルタリングして表示する
                if(lists[i].tabType == 0 && currentTab == Tab.IraiList){
                    continue;
                }
                // Entries with any other tabType value pass both filters and appear on both tabs.
                if(lists[i].tabType == 1 && currentTab == Tab.CombineList){
                    continue;
                }

                // 合成一覧において、新規立ち上げは最新の一つだけ
                if (i == 0 && lists[i].co_combine_id == 0 && hostOwnCount > 1) continue;

                // Reached only by entries that pass the tab filter and are not the key-0
                // placeholder (co_combine_id 0) while the user owns more than one entry; e.g. with
                // two entries owned by the user, hostOwnCount is 2 and the key-0 placeholder is
                // skipped.
                var go = Instantiate(listPrefab) as GameObject;
                GroupCombineList listGameObj = go.GetComponent<GroupCombineList>();
                go.transform.parent = set.GridTransform;
                // Assigning parent keeps the world scale, so localScale is reset to one to match
                // the grid.
                go.transform.localScale = Vector3.one;
                boxColliders.Add(listGameObj.Collider);
                // Taps on this row reach OnTapItem with the row itself, whose status and
                // flgComplete are set below.
                listGameObj.OnTap += this.OnTapItem;
                listGameObj.co_combine_id = lists[i].co_combine_id;
                listGameObj.host_user_id = lists[i].user_id;
                listGameObj.rejected_flag = lists[i].rejected_flag;

                // 新規
                if (lists[i].co_combine_id == 0)
                {
                    // Placeholder rows get no name, status, timer or item icons; all of that
                    // happens only in the else branch.
                    listGameObj.SetNewList();
                }
                else
                { // 新規じゃなかったら名前を出す
                    listGameObj.InitListContents();
                    listGameObj.hostNameLabel.text = lists[i].user_name;
                    if (lists[i].user_id == User.Instance.user_info.user_id) listGameObj.isFriendMark.SetActive(false);
                    // The model's Status becomes the row's integer status; the switch below may
                    // override it to 3.
                    listGameObj.status = (int)lists[i].Status;

                    switch (listGameObj.status)
                    {
                        case 1: // 実行中
                            // キックされていた場合は、受け取り画面に表示
                            if (lists[i].rejected_flag == 1)
                            {
                                // A rejected entry is forced to 3, the value the case 3 branch
                                // handles, and break skips the countdown entirely.
                                listGameObj.status = 3; // 受け取れる状態にする
                                listGameObj.markStatusLabel.text = "キック";
                                listGameObj.timeTypeLabel.text = "返却されました";
                                break;
                            }

                            // Time left until input_end_date, rounded to whole seconds, e.g. end
                            // 12:00:30 and now 12:00:00 gives 30; SecondsToFormattedArray must
                            // return at least as many strings as there are restTimeLabels.
                            TimeSpan span1 = DateTime.Parse(lists[i].input_end_date) - Timer.NowDateTime();
                            string[] times = Util.SecondsToFormattedArray(Mathf.RoundToInt((float)span1.TotalSeconds));
                            for (int j = 0; j < listGameObj.restTimeLabels.Length; j++)
                            {
                                listGameObj.restTimeLabels[j].text = (times[j]);
                            }
                            // Once the deadline has passed, the labels just filled with a negative
                            // value are overwritten with the zero display.
                            if (span1 < TimeSpan.Zero)
                            {
                                string[] timesZero = Util.SecondsToFormattedArray(0);
                                for (int j = 0; j < listGameObj.restTimeLabels.Length; j++)
                                {
                                    listGameObj.restTimeLabels[j].text = (timesZero[j]);
                                }
                                // 招待して参加者ナシなのははだいたい中止なんだけど
                                int memberCount = lists[i].item_list.Where(r => r.user_id != User.Instance.user_info.user_id).Count();
                                // memberCount counts items put in by other users; zero marks the
                                // row as status 3, otherwise the row waits for combining.
                                if (memberCount == 0)
                                {
                                    listGameObj.status = 3;
                                    listGameObj.markStatusLabel.text = "中止";
                                }
                                else
                                {
                                    listGameObj.flgWaitCombine = true;
                                    listGameObj.markStatusLabel.text = "準備中";
                                    listGameObj.timeTypeLabel.text = "合成の準備中です";
                                    // Sets flgWait on the cached model itself, not only on the
                                    // row.
                                    lists[i].flgWait = true;
                                }
                            }
                            else
                            {
                                listGameObj.markStatusLabel.text = "投入中";
                                listGameObj.timeTypeLabel.text = "合成開始まで";
                            }
                            break;

                        case 2: // 完了している
                            // Same countdown as the input phase, but toward combine_complete_date.
                            TimeSpan span2 = DateTime.Parse(lists[i].combine_complete_date) - Timer.NowDateTime();
                            string[] times1 = Util.SecondsToFormattedArray(Mathf.RoundToInt((float)span2.TotalSeconds));
                            for (int j = 0; j < listGameObj.restTimeLabels.Length; j++)
                            {
                                listGameObj.restTimeLabels[j].text = (times1[j]);
                            }
                            if (span2 < TimeSpan.Zero)
                            {
                                //完了処理
                                listGameObj.flgComplete = true;
                                // flgComplete set just above makes OnTapItem open the item receipt
                                // panel for this row instead of the combine panel.
                                listGameObj.markStatusLabel.text = "完了";
                                listGameObj.timeTypeLabel.text = "受け取れます";
                                string[] timesZero = Util.SecondsToFormattedArray(0);
                                for (int j = 0; j < listGameObj.restTimeLabels.Length; j++)
                                {
                                    listGameObj.restTimeLabels[j].text = (timesZero[j]);
                                }
                            }
                            else
                            {
                                listGameObj.markStatusLabel.text = "合成中";
                                listGameObj.timeTypeLabel.text = "合成完了まで";
                            }

                            // Only the host does the recipe step, and it runs while the combine is
                            // still in progress as well as after it completes.
                            if (listGameObj.host_user_id == User.Instance.user_info.user_id)
                            {
                                // SingleOrDefault throws if two cache entries share this
                                // co_combine_id.
                                var targetGC = GroupCombine.cache.Where(r => r.Value.co_combine_id == listGameObj.co_combine_id).SingleOrDefault().Value;

                                // 立ち上げたのが自分だったらStatusを変えて、Recipeを自分で作って、サーバ送りする.
                                if (GlobalObject.Instance.UserRecipeModel.Where(r => r.id == targetGC.user_combine_id).Count() == 0)
                                {
                                    // The recipe-existence check guards this block, so rebuilds
                                    // every second add the Recipe and call ResumeCombine only
                                    // while UserRecipeModel lacks this user_combine_id; the cached
                                    // model is also switched to running.
                                    targetGC.Status = GroupCombine.ListState.running;
                                    var recipe = new Recipe();
                                    recipe.id = targetGC.user_combine_id;
                                    // The recipe is tied to the Model of the content passed to
                                    // Init, so Init must have run before a host row reaches this
                                    // point.
                                    recipe.user_obj_id = content.Model.id;
                                    recipe.complete_date = targetGC.combine_complete_date;
                                    recipe.item_list = targetGC.combine_item_list;
                                    recipe.status = 1;

                                    GlobalObject.Instance.UserRecipeModel.Add(recipe);
                                    content.ResumeCombine(recipe);
                                }
                            }
                            break;
                        case 3: // 中止している
                            listGameObj.markStatusLabel.text = "中止";
                            listGameObj.timeTypeLabel.text = "キャンセルされました";
                            string[] timesZero1 = Util.SecondsToFormattedArray(0);
                            for (int j = 0; j < listGameObj.restTimeLabels.Length; j++)
                            {
                                listGameObj.restTimeLabels[j].text = (timesZero1[j]);
                            }
                            break;
                    }

                    // Item格納スペースを作る
                    var itemList = lists[i].item_list;
                    // One icon per item_list entry, each given a fresh ItemPair copying only
                    // item_id and amount and rendered against content.
                    for (int j = 0; j < itemList.Count; j++)
                    {
                        var goItem = Instantiate(iconPrefab) as GameObject;
                        goItem.transform.parent = listGameObj.iconGridTransform;
                        goItem.transform.localScale = Vector3.one;
                        var icon = goItem.GetComponent<GroupCombineListIcon>();
                        var itemPair = new ItemPair();

                        itemPair.item_id = itemList[j].item_id;
                        itemPair.amount = itemList[j].amount;
                        icon.Render(this.content, itemPair);
                    }
                }
            }
            
            // Show runs after all rows exist, so its immediate Reposition lays out the new rows
            // and clears HasChanged.
            set.Show();
        }

        protected void HideTabSet(Island.UI.Base.Popup_g_combine_lists.TabSet set)
        {
            set.Hide();
        }
    }


    /// <summary>
    /// Popup holding a content reference and an Island.Master.Recipe array; Awake only forwards to
    /// the base class and Update has an empty body.
    /// </summary>
    public class Popup_g_combine_members : Popup
    {
        protected GridContentGroupCombine content;
        public GridContentGroupCombine Content { get { return content; } }

        protected Island.Master.Recipe[] masters;

        protected override void Awake()
        {
            base.Awake();
        }
        protected void Update()
        {

        }
    }
}
