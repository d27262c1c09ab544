/*
 * Applies AnimateVector3 tweens to a transform's localScale, reading the start value from the same
 * property it writes.
 */
using UnityEngine;

namespace Island.UI
{
	public class AnimateScale : AnimateVector3<AnimateScale>
	{
		override protected void SetValue(AnimationQueue queue, Vector3 value)
		{
			queue.transform.localScale    = value;
		}

		override protected void SetFrom(AnimationQueue queue)
		{
			queue.from     = queue.transform.localScale;
		}
	}
}
