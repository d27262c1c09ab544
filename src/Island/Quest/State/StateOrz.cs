/*
 * Plays a three-part sequence. The second clip starts as soon as the first ends, and after a
 * 2.5-second delay the third clip starts. The state ends when the third clip finishes. Unlike the
 * sit and lie states, movement input does not end it early.
 */
using System;
using UniRx;
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateOrz : StateEmotion
        {
            public StateOrz(
                    NetworkCharacter character) : base(character)
            {
                // autoStop is off so the end of the first clip does not end the state. isEnd is
                // set only at the end of the chain.
                autoStop = false;
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                character.Animation.Observe(
                        AnimationTimings.End,
                        character.Animation.Play("101033_Orz", true))
                    .Do(_ =>
                    {
                        character.Animation.Play("101034_Orz", true);
                    })
                    .Delay(TimeSpan.FromSeconds(2.5f))
                    .SelectMany(_ => character.Animation.Observe(
                                AnimationTimings.End,
                                character.Animation.Play("101035_Orz", true)))
                    .Subscribe(_ =>
                    {
                        isEnd = true;
                    }).AddTo(disposables);
            }
        }
    }
}
