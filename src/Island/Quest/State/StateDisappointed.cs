/*
 * Starts the "100531_Disappointed" clip on the first update. StateEmotion keeps the character
 * still and ends the state when the clip finishes.
 */
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateDisappointed : StateEmotion
        {
            public StateDisappointed(
                    NetworkCharacter character) : base(character)
            {

            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Play("100531_Disappointed", true);
            }
        }
    }
}
