/*
 * On the owning client each frame, plays the run animation while NextInput is non-zero and the
 * stand animation otherwise, scales the base input velocity by runSpeed, and keeps the player in
 * this state.
 */
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        /// <summary>
        /// Default player state: runs with the stick at runSpeed, standing still without input.
        /// </summary>
        public class StateBasic : StatePlayer
        {
            protected float runSpeed = 4f;

            public StateBasic(NetworkCharacter character) : base(character)
            {
            }

            public override void OnMineUpdate()
            {
                base.OnMineUpdate();
                if (character.Animation != null)
                {
                    character.Animation.Play(character.NextInput != Vector3.zero ? CharacterAnimation.Run : CharacterAnimation.Stand, false);
                }
            }

            protected override Vector3 GetInputVelocity()
            {
                // With runSpeed 4, a base input of (0.5, 0, 0) becomes (4 × 0.5, 0, 0) = (2, 0,
                // 0).
                return base.GetInputVelocity() * runSpeed;
            }

            public override State GetNextState()
            {
                return this;
            }
        }
    }
}
