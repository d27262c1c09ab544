/*
 * One genre row in the collection list, holding a title, count label, medal icon and five
 * sub-category buttons found by name. ItemBook supplies the genre id, itself and the labels
 * through SetData; releasing a sub-button without dragging marks it and opens that sub-category's
 * page through ItemBook.
 */
using Island.Master;
using System.Linq;
using UnityEngine;

namespace Island.UI
{
	public class ItemBookGenre : MonoBehaviour
	{
		protected Transform myTransform;
		protected GameObject myGameObject;
		protected BoxCollider boxCollider;

		protected ItemBook itemBook;
		protected int genre_id;

		public UILabel genreName;
		public UILabel genreNum;

		UISprite compIcon;
		public ItemBookGenreButton[] subButtons;
		public UILabel[] subGenreNames;

		private void Awake()
		{
			myGameObject = gameObject;
			myTransform = transform;
			boxCollider = GetComponent<BoxCollider>();

			genreName = myTransform.Find("Header/Label_title").GetComponent<UILabel> ();
			genreNum = myTransform.Find("Header/Label_amount").GetComponent<UILabel> ();

			// Exactly five children named btn_sub_0 to btn_sub_4 are expected, and each one's
			// touch events are hooked here.
			subButtons = new ItemBookGenreButton[5];
			subGenreNames = new UILabel[5];
			for (int i = 0; i < 5; i++) {
				subButtons[i] = myTransform.Find("btn_sub_"+i.ToString()).GetComponent<ItemBookGenreButton>();
				subGenreNames[i] = subButtons[i].transform.Find("Label").GetComponent<UILabel>();
				subButtons[i].OnTouchStart += onStartSubBtn;
				subButtons [i].OnTouchEnd += onEndSubBtn;
			}

			compIcon = myTransform.Find("Header/CompIcon").GetComponent<UISprite>();
		}
		public void SetData(int _genre_id, ItemBook _itemBook, string[] labels){
			itemBook = _itemBook;
			genre_id = _genre_id;
			// Copies at most five labels; an empty label hides its button.
			int labelCount = Mathf.Min (labels.Count (), subGenreNames.Count());
			for (int i = 0; i < labelCount; i++) {
				subGenreNames [i].text = labels [i];
				if (labels [i] == string.Empty) {
					subButtons [i].gameObject.SetActive (false);
				}
			}
		}
		public void SetCompIcon(float ratio){
			// 0.8 and above picks the gold sprite, 0.4 up to 0.8 silver, anything lower copper;
			// 0.5 gives silver.
			if (ratio >= 0.8) {
				compIcon.spriteName = "icon_VD_gold";
			} else if (ratio >= 0.4 && ratio < 0.8) {
				compIcon.spriteName = "icon_VD_silver";
			} else {
				compIcon.spriteName = "icon_VD_copper";
			}
		}
		protected void onStartSubBtn(ItemBookGenreButton btn){

		}

		protected void onEndSubBtn(ItemBookGenreButton btn){
			// A touch that dragged is not treated as a tap, so no page opens.
			if (btn.TouchMoveFlag) {
				return;
			}
			// The button's index in subButtons is the zero-based sub-category passed to
			// ShowItemPage.
			for (int i = 0; i < subButtons.Count(); i++) {
				if (subButtons [i] == btn) {
					itemBook.CheckSelect(btn.transform.position);
					 itemBook.ShowItemPage(genre_id, i);
				}
			}
		}

	}
}
