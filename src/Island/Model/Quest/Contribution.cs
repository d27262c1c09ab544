/*
 * Tracks one quest player's contribution count and keeps it in step across clients. Local changes
 * are written to the player's Photon custom properties, and a network event addressed to this user
 * sets the count. Only items matching the stage's clear item add to it. Rate floors the count over
 * the clear item amount, for example 7 over 3 gives 2. Dispose ends the subscriptions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Island;
using Island.Master;
using Island.Quest;
using ExitGames.Client.Photon;
using UniRx;

namespace Island.Model.Quest
{
	public class Contribution : IDisposable
	{
		// ユーザーの参加情報
		protected Player player;
		
		// クエスト情報
		StageStart stageStart;

		// ユーザーID
		int user_id;

		// コンポジットディスポジタブル
		CompositeDisposable disposables = new CompositeDisposable();

		// 貢献度（カウント）
		public ReactiveProperty<int> Count { get; private set; }
		
		// 貢献度（レート）
		public int Rate { get { return Mathf.FloorToInt(Count.Value / (float)stageStart.clear_item.amount); } }

		/// <param name="player">Island.Quest.Player</param>
		/// <param name="stageStart">StageStart</param>
		public Contribution(StageStart stageStart, Island.Quest.Player player)
		{
			this.stageStart = stageStart;
			this.player = player;
			// The player must carry a user_info hashtable in its custom properties. Only its
			// user_id is kept.
			var user = new UserInfo((Hashtable)player.PhotonPlayer.customProperties["user_info"]);
			// Resumes from a count already stored on the player, otherwise starts at 0.
			var initCount = player.PhotonPlayer.customProperties.ContainsKey("contribution") ? (int)player.PhotonPlayer.customProperties["contribution"] : 0;

			// ユーザーID の取得
			user_id = user.user_id;

			// 貢献度の、値を通知するプロパティを作る
			// 貢献度は、食事用アイテムの量から算出する
			Count = new ReactiveProperty<int>(initCount).AddTo(disposables);

			// カウントの変化をPlayerのプロパティにセットする
			Count.Subscribe(c =>
			{
				// ReactiveProperty sends its current value on subscribe, so the starting count is
				// also written back straight away.
				if(player != null)
				{
					// The whole property table is sent back with the new contribution value.
					var hash = player.PhotonPlayer.customProperties;
					hash["contribution"] = c;
					player.PhotonPlayer.SetCustomProperties(hash);
				}
			}).AddTo(disposables);

			// イベント`貢献度加算`を受信
			NetworkManager.OnEventCall
			.Where(e => e.eventCode == CustomEventCode.SetContributionCount)
			.Where(e => (int)e.GetHash()["user_id"] == user_id)
			.Subscribe(e =>
			{
				// Only events for this user_id are applied. Setting Count also triggers the
				// write-back above.
				Count.Value = (int)e.GetHash()["count"];
			}).AddTo(disposables);
		}

		/// <summary>
		/// アイテムを提供して貢献度を与える
		/// </summary>
		public void ContributeItem(ItemPair item)
		{
			// Other items, and a stage without clear_item, leave the count unchanged.
			if(stageStart.clear_item != null && stageStart.clear_item.item_id == item.item_id)
			{
				// Sends the new total rather than the increment, then applies it locally. For
				// example, a count of 4 plus an amount of 3 sends 7.
				QuestAPI.SetContributionCount(user_id, Count.Value + item.amount);
				Count.Value += item.amount;
				ReConnectionInfo.Save();
			}
		}

		public void ContributeItem(IEnumerable<ItemPair> items)
		{
			foreach(var item in items)
			{
				ContributeItem(item);
			}
		}

		public void ContributeGoalGate()
		{
			QuestAPI.GoalGate();
		}

		public void Dispose()
		{
			// Ends the property and both subscriptions, so later network events no longer change
			// Count.
			disposables.Dispose();
		}
	}
}
