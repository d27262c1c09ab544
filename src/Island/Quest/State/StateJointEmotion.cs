/*
 * Walks the local player to another player and then asks that player to accept a joint hug or
 * handshake. On acceptance it takes a remote controller over the target, turns both players to
 * face each other, and plays the same clip on both. It also reports the success to the server. The
 * end of the local clip is zipped with the server reply, whose tension data is imported into the
 * user before the controller is disposed. A refusal, a missing controller or any error ends the
 * state through the Finally block.
 */
using Debug = UnityEngine.Debug;
using System;
using UniRx;
using ExitGames.Client.Photon;
using Island.Model;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateJointEmotion : StateHoming
        {
            protected Quest.Player target;
            protected Emotion emotion;
            /// <summary>
            /// Set once the joint clip starts. Before that, an arrived player holds the "Stand"
            /// clip while waiting for the answer.
            /// </summary>
            protected bool isPlaying;
            /// <summary>
            /// Set by Finally however the accept-and-play sequence stops. Only consulted after
            /// arrival.
            /// </summary>
            protected bool isEnd;

            /// <summary>
            /// The target's Transform is the homing target and distance is the stopping radius. No
            /// arrival callback is passed because OnArrived is overridden.
            /// </summary>
            public StateJointEmotion(NetworkCharacter character, Quest.Player target, Emotion emotion, float distance) : base(
                    character,
                    target.Transform,
                    distance,
                    null)
            {
                this.target = target;
                this.emotion = emotion;
            }

            public override int Level
            {
                get { return 3; }
            }

            public override void OnMineUpdate()
            {
                // Homing runs only until arrival. After that, the state just waits for the accept
                // request.
                if (!IsArrived)
                {
                    base.OnMineUpdate();
                }
                else if (!isPlaying)
                {
                    player.Animation.Play("Stand", false);
                }
            }

            protected override void OnArrived()
            {
                base.OnArrived();

                // The request carries this player's Photon ID, the emotion and the same closing
                // distance used for homing.
                target.GetJointEmotionAccept(player.PhotonPlayer.ID, emotion, closingRadius)
                .SelectMany(accepted =>
                {
                    // A refusal and a missing controller both become an error. The error skips the
                    // rest of the chain and lands in Finally, ending the state.
                    var controller = accepted ? target.RemoteControllManager.GetController() : null;
                    if (controller == null)
                    {
                        return Observable.Throw<Tuple<ReceiveRaiseEventParam, RemoteControllManager.Controller>>(new System.Exception());
                    }
                    isPlaying = true;
                    // Tying the controller to the state's disposables means it is released with
                    // the state, even if the sequence never reaches its final step.
                    disposables.Add(controller);
                    controller.LookAt(player.Position);
                    player.LookAt(target.Position);
                    string targetNameDisplay = null;
                    try
                    {
                        UserInfo targetUserInfo = new UserInfo(
                            (Hashtable)target.PhotonPlayer.customProperties["user_info"]);
                        targetNameDisplay = targetUserInfo.name;
                    }
                    catch
                    {
                        targetNameDisplay = "---";
                    }

                    // The target's controller and this player play the same clip name. Any other
                    // emotion plays nothing and leaves play_id at 0.
                    switch (emotion)
                    {
                        case Emotion.JointHug:
                            controller.PlayAnimation("101411_Hug2");
                            break;
                        case Emotion.JointHandshake:
                            controller.PlayAnimation("100831_HandShake");
                            break;
                    }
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
                    // The success report names the target's user id from its Photon custom
                    // properties. Timeout errors are retried repeatedly, and any other error falls
                    // through to the outer error handler.
                    var request = QuestAPI.JointEmotionSuccess(
                            emotion,
                            (int)target.PhotonPlayer.customProperties["user_id"])
                        .OnErrorRetry((System.TimeoutException e) => { });
                    // Zip emits a single tuple only after both the local clip has ended and the
                    // server has replied.
                    return player.Animation.Observe(
                            AnimationTimings.End,
                            play_id)
                        .Zip(request, (pid, response) =>
                        {
                            return new Tuple<ReceiveRaiseEventParam, RemoteControllManager.Controller>(
                                response,
                                controller);
                        });
                })
                .Finally(() =>
                {
                    // Runs on completion, on error or on disposal, so the state always ends once
                    // the sequence stops.
                    isEnd = true;
                })
                .Subscribe(tuple =>
                {
                    // The reply's "tension_data" hash replaces the user's tension data, and the
                    // target's controller is released afterwards.
                    var tensionData = new TensionData((Hashtable)tuple.Item1.GetHash()["tension_data"]);
                    Singleton<User>.Instance.Tension.ImportTensionData(tensionData);
                    tuple.Item2.Dispose();
                }, Debug.LogError).AddTo(disposables);
            }

            /// <summary>
            /// Before arrival, an interruption ends the state; otherwise a null from the homing
            /// rule is swapped for this, so arrival does not end the state. After arrival, only
            /// isEnd ends it.
            /// </summary>
            public override State GetNextState()
            {
                if (!IsArrived)
                {
                    if (IsUserInterrupted) return null;
                    return (base.GetNextState() ?? this);
                }
                if (isEnd)
                {
                    Debug.Log("StateJointEmotion is end.");
                    return null;
                }
                return this;
            }
        }
    }
}
