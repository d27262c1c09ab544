/*
 * Starts the "Winning" clip on the first update, reporting level 100 instead of the emotion
 * default of 2. StateEmotion keeps the character still and ends the state when the clip finishes.
 */
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateWinning : StateEmotion
        {
            public StateWinning(
                    NetworkCharacter character) : base(character)
            {

            }

            public override int Level
            {
                get { return 100; }
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Play("Winning", true);
            }
        }
    }
}
