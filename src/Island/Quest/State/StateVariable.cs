/*
 * Generic player state driven by a caller-supplied function. On the first update it calls the
 * function with the player and stays active until the returned observable emits its first value,
 * then ends. It reports level 101 and may also take over from another StateVariable.
 */
using System;
using UnityEngine;
using UniRx;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateVariable : StatePlayer
        {
            protected State nextState;
            protected Func<Quest.Player, IObservable<Unit>> onFirstUpdate;

            public StateVariable(NetworkCharacter character, Func<Quest.Player, IObservable<Unit>> onFirstUpdate) : base(character)
            {
                // Starts as this, so the state persists until the observable emits.
                nextState = this;
                this.onFirstUpdate = onFirstUpdate;
            }

            public override int Level
            {
                get { return 101; }
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                // If the observable completes or fails without emitting a value, nextState stays
                // this and the state keeps running.
                onFirstUpdate(player).Subscribe(_ =>
                {
                    nextState = null;
                });
            }

            public override bool CanInterrupt(State current)
            {
                // Lets one StateVariable replace another even when the base rule would refuse.
                return base.CanInterrupt(current) || current is StateVariable;
            }

            public override State GetNextState()
            {
                return nextState;
            }
        }
    }
}
