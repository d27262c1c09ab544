/*
 * Subclass of MiniMapOther that adds no members of its own.
 */
using UnityEngine;
using Island.Quest;

namespace Island.UI.Quest
{
	public class MiniMapPlayer : MiniMapOther {
		
	}
}
