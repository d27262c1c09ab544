/*
 * Runs a slide-in panel for editing a character's looks. Five tabs each pick a looks type, and for
 * the chosen type the panel fills a pool of part icons, a pool of color swatches, or both, from
 * master data. SetModel must be called before the first render, because rendering reads both the
 * edited model and the original model. Icons equip parts and swatches set colors on the edited
 * model, while the original model only decides which item counts as current for pricing. Show
 * slides the panel in and then selects Hair, and Hide slides it out and hides every pooled item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Island.Master;
using Island.Model;
using DG.Tweening;
using UniRx;

namespace Island.UI
{
	public class LooksSelector : MyMonoBehaviour
	{
		protected UISprite list;
		protected UIScrollView scrollView;
		protected UIGrid grid;

		protected Dictionary<LooksType, UISprite> tabs;
		protected Dictionary<LooksType, UILabel> tabLabels;

		protected UISprite colorSelector;
        protected UIScrollView colorIconsScrollView;
		protected UIGrid colorIconsGrid;

		protected EquippedLooks originalModel;
		protected EquippedLooks model;
		protected LooksType selectedType;

        /// <summary>
        /// Together with PartsListable this picks one of three layouts: both panels (Eye, Hair),
        /// list only (Eyebrow, Mouth) or colors only (SkinColor). A LooksType missing from either
        /// table makes the indexers throw KeyNotFoundException.
        /// </summary>
        protected readonly Dictionary<LooksType, bool> ColorModifiable = new Dictionary<LooksType, bool>() {
            {LooksType.Eye,       true},
            {LooksType.Hair,      true},
            {LooksType.Eyebrow,   false},
            {LooksType.Mouth,     false},
            {LooksType.SkinColor, true},
        };

        protected readonly Dictionary<LooksType, bool> PartsListable = new Dictionary<LooksType, bool>() {
            {LooksType.Eye,       true},
            {LooksType.Hair,      true},
            {LooksType.Eyebrow,   true},
            {LooksType.Mouth,     true},
            {LooksType.SkinColor, false},
        };

        protected readonly Color SelectedTabColor = new Color(0.6627451f, 0.3764706f, 0.3764706f);
        protected readonly Color UnSelectedLabelColor = new Color(0.4f, 0.2f, 0f);

        /// <summary>
        /// Emitted at the end of every SelectType. It is added to disposables in Awake so OnDestroy
        /// disposes it.
        /// </summary>
        private Subject<LooksType> onSelectType = new Subject<LooksType>();
        public IObservable<LooksType> OnSelectType {
            get { return onSelectType.AsObservable(); }
        }

        protected List<LooksSelectorIcon> icons = new List<LooksSelectorIcon>();
        protected List<LooksSelectorColor> colorIcons = new List<LooksSelectorColor>();

        protected CompositeDisposable disposables = new CompositeDisposable();

		/// <summary>
		/// When true, only master entries with initial_flag 1 are listed, for both parts and
		/// colors.
		/// </summary>
		public bool IsOnlyInitialParts = true;
		public bool ShowPrice = true;

		/// <summary>
		/// Becomes true whenever Hair is selected, including the automatic selection after Show.
		/// Nothing in this class sets it back to false.
		/// </summary>
		public readonly ReactiveProperty<bool> End = new ReactiveProperty<bool>(false);

        protected override void Awake()
        {
			base.Awake();

			onSelectType.AddTo(disposables);

            // Tabs are the first five children of "Types". Each child's name must parse as a
            // LooksType name or Enum.Parse throws, and duplicate names make ToDictionary throw.
            // Each click handler captures its own parsed type.
            tabs = Enumerable
                .Range(0, 5)
                .Select((int i) => cachedTransform.Find("Types").GetChild(i))
                .Select((Transform t) => {
                    LooksType type = (LooksType)Enum.Parse(typeof(LooksType), t.name);
                    t.gameObject.AddComponent<UIEventListener>().onClick += delegate(GameObject go) {
                        SelectType(type);
                    };
                    return new {
                        type = type,
                        t = t
                    };
                })
                .ToDictionary((anon) => anon.type, (anon) => anon.t.GetComponent<UISprite>());

			tabLabels = tabs.ToDictionary((kvp) => kvp.Key, (KeyValuePair<LooksType, UISprite> kvp) => kvp.Value.transform.Find("Label").GetComponent<UILabel>());

			list = cachedTransform.Find("List").GetComponent<UISprite>();
			scrollView = cachedTransform.Find("List/Container/ScrollView").GetComponent<UIScrollView>();
			grid = scrollView.transform.Find("Grid").GetComponent<UIGrid>();

			colorSelector = cachedTransform.Find("ColorSelector").GetComponent<UISprite>();
            colorIconsScrollView = cachedTransform.Find("ColorSelector/ScrollView").GetComponent<UIScrollView>();
			colorIconsGrid = cachedTransform.Find("ColorSelector/ScrollView/Grid").GetComponent<UIGrid>();
        }

        protected void Start()
        {
            // Parks the panel one screen width to the right and inactive, so Show's tween slides
            // it in from there to x 0.
            cachedTransform.localPosition = new Vector3(UIManager.Instance.Width, 0, 0);
			myGameObject.SetActive(false);
			colorSelector.gameObject.SetActive(false);
		}

		/// <summary>
		/// isFirst skips the click sound for the automatic selection from Show. Tab colors are
		/// updated before both panels render, and subscribers to OnSelectType are notified last.
		/// </summary>
		protected void SelectType(LooksType looksType, bool isFirst = false)
		{
			if(!isFirst) {
				SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
			}

			selectedType = looksType;
			foreach (KeyValuePair<LooksType, UISprite> kvp in tabs) {
				kvp.Value.color = kvp.Key == selectedType ? SelectedTabColor : Color.white;
				tabLabels[kvp.Key].color = kvp.Key == selectedType ? Color.white : UnSelectedLabelColor;
			}

			RenderParts();
			RenderColorSelector();

			if(selectedType == LooksType.Hair) {
				End.Value = true;
			}

            onSelectType.OnNext(looksType);
        }

		protected void RenderParts()
		{
			if(PartsListable[selectedType]) {
				list.gameObject.SetActive(true);

				// When the color selector shares the column, the list is made shorter and moved
				// up; otherwise it takes the full height.
				if(ColorModifiable[selectedType]) {
					list.height = 283;
					list.transform.localPosition = new Vector3(237, 14, 0);
				}
				else {
                    list.height = 472;
					list.transform.localPosition = new Vector3(237, -77, 0);
                }

				// Entries whose sex matches the model's sex pass, and entries with sex 3 pass for
				// any model sex.
				List<Looks> looses = Looks.Gets(selectedType)
					.Where((Looks l) => l.sex == model.sex || l.sex == 3)
					.Where((Looks l) => IsOnlyInitialParts ? l.initial_flag == 1 : true)
					.ToList();

				int length = looses.Count;
				// The pool only grows; when fewer entries are needed, the surplus icons are hidden
				// below.
				if(icons.Count < length) {
					for(int i = 0, l = length - icons.Count; i < l; i++) {
						LooksSelectorIcon icon = LooksSelectorIcon.Create(grid.transform);
						icons.Add(icon);
						icon.SetLooksModel(model);

						// Staggers the fade-in by zero-based index n as (n % 4 + n / 4) * 0.07
						// seconds. For example, n = 5 gives (1 + 1) * 0.07 = 0.14 s.
						icon.GetComponent<TweenAlpha>().delay = 0.07f * ((icons.Count-1) % 4 + Mathf.FloorToInt((icons.Count-1) / 4));
					}
				}

				for(int i = 0; i < icons.Count; i++) {
					LooksSelectorIcon icon = icons[i];
					if(i < length) {
						Looks looks = looses[i];
						// Turning the object off and on again runs activation logic even for an
						// icon that was already visible.
						icon.Hide();
						icon.Show();
						// Passing the original model's id keeps the price hidden for the part the
						// player already had. A sex change between the two models also hides
						// prices.
						icon.Render(originalModel.GetLooksIdByLooksType(looks.looks_type), looks.looks_id, ShowPrice, originalModel.sex != model.sex);
					}
					else {
						icon.Hide();
                    }
                }

				grid.Reposition();
				scrollView.ResetPositionOnNextUpdate(3);
			}
			else {
				list.gameObject.SetActive(false);
            }
        }

        protected void RenderColorSelector()
		{
			if(ColorModifiable[selectedType]) {
				if(PartsListable[selectedType]) {
					colorSelector.transform.localPosition = new Vector3(237, -224, 0);
					colorSelector.height = 190;
				}
				else {
					colorSelector.transform.localPosition = new Vector3(237, -81, 0);
					colorSelector.height = 469;
				}

				colorSelector.gameObject.SetActive(true);

				// Every type marked ColorModifiable needs a case here; otherwise icolors stays
				// null and the Where below throws.
				IEnumerable<LooksColor> icolors = null;

				switch(selectedType) {
				case LooksType.Hair:
					icolors = LooksColor.LooksColors.Where((LooksColor c) => c.hair_flag == 1);
					break;
				case LooksType.Eye:
					icolors = LooksColor.LooksColors.Where((LooksColor c) => c.eye_flag == 1);
					break;
				case LooksType.SkinColor:
					icolors = LooksColor.LooksColors.Where((LooksColor c) => c.skin_flag == 1);
					break;
				}

				// Sorting by color_id keeps the swatch order stable between renders.
				LooksColor[] colors = icolors
					.Where((LooksColor c) => IsOnlyInitialParts ? c.initial_flag == 1 : true)
					.OrderBy((LooksColor c) => c.color_id)
					.ToArray();
				int length = colors.Length;
				if(colorIcons.Count < length) {
					for(int i = 0, l = length - colorIcons.Count; i < l; i++) {
						LooksSelectorColor icon = LooksSelectorColor.Create(colorIconsGrid.transform);
						colorIcons.Add(icon);

						// The lambda reads the model field when it fires, so it always writes to
						// the current model, even after SetModel replaces it.
						icon.OnSelect.Subscribe((LooksColor color) => model.SetColor(color)).AddTo(disposables);

						// Same stagger as the part icons but five per row. For example, n = 7
						// gives (2 + 1) * 0.07 = 0.21 s.
						icon.GetComponent<TweenAlpha>().delay = 0.07f * ((colorIcons.Count-1) % 5 + Mathf.FloorToInt((colorIcons.Count-1) / 5));
					}
				}

				for(int i = 0; i < colorIcons.Count; i++) {
					LooksSelectorColor icon = colorIcons[i];
					if (i < colors.Length) {
						// Swatches are rebound to the model on every render, while part icons are
						// rebound in SetModel.
						icon.SetLooksModel(model);
						icon.Hide();
						icon.Show();
						icon.Render(originalModel.GetColorIdByLooksType(selectedType), colors[i].color_id, ShowPrice, originalModel.sex != model.sex);
					}
					else {
						icon.Hide();
                    }
                }

                colorIconsGrid.Reposition();
                colorIconsScrollView.ResetPositionOnNextUpdate(3);
            }
            else { 
				colorSelector.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only existing part icons are rebound here. Swatches pick up the new model on the next
        /// RenderColorSelector.
        /// </summary>
        public void SetModel(EquippedLooks model, EquippedLooks originalModel)
		{
			this.model = model;
			this.originalModel = originalModel;

			foreach(LooksSelectorIcon icon in icons) {
				icon.SetLooksModel(model);
			}
        }

		public void Show()
		{
			myGameObject.SetActive(true);
			// Hair is selected only after the slide-in completes, so content is built once the
			// panel is in place.
			cachedTransform.DOLocalMoveX(0, 0.5f).SetEase(Ease.InCubic).OnComplete(() => {
				SelectType(LooksType.Hair, true);
			});
		}

		public void Hide()
		{
			// Pooled items are hidden only after the slide-out finishes, so they stay visible
			// during the tween.
			cachedTransform.DOLocalMove(new Vector3(UIManager.Instance.Width, 0, 0), 0.5f).SetEase(Ease.InCubic).OnComplete(() => {
				foreach(LooksSelectorIcon icon in icons) {
					icon.Hide();
				}
				foreach(LooksSelectorColor icon in colorIcons) {
					icon.Hide();
                }
				myGameObject.SetActive(false);
			});
		}

        protected void OnDestroy()
        {
			// Releases the subject and every swatch's selection subscription.
			disposables.Dispose();
        }
    }
}
