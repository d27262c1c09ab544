/*
 * Base for the local player states. It casts the character to Quest.Player once for subclasses.
 * Whenever a non-zero move is applied, it adds the frame's deltaTime to the player's moving time.
 */
using UnityEngine;
using UniRx;

namespace Island.Quest.State
{
    namespace Player
    {
        public abstract class StatePlayer : State
        {
            protected readonly Quest.Player player;

            protected StatePlayer(NetworkCharacter character) : base(character)
            {
                // The character must be a Quest.Player; otherwise the cast yields null and
                // subclasses that use player will fail.
                player = character as Quest.Player;
            }

            protected override void MoveCharacter(Vector3 move)
            {
                base.MoveCharacter(move);
                // Frames with a zero move, such as during emotions, do not count toward moving
                // time.
                if (move != Vector3.zero)
                {
                    player.AddMovingTime(Time.deltaTime);
                }
            }
        }
    }
}
