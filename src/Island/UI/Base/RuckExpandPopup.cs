/*
 * Builds a popup from a prefab resource that shows two integers as text, one in the child named
 * Before and one in After. Awake looks up both labels, so SetBeforeAfter only works once Awake has
 * run.
 */
using UnityEngine;

namespace Island.UI.Base
{
    public class RuckExpandPopup : PopupContent<RuckExpandPopup>
    {
        protected UILabel before;
        protected UILabel after;

        public static RuckExpandPopup Create()
        {
            return PopupContent<RuckExpandPopup>.CreateInstance<RuckExpandPopup>("Prefabs/NewUI/Base/RuckExpandPopup");
        }

        protected override void Awake()
        {
            base.Awake();

            // Both children must exist under cachedTransform; a missing one throws here.
            before = cachedTransform.Find("Before").GetComponent<UILabel>();
            after = cachedTransform.Find("After").GetComponent<UILabel>();
        }

        public RuckExpandPopup SetBeforeAfter(int before, int after)
        {
            this.before.text = before.ToString();
            this.after.text = after.ToString();

            // Returns the popup itself so calls can be chained after Create.
            return this;
        }
    }
}
