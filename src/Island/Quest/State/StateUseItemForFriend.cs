/*
 * Walks to another player and uses one unit of an item on them. On arrival it refuses with a
 * message and ends in three cases: the target's stamina is full, either player is at maximum
 * tension and the item is one of two blocked ids, or the inventory call returns false. Otherwise
 * it announces the use in chat and plays a clip chosen by whether the target's stamina is zero. It
 * sends that clip's length to the cool-time observer and ends when the clip finishes. Dispose
 * completes the cool-time observer.
 */
using UnityEngine;
using System;
using UniRx;
using ExitGames.Client.Photon;
using Island.Model;

namespace Island.Quest.State
{
    namespace Player
    {
        public class StateUseItemForFriend : StateHoming
        {
            protected bool isEnd;

            protected Quest.Player target;
            protected ItemPair useItem;
            protected IObserver<float> coolTimeObserver;

            protected Inventory useFrom;

            public StateUseItemForFriend(
                    NetworkCharacter character,
                    Inventory useFrom,
                    Quest.Player target,
                    int item_id,
                    IObserver<float> coolTimeObserver)
                    : base(
                        character,
                        target.Transform,
                        0.7f,
                        null)
            {
                this.target = target;
                // The amount is fixed at one unit per use.
                useItem = new ItemPair(item_id, 1);
                this.useFrom = useFrom;
                this.coolTimeObserver = coolTimeObserver;
            }

            public override int Level
            {
                get { return 3; }
            }

            public override void OnMineUpdate()
            {
                if (!IsArrived)
                {
                    base.OnMineUpdate();
                }
            }

            protected override void OnArrived()
            {
                base.OnArrived();

                UserInfo userInfo = new UserInfo(
                                        (Hashtable)target.PhotonPlayer.customProperties["user_info"]);

                // Compared exactly against StaminaMax, so any value below the maximum lets the
                // item be used.
                if (target.Stamina.Value == Constants.StaminaMax)
                {
                    Island.UI.MessageNotice.Instance.Show("相手のスタミナが満タンです！");
                    isEnd = true;
                    return;
                }

               
                // A tension of 1000 on either player blocks these two item ids. It is checked
                // before the item is taken, so a refusal leaves it unused.
                if (player.Tension.Value == Constants.TensionMax || target.Tension.Value == Constants.TensionMax)
                {
                    if (useItem.item_id == 5012145 ||
                        useItem.item_id == 5012150)
                    {
                        Island.UI.MessageNotice.Instance.Show("フィーバー中だから使えないよ！");
                        isEnd = true;
                        return;
                    }
                }

                // The inventory call gets the target's Photon ID and whether the shared tile is at
                // maximum tension. A false return refuses with a message.
                if (!useFrom.UseItemForFriend(useItem, target.PhotonPlayer.ID,QuestManager.Instance.SameTileWithTensionMax.Value))
                {
                    Island.UI.MessageNotice.Instance.Show("アイテムが足りません！");
                    isEnd = true;
                    return;
                }
                
                Island.UI.Quest.Chat.SendUseItemForFriend(useItem.item_id, target.UserInfo.name);

                // A target at zero stamina gets "202331_UseItemToDown", and any other target gets
                // "201031_GivePresent".
                int play_id = player.Animation.Play(target.Stamina.Value == 0 ? "202331_UseItemToDown" : "201031_GivePresent", true);
                // Playing is read right after Play, so the cool time equals the length of the clip
                // just started.
                coolTimeObserver.OnNext(player.Animation.Playing.length);
                player.Animation.Observe(
                        AnimationTimings.End,
                        play_id)
                    .Subscribe(e =>
                    {
                        isEnd = true;
                    }).AddTo(disposables);
            }

            /// <summary>
            /// Before arrival, an interruption ends the state, and a null from the homing rule is
            /// swapped for this. After arrival, the state lasts until isEnd.
            /// </summary>
            public override State GetNextState()
            {
                if (!IsArrived)
                {
                    if (IsUserInterrupted) return null;
                    return (base.GetNextState() ?? this);
                }
                if (isEnd) return null;
                return this;
            }

            public override void Dispose()
            {
                base.Dispose();
                // Completes the cool-time stream whenever the state is disposed, including after
                // refusals and interruptions.
                coolTimeObserver.OnCompleted();
            }
        }
    }
}
