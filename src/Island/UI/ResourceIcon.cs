/*
 * Shows one resource slot (a facility, item, recipe, emotion, diamond or coin) on a shared prefab,
 * and hands the drawing of each kind to a nested strategy object. Each public Render overload
 * checks beforeStrategy. If the previous render used the same strategy class, that object is
 * reused and only its parameters change. Otherwise a new strategy is built, and its constructor
 * calls Reset to clear what the previous kind left on the prefab. Strategies write straight into
 * the icon's protected fields, so Awake must have filled them before any render. Clicks pass from
 * the UIButton into the onClick subject, and Destroying fires before the subjects are disposed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UniRx;
using DG.Tweening;
using Island.Master;

namespace Island.UI
{
    public class ResourceIcon : MyMonoBehaviour
    {
        #region Constants
        /// <summary>
        /// Chooses how the amount labels are filled. Each strategy reads it in its own way, and a
        /// value a strategy does not list falls to its default branch; for example, ShowNeed on a
        /// facility leaves the amount label untouched.
        /// </summary>
        public enum AmountType
        {
            Default,
            Bottom,
            None,
            ShowNeed,
            ShowLack,
        }
        #endregion

        #region Events
        /// <summary>
        /// Emitted once from OnDestroy and then completed, so subscribers can drop their references
        /// to this icon.
        /// </summary>
        protected readonly Subject<ResourceIcon> destroying = new Subject<ResourceIcon>();
        protected readonly Subject<ResourceIcon> onClick = new Subject<ResourceIcon>();
        /// <summary>
        /// The first read of OnClick attaches a UIButtonScale (no hover scaling, 1.2x when
        /// pressed). Later reads find the cached component, so only icons whose OnClick was read
        /// get the press effect.
        /// </summary>
        public virtual IObservable<ResourceIcon> OnClick { get { if (buttonScale == null) { buttonScale = myGameObject.AddComponent<UIButtonScale>(); buttonScale.hover = Vector3.one; buttonScale.pressed = Vector3.one * 1.2f; } return onClick.AsObservable(); } }
        public IObservable<ResourceIcon> Destroying { get { return destroying.AsObservable(); } }
        #endregion

        #region Contents
        protected UIWidget widget;
        protected BoxCollider boxCollider;
        protected UIButton button;
        protected Transform container;
        protected Icon icon;
        protected UILabel nameLabel;
        protected GameObject nameObject;
        protected UILabel amount;
        /// <summary>
        /// The strategy used by the last Render, kept so the same kind can be drawn again without a
        /// Reset. Reuse clears it.
        /// </summary>
        protected AbstractResourceIconStrategy beforeStrategy;
        /// <summary>
        /// Children of Container/SubComponents, captured in Awake. Strategies pick theirs by name,
        /// and Reset deactivates every one.
        /// </summary>
        protected IEnumerable<GameObject> subComponents;
        protected UIStretch[] stretches;
        protected UIAnchor[] anchors;
        protected IDisposable onClickDisposable;
        /// <summary>
        /// Highlight object that Select, Deselect and Reset keep in step with the Selected
        /// property.
        /// </summary>
        protected GameObject selected;

        protected UIButtonScale buttonScale;
        #endregion

        #region Options
        /// <summary>
        /// Strategies read this at render time, so ShowBackground and HideBackground take effect
        /// only on the next Render.
        /// </summary>
        protected bool backgroundEnabled = true;
        #endregion

        #region Factories
        // parent(All): ResourceIconのParent<br>
        // hideName(Select): Nameを表示するかどうか<br>
        // hideBackground(Select): Backgroundを表示するかどうか<br>
        // disableCollider(Select): BoxColliderを消すかどうか<br>
        // autoStretch(Select): Items と Facilities のラップ時、Guildページで右寄せしたいので Container を引数で渡せるようにしときたかっただけ
        public static ResourceIcon Create(Transform parent = null, bool hideName = false, bool hideBackground = false, bool disableCollider = false, bool autoStretch = false)
        {
            // The component is added to the new prefab instance at runtime, and the hide and
            // disable calls below depend on Awake having filled its fields. With a parent, the
            // icon gets unit scale and zero local position. autoStretch applies only when the
            // parent itself has a UIWidget, and then the icon stretches horizontally to that
            // parent.
            var gameObject = Util.Instantiate("Prefabs/NewUI/Common/ResourceIcon");
            var resourceIcon = gameObject.AddComponent<ResourceIcon>();
            if (parent != null)
            {
                resourceIcon.transform.parent = parent;
                resourceIcon.transform.localScale = Vector3.one;
                resourceIcon.transform.localPosition = Vector3.zero;
                if (autoStretch)
                {
                    var uiwidget = parent.GetComponent<UIWidget>();
                    if (uiwidget != null)
                    {
                        resourceIcon.SetStretchContainer(parent.gameObject);
                    }
                }
            }
            if (hideName)
            {
                resourceIcon.HideName();
            }
            if (hideBackground)
            {
                resourceIcon.HideBackground();
            }
            if (disableCollider)
            {
                resourceIcon.DisableCollider();
            }
            return resourceIcon;
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Changed only by Select, Deselect and Reset.
        /// </summary>
        public bool Selected { get; protected set; }
        /// <summary>
        /// Only the ItemPair path of Render sets this, and Reset does not clear it, so after other
        /// kinds are drawn it still holds the last item shown.
        /// </summary>
        public IResource Resource { get; protected set; }
        #endregion

        /// <summary>
        /// Looks up every part by a fixed path under Container, so the prefab must have Icon, Name,
        /// Amount, Selected and SubComponents there or the GetComponent calls fail. OnDestroy
        /// disposes the click subscription made here.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            //全てのStretch、Anchorを取得。復帰はSetWidthで
            stretches = myGameObject.GetComponentsInChildren<UIStretch>();
            anchors = myGameObject.GetComponentsInChildren<UIAnchor>();
            widget = GetComponent<UIWidget>();
            button = GetComponent<UIButton>();
            boxCollider = GetComponent<BoxCollider>();
            container = cachedTransform.Find("Container");
            icon = cachedTransform.Find("Container/Icon").GetComponent<Icon>();
            nameLabel = cachedTransform.Find("Container/Name").GetComponent<UILabel>();
            nameObject = cachedTransform.Find("Container/Name").gameObject;
            amount = cachedTransform.Find("Container/Amount").GetComponent<UILabel>();
            selected = cachedTransform.Find("Container/Selected").gameObject;
            selected.SetActive(false);
            // ToArray fixes the set now, so a child added to SubComponents later is neither hidden
            // by Reset nor found by the strategies.
            subComponents = Enumerable.Range(0, cachedTransform.Find("Container/SubComponents").childCount).Select(i => cachedTransform.Find("Container/SubComponents").GetChild(i)).Select(t => t.gameObject).ToArray();
            onClickDisposable = button.AsClickObservable().Subscribe(_ => { onClick.OnNext(this); });
        }

        /// <summary>
        /// Returns the prefab to a blank state: deselected, icon and both labels cleared, every
        /// sub-component hidden. Strategy constructors and Reuse call it, but two renders of the
        /// same kind in a row do not.
        /// </summary>
        protected virtual void Reset()
        {
            Selected = false;
            selected.SetActive(false);
            icon.Reset();
            widget.ResizeCollider();
            nameLabel.text = null;
            amount.text = null;
            foreach (var subComponent in subComponents)
            {
                subComponent.SetActive(false);
            }
        }

        /// <summary>
        /// Sets the root widget's UIStretch to follow the given object horizontally. Create uses it
        /// when autoStretch is on.
        /// </summary>
        protected void SetStretchContainer(GameObject container)
        {
            var uistretch = widget.GetComponent<UIStretch>();
            uistretch.container = container;
            uistretch.style = UIStretch.Style.Horizontal;
        }

        /// <summary>
        /// Draws with the strategy and remembers it, so the next Render of the same kind skips
        /// construction and the Reset it triggers.
        /// </summary>
        protected void Render(AbstractResourceIconStrategy strategy)
        {
            strategy.Render();
            beforeStrategy = strategy;
        }

        /// <summary>
        /// With the default AmountType.None, the amount label is cleared. Only Default shows the
        /// amount.
        /// </summary>
        public void Render(Island.Master.Facility master, bool isItemLack, bool isKnow, int amount = 0, AmountType amountType = AmountType.None)
        {
            // If beforeStrategy is a different kind, the as-cast gives null and a new strategy is
            // made, which resets the icon. Every overload uses this same pattern.
            var strategy = beforeStrategy as ResourceIconFacility ?? new ResourceIconFacility(this);
            strategy.SetParams(master, isItemLack, isKnow, amount, amountType);
            Render(strategy);
        }

        public void Render(ItemPair item, int subAmount = 0, AmountType amountType = AmountType.Default, bool isNew = false)
        {
            var strategy = beforeStrategy as ResourceIconItem ?? new ResourceIconItem(this);

            strategy.SetParams(item, subAmount, amountType, isNew);
            Render(strategy);
            // Set after drawing, so Resource changes even when the item is empty.
            Resource = item;
        }

        public void Render(Island.Master.Recipe recipe)
        {
            var strategy = beforeStrategy as ResourceIconRecipe ?? new ResourceIconRecipe(this);
            strategy.SetParams(recipe);
            Render(strategy);
        }

        public void Render(Emotion emotion)
        {
            var strategy = beforeStrategy as ResourceIconEmotion ?? new ResourceIconEmotion(this);
            strategy.SetParams(emotion);
            Render(strategy);
        }

        /// <summary>
        /// Branches on resource_type. Facilities are shown as known and with no lack marker. Items
        /// go through ToItemPair with sub amount 0 and not new. Diamonds and coins share one
        /// strategy. Any other type leaves the icon as it was.
        /// </summary>
        public void Render(ResourcePair pair, AmountType amountType = AmountType.Default)
        {
            switch (pair.resource_type)
            {
                case ResourceType.Facility:
                    Render(Island.Master.Facility.Get(pair.resource_id), false, true, pair.amount, amountType);
                    break;
                case ResourceType.Item:
                    Render(pair.ToItemPair(), amountType: amountType);
                    break;
                case ResourceType.Diamond:
                case ResourceType.Coin:
                    var strategy = beforeStrategy as ResourceIconDiamondCoin ?? new ResourceIconDiamondCoin(this);
                    strategy.SetParams(pair, amountType);
                    Render(strategy);
                    break;
                default: break;
            }
        }

        public void Select()
        {
            Selected = true;
            selected.SetActive(true);
        }

        public void Deselect()
        {
            Selected = false;
            selected.SetActive(false);
        }

        public void Show()
        {
            myGameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            myGameObject.SetActive(false);
        }

        public void ShowBackground()
        {
            backgroundEnabled = true;
        }

        public void HideBackground()
        {
            backgroundEnabled = false;
        }

        public void EnableCollider()
        {
            boxCollider.enabled = true;
        }

        public void DisableCollider()
        {
            boxCollider.enabled = false;
        }

        public void ShowName()
        {
            nameObject.SetActive(true);
        }

        public void HideName()
        {
            nameObject.SetActive(false);
        }

        [Obsolete("これは使わない")]
        public void SetWidth(int width)
        {
            widget.width = width;
            //Anchor、stretchの復元←要求されていたSizeと違うサイズに変わっていた事の対策
            stretches.Do(stretch => { stretch.enabled = true; });
            anchors.Do(anchor => { anchor.enabled = true; });
        }

        /// <summary>
        /// Prepares a pooled icon for a new resource. After Reset, clearing beforeStrategy makes
        /// the next Render build a new strategy, so no old parameters carry over.
        /// </summary>
        public virtual void Reuse()
        {
            Reset();
            beforeStrategy = null;
        }

        /// <summary>
        /// Announces Destroying and completes it first, then disposes the button subscription and
        /// after it the subjects that subscription feeds.
        /// </summary>
        protected void OnDestroy()
        {
            destroying.OnNext(this);
            destroying.OnCompleted();
            onClickDisposable.Dispose();
            onClick.Dispose();
            destroying.Dispose();
        }

        /// <summary>
        /// Plays a scale bounce. Running tweens on the transform are killed and the scale snaps to
        /// startScale. It then grows to topScale over half the duration with a cubic ease-in, and
        /// moves linearly to endScale over the other half; a duration of 0.4 gives 0.2 per step.
        /// The returned observable wraps the tween.
        /// </summary>
        public IObservable<Unit> MotionScale(Vector3 startScale, Vector3 topScale, Vector3 endScale, float duration)
        {
            cachedTransform.DOKill();

            cachedTransform.localScale = startScale;

            Tween t = DOTween.Sequence()
                .Append(cachedTransform.DOScale(topScale, duration / 2).SetEase(Ease.InCubic))
                .Append(cachedTransform.DOScale(endScale, duration / 2).SetEase(Ease.Linear))
                .Play();

            return t.AsObservable();
        }

        #region Strategys
        /// <summary>
        /// Base class for the per-kind renderers. Building one resets the owning icon, which is how
        /// switching kinds clears what the previous kind left behind. Each subclass then finds its
        /// own sub-component in its constructor.
        /// </summary>
        public abstract class AbstractResourceIconStrategy
        {
            protected ResourceIcon resourceIcon;
            public AbstractResourceIconStrategy(ResourceIcon resourceIcon)
            {
                this.resourceIcon = resourceIcon;
                this.resourceIcon.Reset();
            }
            public abstract void Render();
        }

        /// <summary>
        /// Draws diamond or coin amounts. The icon is chosen from the resource type alone.
        /// </summary>
        public class ResourceIconDiamondCoin : AbstractResourceIconStrategy
        {
            protected GameObject subComponent;
            protected Param last, current;

            public ResourceIconDiamondCoin(ResourceIcon resourceIcon) : base(resourceIcon)
            {
                // Single throws unless exactly one sub-component is named DiamondCoin.
                subComponent = resourceIcon.subComponents.Single(s => s.name == "DiamondCoin");
            }

            /// <summary>
            /// Only stores the parameters; nothing is drawn until Render.
            /// </summary>
            public void SetParams(ResourcePair pair, AmountType amountType)
            {
                var p = new Param()
                {
                    pair = pair,
                    amountType = amountType
                };
                last = current;
                current = p;
            }

            public override void Render()
            {
                subComponent.SetActive(true);
                resourceIcon.icon.Render(current.pair.resource_type);
                // The sub-component is first turned on, then its final visibility follows
                // backgroundEnabled. With the background hidden, the whole DiamondCoin part is off
                // while the icon and amount still show.
                subComponent.SetActive(resourceIcon.backgroundEnabled);
                switch (current.amountType)
                {
                    case AmountType.None:
                        resourceIcon.amount.text = null;
                        break;
                    // Every type except None, including ShowNeed and ShowLack, shows the plain
                    // amount in brown.
                    default:
                        resourceIcon.amount.text = current.pair.amount.ToString().Wrap(CustomColor.Brown);
                        break;
                }
            }

            public class Param
            {
                public ResourcePair pair;
                public AmountType amountType;
            }
        }

        /// <summary>
        /// Draws only the emotion icon. Labels and sub-components stay as Reset left them when this
        /// strategy was created.
        /// </summary>
        public class ResourceIconEmotion : AbstractResourceIconStrategy
        {
            public Emotion emotion;

            public ResourceIconEmotion(ResourceIcon resourceIcon) : base(resourceIcon) { }

            public void SetParams(Emotion emotion)
            {
                this.emotion = emotion;
            }

            public override void Render()
            {
                resourceIcon.icon.Render(emotion);
            }
        }

        /// <summary>
        /// Draws a facility from its master record. The Facility sub-component holds a lack marker,
        /// a question mark for unknown facilities and a name background.
        /// </summary>
        public class ResourceIconFacility : AbstractResourceIconStrategy
        {
            protected class Param
            {
                public Island.Master.Facility master;
                public int amount;
                public AmountType amountType;
                public bool isItemLack;
                public bool isKnow;
            }
            protected Param last, current;
            protected GameObject subComponent;
            protected GameObject itemLack, question, nameBg, background;

            public ResourceIconFacility(ResourceIcon resourceIcon) : base(resourceIcon)
            {
                // Found by path instead of from subComponents, but it reaches the same child, the
                // one named Facility.
                subComponent = this.resourceIcon.cachedTransform.Find("Container/SubComponents").FindChild("Facility").gameObject;
                background = subComponent.transform.Find("Background").gameObject;
                nameBg = subComponent.transform.Find("NameBg").gameObject;
                itemLack = subComponent.transform.Find("Label").gameObject;
                question = subComponent.transform.Find("Question").gameObject;
            }

            public void SetParams(Island.Master.Facility master, bool isItemLack, bool isKnow, int amount = 0, AmountType amountType = AmountType.None)
            {
                var p = new Param()
                {
                    master = master,
                    amount = amount,
                    amountType = amountType,
                    isItemLack = isItemLack,
                    isKnow = isKnow
                };
                last = current;
                current = p;
            }

            public override void Render()
            {
                subComponent.SetActive(true);

                background.SetActive(resourceIcon.backgroundEnabled);

                // Without a master, only the overlays are hidden. Icon, name and amount are not
                // touched, so they are blank only if this strategy was just created.
                if (current.master == null)
                {
                    itemLack.SetActive(false);
                    question.SetActive(false);
                    nameBg.SetActive(false);
                }
                else
                {
                    // nameBg copies whether the name object is active, so calling HideName before
                    // rendering also hides the name background.
                    if (current.isKnow)
                    {
                        resourceIcon.icon.Render(current.master);
                        resourceIcon.nameLabel.text = current.master.name;
                        itemLack.SetActive(current.isItemLack);
                        question.SetActive(false);
                        nameBg.SetActive(resourceIcon.nameObject.activeSelf);
                    }
                    else
                    {
                        // An unknown facility clears its icon and name and shows the question mark
                        // instead of the lack marker.
                        resourceIcon.icon.Reset();
                        resourceIcon.nameLabel.text = null;
                        itemLack.SetActive(false);
                        question.SetActive(true);
                        nameBg.SetActive(false);
                    }
                    // Only None and Default change the amount label. Other types keep the earlier
                    // text, which is empty after a fresh strategy.
                    switch (current.amountType)
                    {
                        case AmountType.None:
                            resourceIcon.amount.text = null;
                            break;
                        case AmountType.Default:
                            resourceIcon.amount.text = current.amount.ToString().Wrap(CustomColor.Brown);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws an item with a category-coloured background, an optional new badge and an amount
        /// layout chosen by AmountType. subAmount holds the required count used by ShowNeed and
        /// ShowLack.
        /// </summary>
        public class ResourceIconItem : AbstractResourceIconStrategy
        {
            #region Params
            public class Param
            {
                public ItemPair item;
                public int subAmount;
                public AmountType amountType;
                public bool isNew;
            }
            #endregion

            #region Contents
            protected Param last, current;
            protected GameObject subComponent;
            protected GameObject background;
            protected UISprite backgroundColor;
            protected UILabel subAmount;
            protected GameObject newIcon;
            #endregion

            public ResourceIconItem(ResourceIcon resourceIcon) : base(resourceIcon)
            {
                // Single throws unless exactly one sub-component is named Item.
                subComponent = resourceIcon.subComponents.Single(s => s.name == "Item");
                background = subComponent.transform.Find("Background").gameObject;
                backgroundColor = subComponent.transform.Find("Background/Color").GetComponent<UISprite>();
                subAmount = subComponent.transform.Find("SubAmount").GetComponent<UILabel>();
                newIcon = subComponent.transform.Find("New").gameObject;
            }

            public void SetParams(ItemPair item, int subAmount, AmountType amountType, bool isNew = false)
            {
                var p = new Param()
                {
                    item = item,
                    subAmount = subAmount,
                    amountType = amountType,
                    isNew = isNew
                };
                last = current;
                current = p;
            }

            public override void Render()
            {
                subComponent.SetActive(true);

                background.SetActive(resourceIcon.backgroundEnabled);

                // A null ItemPair and an item_id of 0 are treated the same way, as an empty slot.
                int item_id = current.item == null ? 0 : current.item.item_id;

                if (item_id == 0)
                {
                    backgroundColor.spriteName = "bg_item_base";
                    resourceIcon.amount.text = null;
                    subAmount.text = null;
                    resourceIcon.nameLabel.text = null;
                    newIcon.SetActive(false);
                    resourceIcon.icon.Reset();
                }
                else
                {
                    var item = Island.Master.Item.Get(item_id);
                    // Colour order: a nonzero stamina or tension gives green before gather type is
                    // checked. A gather type other than the four listed keeps the sprite that was
                    // already there.
                    if (item.stamina != 0 || item.tension != 0)
                    {
                        backgroundColor.spriteName = "bg_item_green";
                    }
                    else if (item.gather_type != GatherType.None)
                    {
                        switch (item.gather_type)
                        {
                            case GatherType.Tree:
                                backgroundColor.spriteName = "bg_item_orange";
                                break;
                            case GatherType.Mine:
                                backgroundColor.spriteName = "bg_item_glay";
                                break;
                            case GatherType.Fishing:
                                backgroundColor.spriteName = "bg_item_blue";
                                break;
                            case GatherType.Hunting:
                                backgroundColor.spriteName = "bg_item_red";
                                break;
                            default: break;
                        }
                    }
                    else
                    {
                        backgroundColor.spriteName = "bg_item_base";
                    }
                    resourceIcon.icon.Render(item);
                    resourceIcon.nameLabel.text = item.name;
                    switch (current.amountType)
                    {
                        case AmountType.None:
                            resourceIcon.amount.text = null;
                            subAmount.text = null;
                            break;
                        // Bottom moves the held count into the lower label and leaves the main
                        // amount empty.
                        case AmountType.Bottom:
                            resourceIcon.amount.text = null;
                            subAmount.text = string.Format("(所持:{0})", current.item.amount).Wrap(CustomColor.Brown);
                            break;
                        case AmountType.Default:
                            resourceIcon.amount.text = current.item.amount.ToString().Wrap(CustomColor.Brown);
                            subAmount.text = null;
                            break;
                        case AmountType.ShowNeed:
                            // ShowNeed shows the required count, red when fewer are held and green
                            // otherwise, with the held count in brackets below. For example, 3
                            // held of 5 needed gives a red 5.
                            var color = current.item.amount < current.subAmount ? CustomColor.Red : CustomColor.Green;
                            resourceIcon.amount.text = current.subAmount.ToString().Wrap(color);
                            // Held counts of 10000 or more are shown as 9999+; 9999 itself is
                            // printed as is.
                            string hasItemAmount = current.item.amount < 10000 ? current.item.amount.ToString() : "9999+";
                            subAmount.text = string.Format("(所持:{0})", hasItemAmount).Wrap(CustomColor.Brown);
                            break;

                        case AmountType.ShowLack:
                            // Shows only the shortfall in the lower label: 5 needed and 3 held
                            // gives a lack of 2, printed in red. When the held count meets the
                            // need, both labels are cleared.
                            var lack = current.subAmount - current.item.amount;
                            if (0 < lack)
                            {
                                resourceIcon.amount.text = null;
                                subAmount.text = string.Format("{0}個不足", lack).Wrap(CustomColor.Red);
                            }
                            else
                            {
                                resourceIcon.amount.text = null;
                                subAmount.text = null;
                            }
                            break;
                        // Any other type clears both labels.
                        default:
                            resourceIcon.amount.text = null;
                            subAmount.text = null;
                            break;
                    }
                    if (current.isNew)
                    {
                        newIcon.SetActive(true);
                    }
                    else
                    {
                        newIcon.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a recipe as the item it produces. It uses the same Item sub-component as item
        /// rendering but shows no amounts.
        /// </summary>
        public class ResourceIconRecipe : AbstractResourceIconStrategy
        {
            protected Island.Master.Recipe master;
            protected Island.Master.Recipe last, current;
            protected GameObject subComponent;
            protected GameObject background;
            protected UISprite backgroundColor;

            public ResourceIconRecipe(ResourceIcon resourceIcon) : base(resourceIcon)
            {
                subComponent = resourceIcon.subComponents.Single(s => s.name == "Item");
                background = subComponent.transform.Find("Background").gameObject;
                backgroundColor = subComponent.transform.Find("Background/Color").GetComponent<UISprite>();
            }

            public void SetParams(Island.Master.Recipe master)
            {
                last = current;
                current = master;
            }

            public override void Render()
            {
                subComponent.SetActive(true);

                background.SetActive(resourceIcon.backgroundEnabled);
                // The new badge and sub amount are cleared on every render because this strategy
                // shares the Item sub-component with item rendering and never fills them.
                subComponent.transform.Find("New").gameObject.SetActive(false);
                subComponent.transform.Find("SubAmount").GetComponent<UILabel>().text = null;

                // Only the first entry of out_item_pairs is shown; a null recipe draws an empty
                // slot.
                int item_id = current == null ? 0 : current.out_item_pairs[0].item_id;

                if (item_id == 0)
                {
                    backgroundColor.spriteName = "bg_item_base";
                    resourceIcon.nameLabel.text = null;
                    resourceIcon.icon.Reset();
                }
                else
                {
                    var item = Island.Master.Item.Get(item_id);
                    // Here only stamina selects green; an item with tension but no stamina goes on
                    // to the gather-type colours.
                    if (item.stamina != 0)
                    {
                        backgroundColor.spriteName = "bg_item_green";
                    }
                    else if (item.gather_type != GatherType.None)
                    {
                        switch (item.gather_type)
                        {
                            case GatherType.Tree:
                                backgroundColor.spriteName = "bg_item_orange";
                                break;
                            case GatherType.Mine:
                                backgroundColor.spriteName = "bg_item_glay";
                                break;
                            case GatherType.Fishing:
                                backgroundColor.spriteName = "bg_item_blue";
                                break;
                            case GatherType.Hunting:
                                backgroundColor.spriteName = "bg_item_red";
                                break;
                            default: break;
                        }
                    }
                    else
                    {
                        backgroundColor.spriteName = "bg_item_base";
                    }
                    resourceIcon.icon.Render(item);
                    resourceIcon.nameLabel.text = item.name;
                }
            }
        }
        #endregion
    }
}
