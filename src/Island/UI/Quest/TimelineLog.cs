using UnityEngine;

namespace Island.UI.Quest
{
    /// <summary>
    /// みあなことレポート表示コンポーネント
    /// </summary>
    public class TimelineLog : AbstractTimelineContent
    {
        protected UILabel message;

        public TimelineLog()
        {

        }

        protected override void Awake()
        {
            // The base Awake runs first, before the label lookup uses cachedTransform.
            base.Awake();
            // イベント名
            message = cachedTransform.Find("Container/Message/Label").GetComponent<UILabel>();
        }

        /// <summary>
        /// Colour codes are added to the text before it is assigned to the label.
        /// </summary>
        public void Render(string message)
        {
            this.message.text = Tutorial.NaviExtention.AddColorCode(message);
        }
    }
}
