/*
 * Shows one color from LooksColor master data as a swatch, with an optional diamond price and a
 * check mark when the bound model's color for that color's looks type equals it. Clicking plays a
 * sound and emits the LooksColor on OnSelect; the swatch never changes the model itself.
 * SetLooksModel must come before Render, because Render's check-mark update reads the model.
 */
using System;
using System.Linq;
using UnityEngine;
using Island.Model;
using Island.Master;
using DG.Tweening;
using UniRx;

namespace Island.UI
{
	public class LooksSelectorColor : MyMonoBehaviour
	{
		protected EquippedLooks model;

		protected int current_color_id;
		protected int color_id;

		protected UIWidget widget;

		protected UISprite color;
		protected GameObject diamond;
		protected UILabel diamondLabel;
		protected GameObject check;

		/// <summary>
		/// Holds the subscription for the current model and is replaced on each SetLooksModel. It
		/// is also added to disposables so OnDestroy releases it.
		/// </summary>
		protected CompositeDisposable onSetModelDisposables;
		protected CompositeDisposable disposables = new CompositeDisposable();

		protected Subject<LooksColor> onSelect = new Subject<LooksColor>();
		public IObservable<LooksColor> OnSelect {
			get { return onSelect.AsObservable(); }
		}

		/// <summary>
		/// Resets scale to one and rotation to identity after parenting.
		/// </summary>
		public static LooksSelectorColor Create(Transform parent = null) {
			GameObject go = Util.Instantiate("Prefabs/NewUI/Common/LooksSelectorColor");
			go.transform.parent = parent;
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;
			return go.GetComponent<LooksSelectorColor>();
		}

		protected override void Awake()
        {
			base.Awake();

			widget = GetComponent<UIWidget>();
			check = cachedTransform.Find("Check").gameObject;
			color = cachedTransform.Find("Color").GetComponent<UISprite>();
			diamond = cachedTransform.Find("Diamond").gameObject;
			diamondLabel = cachedTransform.Find("Diamond/Label").GetComponent<UILabel>();
        }

		protected void OnClick()
		{
			SoundManager.Instance.PlaySE("Sounds/Common/SE/3");

			// Emits the master entry for the color_id set by the last Render.
			onSelect.OnNext(LooksColor.Get(color_id));
		}

		public void Render(int current_color_id, int color_id, bool showPrice, bool sexChanged)
		{
			this.current_color_id = current_color_id;
			this.color_id = color_id;

			color.color = LooksColor.Get(color_id).color;

            // A price shows only when every condition holds. For example, with current 2, this
            // color 5 and diamond_cnt 10, the label reads "×10"; with current 5 it is hidden.
            if (
				showPrice &&
				!sexChanged &&
				current_color_id != color_id &&
				LooksColor.Get(color_id).diamond_cnt != 0
			) {
				diamond.SetActive(true);
				diamondLabel.text = String.Format("×{0}", LooksColor.Get(color_id).diamond_cnt);
			}
			else {
				diamond.SetActive(false);
			}

			UpdateCheckMark();
		}

		public void SetLooksModel(EquippedLooks model)
		{
			// Disposing the previous subscription stops changes on an old model from updating this
			// swatch.
			if(onSetModelDisposables != null) {
				onSetModelDisposables.Dispose();
			}

			onSetModelDisposables = new CompositeDisposable();
			onSetModelDisposables.AddTo(disposables);

			this.model = model;

			this.model.ColorChanges
				.Where((_) => myGameObject.activeSelf)
                .Subscribe((EquippedLooks.ColorChangeInfo change) => {
					UpdateCheckMark();
				})
				.AddTo(onSetModelDisposables);
		}
		
		protected void UpdateCheckMark()
		{
			check.SetActive(model.GetColorIdByLooksType(LooksColor.Get(color_id).looks_type) == color_id);
		}

		public void Show()
		{
			// Alpha is zeroed before activation, so the swatch starts transparent.
			widget.color = new Color(1f, 1f, 1f, 0f);
			myGameObject.SetActive(true);
		}

		public void Hide()
		{
			myGameObject.SetActive(false);
		}

		protected void OnDestroy()
        {
			disposables.Dispose();
        }
	}
}
