/*
 * Receiving side of a joint emotion. On its first update it reports success and takes a remote
 * controller over the applicant. It then moves the applicant to the given distance from this
 * player, turns both to face each other, and plays the same hug or handshake clip on both. It ends
 * when the local clip finishes, disposing the controller. If the state is interrupted, or cannot
 * take over from the previous state, the failure callback runs.
 */
using System;
using UniRx;
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateReceiveJointEmotion : StatePlayer
        {
            protected Quest.Player applicant;
            protected Emotion emotion;
            protected bool isEnd;
            protected float distance;
            protected Action onSuccess;
            protected Action onFailue;

            public StateReceiveJointEmotion(NetworkCharacter character, Quest.Player client, Emotion emotion, float distance, Action onSuccess, Action onFailue) : base(character)
            {
                applicant = client;
                this.emotion = emotion;
                this.distance = distance;
                this.onSuccess = onSuccess;
                this.onFailue = onFailue;
                Debug.Log("StateReceiveJointEmotion");
            }

            public override int Level
            {
                get { return 3; }
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                Debug.Log("Success");
                // Success is reported before the controller is requested, so it is reported even
                // when no controller is available and the state ends at once.
                onSuccess();

                var controller = applicant.RemoteControllManager.GetController();
                if (controller == null)
                {
                    isEnd = true;
                    return;
                }       
                disposables.Add(controller);
                // The applicant is placed on the line toward its current position, distance away
                // from this player. For example, an applicant 3 units east with distance 0.7 is
                // moved to 0.7 units east.
                controller.MoveTo(player.Position + (applicant.Position - player.Position).normalized * distance);
                controller.LookAt(player.Position);
                player.LookAt(applicant.Position);

                switch (emotion)
                {
                    case Emotion.JointHug:
                        controller.PlayAnimation("101411_Hug2");
                        break;
                    case Emotion.JointHandshake:
                        controller.PlayAnimation("100831_HandShake");
                        break;
                }
                // Any other emotion plays nothing and leaves play_id at 0.
                int play_id = 0;
                switch (emotion)
                {
                    case Emotion.JointHug:
                        play_id = player.Animation.Play("101411_Hug2", true);
                        break;
                    case Emotion.JointHandshake:
                        play_id = player.Animation.Play("100831_HandShake", true);
                        break;
                }
                // Finally ends the state however the observation stops. The controller is disposed
                // on the end notice and is also tied to disposables.
                player.Animation.Observe(
                        AnimationTimings.End,
                        play_id)
                    .Finally(() =>
                    {
                        isEnd = true;
                    })
                    .Subscribe(pid =>
                    {
                        controller.Dispose();
                    }).AddTo(disposables);
            }

            /// <summary>
            /// Runs onFailue when another state interrupts this one, which can follow an onSuccess
            /// already sent from OnFirstUpdate.
            /// </summary>
            public override void OnInterrupted()
            {
                base.OnInterrupted();
                Debug.Log("Failue");
                onFailue();
            }

            /// <summary>
            /// Also runs onFailue when this state could not take over from the previous one.
            /// </summary>
            public override void OnInterruptFailed(State previous)
            {
                base.OnInterruptFailed(previous);
                Debug.Log("Failue");
                onFailue();
            }

            public override State GetNextState()
            {
                if (!isEnd) return this;
                Debug.Log("StateReceiveJointEmotion is end.");
                return null;
            }
        }
    }
}
