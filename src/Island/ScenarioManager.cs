/*
 * Plays a story on an NGUI overlay. Each text fades into a label while top and bottom belts slide
 * in over a tinted overlay, and the next text waits for a click. After the last text the overlay
 * is hidden and the callback runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Island {
    public class ScenarioManager : MonoBehaviour {
        private TweenPosition bottom;
        private TweenPosition top;
        private TweenColor overlay;
        private UILabel label;
        private TweenAlpha labelTween;
        /// <summary>
        /// Enabled only while the belts are shown, so clicks are taken only during a story.
        /// </summary>
        private BoxCollider collider;
        /// <summary>
        /// Set by OnClick and cleared after each text, so one click advances one text.
        /// </summary>
        private bool clicked;

        private void Awake() {
            // The children Bottom, Top, Overlay and Label must exist with these components, or
            // Awake throws.
            this.bottom = transform.Find("Bottom").GetComponent<TweenPosition>();
            this.top = transform.Find("Top").GetComponent<TweenPosition>();
            this.overlay = transform.Find("Overlay").GetComponent<TweenColor>();
            this.label = transform.Find("Label").GetComponent<UILabel>();
            this.labelTween = label.GetComponent<TweenAlpha>();
            this.collider = GetComponent<BoxCollider>();

            HideBase();
        }

        private void HideBase() {
            this.collider.enabled = false;
        }

        private void ShowBase() {
            this.collider.enabled = true;
        }

        private IEnumerator ShowText(string text) {
            ShowBelt();
            overlay.PlayForward();
            // An alpha that rounds to 1 (e.g. 0.6) counts as visible: the label fades out for 0.5
            // s, gets the new text and fades back in; otherwise the text is swapped and faded in
            // at once.
            if(Mathf.RoundToInt(label.alpha) == 1) {
                labelTween.PlayReverse();
                yield return new WaitForSeconds(0.5f);
                label.text = text;
                labelTween.PlayForward();
                yield return new WaitForSeconds(0.5f);
            } else {
                label.text = text;
                labelTween.PlayForward();
                yield return new WaitForSeconds(0.5f);
            }
        }

        private void HideText() {
            HideBelt();
            labelTween.PlayReverse();
            overlay.PlayReverse();
        }

        private IEnumerator ShowStoryCoroutine(IEnumerable<string> texts, OnShowStoryEndHandler callback) {
            foreach(string text in texts) {
                yield return StartCoroutine(ShowText(text));
                // The collider is enabled before the fade, so a click during the fade already
                // satisfies this wait.
                while(!clicked) {
                    yield return new WaitForEndOfFrame();
                }
                clicked = false;
            }
            HideText();
            // The callback runs right after the hide tweens start, without waiting for them to
            // finish.
            callback();
        }

        private void OnClick() {
            clicked = true;
        }

        public void ShowBelt() {
            ShowBase();
            top.PlayForward();
            bottom.PlayForward();
        }

        public void HideBelt() {
            HideBase();
            top.PlayReverse();
            bottom.PlayReverse();
        }

        public delegate void OnShowStoryEndHandler();

        /// <summary>
        /// The story runs as a coroutine on this component.
        /// </summary>
        public void ShowStory(IEnumerable<string> texts, OnShowStoryEndHandler callback) {
            StartCoroutine(ShowStoryCoroutine(texts, callback));
        }

        /// <summary>
        /// Same as the overload above, with a callback that does nothing.
        /// </summary>
        public void ShowStory(IEnumerable<string> texts) {
            StartCoroutine(ShowStoryCoroutine(texts, () => { }));
        }
    }
}
