/*
 * Starts the "100631_Question" clip on the first update. StateEmotion keeps the character still
 * and ends the state when the clip finishes.
 */
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateQuestion : StateEmotion
        {
            public StateQuestion(
                    NetworkCharacter character) : base(character)
            {

            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Play("100631_Question", true);
            }
        }
    }
}
