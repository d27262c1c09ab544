/*
 * Keeps one animated icon per recipe above a grid object and lays them out by how many are
 * present. Init parents the billboard to a GridContent and clears old icons. Add builds an icon
 * for a new recipe and Remove destroys one. Both then call Reposition, which sorts recipes newest
 * first by CompleteDate and places them on the matching layout in vertices.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using Island.Model;
using Island.Master;
using Island.Base;
using Recipe = Island.Model.Recipe;

namespace Island.UI.Base
{
	public class CompleteCombineItem : BillboardUI
	{
		protected Transform itemContainer;
		protected Transform itemTapFlash;
		
		/// <summary>
		/// Recipe to its background object; a recipe appears at most once, since Add skips keys
		/// already present.
		/// </summary>
		protected Dictionary<Recipe, GameObject> objects = new Dictionary<Recipe, GameObject>();

		/// <summary>
		/// Local offsets for the icons, keyed by how many are shown. Reposition has layouts for one
		/// to six icons only, so icons beyond the sixth are hidden.
		/// </summary>
		protected static readonly Dictionary<int, Vector3[]> vertices = new Dictionary<int, Vector3[]>()
		{
			{
				1,
				new Vector3[]{
					new Vector3(0f, 0f),
				}
			},
			{
				2,
				new Vector3[]{
					new Vector3(-0.5f, 0f),
					new Vector3(0.5f, 0f),
				}
			},
			{
				3,
				new Vector3[]{
					new Vector3(0f, 0f),
					new Vector3(-0.5f, 0.5f),
					new Vector3(0.5f, 0.5f),
				}
			},
			{
				4,
				new Vector3[]{
					new Vector3(0f, 0f),
					new Vector3(-0.5f, 0.5f),
					new Vector3(0.5f, 0.5f),
					new Vector3(0f, 1f),
				}
			},
			{
				5,
				new Vector3[]{
					new Vector3(0f, 0f),
					new Vector3(-0.7f, 0.5f),
					new Vector3(0.7f, 0.5f),
					new Vector3(-0.4f, 1f),
					new Vector3(0.4f, 1f),
				}
			},
			{
				6,
				new Vector3[]{
					new Vector3(0f, 0f),
					new Vector3(-0.7f, 0.5f),
					new Vector3(0.7f, 0.5f),
					new Vector3(0f, 1f),
					new Vector3(-0.4f, 1.3f),
					new Vector3(0.4f, 1.3f),
				}
			},
		};

		protected Island.Base.GridContent content;

		protected override void Awake()
		{
			base.Awake();
			myTransform = transform;
			itemContainer = myTransform.Find("ItemContainer");
			itemTapFlash = myTransform.Find("ItemTapFlash");
		}

		public void Init(Island.Base.GridContent content)
		{
			myTransform.parent = content.Transform;
			Clear();
		}

		public void Add(Recipe recipe)
		{
			if (!objects.ContainsKey(recipe))
			{
				GameObject bg = Util.Instantiate("Prefabs/Effects/CompleteCombineItemBg");
				bg.transform.parent = itemContainer;
				bg.transform.localPosition = Vector3.zero;
				bg.transform.localRotation = Quaternion.identity;
				// The sprite comes from the first item in the recipe's item list, so that list
				// must not be empty.
				GameObject itemQuad = Util.GetItemSpriteQuad(recipe.item_list.First().item_id);
				Transform itemQuadT = itemQuad.transform;
				itemQuadT.parent = bg.transform;
				itemQuadT.localPosition = Vector3.zero;
				itemQuadT.localRotation = Quaternion.identity;
				
				// Squashes wide and then tall, 0.15 s per step, then waits 2.5 s; a loop count of
				// -1 repeats this forever, each cycle lasting 3.1 s.
				Sequence sequence = DOTween.Sequence();
				sequence.Append(itemQuadT.DOScale(new Vector3(1.4f, 0.6f, 1f), 0.15f));
				sequence.Append(itemQuadT.DOScale(Vector3.one, 0.15f));
				sequence.Append(itemQuadT.DOScale(new Vector3(0.6f, 1.4f, 1f), 0.15f));
				sequence.Append(itemQuadT.DOScale(Vector3.one, 0.15f));
				sequence.AppendInterval(2.5f);
				sequence.SetLoops(-1);
				
				objects.Add(recipe, bg);
				Reposition();
			}
		}

		public void Remove(Recipe recipe)
		{
			if (objects.ContainsKey(recipe))
			{
				// Turns on the tap flash object whenever a recipe's icon is removed.
				itemTapFlash.gameObject.SetActive(true);
				GameObject gameObject = objects[recipe];
				Destroy(gameObject);
				objects.Remove(recipe);
				Reposition();
			}
		}

		protected void Reposition()
		{
			Recipe[] recipeArray = objects.Keys.OrderByDescending(r => r.CompleteDate).ToArray();
			int num = recipeArray.Length;
			// Clamping to 1..6 keeps the lookup valid: with 0 icons layout 1 is fetched but the
			// loop does nothing, and with 8 icons the six-slot layout places the six newest and
			// hides the other two.
			Vector3[] layout = vertices[Mathf.Clamp(num, 1, vertices.Count)];

			for (int i = 0; i < num; ++i)
			{
				GameObject icon = objects[recipeArray[i]];
				bool shown = i < layout.Length;
				icon.SetActive(shown);
				if (shown)
				{
					icon.transform.localPosition = layout[i];
				}
			}
		}

		protected void Clear()
		{
			foreach (GameObject obj in objects.Values)
			{
				Destroy(obj);
			}

			objects.Clear();
		}

		protected void OnDestroy()
		{
			// Only drops the references; the icons are children of itemContainer, so Unity
			// destroys them with this object.
			objects.Clear();
		}
	}
}
