/*
 * Shared base for the single-player emotion states. It pins the character in place by returning
 * zero velocity and reports level 2. It ends when the playing clip's time reaches its length,
 * unless a subclass turns autoStop off. In that case the subclass ends the state itself by setting
 * isEnd.
 */
using UniRx;
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public abstract class StateEmotion : StatePlayer
        {
            /// <summary>
            /// When true, reaching the end of the current clip sets isEnd. Subclasses with
            /// multi-part or held clips turn it off.
            /// </summary>
            protected bool autoStop = true;
            protected bool isEnd;

            protected StateEmotion(NetworkCharacter character) : base(character)
            {
            }

            public override int Level
            {
                get { return 2; }
            }

            public override void OnMineUpdate()
            {
                base.OnMineUpdate();
                // For example, at time 1.2 of a 2.0-second clip this returns early and the state
                // keeps running.
                if (character.Animation.Playing.time < character.Animation.Playing.length) return;
                if (autoStop) isEnd = true;
            }

            protected override Vector3 GetInputVelocity()
            {
                return Vector3.zero;
            }

            /// <summary>
            /// An emotion may also take over from a running StateClap, even when the base rule
            /// alone would refuse.
            /// </summary>
            public override bool CanInterrupt(State current)
            {
                return base.CanInterrupt(current) || current is StateClap;
            }

            public override State GetNextState()
            {
                // Returning null ends the state; returning this keeps it for the next update.
                if (isEnd) return null;
                return this;
            }
        }
    }
}
