/*
 * Player state that homes toward a fixed item until within 0.7, then plays the pickup animation
 * and calls the item's PickUp when it ends. Until arrival GetNextState defers to homing. After
 * arrival it keeps returning this state until the animation finishes, then returns null.
 */
using System;
using UnityEngine;
using Island.Quest;
using Island.Quest.State.Player;
using Island.Quest.State.Enemy;
using System.Linq;
using UniRx;

namespace Island.Tutorial
{
    public class StatePickUpFixedItem : StateHoming
    {
        protected readonly QuestFixedItem item;
        protected bool isEnd;

        public StatePickUpFixedItem(Island.Quest.NetworkCharacter character, QuestFixedItem item) : base(character, item.Transform, 0.7f, null)
        {
            this.item = item;
        }

        public override int Level
        {
            get
            {
                return 3;
            }
        }

        public override void OnMineUpdate()
        {
            // Homing updates stop on arrival so the character stays in place while the pickup
            // animation plays.
            if (!IsArrived)
            {
                base.OnMineUpdate();
            }
        }

        protected override void OnArrived()
        {
            base.OnArrived();

            character.Animation.Observe(AnimationTimings.End, character.Animation.Play("200431_PickUp", true))
                .Subscribe((_) =>
                {
                    item.PickUp();
                    isEnd = true;
                });
        }

        public override Island.Quest.State.State GetNextState()
        {
            if (!IsArrived)
            {
                return base.GetNextState();
            }

            return isEnd ? null : this;
        }
    }
}
