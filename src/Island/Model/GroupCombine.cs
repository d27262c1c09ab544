/*
 * Models a group combine entry as mapped from JSON and keeps fetched entries in one static cache.
 * GetGroupCombineList fetches the list for the user or a friend base; import rebuilds the cache
 * from the join and relief lists, then OnFinishReceiveGCList fires. GetGroupCombineUnit fetches
 * one entry, which replaces cached entries with the same co_combine_id before
 * OnFinishReceiveGCUnit fires. Get and updateUnit index the cache by loop counter, so they depend
 * on its keys being insertion positions 0, 1, 2 and so on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using LitJson;
using UnityEngine;
using UniRx;
using Island.Master;

namespace Island.Model
{
    public class GroupCombine
    {

        public int co_combine_id;
        public int user_id;
        public string user_name;
        public string input_end_date;
        public int combine_status;
        public string combine_complete_date;
        public int relief_flag;
        public int kick_cnt;
        public int rejected_flag;//入包フラグ
        public int user_combine_id;
        public int amount;
        public int tabType;

        public List<Island.GroupCombineItemList> item_list; //串団信息List
        public List<ItemPair> combine_item_list; //アイテム串団完了報酬
        public List<ItemPair> ret_item_list; //全員回収報酬
        public bool flgWait = false;

        /// <summary>
        /// Set uses cache.Count as the key, so entries added through Set run 0, 1, 2 without gaps.
        /// </summary>
        public static System.Collections.Generic.Dictionary<int, GroupCombine> cache = new System.Collections.Generic.Dictionary<int, GroupCombine>();//キャッシュに入っているコンバインの情報
        /// <summary>
        /// 状態
        /// </summary>
        public enum ListState
        {
            /// <summary>
            /// Several names share a value, so a status of 2 compares equal to both running and
            /// complete.
            /// </summary>
            newCombine = 0,//おろし立て。未登録
            none = 0,
            new_create = 0,
            ready = 1,//開始待ち
            running = 2,//作成中（開始中）
            complete = 2,
            cancel = 3,
            canceled = 3,
        };

        public int status;

        public ListState Status
        {
            get
            {
                return (ListState)status;
            }
            set
            {
                status = (int)value;
            }
        }
        /// <summary>
        /// Shared instance returned by Get for id 0 or no match; changes made to it are seen by
        /// every such caller.
        /// </summary>
        private static readonly GroupCombine EmptyGroupCombine = new GroupCombine();

        public delegate void OnReceiveHandler(GroupCombine gc);

        public event OnReceiveHandler OnFinishReceiveGCList;
        public event OnReceiveHandler OnFinishReceiveGCUnit;

        //ゲッターセッター
        public static IEnumerable<GroupCombine> GetGroupCombineLists
        {
            get
            {
                return cache.Values;
            }
        }

        //串団一覧を取る
        public void GetGroupCombineList()
        {
            //自分の場合
            if (GlobalObject.Instance.UserIdForFriendBase == 0)
            {
                // Subscribe to OnFinishReceiveGCList before calling this; the handler invokes the
                // event without a null check.
                API.GetGroupCombineList().Subscribe(OnGetGroupCombineList);
            }
            //フレンドの場合
            else
            {
                API.GetGroupCombineList(GlobalObject.Instance.UserIdForFriendBase).Subscribe(OnGetGroupCombineList);
            }
        }
        //GroupCombineの参加者一覧取得と中身をとってくる
        public void GetGroupCombineUnit(int _user_id , int _co_combine_id)
        {
			API.GetGroupCombineUnit(_user_id, _co_combine_id).Subscribe(OnGetGroupCombineUnit);
        }

        private void OnGetGroupCombineList(RequestObject request)
        {
            var json = request.GetJson();
            import (json);

            OnFinishReceiveGCList.Invoke (this);
        }
        private void OnGetGroupCombineUnit(RequestObject request)
        {
            var json = request.GetJson();
            importUnit(json);

            // As with the list, OnFinishReceiveGCUnit must have a handler before the reply
            // arrives.
            OnFinishReceiveGCUnit.Invoke (this);
        }

        //APIからとってきたのをパース
        public static void import(JsonData data)
		{
			// A non-empty cache is replaced, not merged. Two join entries and one relief entry
			// give keys 0 and 1 with tabType 0 and key 2 with tabType 1.
			if (cache.Count > 0) {
				cache = new System.Collections.Generic.Dictionary<int, GroupCombine> ();
			}

            GroupCombine[] gcbinelist = LitJson.JsonMapper.ToObject<GroupCombine[]>(data["join_list"].ToJson());
            foreach(var elem in gcbinelist)
            {
                // Entries without item_list get an empty list so callers can iterate without a
                // null check.
                if (elem.item_list == null)
                {
                    elem.item_list = new List<GroupCombineItemList>();
                }
                elem.tabType = 0;
                Set(elem);
            }
            GroupCombine[] rlist = LitJson.JsonMapper.ToObject<GroupCombine[]>(data["relief_list"].ToJson());
            foreach(var elem in rlist)
            {
                if (elem.item_list == null)
                {
                    elem.item_list = new List<GroupCombineItemList>();
                }
                elem.tabType = 1;
                Set(elem);
            }
        }
        //Unit情報を一回だけ取ってくる！
        public static void importUnit(JsonData data)
        {

            // The replacement gets tabType 0 whichever list its cached entry came from.
            GroupCombine gcbine = LitJson.JsonMapper.ToObject<GroupCombine>(data["co_combine"].ToJson());
            if (gcbine.item_list == null)
            {
                gcbine.item_list = new List<GroupCombineItemList>();
            }
            gcbine.tabType = 0;
            //cacheにあるgc_combineを全て探索し、codeと同じになったらそのcacheを上書き
            updateUnit(gcbine);
        }
        //co_combine_idで一致するものを探す
        public static GroupCombine Get(int co_combine_id)
        {
            // Indexing by i relies on keys 0 to Count-1 from Set; the first match wins.
            if (co_combine_id != 0)//co_combine_idが0のものは串団参加券のアイテムゲット(New)
            {
                for (int i = 0; i < cache.Count; i++)
                {
                    if (cache[i].co_combine_id == co_combine_id)
                    {
                        return cache[i];
                    }
                }
            }
            return EmptyGroupCombine;
        }
        //GroupCombineの情報をキャッシュに入れる
        public static void Set(GroupCombine gc)
        {
            cache.Add(cache.Count, gc);//キャッシュに入れる
        }
        //GetしたGroupCombineとCacheにあるGroupアイテムList（GroupCombine）の情報を比較して一致したらそこだけ上書き
        public static void updateUnit(GroupCombine gc)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                // Every entry with the same id is replaced; if none matches, nothing is added.
                if(cache[i].co_combine_id == gc.co_combine_id) cache[i] = gc;
            }
        }

    }
}
