/*
 * Shows a parameter-boost icon with a speech balloon. SetLabel picks a sprite name and balloon
 * text from parallel lists indexed by the boost type and its level, and for a limited-time boost
 * adds the time left until endDate. OnPress shows the balloon only while the icon is held, and
 * only when the icon is not one of the off sprites. Awake caches the child objects and hides the
 * whole object until SetLabel activates it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Island.UI
{
    /// <summary>
    /// 吹き出し
    /// </summary>
    public class AddParam : MonoBehaviour
    {
        /// <summary>
        /// パラメータタイプ
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// SetLabel takes the type as an int and uses it as the index into every five-entry
            /// list, so this order must match those lists.
            /// </summary>
            Tension,
            Coin,
            Exp,
            Damage,
            Item
        }

        /// <summary>
        /// Text of the small balloon (BaloonA), used for normal boosts.
        /// </summary>
        UILabel labelSmall;

        /// <summary>
        /// Text of the large balloon (BaloonB), used for limited-time boosts.
        /// </summary>
        UILabel labelLarge;

        UISprite sprite;

        GameObject baloonSmall;
        GameObject baloonLarge;

        /// <summary>
        /// Parent of both balloons; OnPress toggles it, while SetLabel chooses which child balloon
        /// is active.
        /// </summary>
        GameObject baloon;

        //Off時のスプライト名
        List<string> offs = new List<string>() {
            "icon_diaEffect_10",
            "icon_diaEffect_20",
            "icon_diaEffect_30",
            "icon_diaEffect_40",
            "icon_diaEffect_50"
        };

        /// <summary>
        /// 状態１の時大の時のスプライト
        /// </summary>
        List<string> oneLvs = new List<string>()
        {
            "icon_diaEffect_11",
            "icon_diaEffect_21",
            "icon_diaEffect_31",
            "icon_diaEffect_41",
            "icon_diaEffect_51"
        };

        /// <summary>
        /// 状態２の時大の時のスプライト
        /// </summary>
        List<string> twoLvs = new List<string>()
        {
            "icon_diaEffect_11",
            "icon_diaEffect_22",
            "icon_diaEffect_32",
            "icon_diaEffect_42",
            "icon_diaEffect_52"
        };

        /// <summary>
        /// 特別な状態１の時小の時のスプライト
        /// </summary>
        List<string> oneLvsSp = new List<string>()
        {
            "icon_diaEffect_12",
            "icon_diaEffect_23",
            "icon_diaEffect_33",
            "icon_diaEffect_43",
            "icon_diaEffect_53"
        };

        /// <summary>
        /// 特別な状態２の時小の時のスプライト
        /// </summary>
        List<string> twoLvsSp = new List<string>()
        {
            "icon_diaEffect_12",
            "icon_diaEffect_24",
            "icon_diaEffect_34",
            "icon_diaEffect_44",
            "icon_diaEffect_54"
        };

        /// <summary>
        /// パラメータ名
        /// </summary>
        List<string> paramText = new List<string>()
        {
            "やる気増加量",
            "コイン入手量",
            "経験値入手量",
            "ダメージ量",
            "アイテム入手量"
        };

        /// <summary>
        /// アップの状態
        /// </summary>
        List<string> upLevelText = new List<string>()
        {
            "小アップ",
            "中アップ",
            "大アップ",
            "超アップ"
        };

        #region Public Methods

        /// <summary>
        /// Awake
        /// </summary>
        void Awake()
        {
            labelSmall = transform.Find("Baloon/BaloonA/Label").GetComponent<UILabel>();

            labelLarge = transform.Find("Baloon/BaloonB/Label").GetComponent<UILabel>();

            sprite = transform.Find("Sprite").GetComponent<UISprite>();

            baloon = transform.Find("Baloon").gameObject;
            baloonSmall = transform.Find("Baloon/BaloonA").gameObject;
            baloonLarge = transform.Find("Baloon/BaloonB").gameObject;

            //最初は非表示
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// 各設定項目を吹き出しにセット
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="lv">Lv.</param>
        /// <param name="sp">Sp.</param>
        /// <param name="endDate">End date.</param>
        public void SetLabel(int type, int lv, bool sp, string endDate)
        {

            // A limited-time (sp) boost uses the large balloon and a normal boost uses the small
            // one.
            baloonSmall.SetActive(!sp);
            baloonLarge.SetActive(sp);
            string day = string.Empty;
            //残り日数
            if (sp)
            {
                // endDate is parsed only for sp boosts, so a normal boost may pass any string.
                var difference = DateTime.Parse(endDate) - Timer.NowDateTime();

                // The time left is rounded up to the next whole unit. For example, 2.3 days gives
                // "あと3日"; 0.4 days (9.6 hours) gives "あと10時間"; 40.5 minutes gives "あと41分".
                if ((float)difference.TotalDays >= 1)
                {
                    day = string.Format("あと{0}日", ((int)difference.TotalDays + 1).ToString());
                }
                else
                {
                    if ((float)difference.TotalHours >= 1)
                    {
                        day = string.Format("あと{0}時間", ((int)difference.TotalHours + 1).ToString());
                    }
                    else
                    {
                        day = string.Format("あと{0}分", ((int)difference.TotalMinutes + 1).ToString());
                    }
                }
            }

            // sp with lv 2 uses upLevelText[3], sp with lv 1 uses [2], a normal lv 2 uses [1] and
            // a normal lv 1 uses [0]; any other lv, such as 0, falls to the off case.
            if (sp && lv == 2)
            {
                sprite.spriteName = twoLvsSp[type];
                labelLarge.text = "期間限定効果中！\n" + paramText[type] + upLevelText[3] + "\n" + day;
            }
            else if (sp && lv == 1)
            {
                sprite.spriteName = oneLvsSp[type];
                labelLarge.text = "期間限定効果中！\n" + paramText[type] + upLevelText[2] + "\n" + day;
            }
            else if (!sp && lv == 2)
            {
                sprite.spriteName = twoLvs[type];
                labelSmall.text = paramText[type] + "\n" + upLevelText[1];
            }
            else if (!sp && lv == 1)
            {
                sprite.spriteName = oneLvs[type];
                labelSmall.text = paramText[type] + "\n" + upLevelText[0];
            }
            else
            {
                // In the off case the label is cleared; because the sprite is an off sprite,
                // OnPress will not open the balloon.
                sprite.spriteName = offs[type];
                labelSmall.text = string.Empty;
            }

            // This is the only place the object becomes visible after Awake hid it.
            this.gameObject.SetActive(true);

        }

        /// <summary>
        /// 押した時
        /// </summary>
        /// <param name="isPressed">押しっぱ</param>
        public void OnPress(bool isPressed)
        {
            // Pressing works only when the current sprite is not an off sprite; the sound plays on
            // press-down only, and release hides the balloon again.
            if (offs.Where(spr => spr == sprite.spriteName).Count() == 0)
            {
                baloon.SetActive(isPressed);
                if (isPressed)
                {
                    SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
                }
            }
        }
        #endregion

    }
}
