/*
 * Player states for quest gathering and combat. StateAttackGatherObject plays one harvest motion:
 * it reports the motion's length to the cool-time observer, sends an attack request when the
 * impact fires, applies the first reply, and ends when the motion ends. The fishing and enemy
 * subclasses pick the motion, and the enemy one routes the request through the enemy.
 * StateApplyDamage plays the stumble and charges the stamina the server sends back.
 */
using System;
using UnityEngine;
using UniRx;
using Island.Model;
using Island.Model.Quest;
using Island.UI.Quest;

namespace Island.Quest.State
{
    namespace Player
    {
        /// <summary>
        /// Strikes a gather object once: faces it, plays the harvest motion, sends the attack at the
        /// motion's impact and applies the result (hp, combo, stamina); ends with the motion.
        /// coolTimeObserver gets the motion's length, then completes.
        /// </summary>
        public abstract class StateAttackGatherObject : StatePlayer
        {
            /// <summary>
            /// Shared by every instance and subclass, so each attack request gets a new id,
            /// starting at 1 and rising by one per impact; past int.MaxValue it wraps to
            /// int.MinValue in the default unchecked context.
            /// </summary>
            static int lastAttackRequestId;

            protected readonly IGatherObject target;
            protected readonly int item_id;
            protected readonly string animationName;
            protected readonly IObserver<float> coolTimeObserver;
            protected bool isEnd;
            /// <summary>
            /// Makes sure coolTimeObserver is completed at most once.
            /// </summary>
            bool coolTimeDone;

            protected StateAttackGatherObject(NetworkCharacter character, IGatherObject target, int item_id, string animationName, IObserver<float> coolTimeObserver) : base(character)
            {
                this.target = target;
                this.item_id = item_id;
                this.animationName = animationName;
                this.coolTimeObserver = coolTimeObserver;
            }

            public override int Level
            {
                get { return 2; }
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                // A target that is not an IObjectBase, or has no Transform, is struck without
                // turning to face it.
                var targetObject = target as IObjectBase;
                if (targetObject != null && targetObject.Transform != null)
                {
                    character.LookAt(targetObject.Transform.position);
                }
                var id = character.Animation.Play(animationName, true);
                // The length sent is that of the clip playing right after Play; with a null
                // observer no cool time is reported.
                if (coolTimeObserver != null) coolTimeObserver.OnNext(character.Animation.Playing.length);
                // The request is made when the impact fires, reading SameTileWithTensionMax at
                // that moment; Take(1) keeps only the first reply, and an error is only logged, so
                // OnResult does not run but the state still ends with the motion.
                character.Animation.Observe(AnimationTimings.Impact, id)
                    .SelectMany(_ => (IObservable<ReceiveRaiseEventParam>)Request(++lastAttackRequestId, QuestManager.Instance.SameTileWithTensionMax.Value))
                    .Take(1)
                    .Subscribe(r => OnResult(new AttackResult(r.GetHash())), e => Debug.LogError(e))
                    .AddTo(disposables);
                // The end of the motion alone ends the state, whether or not the reply has come.
                character.Animation.Observe(AnimationTimings.End, id)
                    .Subscribe(_ => isEnd = true)
                    .AddTo(disposables);
            }

            protected virtual QuestRequestObject Request(int attack_request_id, bool tensionMax)
            {
                var model = target.Model;
                // Mine, Fishing and Hunting go to their own calls; every other gather type,
                // including values outside these, is sent as a tree attack.
                switch (model.gather_type)
                {
                    case GatherType.Mine:
                        return QuestAPI.AttackMine(model.obj_id, item_id, attack_request_id, 0, tensionMax);
                    case GatherType.Fishing:
                        return QuestAPI.AttackFishing(model.obj_id, item_id, attack_request_id, 0, tensionMax);
                    case GatherType.Hunting:
                        return QuestAPI.AttackEnemy(model.obj_id, item_id, attack_request_id, 0, tensionMax);
                    default:
                        return QuestAPI.AttackTree(model.obj_id, item_id, attack_request_id, 0, tensionMax);
                }
            }

