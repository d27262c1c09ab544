/*
 * Plays "Clap1", switches to "Clap2" once Clap1 reaches its end, and keeps the state running until
 * the player gives movement input.
 */
using UniRx;
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateClap : StateEmotion
        {
            public StateClap(
                    NetworkCharacter character) : base(character)
            {
                // With autoStop off, the end of a clip no longer ends the state, so only the input
                // check below does.
                autoStop = false;
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Observe(
                        AnimationTimings.End,
                        character.Animation.Play("Clap1", true)).Subscribe(_ =>
                        {
                            character.Animation.Play("Clap2", true);
                        });
            }

            protected override Vector3 GetInputVelocity()
            {
                // Any non-zero pending input marks the state ended. The base still returns zero
                // velocity, so the character does not move this frame.
                if (character.NextInput != Vector3.zero) isEnd = true;
                return base.GetInputVelocity();
            }
        }
    }
}
