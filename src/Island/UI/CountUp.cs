/*
 * Counts a UILabel's number from one value to another over a set time by subscribing to
 * Util.ElapsedStream; each Play cancels the running count, and completion writes the exact end
 * value.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island.UI
{
    /// <summary>
    /// 指定時間でラベルのカウントを増やす
    /// </summary>
    public class CountUp : MonoBehaviour
    {
        protected UILabel label;

        protected IDisposable disposable;

        protected void Awake()
        {
            label = GetComponent<UILabel>();
        }

        /// <summary>
        /// カウントアップ
        /// </summary>
        /// <param name="from">開始値</param>
        /// <param name="to">終了値</param>
        /// <param name="duration">カウントアップにかける時間</param>
        public void Play(int from, int to, TimeSpan duration)
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
            label.text = from.ToString();

            double deltaValue = Math.Abs(to - from);
            // Example: 0 to 100 over 4 s gives 25 per second, so at 2 s the label shows 50;
            // Math.Sign lets the same rate count down.
            double deltaPerSeconds = Math.Round(deltaValue / duration.TotalSeconds);
            disposable = Util.ElapsedStream().TakeWhile(elapsed => elapsed < duration.TotalSeconds).Subscribe(
                elapsed => { label.text = (from + Math.Sign(to - from) * Math.Round(deltaPerSeconds * elapsed)).ToString(); },
                () => { label.text = to.ToString(); }
            );
        }
    }
}
