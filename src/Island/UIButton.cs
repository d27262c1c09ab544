/*
 * Extends the base UIButton with a chosen click sound and a press animation. Enabling hooks PlaySE
 * to the click delegates once and disabling unhooks it, with isAttached keeping the pair balanced.
 * While the button is held, OnPress scales it to 1.1, and on release it returns to 1.
 */
using UnityEngine;
using DG.Tweening;

namespace Island
{
    public class UIButton : global::UIButton
    {

        public enum SE
        {
            Select,
            Close,
            None
        }

        public enum TouchAnimation
        {
            Default,
            None
        }

        [SerializeField]
        public SE se;

        [SerializeField]
        public TouchAnimation touchAnimation;

        protected Tweener tweener;

        public static readonly Vector3 Large = new Vector3(1.1f, 1.1f, 1.1f);

        protected Transform myTransform;

        protected bool isAttached;


        protected override void OnEnable()
        {
            base.OnEnable();

            // Cached once because the transform is read on every press.
            if (myTransform == null)
            {
                myTransform = this.transform;
            }

            if (!isAttached)
            {
                isAttached = true;
                EventDelegate.Add(onClick, PlaySE);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (isAttached)
            {
                isAttached = false;
                EventDelegate.Remove(onClick, PlaySE);
            }
        }

        protected void KillTweener()
        {
            if (tweener != null)
            {
                tweener.Kill();
            }
        }

        protected void OnPress(bool isDown)
        {
            if (touchAnimation != TouchAnimation.Default){
                return;
            }
            
            // Each press tween lasts 0.1 s. Killing the previous tween first stops a press tween
            // and a release tween from fighting over the scale.
            KillTweener();
            if (isDown)
            {
                tweener = myTransform.DOScale(Large, 0.1f).SetEase(Ease.InOutSine);
            } else {
                tweener = myTransform.DOScale(Vector3.one, 0.1f).SetEase(Ease.InCirc);
            }
        }

        protected void PlaySE()
        {

            // Select and Close play two fixed effect clips through SoundManager; None plays
            // nothing.
            switch (se)
            {
                case SE.Select:
                    SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
                    break;
                case SE.Close:
                    SoundManager.Instance.PlaySE("Sounds/Common/SE/4");
                    break;
                case SE.None:
                    break;
            }
        }
    }
}
