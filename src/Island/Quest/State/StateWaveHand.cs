/*
 * Starts the "100331_Handwave" clip on the first update. StateEmotion keeps the character still
 * and ends the state when the clip finishes.
 */
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateWaveHand : StateEmotion
        {
            public StateWaveHand(
                    NetworkCharacter character) : base(character)
            {

            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Play("100331_Handwave", true);
            }
        }
    }
}
