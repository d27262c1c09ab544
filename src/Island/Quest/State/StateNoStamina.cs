/*
 * Holds the player down while stamina is empty. It widens the box collider and, unless dead or in
 * a tutorial, shows a ten-second countdown on the billboard. It plays a collapse clip unless a
 * down clip is already running, and switches to a down clip once the player dies. When stamina
 * rises above zero, it plays the wake-up clip matching the current down pose and ends after that
 * clip finishes. Dispose restores the collider size saved at the start.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateNoStamina : StatePlayer
        {
            /// <summary>
            /// True whenever the tutorial state is anything other than None, which suppresses the
            /// countdown.
            /// </summary>
            public bool IsStopCountDown = !(GameManager.TutorialStateNo == TutorialState.None);

            protected bool isEnd;
            protected Vector3 originalSize;
            
            public StateNoStamina(NetworkCharacter character) : base(character)
            {
            }

            public override int Level
            {
                get { return 100; }
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                Island.Quest.Player.LocalPlayer.Target();
                var boxCollider = player.GetComponent<BoxCollider>();
                originalSize = boxCollider.size;
                // Widens X and Z to 2.4 while keeping the original height. originalSize is kept so
                // Dispose can restore it.
                boxCollider.size = new Vector3(2.4f, originalSize.y, 2.4f);
                if (!player.IsDead.Value && !IsStopCountDown)
                {
                    Debug.Log(IsStopCountDown);

                    // Ticks immediately and then every second, ten ticks in all. Index 0 shows
                    // "9", and index 9 shows "0".
                    Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1))
                        .Take(10)
                        .Subscribe(index =>
                        {
                            player.PlayerBillboard.ShowRemainingTime((10 - (index) - 1).ToString());
                        }).AddTo(disposables);
                }
                // If a backwards or forwards down clip is already playing, its paired wake-up clip
                // is chosen and the collapse clip is skipped. Otherwise "202135_Down" is used.
                bool alreadyDown = character.Animation.PlayingName == "201934_DownBackwards" ||
                                   character.Animation.PlayingName == "202034_DownForwards";
                string wakeUpAnimation = "202135_Down";
                if (character.Animation.PlayingName == "201934_DownBackwards")
                {
                    wakeUpAnimation = "201935_DownBackwards";
                }
                else if (character.Animation.PlayingName == "202034_DownForwards")
                {
                    wakeUpAnimation = "202035_DownForwards";
                }
                if (!alreadyDown)
                {
                    character.Animation.Observe(
                            AnimationTimings.End,
                            character.Animation.Play("101033_Orz", true))
                        .Subscribe(_ =>
                        {
                            character.Animation.Play("101034_Orz", true);
                        }).AddTo(disposables);
                }

                // Only true values pass the filter, so DistinctUntilChanged lets this fire at most
                // once for the state's lifetime.
                player.IsDead
                    .Where(isDead => isDead)
                    .DistinctUntilChanged()
                    .Subscribe(_ =>
                    {
                        // A player already in a down clip keeps that pose instead of switching to
                        // "202134_Down".
                        if (!alreadyDown)
                        {
                            character.Animation.Play("202134_Down", true);
                        }
                    })
                    .AddTo(disposables);

                // Take(1) reacts to the first stamina value above zero. The state ends only after
                // the wake-up clip has finished, not the moment stamina returns.
                player.Stamina
                    .Select(stamina => new { stamina })
                    .Where(anon => 0 < anon.stamina)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        character.Animation.Observe(
                                AnimationTimings.End,
                                character.Animation.Play(wakeUpAnimation, true))
                            .Subscribe(__ =>
                            {
                                isEnd = true;
                            }).AddTo(disposables);
                    }).AddTo(disposables);
            }

            protected override Vector3 GetInputVelocity()
            {
                return Vector3.zero;
            }

            public override State GetNextState()
            {
                // Clears the countdown text before ending, because the timer may have been cut
                // short.
                if (isEnd)
                {
                    player.PlayerBillboard.ShowRemainingTime(string.Empty);
                    return null;
                }
                return this;
            }

            public override void Dispose()
            {
                base.Dispose();
                // Puts back the collider size saved in OnFirstUpdate.
                var boxCollider = player.GetComponent<BoxCollider>();
                boxCollider.size = originalSize;
            }
        }
    }
}
