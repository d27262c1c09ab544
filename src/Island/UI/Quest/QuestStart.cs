/*
 * Sets up the board shown when a quest starts. Awake finds its Label, Exit and Icon children and
 * hides Exit. GatherItem draws the item's icon under Icon and shows the given text, GoalGate shows
 * the goal text with Exit, and Show makes the board active one second after it is called.
 */
using System;
using UniRx;
using UnityEngine;

namespace Island.UI.Quest 
{
	// クエスト開始時（タイトルコール時）のボードを管理
	public class QuestStart : MyMonoBehaviour
	{
		protected UILabel label;
		protected GameObject exit;
		protected Transform icon;
		
		protected override void Awake ()
		{
			base.Awake ();
			label = cachedTransform.Find ("Label").GetComponent<UILabel> ();
			exit = cachedTransform.Find ("Exit").gameObject;	// 「ゴールを目指せ！」の表示を管理
			icon = cachedTransform.Find ("Icon");	// ゴールのアイコン
			exit.SetActive (false);
		}

		public void GatherItem (ItemPair item, string message)
		{
			var resIcon = ResourceIcon.Create (icon, true, true, true, false);
			resIcon.Render (item);
			// 収集アイテム名を表示
			label.text = message;
		}

		public void GoalGate ()
		{
			// 「ゴールを目指せ！」を表示する
			label.text = "ゴールを目指せ！";
			exit.SetActive (true);
		}

		// 1秒後に表示する
		public void Show ()
		{
			Observable.Timer (TimeSpan.FromSeconds (1.0)
			).Subscribe (_ => {
				myGameObject.SetActive (true);
			});
		}
	}
}
