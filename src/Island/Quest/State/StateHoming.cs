/*
 * Moves the character toward a possibly moving Transform until it stands closingRadius away, then
 * faces the target and runs the arrival callback once. Each mine update recomputes the destination
 * only when the target has moved. GetInputVelocity steers toward that destination at runSpeed and
 * sets IsArrived once the remaining gap fits in one frame's step. GetNextState ends the state on
 * arrival or on user input, so subclasses that act after arrival override it.
 */
using UnityEngine;
using System;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateHoming : StateBasic
        {
            protected Transform trackingTarget;
            protected float closingRadius;

            /// <summary>
            /// The point on the line between the character and the target that lies exactly
            /// closingRadius from the target.
            /// </summary>
            private Vector3 destination;
            /// <summary>
            /// The target position seen at the last recalculation. It lets the destination be
            /// skipped when the target has not moved.
            /// </summary>
            private Vector3 previousPosition;
            private Action onArrived;
            /// <summary>
            /// Guards the arrival handling so it runs at most once, even though both update paths
            /// check for it.
            /// </summary>
            private bool executed;

            public StateHoming(
                    NetworkCharacter character,
                    Transform target,
                    float radius,
                    Action onArrived) : base(character)
            {
                trackingTarget = target;
                closingRadius = radius;
                // A null callback becomes a no-op, so OnArrived can call it unconditionally.
                this.onArrived = onArrived ?? (() => { });
            }

            public bool IsArrived { get; protected set; }
            public bool IsUserInterrupted { get; set; }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                // A destroyed or missing target counts as an interruption, which makes
                // GetNextState end the state.
                if(trackingTarget == null)
                {
                    IsUserInterrupted = true;
                    return;
                }
                // Handles the case where IsArrived is already true by the first update.
                if (!executed && IsArrived)
                {
                    if (trackingTarget != null)
                    {
                        character.LookAt(trackingTarget.position);
                    }
                    OnArrived();
                    executed = true;
                }
            }

            public override void OnMineUpdate()
            {
                if(trackingTarget == null)
                {
                    IsUserInterrupted = true;
                    return;
                }
                // Once arrived, the destination is frozen, so a target that moves afterwards is
                // not followed.
                if (!IsArrived)
                {
                    RecalculateDestination();
                }
                base.OnMineUpdate();

                // Checked again after the base update. executed keeps the callback and LookAt to a
                // single call.
                if (!executed && IsArrived)
                {
                    if (trackingTarget != null)
                    {
                        character.LookAt(trackingTarget.position);
                    }
                    OnArrived();
                    executed = true;
                }
            }

            protected void RecalculateDestination()
            {
                // Unity's Vector3 inequality compares approximately, so tiny jitter in the target
                // position does not trigger a recompute.
                if (previousPosition != trackingTarget.position)
                {
                    float distance = (trackingTarget.position - character.Position).magnitude;
                    // Example with radius 0.7: a target 5 units away gives a destination 4.3 units
                    // toward it, while a target 0.5 away gives a point 0.2 units directly away
                    // from it. Both cases land on the radius circle.
                    if (closingRadius < distance)
                    {
                        destination = character.Position + (trackingTarget.position - character.Position).normalized * (distance - closingRadius);
                    }
                    else
                    {
                        // If the character stands exactly on the target, the direction normalizes
                        // to zero and the destination stays at the character's position.
                        destination = character.Position + (character.Position - trackingTarget.position).normalized * (closingRadius - distance);
                    }
                }
                previousPosition = trackingTarget.position;
            }

            protected override Vector3 GetInputVelocity()
            {
                // Player input overrides homing: it marks the interruption and falls back to the
                // base velocity.
                if (character.NextInput != Vector3.zero)
                {
                    IsUserInterrupted = true;
                    return base.GetInputVelocity();
                }

                var velocity = destination - character.Position;
                // While the gap exceeds one frame's travel, the character moves at full runSpeed.
                // For example, runSpeed 4 at 0.02 s covers 0.08 units per frame.
                if (runSpeed * Time.deltaTime < velocity.magnitude) velocity = velocity.normalized * runSpeed;
                else if (!IsArrived)
                {
                    Debug.Log("distance: " + velocity.magnitude);
                    IsArrived = true;
                }
                else
                {
                    // After arrival has been flagged on an earlier frame, the character stops.
                    velocity = Vector3.zero;
                }
                return velocity;
            }

            protected virtual void OnArrived()
            {
                onArrived();
            }

            /// <summary>
            /// Ends on interruption or arrival. Otherwise it defers to StateBasic.
            /// </summary>
            public override State GetNextState()
            {
                if (IsUserInterrupted || IsArrived) return null;
                return base.GetNextState();
            }
        }
    }
}
