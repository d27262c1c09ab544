/*
 * Shows how many diamonds are needed to cover a coin shortfall and missing items, and runs a
 * caller-supplied action once the player confirms and can pay. The fluent setters must set coins,
 * items, the item factor and the action before the popup is shown, because PrepareFromBeforeShow
 * reads them. It uses them to fill the coin row, place a ResourceIcon for each item the warehouse
 * cannot cover and size the container. The positive button leads to CheckCanConsume, which prices
 * the cost again and either runs the action or offers the shop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Island.Model;

namespace Island.UI
{
    public class SubstitutePopup : PopupContent<SubstitutePopup>
    {
        #region Contents
        protected UIWidget widget;
        protected GameObject coinObject;
        protected UILabel coinLabel;
        protected UILabel top;
        protected UILabel bottom;
        protected List<ItemPair> needItems;
        protected int needCoin;

        /// <summary>
        /// Multiplier passed to the warehouse when pricing missing items in diamonds. It stays 1
        /// unless SetItemSubstituteFactor changes it.
        /// </summary>
        protected int itemDiamondFactor = 1;

        /// <summary>
        /// Stored by every SetPositive variant and run only once CheckCanConsume finds enough
        /// diamonds.
        /// </summary>
        protected Action tempPositiveAction;
        #endregion

        #region Factories
        public static SubstitutePopup Create()
        {
            return SubstitutePopup.CreateInstance<SubstitutePopup>("Prefabs/NewUI/Common/SubstitutePopup");
        }
        #endregion

        protected override void Awake()
        {
            base.Awake();
            widget = cachedTransform.Find("Container").GetComponent<UIWidget>();
            coinObject = cachedTransform.Find("Container/Coin").gameObject;
            coinLabel = cachedTransform.Find("Container/Coin/Label").GetComponent<UILabel>();
            top = cachedTransform.Find("LabelUpper").GetComponent<UILabel>();
            bottom = cachedTransform.Find("Label").GetComponent<UILabel>();
        }

        protected override IObservable<Unit> PrepareFromBeforeShow()
        {
            // Height and diamond total build up from the coin and item sections below.
            int height = 0;
            int diamond = 0;
            
            /* コイン返還 */
            int convertCoin = User.Instance.NeedDiamondToConsumeCoin(needCoin);
            Debug.Log(convertCoin);
            // A coin row is added only when coins must be converted. It shows needCoin minus the
            // coins held (500 needed with 320 held shows 180) and adds 90 to the height.
            if (0 < convertCoin)
            {
                int coin = needCoin - User.Instance.Coin.Value;
                Debug.Log(coin);
                coinLabel.text = string.Format("{0}個不足", coin).Wrap(CustomColor.Red);
                diamond = diamond + convertCoin;
                height = height + 90;
            }

            /* アイテム返還 */
            int convertItem = (needItems != null)? GlobalObject.Instance.UserWarehouse.NeedDiamondToConsume(needItems, itemDiamondFactor) : 0;
            if(0 < convertItem)
            {
                // Only items the warehouse cannot cover get icons. They are parented under
                // Container/Icons{count}/ItemIcon{i}, so the prefab holds one layout for each
                // count.
                var noConsumeItems = needItems.Where(item => !GlobalObject.Instance.UserWarehouse.CanConsumeItem(item)).ToArray();
                var count = noConsumeItems.Length;                
                ResourceIcon[] icons = Enumerable.Range(0, count)
                            .Select(i => cachedTransform.Find(string.Concat("Container/Icons", count, "/ItemIcon", i)))
                            .Select(t => ResourceIcon.Create(t, false, false, true))
                            .ToArray();
                for(int i = 0; i < icons.Length; ++i)
                {
                    if (i < count)
                    {
                        var icon = icons[i];
                        var item = noConsumeItems[i];
                        // Each icon compares the held amount with the required amount in ShowLack
                        // mode, so it shows how many are missing.
                        icon.Render(new ItemPair(item.item_id, GlobalObject.Instance.UserWarehouse.GetItemAmount(item.item_id)),
                            subAmount: item.amount,amountType: ResourceIcon.AmountType.ShowLack);
                        icon.Show();
                    }
                }
                
                // The item section adds 107 to the height for up to three icons and 214 for more.
                if(count <= 3)
                {
                    height = height + 107;
                }
                else
                {
                    height = height + 214;
                }
                diamond = diamond + convertItem;
            }

            if(convertCoin == 0)
            {
                coinObject.SetActive(false);
            }
            widget.height = height;

            // base. calls the PopupContent version of SetPositiveDiamond rather than this class's
            // own, and passes CheckCanConsume as the positive callback.
            base.SetPositiveDiamond(diamond, CheckCanConsume);
            return base.PrepareFromBeforeShow();
        }

        protected void CheckCanConsume()
        {
            // Priced again when the button is pressed instead of using the total shown, so coins,
            // items and diamonds are read as they are at that moment.
            var needDiamond = User.Instance.NeedDiamondToConsumeCoin(needCoin) + ((needItems != null) ? GlobalObject.Instance.UserWarehouse.NeedDiamondToConsume(needItems, itemDiamondFactor) : 0);

            if(User.Instance.CanConsumeDiamond(needDiamond))
            {
                Debug.Log("Positive");
                SoundManager.Instance.PlaySE("Sounds/Common/SE/25", 0.0f);
                tempPositiveAction.Call();
            }
            else
            {
                Debug.Log(needDiamond);
                Debug.Log(User.Instance.Diamond.Value);
                TextPopup.Create()
                    .SetTitle("ダイヤが足りません")
                    .SetText(string.Format("ダイヤが{0}個たりないよ", needDiamond - User.Instance.Diamond.Value))
                    .SetPositive("ショップに行く", () =>
                    {
                        // The shop button pops the top fragment. It then opens page 3 directly
                        // when the saved Age preference is 3, or otherwise pushes the
                        // SelectAgeBlock found under the UI camera.
                        Fragments.Pop();
                        
                        SelectAgeBlock select = UnityEngine.GameObject.Find("UI Root/Camera").transform.Find("SelectAgeBlock").GetComponent<SelectAgeBlock>();
                        if(PlayerPrefs.HasKey("Age") && PlayerPrefs.GetInt("Age") == 3)
                        {
                            select.GetPageData(3);                              
                        }
                        else
                        {
                            Fragments.Push(select);
                        }
                    })
                    .SetNegative("もどる", () =>
                    {
                        Fragments.Pop();
                    })
                    .PushTo();
            }
        }

        public SubstitutePopup SetItemSubstituteFactor(int factor)
        {
            itemDiamondFactor = factor;
            return this;
        }

        public SubstitutePopup SetNeedCoin(int value)
        {
            needCoin = value;
            return this;
        }

        public SubstitutePopup SetNeedItems(IEnumerable<ItemPair> items)
        {
            // Copies the items into a list, so later changes to the source do not reach the popup;
            // a null argument makes ToList throw.
            needItems = items.ToList();
            return this;
        }

        public SubstitutePopup SetTopText(string text)
        {
            top.text = text;
            return this;
        }

        public SubstitutePopup SetBottomText(string text)
        {
            bottom.text = text;
            return this;
        }

        public SubstitutePopup SetPositive(string label, Action onPositive)
        {
            tempPositiveAction = onPositive;
            return this;
        }

        public SubstitutePopup SetPositive(Action onPositive)
        {
            tempPositiveAction = onPositive;
            return this;
        }

        public SubstitutePopup SetPositiveDiamond(int diamond, Action onPositive)
        {
            tempPositiveAction = onPositive;
            return this;
        }
    }
}
