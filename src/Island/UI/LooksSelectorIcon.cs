/*
 * Shows one part from Looks master data as an icon, with an optional diamond price and a check
 * mark when the bound model has that part equipped for its type. Unlike the color swatch, a click
 * equips looks_id directly on the model through Equip. The icon watches model.Changes to keep its
 * check mark current, and SetLooksModel must precede Render.
 */
using System;
using System.Linq;
using UnityEngine;
using Island.Master;
using Island.Model;
using DG.Tweening;
using UniRx;

namespace Island.UI
{
    public class LooksSelectorIcon : MyMonoBehaviour
    {
		protected UISprite sprite;
		protected Icon icon;
		protected GameObject check;

		protected EquippedLooks model;

		protected int current_looks_id;
		protected int looks_id;

		protected GameObject diamond;
		protected UILabel diamondLabel;

		protected CompositeDisposable onSetModelDisposables;
		protected CompositeDisposable disposables = new CompositeDisposable();

		public static LooksSelectorIcon Create(Transform parent) {
			GameObject go = Util.Instantiate("Prefabs/NewUI/Common/LooksSelectorIcon");
			go.transform.parent = parent;
			go.transform.localScale = Vector3.one;
			return go.GetComponent<LooksSelectorIcon>();
		}

		protected override void Awake()
        {
			base.Awake();

			sprite = GetComponent<UISprite>();
			icon = cachedTransform.Find("Icon").GetComponent<Icon>();
            check = cachedTransform.Find("Check").gameObject;

			diamond = cachedTransform.Find("Diamond").gameObject;
			diamondLabel = diamond.transform.Find("Label").GetComponent<UILabel>();

			// Reads model and looks_id at click time, so it equips whatever the latest Render and
			// SetLooksModel set.
			myGameObject.AddComponent<UIEventListener>().onClick += delegate(GameObject go) {
				SoundManager.Instance.PlaySE("Sounds/Common/SE/36");

				model.Equip(looks_id);
			};
        }

		public void Render(int current_looks_id, int looks_id, bool showPrice, bool sexChanged)
		{
			this.current_looks_id = current_looks_id;
			this.looks_id = looks_id;

			icon.Render(Looks.Get(looks_id));

			// Same price rule as the color swatch: a price shows only when prices are on, the sex
			// is unchanged, this part is not the current one and its diamond_cnt is nonzero.
			if(
				showPrice &&
				!sexChanged &&
                current_looks_id != looks_id &&
				Looks.Get(looks_id).diamond_cnt != 0
			) {
				diamond.SetActive(true);
				diamondLabel.text = String.Format("×{0}", Looks.Get(looks_id).diamond_cnt);
			}
			else {
				diamond.SetActive(false);
			}

			UpdateCheckMark();

            // Re-runs OnEnable on this object and its children after rendering, even if it was
            // already active. DontRequireReceiver avoids errors when none of them define it.
            myGameObject.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
        }

		public void SetLooksModel(EquippedLooks model)
		{
			// Disposing the old subscription keeps a previously bound model from updating this
			// icon.
			if(onSetModelDisposables != null) {
				onSetModelDisposables.Dispose();
			}

			onSetModelDisposables = new CompositeDisposable();
			onSetModelDisposables.AddTo(disposables);

			this.model = model;

			// Listens to part changes (Changes), not color changes. Updates are skipped while
			// inactive.
			this.model.Changes
				.Where((_) => myGameObject.activeSelf)
				.Subscribe((EquippedLooks.ChangeInfo change) =>
				{
					UpdateCheckMark();
				})
				.AddTo(onSetModelDisposables);
		}

		protected void UpdateCheckMark()
		{
			check.SetActive(model.GetLooksIdByLooksType(Looks.Get(looks_id).looks_type) == looks_id);
		}

		public void Show()
		{
			sprite.color = new Color(1f, 1f, 1f, 0f);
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
