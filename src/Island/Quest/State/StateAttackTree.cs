/*
 * Passes the character, gather target, item id and cool-time observer unchanged to
 * StateAttackGatherObject, adding only the fixed string "200631_HarvestTree". All behaviour lives
 * in that base class.
 */
using UniRx;
using System;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateAttackTree : StateAttackGatherObject
        {
            /// <summary>
            /// The only difference from StateAttackMine is the fixed string given to the base
            /// constructor.
            /// </summary>
            public StateAttackTree(
                    NetworkCharacter character,
                    IGatherObject targetObject,
                    int item_id,
                    IObserver<float> coolTimeObserver) : base(
                        character,
                        targetObject,
                        item_id,
                        "200631_HarvestTree",
                        coolTimeObserver)
            {
            }
        }
    }
}
