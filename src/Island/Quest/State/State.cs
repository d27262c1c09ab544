/*
 * Base for a character's behaviour states. Each update it sums velocities from several sources,
 * moves the character controller horizontally by the sum and turns the character toward the input
 * direction. Subclasses override the velocity sources, Level for interrupt priority and the
 * interrupt hooks. Subscriptions they add to disposables are released together by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace Island.Quest.State
{
    public abstract class State : IDisposable
    {
        protected enum VelocityType
        {
            Input,
            Continuous,
            Gravity,
        }

        protected readonly NetworkCharacter character;
        protected readonly Vector3 JumpInitialVelocity = Vector3.up * 6;
        protected readonly Vector3 Gravity = Vector3.down * 9.8f;
        protected CompositeDisposable disposables = new CompositeDisposable();

        protected State(NetworkCharacter character)
        {
            this.character = character;
        }

        public virtual int Level
        {
            get { return 1; }
        }

        protected virtual float GravityFactor
        {
            get { return 1; }
        }

        protected virtual float Speed
        {
            get { return 1; }
        }

        public virtual bool isImpact { get; protected set; }

        public virtual void OnFirstUpdate()
        {
        }

        public virtual void OnMineUpdate()
        {
            var velocities = GetVelocities();

            ApplyVelocity(velocities);
        }

        protected virtual Dictionary<VelocityType, Vector3> GetVelocities()
        {
            var velocities = new Dictionary<VelocityType, Vector3>();
            var continuousVelocity = GetContinuousVelocity();
            velocities.Add(VelocityType.Continuous, continuousVelocity);

            var inputVelocity = GetInputVelocity();
            velocities.Add(VelocityType.Input, inputVelocity);
            return velocities;
        }

        protected virtual Vector3 GetContinuousVelocity()
        {
            return Vector3.zero;
        }

        protected virtual Vector3 GetInputVelocity()
        {
            // normalized gives a unit direction whatever the stick's magnitude, so the base input
            // speed is 1 unit per second; zero input stays zero.
            return character.NextInput.normalized;
        }

        protected virtual void ApplyVelocity(Dictionary<VelocityType, Vector3> velocities)
        {
            // Aggregate throws on an empty dictionary, so an override of GetVelocities must return
            // at least one entry. Example: input (1,0,1) normalizes to about (0.71,0,0.71), and at
            // deltaTime 0.02 the move is about (0.014,0,0.014).
            var total = velocities.Values.Aggregate((sum, v) => sum + v);
            var move = total * Time.deltaTime;
            // Vertical parts, such as a Gravity entry, are dropped here, so only horizontal motion
            // reaches MoveCharacter.
            move.y = 0;

            MoveCharacter(move);
            // Facing follows the input alone, not the continuous velocity; without an Input entry
            // the character keeps its facing.
            var input = velocities.ContainsKey(VelocityType.Input) ? velocities[VelocityType.Input] : Vector3.zero;
            RotateCharacter(input);
        }

        protected virtual void MoveCharacter(Vector3 move)
        {
            if (move != Vector3.zero)
            {
                move.y = 0;
                character.Controller.Move(move);
            }
        }

        protected virtual void RotateCharacter(Vector3 input)
        {
            if (input != Vector3.zero)
            {
                character.LookAt(character.Position + input);
            }
        }

        public abstract State GetNextState();

        public virtual bool CanInterrupt(State current)
        {
            // A strictly higher Level is required: a level 2 state can replace a level 1 state but
            // not another level 2 state.
            return current.Level < Level;
        }

        public virtual void OnInterrupted()
        {
        }

        public virtual void OnInterruptSucceeded(State previous)
        {
        }

        public virtual void OnInterruptFailed(State previous)
        {
        }

        public virtual void EndAttack()
        {
        }

        public virtual void Dispose()
        {
            disposables.Dispose();
        }
    }
}
