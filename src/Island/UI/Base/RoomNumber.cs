/*
 * Reel is a vertical digit reel built on NGUI. Awake fills the grid with 50 labels cycling through
 * 0 to 9 and builds a parallel set of 49 empty anchors for UICenterOnChild to snap to. A digit is
 * chosen by centering on anchor 30 + digit. When centering finishes, OnCenter works out the digit
 * from the scroll position, and Update recenters on anchor 30 whenever a drag reaches either end.
 * ReelNumber is an empty component.
 */
using UnityEngine;

namespace Island.UI.Base
{
	public class Reel : MonoBehaviour
	{
		protected GameObject myGameObject;
		protected Transform myTransform;
		protected UIGrid grid;
		protected Transform gridTransform;
		protected UIScrollView scroll;
		protected GameObject scrollGo;
		protected Transform pageAnchor;
		protected UICenterOnChild centerOnChild;

		private GameObject   numberPrefab;
		private int          currentNumber;
		/// <summary>
		/// Sets the number of labels; there is one anchor fewer, and the upper drag bound uses
		/// valNum − 3.
		/// </summary>
		private int          valNum = 50;
		/// <summary>
		/// This offset shifts the anchor positions, enters the position-to-digit formula, and
		/// serves as the lower drag bound.
		/// </summary>
		private float        adjust = 13;
		private float        scrollY;
		
		public int Value { get { return currentNumber; } }

		// Use this for initialization
		protected void Awake()
		{
			myGameObject   = gameObject;
			myTransform    = transform;

			grid           = myTransform.Find("Scroll/Grid").GetComponent<UIGrid>();
			gridTransform  = grid.transform;
			scroll         = myTransform.Find("Scroll").GetComponent<UIScrollView>();
			scrollGo       = myTransform.Find("Scroll").gameObject;
			numberPrefab   = Pool.Load<GameObject>("Prefabs/UI/ReelNumber");
			
			// The anchors sit in their own object under Scroll, aligned with the grid, so
			// centering snaps to these empty anchors rather than to the labels.
			var emptyGO    = new GameObject();
			centerOnChild  = emptyGO.AddComponent<UICenterOnChild>();
			pageAnchor     = emptyGO.transform;
			pageAnchor.transform.parent        = scrollGo.transform;
			pageAnchor.transform.localScale    = Vector3.one;
			pageAnchor.transform.localPosition = gridTransform.localPosition;
			centerOnChild.springStrength = 14;

			currentNumber = 0;
			setReel();
			setAnchor();

			centerOnChild.onFinished +=  OnCenter;
		}

		protected void Update()
		{
			scrollY = scrollGo.transform.localPosition.y;
			
			// ドラッグで限界まで行った時に無限スクロールさせる
			if (scrollY > grid.cellHeight * (valNum - 3) || scrollY < adjust)
			{
				centerOnChild.CenterOn(pageAnchor.GetChild(30));
			}
		}

		public void Reset()
		{
			centerOnChild.CenterOn(pageAnchor.GetChild(30));
		}

		private void OnCenter()
		{
			// For example, with a cellHeight of 40 and y = 1213, (1213 + 13) / 40 = 30.65, which
			// floors to 30, and 30 % 10 = 0.
			currentNumber = (int)Mathf.Floor((scrollGo.transform.localPosition.y + adjust) / grid.cellHeight) % 10;
		}

		public void SetNumber(int num)
		{
			// With 49 anchors, num must be between 0 and 18, or GetChild goes out of range.
			centerOnChild.CenterOn(pageAnchor.GetChild(30 + num));
		}

		protected void setReel()
		{
			var child = gridTransform.childCount;
			for (int i = 0; i < child; ++i)
			{
				// This always removes child 0, because the remaining children shift down.
				// DestroyImmediate makes sure the old labels are gone before the new ones are
				// added.
				DestroyImmediate(gridTransform.GetChild(0).gameObject);
			}
			int val = 0;
			for(int i = 0; i < valNum; ++i)
			{
				var numbers = Instantiate(numberPrefab) as GameObject;
				var label   = numbers.GetComponent<UILabel>();
				numbers.transform.parent     = gridTransform;
				numbers.transform.localScale = Vector3.one;
				// For non-negative i this equals i % 10, so the labels read 0 to 9 five times
				// over.
				val = (i + 10) % 10;
                label.text = val.ToString();
			}

			grid.Reposition();
		}

		protected void setAnchor()
		{
			var child = pageAnchor.childCount;
			for (int i = 0; i < child; ++i)
			{
				DestroyImmediate(pageAnchor.GetChild(0).gameObject);
			}
			for(int i = 0; i < valNum - 1; ++i)
			{
				var emptyAnchor = new GameObject();
				var emptyTran   = emptyAnchor.transform;
				emptyTran.transform.parent        = pageAnchor;
				emptyTran.localScale = Vector3.one;
				// Anchor i sits i cells below the grid origin, moved down by a further adjust.
				emptyTran.transform.localPosition = new Vector3(0, grid.cellHeight * (-i) - adjust, 0);
			}

			centerOnChild.enabled = true;
			scroll.ResetPosition();
		}
	}

	public class ReelNumber : MonoBehaviour
	{

	}
}
