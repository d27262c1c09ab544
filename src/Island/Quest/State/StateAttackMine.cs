/*
 * Passes the character, gather target, item id and cool-time observer unchanged to
 * StateAttackGatherObject, adding only the fixed string "200731_HarvestRock". All behaviour lives
 * in that base class.
 */
using System;
using UniRx;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateAttackMine : StateAttackGatherObject
        {
            /// <summary>
            /// The only difference from StateAttackTree is the fixed string given to the base
            /// constructor.
            /// </summary>
            public StateAttackMine(
                    NetworkCharacter character,
                    IGatherObject targetObject,
                    int item_id,
                    IObserver<float> coolTimeObserver) : base(
                        character,
                        targetObject,
                        item_id,
                        "200731_HarvestRock",
                        coolTimeObserver)
            {
            }
        }
    }
}
