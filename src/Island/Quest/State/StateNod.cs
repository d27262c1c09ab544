/*
 * Starts the "100731_Nod" clip on the first update. StateEmotion keeps the character still and
 * ends the state when the clip finishes.
 */
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateNod : StateEmotion
        {
            public StateNod(
                    NetworkCharacter character) : base(character)
            {

            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Play("100731_Nod", true);
            }
        }
    }
}
