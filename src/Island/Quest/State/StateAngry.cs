/*
 * Starts the "Angry" clip on the first update. StateEmotion then keeps the character still and
 * ends the state when that clip's time reaches its length.
 */
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateAngry : StateEmotion
        {
            public StateAngry(
                    NetworkCharacter character) : base(character)
            {

            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Play("Angry", true);
            }
        }
    }
}
