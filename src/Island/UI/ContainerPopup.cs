/*
 * Popup that hosts an IPopupContent inside its frame's container and offers up to two buttons.
 * Create instantiates the prefab and attaches the content. Update then copies the content's widget
 * height each frame so the frame follows the content's size. Each button setter stores its action
 * and calls UpdateButtonPosition, which shows and places the buttons by which actions are set. The
 * event overrides add the two buttons and the content's own events to the base close-button
 * wiring.
 */
using UnityEngine;
using System;

namespace Island.UI
{
    /// <summary>
    /// ポジティブボタンとネガティブボタンを作成可能なポップアップ
    /// </summary>
    public class ContainerPopup : AbstractPopup
    {
        protected IPopupContent content;

        protected Transform container;
        protected UIWidget widget;
        protected UIAnchor positiveAnchor;
        protected UIAnchor negativeAnchor;
        protected UILabel positiveLabel;
        protected UILabel negativeLabel;
        protected GameObject positiveDiamond;
        protected UILabel positiveDiamondLabel;

        /// <summary>
        /// With both buttons, positive sits 130 to the right and negative 130 to the left at height
        /// 80; a single button is centred at x = 0 with the same height.
        /// </summary>
        protected static readonly Vector2 PositivePosition = new Vector2(130f, 80f);
        protected static readonly Vector2 NegativePosition = new Vector2(-130f, 80f);

        protected Action onPositive;
        protected Action onNegative;

        public UIButton positiveButton { get; private set; }
        public UIButton negativeButton { get; private set; }
		
		/// <summary>
		/// Create the specified content.
		/// </summary>
		/// <param name="content">Content.</param>
        public static ContainerPopup Create(IPopupContent content)
        {
            var obj = Util.Instantiate("Prefabs/NewUI/Common/ContainerPopup");
            var popup = obj.GetComponent<ContainerPopup>();
            popup.SetContent(content);

            return popup;
        }

        public override bool DestroyOnHide
        {
            // Whether the popup is destroyed on hide is left to the content, so ToBeforeHide asks
            // the content.
            get { return content.DestroyOnHide; }
        }

        protected override void Awake()
        {
            base.Awake();

            container = myTransform.Find("Frame/Container");
            widget = container.GetComponent<UIWidget>();
            positiveAnchor = myTransform.Find("Frame/Positive").GetComponent<UIAnchor>();
            negativeAnchor = myTransform.Find("Frame/Negative").GetComponent<UIAnchor>();
            positiveButton = positiveAnchor.GetComponent<UIButton>();
            negativeButton = negativeAnchor.GetComponent<UIButton>();
            positiveLabel = positiveButton.transform.Find("Label").GetComponent<UILabel>();
            negativeLabel = negativeButton.transform.Find("Label").GetComponent<UILabel>();

			positiveDiamond = myTransform.Find("Frame/Positive/Diamond").gameObject;
			positiveDiamondLabel = myTransform.Find("Frame/Positive/Diamond/Label").GetComponent<UILabel>();

            // Both actions are still null during Awake, so both buttons start hidden until a
            // setter runs.
            UpdateButtonPosition();
        }

        protected void Update()
        {
            // Each frame the container's height follows the content's widget height; Create sets
            // the content right after instantiation, before any Update.
            widget.height = content.widget.height;
        }

        protected void SetContent(IPopupContent content)
        {
            this.content = content;
            // The content is reparented into the container with a local origin and unit scale, so
            // it moves and scales with the popup's show and hide tweens.
            this.content.transform.parent = container;
            this.content.transform.localPosition = Vector3.zero;
            this.content.transform.localScale = Vector3.one;
        }

        protected override void DelegateEvents()
        {
            base.DelegateEvents();

            EventDelegate.Add(positiveButton.onClick, OnPositive);
            EventDelegate.Add(negativeButton.onClick, OnNegative);
            // The content's events are wired and unwired together with the popup's own, so they
            // are live only between the end of Show and the start of Hide.
            content.DelegateEvents();
        }

        protected override void UnDelegateEvents()
        {
            base.UnDelegateEvents();

            EventDelegate.Remove(positiveButton.onClick, OnPositive);
            EventDelegate.Remove(negativeButton.onClick, OnNegative);
            content.UnDelegateEvents();
        }

        protected void OnPositive()
        {
            onPositive.Call();
        }

        protected void OnNegative()
        {
            onNegative.Call();
        }

        protected void UpdateButtonPosition()
        {
            // Example: with only onPositive set, the positive button moves to (0, 80) and the
            // negative button is hidden; with neither action set, both are hidden.
            if (onPositive != null && onNegative != null)
            {
                positiveAnchor.gameObject.SetActive(true);
                negativeAnchor.gameObject.SetActive(true);

                positiveAnchor.pixelOffset = PositivePosition;
                negativeAnchor.pixelOffset = NegativePosition;
            }
            else if (onPositive != null)
            {
                positiveAnchor.gameObject.SetActive(true);
                negativeAnchor.gameObject.SetActive(false);

                positiveAnchor.pixelOffset = new Vector2(0, PositivePosition.y);
            }
            else if (onNegative != null)
            {
                positiveAnchor.gameObject.SetActive(false);
                negativeAnchor.gameObject.SetActive(true);

                negativeAnchor.pixelOffset = new Vector2(0, NegativePosition.y);
            }
            else
            {
                positiveAnchor.gameObject.SetActive(false);
                negativeAnchor.gameObject.SetActive(false);
            }
        }

        public void SetPositive(string label, Action onPositive)
        {
            this.onPositive = onPositive;
            positiveLabel.text = label;
            
            positiveDiamond.SetActive(false);

            UpdateButtonPosition();
        }

        public void SetPositiveDiamond(int amount, Action onPositive)
        {
            this.onPositive = onPositive;
            // The text label is cleared and the diamond icon with the amount is shown instead;
            // SetPositive hides the icon again.
            positiveLabel.text = null;

            positiveDiamond.SetActive(true);
            positiveDiamondLabel.text = amount.ToString();

            UpdateButtonPosition();
        }

        public void SetPositiveSE(UIButton.SE se)
        {
            positiveButton.se = se;
        }

        public void SetNegative(string label, Action onNegative)
        {
            this.onNegative = onNegative;
            negativeLabel.text = label;
            UpdateButtonPosition();
        }

		public void SetNegativeSE(UIButton.SE se) {
			negativeButton.se = se;
		}

        protected override void OnDestroy()
        {
            // The base teardown unwires all events, including the content's, before the actions
            // are dropped.
            base.OnDestroy();

            onPositive = null;
            onNegative = null;
        }
    }
}
