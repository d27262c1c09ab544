/*
 * Holds one co-combine participant as plain data in GroupCombineItemList. GroupCombineList drives
 * one row of the co-combine list. Its Awake finds child labels, marks and a grid by fixed names.
 * The NGUI press and drag handlers raise OnTap on release, but only when no drag happened since
 * the last release. SetNewList formats the row as the entry for starting a new combine and sets
 * status 0. InitListContents clears it to a waiting layout with the friend mark shown and sets
 * status 1.
 */
using UnityEngine;
using Island;

namespace Island
{
	/// <summary>
	/// Plain field container with no behavior; everything is public and set by callers.
	/// </summary>
	public class GroupCombineItemList {
		public int user_id;				//主催者ID
		public string user_name;		//主催者名
		public int index;				//グループ内で何番目かを格納
		public int tension;				//ユーザの所持テンション
		public int item_id;				//アイテムID
		public int amount;				//アイテムの個数
		public Island.Model.EquippedLooks user_looks;		//ユーザの外見データ
		public Island.Model.EquippedAvatar user_avatar;		//ユーザのアバターデータ
	}
}

namespace Island.UI.Base
{
	public class GroupCombineList : MonoBehaviour {

		public delegate void OnTouchHandler(GroupCombineList glist);
		/// <summary>
		/// Raised with this row when a press is released without an intervening drag.
		/// </summary>
		public event OnTouchHandler OnTap;

    	protected Transform myTransform;
    	protected GameObject myGameObject;
		protected BoxCollider boxCollider;
		public BoxCollider Collider {
			get {	return this.boxCollider; }
		}
		public int co_combine_id;
		public int host_user_id;
		/// <summary>
		/// Set by OnDrag and cleared on the next release, so a drag never counts as a tap.
		/// </summary>
		protected bool touchMoveFlag;
		public UILabel hostNameLabel;
		public UILabel[] restTimeLabels;
		public UILabel timeTypeLabel;
		public UILabel markStatusLabel;
		public GameObject markStatus;
		public GameObject isFriendMark;
		public GameObject isHostMark;
		public GameObject isRunningMark;
		public UIGrid iconGrid;
		public Transform iconGridTransform;
		// 0: new, 1:running, 2:complete, 3:pending
		public int status;
		public int rejected_flag;
		public bool flgWaitCombine;
		public bool flgComplete;

    // Use this for initialization
		private void Awake() {

			this.myGameObject = gameObject;
			this.myTransform = transform;
			this.boxCollider = gameObject.GetComponent<BoxCollider>();

			this.hostNameLabel =  myTransform.Find("Label_hostName").GetComponent<UILabel>();
			// The order is first time, its text, second time, its text. Both setters clear all
			// four entries.
			this.restTimeLabels = new UILabel[]{	myTransform.Find("Label_time_1").GetComponent<UILabel>(),
													myTransform.Find("Label_time_text_1").GetComponent<UILabel>(),
													myTransform.Find("Label_time_2").GetComponent<UILabel>(),
													myTransform.Find("Label_time_text_2").GetComponent<UILabel>()};
			this.timeTypeLabel =  myTransform.Find("Label_timeType").GetComponent<UILabel>();
			this.markStatus = myTransform.Find("mark_status").gameObject;
			this.markStatusLabel = myTransform.Find("mark_status/Label").GetComponent<UILabel>();
			this.isHostMark = myTransform.Find("mark_ishost").gameObject;
			this.isFriendMark = myTransform.Find("mark_isfriend").gameObject;
			// This finds the same "mark_status" child as markStatus, so both fields toggle one
			// object. In InitListContents, false then true leaves it shown; SetNewList hides it.
			this.isRunningMark = myTransform.Find("mark_status").gameObject;
			this.iconGrid = myTransform.Find("Grid").GetComponent<UIGrid>();
			this.iconGridTransform = myTransform.Find("Grid");
		}
		
    // Update is called once per frame
		private void Update() {

		}
	
		protected virtual void OnPress(bool isDown) {

			// Only the release ends a press; the press-down is ignored.
			if (isDown) { return; }

			if (this.touchMoveFlag) {
				this.touchMoveFlag = false;
			} else {
				if (this.OnTap!=null) {
					this.OnTap(this);
				}
			}

		}

		protected virtual void OnDrag(Vector2 delta) {
			this.touchMoveFlag = true;
		}

		//-------------------
		// 合成リスト更新
		public void SetNewList() {
			this.hostNameLabel.text = "新規合成を開始する";
			// The "start new combine" row uses font size 150; InitListContents returns the label
			// to 40.
			this.hostNameLabel.fontSize = 150;
			for (int i = 0; i<this.restTimeLabels.Length; i++) {
				this.restTimeLabels[i].text = string.Empty;
			}
			this.timeTypeLabel.text = string.Empty;
			this.markStatus.SetActive(false);
			this.isHostMark.SetActive(false);
			this.isFriendMark.SetActive(false);
			this.isRunningMark.SetActive(false);
			this.status = 0;
		}
		
		public void InitListContents() {
			this.hostNameLabel.text = string.Empty;
			this.hostNameLabel.fontSize = 40;
			for (int i = 0; i<this.restTimeLabels.Length; i++) {
				this.restTimeLabels[i].text = string.Empty;
			}
			this.timeTypeLabel.text = "合成開始まで";
			this.markStatusLabel.text = string.Empty;
			this.isHostMark.SetActive (false);
			this.isFriendMark.SetActive(true);
			this.isRunningMark.SetActive(false);
			this.markStatus.SetActive(true);
			// Sets status to 1, the running code in the status field's comment, although the time
			// label reads as waiting for the combine to start.
			this.status = 1;
		}
	}
}
