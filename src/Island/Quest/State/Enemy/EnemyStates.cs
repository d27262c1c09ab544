/*
 * Enemy states for the quest state machine: each returns itself from GetNextState while it runs
 * and null once it is done. StateIdle keeps moving at the enemy's speed, while the damage and
 * attack states turn toward the player and play one motion. Those two report through a Subject,
 * with one OnNext and then OnCompleted (guarded to once in the attack state), so callers can wait
 * for the motion to finish.
 */
using UnityEngine;
using UniRx;

namespace Island.Quest.State.Enemy
{
    /// <summary>
    /// Default enemy state: moves along the input its Animal sets, at the enemy's speed.
    /// </summary>
    public class StateIdle : State
    {
        protected readonly Quest.Enemy enemy;

        public StateIdle(Quest.Enemy enemy) : base(enemy)
        {
            this.enemy = enemy;
        }

        protected override Vector3 GetInputVelocity()
        {
            // Base input scaled by Speed; a Speed of 2 doubles the step.
            return base.GetInputVelocity() * enemy.Speed;
        }

        public override State GetNextState()
        {
            // Idle never ends on its own.
            return this;
        }
    }

    /// <summary>
    /// Hit by a player: plays the damage motion (the death motion at hp 0), then tells done.
    /// </summary>
    public class StateApplyDamage : State
    {
        readonly Quest.Player attacker;
        readonly int hp;
        readonly AttackHitType hitType;
        readonly Subject<Unit> done;
        bool isEnd;

        public StateApplyDamage(Quest.Enemy enemy, Quest.Player attacker, int item_id, AttackHitType hitType, int hp, Subject<Unit> done) : base(enemy)
        {
            this.attacker = attacker;
            this.hp = hp;
            this.hitType = hitType;
            this.done = done;
        }

        public override int Level
        {
            // Fixed level 10, above the attack state's 5 and below the player's damage state at
            // 50.
            get { return 10; }
        }

        public override void OnFirstUpdate()
        {
            if (attacker != null) character.LookAt(attacker.Position);
            // An hp of exactly 0 plays Die; any other value, negative included, plays Damage.
            var id = character.Animation.Play(hp == 0 ? EnemyAnimation.Die : EnemyAnimation.Damage, true);
            // isEnd is set when the motion ends, so the state ends at the next GetNextState call,
            // right as done reports.
            character.Animation.Observe(AnimationTimings.End, id).Subscribe(_ =>
            {
                isEnd = true;
                done.OnNext(Unit.Default);
                done.OnCompleted();
            }).AddTo(disposables);
        }

        protected override Vector3 GetInputVelocity()
        {
            // No movement while being hit.
            return Vector3.zero;
        }

        public override State GetNextState()
        {
            return isEnd ? null : this;
        }
    }

    /// <summary>
    /// Attacks a player: plays the attack motion; at its impact the target takes damage if still
    /// within reach. done gets a value when the motion ends.
    /// </summary>
    public class StateAttackCharacter : State
    {
        const float Reach = 3f;
        readonly Quest.Enemy enemy;
        readonly Quest.Player target;
        readonly int attackType;
        readonly Subject<Unit> done;
        bool isEnd;

        public StateAttackCharacter(Quest.Enemy enemy, Quest.Player target, int attackType, Subject<Unit> done) : base(enemy)
        {
            this.enemy = enemy;
            this.target = target;
            this.attackType = attackType;
            this.done = done;
        }

        public override int Level
        {
            get { return 5; }
        }

        public override void OnFirstUpdate()
        {
            if (target != null) character.LookAt(target.Position);
            var id = character.Animation.Play(EnemyAnimation.Attack, true);
            character.Animation.Observe(AnimationTimings.Impact, id).Subscribe(_ =>
            {
                isImpact = true;
                // Reach is checked at the impact, not at the start: with a Radius of 0.5, the
                // player is hit only if within 3.5 units at that moment.
                if (target != null && (target.Position - character.Position).magnitude <= Reach + enemy.Radius)
                {
                    target.ApplyDamage(enemy, attackType);
                }
            }).AddTo(disposables);
            // The end goes through EndAttack, which other callers can also invoke; the isEnd guard
            // keeps done to one OnNext and one completion.
            character.Animation.Observe(AnimationTimings.End, id).Subscribe(_ => EndAttack()).AddTo(disposables);
        }

        protected override Vector3 GetInputVelocity()
        {
            // Unlike the damage state, an attacking enemy keeps moving along its input at its
            // speed.
            return base.GetInputVelocity() * enemy.Speed;
        }

        public override void EndAttack()
        {
            if (isEnd) return;
            isEnd = true;
            done.OnNext(Unit.Default);
            done.OnCompleted();
        }

        public override State GetNextState()
        {
            return isEnd ? null : this;
        }
    }
}
