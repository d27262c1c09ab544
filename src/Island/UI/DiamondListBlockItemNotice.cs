/*
 * Writes the store pricing disclaimer into the notice label. The store name fills each ○○
 * placeholder, and the text says that item prices follow the store's own exchange rate and may
 * change without notice.
 */
using UnityEngine;

namespace Island.UI
{
    public class DiamondListBlockItemNotice : MonoBehaviour
    {
        Transform myTransform;
        UILabel label;

        void Awake()
        {
            myTransform = this.transform;
            // Found in Awake, so SetMessage works only after the instantiated notice has woken.
            label = myTransform.Find("Label").GetComponent<UILabel>();
        }

        public void SetMessage()
        {
            string store = "GooglePlay";
            label.text = "○○における".Replace("○○", store) + "アイテムの販売価格は、" +
                "○○".Replace("○○", store) + "側が設定した独自の為替レートにより決定されます。" +
                "\n" + "○○".Replace("○○", store) + "側の価格設定の変更によりダイヤの販売価格に変更が" +
                "生じた場合、当社では告知やお問い合わせへの対応を致しかねる場合がございます。" +
                "\n" + "あらかじめご了承下さい。";
        }
    }
}
