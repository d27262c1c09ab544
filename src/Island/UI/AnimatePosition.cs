/*
 * Applies AnimateVector3 tweens to a transform's position. It reads and writes localPosition when
 * the queue is local and world position otherwise, so from and the written value share one space.
 */
using UnityEngine;

namespace Island.UI
{
	public class AnimatePosition : AnimateVector3<AnimatePosition>
	{
		override protected void SetValue(AnimationQueue queue, Vector3 value)
		{
			if ( queue.isLocal )
			{
				queue.transform.localPosition = value;
			}
			else
			{
				queue.transform.position      = value;
			}
		}

		override protected void SetFrom(AnimationQueue queue)
		{
			queue.from     = queue.isLocal ? queue.transform.localPosition : queue.transform.position;
		}
	}
}