            protected virtual void OnResult(AttackResult result)
            {
                // Order: the model takes the result first, then stamina falls by stamina_sub (a
                // stamina_sub of 3 gives AddStamina(-3)), then the billboard shows the result if
                // one exists.
                target.Model.Update(result);
                User.Instance.AddStamina(-result.stamina_sub);
                if (GatherObjectBillboard.Instance != null)
                {
                    GatherObjectBillboard.Instance.ShowAttackResult(result);
                }
            }

            protected override Vector3 GetInputVelocity()
            {
                return Vector3.zero;
            }

            public override State GetNextState()
            {
                return isEnd ? null : this;
            }

            public override void Dispose()
            {
                base.Dispose();
                // Completes the cool-time stream once, after the base disposal; a repeated Dispose
                // skips it.
                if (!coolTimeDone && coolTimeObserver != null)
                {
                    coolTimeDone = true;
                    coolTimeObserver.OnCompleted();
                }
            }
        }

        /// <summary>
        /// Fishing with the rod.
        /// </summary>
        public class StateAttackFishing : StateAttackGatherObject
        {
            public StateAttackFishing(Quest.Player character, IGatherObject target, int item_id, IObserver<float> coolTimeObserver)
                : base(character, target, item_id, CharacterAnimation.HarvestFishing, coolTimeObserver)
            {
            }
        }

        /// <summary>
        /// Spear strike on an enemy; the damage goes through the enemy so that it reacts.
        /// </summary>
        public class StateAttackEnemy : StateAttackGatherObject
        {
            public StateAttackEnemy(Quest.Player character, IGatherObject target, int item_id, IObserver<float> coolTimeObserver)
                : base(character, target, item_id, CharacterAnimation.HarvestSpear, coolTimeObserver)
            {
            }

            protected override QuestRequestObject Request(int attack_request_id, bool tensionMax)
            {
                var enemy = target as Quest.Enemy;
                // A target that is not a Quest.Enemy falls back to the type switch in the base
                // class.
                return enemy != null ? enemy.ApplyDamage(player, attack_request_id, item_id, tensionMax) : base.Request(attack_request_id, tensionMax);
            }
        }

        /// <summary>
        /// Hit by an enemy: stumbles, loses the stamina the server computes, then stands again.
        /// </summary>
        public class StateApplyDamage : StatePlayer
        {
            readonly Quest.Enemy attacker;
            bool isEnd;

            public StateApplyDamage(Quest.Player character, Quest.Enemy attacker) : base(character)
            {
                this.attacker = attacker;
            }

            public override int Level
            {
                // 50 is the highest level among these states, above the enemy's 10 and 5 and the
                // gather strike's 2.
                get { return 50; }
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                if (attacker != null) character.LookAt(attacker.Position);
                var id = character.Animation.Play(CharacterAnimation.StumbleBack, true);
                character.Animation.Observe(AnimationTimings.End, id).Subscribe(_ => isEnd = true).AddTo(disposables);
                // With no attacker the player still stumbles but no damage request is sent;
                // otherwise only the first reply counts, its stamina_sub is subtracted, and an
                // error is only logged.
                if (attacker == null) return;
                ((IObservable<ReceiveRaiseEventParam>)QuestAPI.GetDamage(0, attacker.Model.animal_id, attacker.Model.rank))
                    .Take(1)
                    .Subscribe(r => User.Instance.AddStamina(-(int)r.GetHash()["stamina_sub"]), e => Debug.LogError(e))
                    .AddTo(disposables);
            }

            protected override Vector3 GetInputVelocity()
            {
                // A stumbling player does not move.
                return Vector3.zero;
            }

            public override State GetNextState()
            {
                // Ends when the stumble motion ends, even if the damage reply has not arrived.
                return isEnd ? null : this;
            }
        }
    }
}
