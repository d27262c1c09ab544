/*
 * Plays "100933_SitHuggingKnee" and, once it ends, starts "100934_SitHuggingKnee". The character
 * is held still, and the state keeps running until the player gives movement input.
 */
using UniRx;
using UnityEngine;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateSit : StateEmotion
        {
            public StateSit(
                    NetworkCharacter character) : base(character)
            {
                // autoStop is off so the end of the first clip does not end the state. Input is
                // the only way out.
                autoStop = false;
            }

            public override void OnFirstUpdate()
            {
                base.OnFirstUpdate();
                // The subscription is added to disposables, so the follow-up clip is not started
                // if the state is disposed first.
                character.Animation.Observe(
                        AnimationTimings.End,
                        character.Animation.Play("100933_SitHuggingKnee", true))
                    .Subscribe(_ =>
                    {
                        character.Animation.Observe(
                                AnimationTimings.End,
                                character.Animation.Play("100934_SitHuggingKnee", true));
                    }).AddTo(disposables);
            }

            protected override Vector3 GetInputVelocity()
            {
                // Any non-zero pending input ends the state. The base still returns zero velocity,
                // so the character stays in place this frame.
                if (character.NextInput != Vector3.zero) isEnd = true;
                return base.GetInputVelocity();
            }
        }
    }
}
