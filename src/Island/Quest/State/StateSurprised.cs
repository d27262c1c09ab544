/*
 * Starts the "Surprise" clip on the first update. StateEmotion keeps the character still and ends
 * the state when the clip finishes.
 */
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateSurprised : StateEmotion
        {
            public StateSurprised(
                    NetworkCharacter character) : base(character)
            {

            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Play("Surprise", true);
            }
        }
    }
}
