/*
 * Lays out an NGUI grid's children in pages of maxPerLine by maxPerColumn cells. Awake creates a
 * sibling object carrying a UICenterOnChild. Each Reposition rebuilds one empty anchor per page
 * under that object, so the scroll view snaps to whole pages. CurrentPage reports which anchor is
 * centered. Page counts only active children when hideInactive is set.
 */
namespace Island.UI
{
	public class UIGridPaging : UIGrid
	{
		/// <summary>
		/// maxPerColumn is the number of rows per page, and pageMargin is the gap added to each
		/// page's width or height. ajust shifts the anchor root vertically in the vertical
		/// arrangement.
		/// </summary>
		public int maxPerColumn;
		public float pageMargin;
		public UnityEngine.Transform first;
		public UnityEngine.Transform pageAnchor;
		public UICenterOnChild centerOnChild;
		public int ajust;

		public int Page
		{
			get
			{
				int count = hideInactive
					? System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, transform.childCount), i => transform.GetChild(i)), t => t.gameObject.activeSelf))
					: transform.childCount;
				// Both maxPerLine and maxPerColumn must be positive, since perPage is a divisor.
				// The result rounds up: 10 children at 3 by 2 give perPage 6, 10 / 6 = 1 remainder
				// 4, so there are 2 pages.
				int perPage = maxPerLine * maxPerColumn;
				int rest = count % perPage;
				return count / perPage + (rest == 0 ? 0 : 1);
			}
		}

		/// <summary>
		/// With cellWidth 100, maxPerLine 3 and pageMargin 20, a page spans 320 units.
		/// </summary>
		public float pageWidth { get { return cellWidth * maxPerLine + pageMargin; } }

		public float pageHeight { get { return cellHeight * maxPerColumn + pageMargin; } }

		public int CurrentPage
		{
			get
			{
				// The anchors are sorted the same way as the children so that indices match. The
				// result is 1-based, and it is 0 when the centered object is not an anchor,
				// because IndexOf returns -1.
				System.Collections.Generic.List<UnityEngine.Transform> anchors = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, pageAnchor.childCount), i => pageAnchor.GetChild(i)));
				if (sorted)
				{
					Sort(anchors);
				}
				return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(anchors, t => t.gameObject)).IndexOf(centerOnChild.centeredObject) + 1;
			}
		}

		protected virtual void Awake ()
		{
			UnityEngine.Transform myTrans = transform;
			UnityEngine.GameObject anchorObject = new UnityEngine.GameObject();
			// The anchor root sits beside the grid under the same parent, half a cell back, so the
			// page centers line up with the cells.
			centerOnChild = anchorObject.AddComponent<UICenterOnChild>();
			pageAnchor = anchorObject.transform;
			pageAnchor.parent = myTrans.parent;
			pageAnchor.localScale = UnityEngine.Vector3.one;
			pageAnchor.localPosition = arrangement == UIGrid.Arrangement.Horizontal
				? new UnityEngine.Vector3(-cellWidth / 2f, 0f, 0f)
				: new UnityEngine.Vector3(0f, ajust - cellHeight / 2f, 0f);
		}

		public UnityEngine.Transform GetAnchor (int page)
		{
			return page < pageAnchor.childCount ? pageAnchor.GetChild(page) : null;
		}

		[UnityEngine.ContextMenu("Execute")]
 public override void Reposition ()
		{
			// While playing, an active grid that is not yet initialized only sets mReposition and
			// returns, leaving the layout to a later pass.
			if (UnityEngine.Application.isPlaying && !mInitDone && NGUITools.GetActive(this))
			{
				mReposition = true;
				return;
			}
			if (!mInitDone)
			{
				Init();
			}
			mReposition = false;

			UnityEngine.Transform myTrans = transform;
			int x = 0;
			int y = 0;
			int page = 0;
			bool horizontal = arrangement == UIGrid.Arrangement.Horizontal;

			// Only existing children that pass the hideInactive filter go into the sorted list.
			if (sorted)
			{
				System.Collections.Generic.List<UnityEngine.Transform> list = new System.Collections.Generic.List<UnityEngine.Transform>();
				for (int i = 0; i < myTrans.childCount; i++)
				{
					UnityEngine.Transform child = myTrans.GetChild(i);
					if (child && (!hideInactive || NGUITools.GetActive(child.gameObject)))
					{
						list.Add(child);
					}
				}
				Sort(list);

				for (int i = 0, count = list.Count; i < count; i++)
				{
					UnityEngine.Transform child = list[i];
					if (!NGUITools.GetActive(child.gameObject) && hideInactive)
					{
						continue;
					}
					float depth = child.localPosition.z;
					// In the horizontal arrangement, x steps right by cellWidth, y steps down by
					// cellHeight, and each page shifts right by pageWidth. At 3 by 2 with
					// pageWidth 320, the seventh child wraps to page 1 and lands at x 320.
					UnityEngine.Vector3 pos = horizontal
						? new UnityEngine.Vector3(pageWidth * page + cellWidth * x, -cellHeight * y, depth)
						: new UnityEngine.Vector3(cellWidth * y, -pageHeight * page - cellHeight * x, depth);
					if (animateSmoothly && UnityEngine.Application.isPlaying)
					{
						AnimateVector3<AnimatePosition>.Instance.Animate(child, pos, true, 0.6f);
					}
					else
					{
						child.localPosition = pos;
					}
					// A page ends only when a full row completes the last allowed row. After child
					// 5, y reaches 2 = maxPerColumn, so page becomes 1 and y returns to 0.
					if (++x >= maxPerLine && maxPerLine > 0)
					{
						y++;
						if (x == maxPerLine && y == maxPerColumn)
						{
							y = 0;
							page++;
						}
						x = 0;
					}
				}
			}
			else
			{
				for (int i = 0; i < myTrans.childCount; i++)
				{
					UnityEngine.Transform child = myTrans.GetChild(i);
					if (!NGUITools.GetActive(child.gameObject) && hideInactive)
					{
						continue;
					}
					float depth = child.localPosition.z;
					UnityEngine.Vector3 pos = horizontal
						? new UnityEngine.Vector3(pageWidth * page + cellWidth * x, -cellHeight * y, depth)
						: new UnityEngine.Vector3(cellWidth * x, -pageHeight * page + cellHeight * y, depth);
					if (animateSmoothly && UnityEngine.Application.isPlaying)
					{
						AnimateVector3<AnimatePosition>.Instance.Animate(child, pos, true, 0.6f);
					}
					else
					{
						child.localPosition = pos;
					}
					if (horizontal)
					{
						if (++x >= maxPerLine && maxPerLine > 0)
						{
							y++;
							if (x == maxPerLine && y == maxPerColumn)
							{
								y = 0;
								page++;
							}
							x = 0;
						}
					}
					else if (++y >= maxPerColumn && maxPerColumn > 0)
					{
						x++;
						if (y == maxPerColumn && x == maxPerLine)
						{
							x = 0;
							page++;
						}
						y = 0;
					}
				}
			}

			if (pageAnchor != null)
			{
				pageAnchor.localPosition = horizontal
					? new UnityEngine.Vector3(-cellWidth / 2f, 0f, 0f)
					: new UnityEngine.Vector3(0f, ajust - cellHeight / 2f, 0f);
				// Old anchors are removed before new ones are built, so the anchor count follows
				// the current Page count.
				RemoveAnchor();
				for (int i = 0; i < Page; i++)
				{
					UnityEngine.GameObject anchor = new UnityEngine.GameObject();
					anchor.name = "Anchor" + i;
					anchor.transform.parent = pageAnchor;
					anchor.transform.localScale = UnityEngine.Vector3.one;
					// Anchor i sits at the middle of page i. With pageWidth 320, anchor 1 is at
					// 480, which is 430 in parent space after the root's minus 50 for a 100-wide
					// cell.
					anchor.transform.localPosition = horizontal
						? new UnityEngine.Vector3(pageWidth * i + pageWidth / 2f, 0f, 0f)
						: new UnityEngine.Vector3(0f, -pageHeight * i + pageHeight / 2f, 0f);
					if (i == 0)
					{
						first = anchor.transform;
					}
				}
				// centerOnChild is switched on only after the anchors exist.
				centerOnChild.enabled = true;
			}

			if (keepWithinPanel && mPanel != null)
			{
				mPanel.ConstrainTargetToBounds(myTrans, true);
			}
			if (onReposition != null)
			{
				onReposition();
			}
		}

		public void RemoveAnchor ()
		{
			int count = pageAnchor.childCount;
			// The count is taken before the loop. DestroyImmediate removes child 0 at once, so
			// each pass takes the new first child.
			for (int i = 0; i < count; i++)
			{
				UnityEngine.Object.DestroyImmediate(pageAnchor.GetChild(0).gameObject);
			}
			first = null;
		}
	}
}
