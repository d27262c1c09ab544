/*
 * Popup content that asks the user to spend diamonds. The amount can be fixed, or read from a
 * getter each frame and again when the button is pressed. With autoHide on, an amount of zero pops
 * the fragment. The positive button always goes through OnPositive, which runs the caller's action
 * only if the user can pay. Otherwise it opens a shortage popup with a shop choice, or shows a
 * notice.
 */
using UnityEngine;
using System;

namespace Island.UI
{
    /// <summary>
    /// ダイヤを消費するとき用のポップアップ
    /// </summary>
    public class DiamondPopup : PopupContent<DiamondPopup>
    {
        protected UILabel diaNum;
        protected UILabel message;

        protected int diamondAmount;
        /// <summary>
        /// When set, the getter wins over a fixed amount: it is polled in Update and again in
        /// OnPositive.
        /// </summary>
        protected Func<int> diamondAmountGetter;
        protected Action onButton;

        /// <summary>
        /// autoHide pops the popup once the amount is zero; guideShop chooses a shop-guiding popup
        /// over a plain notice when diamonds are short.
        /// </summary>
        protected bool autoHide = true;
        protected bool guideShop = true;

        protected const string DefaultLabel = "使用する";

        public static DiamondPopup Create()
        {
            return CreateInstance<DiamondPopup>("Prefabs/NewUI/Common/DiamondPopup");
        }

        protected override void Awake()
        {
            base.Awake();

            diaNum = transform.Find("Dia/LabelNum").GetComponent<UILabel>();
            message = transform.Find("LabelText").GetComponent<UILabel>();

            // The default action only pops the fragment, but it is passed through SetPositive, so
            // the diamond check in OnPositive still runs first.
            SetPositive(DefaultLabel, () => Fragments.Pop());
        }

        protected void Update()
        {
            if (diamondAmountGetter != null)
            {
                SetDiamond(diamondAmountGetter()); 
            }

            // Example: a getter that starts returning 0 makes the popup pop, and clearing the
            // getter stops the polling; a fixed SetDiamond(0) also pops it while autoHide is on.
            if (autoHide && diamondAmount == 0)
            {
                diamondAmountGetter = null;
                Fragments.Pop();
            }
        }

        protected void OnPositive()
        {
            if (diamondAmountGetter != null)
            {
                SetDiamond(diamondAmountGetter());
            }

            //実行可能なら実行して自身を消す
            if (Singleton<Model.User>.Instance.CanConsumeDiamond(diamondAmount))
            {
                SoundManager.Instance.PlaySE("Sounds/Common/SE/25");
                onButton.Call();
                Tutorial.TutorialController.BroadcastMessage("msg_YesButtonClicked");
            }
            else
            {
                //ガイドがONの場合はショップで補充できるような選択肢を見せる
                if (guideShop)
                {
                    // The shortfall is the required amount minus the current balance; for example,
                    // needing 50 with 30 shows 20.
                    TextPopup.Create()
                        .SetTitle("ダイヤが足りません")
                        .SetText(string.Format("ダイヤが{0}個たりません", (diamondAmount - Singleton<Model.User>.Instance.Diamond.Value).ToString()))
                        .SetPositive("ショップに行く", () =>
                        {
                            Fragments.Pop();

                            var sab = GameObject.Find("UI Root/Camera").transform.Find("SelectAgeBlock").GetComponent<SelectAgeBlock>();

                            // A stored Age of 3 calls GetPageData(3) directly; otherwise the
                            // SelectAgeBlock itself is pushed as a fragment.
                            if (PlayerPrefs.HasKey("Age") && PlayerPrefs.GetInt("Age") == 3)
                            {
                                sab.GetPageData(3);
                            }
                            else
                            {
                                Fragments.Push(sab);
                            }

                        })
                        .SetNegative("もどる", () => Fragments.Pop())
                        .PushTo();
                }
                else
                {
                    MessageNotice.Instance.Show(string.Format("ダイヤが{0}個足りません", (diamondAmount - Singleton<Model.User>.Instance.Diamond.Value).ToString()));
                }
            }
        }

        public DiamondPopup SetDiamond(int diamond)
        {
            diaNum.text = diamond.ToString();
            diamondAmount = diamond;

            return this;
        }

        public DiamondPopup SetDiamond(Func<int> getter)
        {
            diamondAmountGetter = getter;
            // The getter is read once right away, so the label is correct before the first Update.
            return SetDiamond(diamondAmountGetter());
        }

        public DiamondPopup SetAutoHide(bool autoHide)
        {
            this.autoHide = autoHide;
            return this;
        }

        public DiamondPopup SetText(string text)
        {
            message.text = text;

            return this;
        }

        public new DiamondPopup SetPositive(string label, Action onPositive)
        {
            // The caller's action is only stored, and the button is bound to OnPositive so the
            // affordability check runs first; new hides the base method, so this applies only
            // through a DiamondPopup reference.
            onButton = onPositive;
            return base.SetPositive(label, OnPositive);
        }

        public new DiamondPopup SetPositiveDiamond(int amount, System.Action onPositive)
        {
            onButton = onPositive;
            return base.SetPositiveDiamond(amount, OnPositive);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Dropping the getter and the action also stops any further polling from Update.
            diamondAmountGetter = null;
            onButton = null;
        }
    }
}
