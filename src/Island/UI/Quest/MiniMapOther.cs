/*
 * Empty MonoBehaviour with no members, serving as MiniMapPlayer's base.
 */
using UnityEngine;

namespace Island.UI.Quest
{
	public class MiniMapOther : MonoBehaviour
	{
	}
}
