/*
 * Logs the fragment and then pushes it onto the Fragments stack, queuing it by default.
 */
using System.Linq;
using UnityEngine;
using UniRx;
using Island.UI;

namespace Island
{
	public static class IFragmentExtensions
	{
		public static void PushTo(this IFragment fragment, bool queuing = true)
		{
			Debug.Log(fragment);
			Fragments.Push(fragment, queuing);
		}
	}
}
