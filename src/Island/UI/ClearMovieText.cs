/*
 * Shows a closing message over the ending and returns to the base scene on a tap, but only once
 * ShowText has made the message visible; Awake hides the label, so taps before that do nothing.
 */
using UnityEngine;

namespace Island.UI
{
    /// <summary>
    /// エンディングを終了する時の説明
    /// </summary>

    public class ClearMovieText : MyMonoBehaviour
    {
        private GameObject textGo;
        private UILabel label;
        private Transform tap;
        private UIButton skip;
        private EventDelegate tapEventDelegate;


        protected void Awake()
        {
            base.Awake();
            textGo = cachedTransform.Find("Frame/Label").gameObject;
            label = textGo.GetComponent<UILabel>();
            textGo.SetActive(false);

            tap = cachedTransform.Find("Frame/tapcol").transform;
            tapEventDelegate = new EventDelegate(OnClick);
            tap.gameObject.GetComponent<UIButton>().onClick.Add(tapEventDelegate);
        }
        private void OnClick()
        {
            // The label's own active flag is the gate, so SetText alone never enables leaving the
            // scene.
            if (textGo.activeSelf)
            {
                SceneManager.Instance.ChangeToBaseScene();
            }
        }
        public void SetText(string str)
        {
            label.text = str;
        }

        public void ShowText()
        {
            textGo.SetActive(true);
        }
    }
}
