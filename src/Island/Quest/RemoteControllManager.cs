/*
 * Hands out at most one Controller at a time for a NetworkCharacter. The Controller forwards
 * animation, facing and movement calls to that character, and disposing it clears the manager's
 * slot so GetController can issue another.
 */
namespace Island.Quest
{
    using System;
    using UnityEngine;

    public class RemoteControllManager
    {
        /// <summary>
        /// Set by GetController and reset to null by the releaser closure; while it is non-null,
        /// InUse is true.
        /// </summary>
        private RemoteControllManager.Controller inUseController;
        private NetworkCharacter character;

        public RemoteControllManager(NetworkCharacter character)
        {
            this.character = character;
        }

        public bool InUse
        {
            get
            {
                return this.inUseController != null;
            }
        }

        public RemoteControllManager.Controller GetController()
        {
            if (this.InUse)
            {
                // A second caller gets null until the current controller is disposed.
                return null;
            }

            inUseController = new RemoteControllManager.Controller(character, ()=>{inUseController = null; });
            return inUseController;
        }

        public class Controller : IDisposable
        {
            private Action releaser;
            private NetworkCharacter character;

            public Controller(NetworkCharacter character, Action releaser)
            {
                this.character = character;
                this.releaser = releaser;
            }

            public int PlayAnimation(string motion)
            {
                return this.character.Animation.Play(motion, true);
            }

            public void LookAt(Vector3 world)
            {
                this.character.LookAt(world);
            }

            public void MoveTo(Vector3 world)
            {
                this.character.MoveToImmediate(world);
            }

            public void Dispose()
            {
                // Runs the closure the manager supplied, which sets its in-use controller back to
                // null.
                this.releaser();
            }
        }
    }
}
