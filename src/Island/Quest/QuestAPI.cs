/*
 * Static factories that each package one quest action as a QuestRequestObject: a send event code,
 * a receive event code, a Photon Hashtable payload, an optional filter over replies, and
 * RaiseEventOptions choosing who receives the event. The QuestRequestObject constructor sends at
 * once, so calling a factory is what sends the request, and the caller only subscribes for the
 * reply. When the receive code equals the send code a reply is awaited, while a receive code of 0
 * makes the request fire-and-forget. Many requests are addressed only to the local player's own
 * actor; shared actions go to all players, and some are kept in the room cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Island.Model;
using ExitGames.Client.Photon.Lite;

namespace Island.Quest
{
    using Hashtable = ExitGames.Client.Photon.Hashtable;

    public class QuestAPI
    {
        /// <summary>
        /// Carries every reply received by any QuestRequestObject that awaits one, whichever
        /// factory created it.
        /// </summary>
        public static IObservable<ReceiveRaiseEventParam> OnResponse
        {
            get
            {
                return QuestRequestObject.OnResponse;
            }
        }

        #region MyPlayer
        /// <summary>
        /// Passes 0 as the receive code and no payload, so nothing is awaited and subscribing
        /// completes at once.
        /// </summary>
        public static QuestRequestObject GoalGate()
        {
            return new QuestRequestObject(CustomEventCode.GoalGate, 0, null);
        }

        /// <summary>
        /// 途中から開始する際、開始する時刻などを渡す
        /// </summary>
        /// <returns></returns>
        public static QuestRequestObject Continue()
        {
            // RequestObjectを準備する
            byte sendEventCode = CustomEventCode.Continue;
            byte receiveEventCode = CustomEventCode.Continue;
            // An empty Hashtable, not null, is sent as the payload.
            Hashtable content = new Hashtable();

            // 送信オプションを準備する
            var options = new RaiseEventOptions();
            // Addressing only the local actor keeps other players from receiving this request.
            options.TargetActors = new int[]
                    {
                                Player.LocalPlayer.PhotonPlayer.ID
                    };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        public static QuestRequestObject GetFullReConnectionInfo()
        {
            // RequestObjectを準備する
            byte sendEventCode = CustomEventCode.GetFullReConnectionInfo;
            byte receiveEventCode = CustomEventCode.GetFullReConnectionInfo;
            Hashtable content = new Hashtable();

            // 送信オプションを準備する
            var options = new RaiseEventOptions();

            // Reads the actor number straight from PhotonNetwork.player rather than through
            // Player.LocalPlayer as the other factories do.
            var localActorNr = PhotonNetwork.player.ID;
            options.TargetActors = new int[]
                        {
                            localActorNr
                        };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        /// <summary>
        /// Shared body of the four attack factories, which differ only in the event code. The event
        /// goes to all players and is added to the global room cache, so a player who joins later
        /// also receives it.
        /// </summary>
        static QuestRequestObject AttackGatherObject(byte code, long obj_id, int item_id, int attack_request_id, int timing_cd, bool isTensionMax)
        {
            byte sendEventCode = code;
            byte receiveEventCode = code;
            var content = new Hashtable()
                {
                    { "obj_id", obj_id },
                    { "item_id", item_id },
                    { "attack_request_id", attack_request_id },
                    { "timing_cd", timing_cd },
                    { "tension_max", isTensionMax ? 1 : 0 }, // テンションMaxか
                };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, observable =>
            {
                // Because every player receives events with this code, replies are narrowed to the
                // one for this obj_id and the local user. The unboxing casts need obj_id to arrive
                // as a long and user_id as an int; any other boxed type throws
                // InvalidCastException.
                return observable
                    .Where(r => (long)r.GetHash()["obj_id"] == obj_id)
                    .Where(r => (int)r.GetHash()["user_id"] == Singleton<Island.Model.User>.Instance.user_info.user_id);
            }, new RaiseEventOptions { Receivers = ReceiverGroup.All, CachingOption = EventCaching.AddToRoomCacheGlobal });
        }

        /// <summary>
        /// Example: AttackTree(42, 3, 7, 1, true) sends obj_id 42, item_id 3, attack_request_id 7,
        /// timing_cd 1 and tension_max 1 under CustomEventCode.AttackTree, and only a reply with
        /// obj_id 42 for the local user passes the filter.
        /// </summary>
        public static QuestRequestObject AttackTree(long obj_id, int item_id, int attack_request_id, int timing_cd, bool isTensionMax)
        {
            return AttackGatherObject(CustomEventCode.AttackTree, obj_id, item_id, attack_request_id, timing_cd, isTensionMax);
        }

        public static QuestRequestObject AttackMine(long obj_id, int item_id, int attack_request_id, int timing_cd, bool isTensionMax)
        {
            return AttackGatherObject(CustomEventCode.AttackMine, obj_id, item_id, attack_request_id, timing_cd, isTensionMax);
        }

        public static QuestRequestObject AttackFishing(long obj_id, int item_id, int attack_request_id, int timing_cd, bool isTensionMax)
        {
            return AttackGatherObject(CustomEventCode.AttackFishing, obj_id, item_id, attack_request_id, timing_cd, isTensionMax);
        }

        public static QuestRequestObject AttackEnemy(long obj_id, int item_id, int attack_request_id, int timing_cd, bool isTensionMax)
        {
            return AttackGatherObject(CustomEventCode.AttackEnemy, obj_id, item_id, attack_request_id, timing_cd, isTensionMax);
        }

        /// <summary>
        /// Reports damage taken from an enemy of the given id and rank; only the local actor is
        /// addressed, and a reply with the same code is awaited.
        /// </summary>
        public static QuestRequestObject GetDamage(int timing_code, int animal_id, int animal_rank)
        {
            byte sendEventCode = CustomEventCode.GetDamage;
            byte receiveEventCode = CustomEventCode.GetDamage;
            var content = new Hashtable()
                {
                    { "timing_cd", timing_code }, // タイミング判定の種類
                    { "animal_id", animal_id }, // ENEMYのID
                    { "animal_rank", animal_rank }, // ENEMYのランク
                };

            // 送信オプションを準備する
            var options = new RaiseEventOptions();
            options.TargetActors = new int[]
                    {
                        Player.LocalPlayer.PhotonPlayer.ID
                    };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        public static QuestRequestObject PickGatherDropItem(long obj_id, IEnumerable<ItemPair> items)
        {
            // Each pair from GetNormalizedPairs becomes a small Hashtable of item_id and amount,
            // and ToHash turns that sequence into the single item_list value of the payload.
            var contentItems = (from item in items.GetNormalizedPairs()
                       let content = new Hashtable()
                       {
                           { "item_id", item.item_id },
                           { "amount", item.amount },
                       }
                       select content)
                       .ToHash();

            byte sendEventCode = CustomEventCode.PickGatherDropItem;
            byte receiveEventCode = CustomEventCode.PickGatherDropItem;
            var content_root = new Hashtable()
            {
                { "obj_id", obj_id },
                { "item_list", contentItems },
            };

            // Replies are matched by obj_id only, and the event is addressed only to the local
            // actor.
            return new QuestRequestObject(sendEventCode, receiveEventCode, content_root, observable =>
            {
                return observable
                    .Where(r => (long)r.GetHash()["obj_id"] == obj_id);
            }, new RaiseEventOptions { TargetActors = new int[] { Player.LocalPlayer.PhotonPlayer.ID } });
        }
        #endregion

        #region その他
        /// <summary>
        /// Asks for the drop at one tile of one area. The event goes to all players, so the filter
        /// keeps only replies whose user_id is the local user's.
        /// </summary>
        public static QuestRequestObject GetDropItem(int tile_x, int tile_y, int area_index)
        {
            // RequestObjectを準備する
            byte sendEventCode = CustomEventCode.GetDropItem;
            byte receiveEventCode = CustomEventCode.GetDropItem;
            var content = new Hashtable();
            content["tile_x"] = tile_x;
            content["tile_y"] = tile_y;
            content["area_index"] = area_index;

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, observable =>
            {
                return observable
                    .Where(e => (int)e.GetHash()["user_id"] == Singleton<Island.Model.User>.Instance.user_info.user_id);
            }, new RaiseEventOptions { Receivers = ReceiverGroup.All });
        }

        /// <summary>
        /// アイテム破棄
        /// </summary>
        /// <param name="item_id"></param>
        /// <returns></returns>
        public static QuestRequestObject DiscardItem(int item_id)
        {
            var content = new Hashtable
            {
                { "item_id", item_id }
            };

            // Sent under CustomEventCode.DisposeItem, and a reply under that same code is awaited.
            byte sendEventCode = CustomEventCode.DisposeItem;
            byte receiveEventCode = CustomEventCode.DisposeItem;

            // 送信オプションを準備する
            var options = new RaiseEventOptions();
            options.TargetActors = new int[]
                    {
                                Player.LocalPlayer.PhotonPlayer.ID
                    };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        /// <summary>
        /// プレイヤー貢献度
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static QuestRequestObject SetContributionCount(int user_id, int count)
        {
            var content = new Hashtable
            {
                { "user_id", user_id },
                { "count", count }
            };

            byte sendEventCode = CustomEventCode.SetContributionCount;
            // A receive code of 0 means nothing is awaited. The count goes to all players and is
            // cached globally in the room, so a player who joins later receives it too.
            byte receiveEventCode = 0;

            // 送信オプション
            var options = new RaiseEventOptions
            {
                Receivers = ReceiverGroup.All,
                CachingOption = EventCaching.AddToRoomCacheGlobal,
            };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        /// <summary>
        /// タイル移動
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static QuestRequestObject MoveTile(int x, int y)
        {
            var content = new Hashtable
            {
                { "x", x },
                { "y", y }
            };

            byte sendEventCode = CustomEventCode.MoveTile;
            // Fire-and-forget like SetContributionCount, but not cached, so only players already
            // in the room see the move.
            byte receiveEventCode = 0;

            // 送信オプション
            var options = new RaiseEventOptions
            {
                Receivers = ReceiverGroup.All,
            };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        /// <summary>
        /// Sends an empty payload to the local actor only and awaits a reply under the ReturnStart
        /// code.
        /// </summary>
        public static QuestRequestObject ReturnStart()
        {
            var content = new Hashtable();

            byte sendEventCode = CustomEventCode.ReturnStart;
            byte receiveEventCode = CustomEventCode.ReturnStart;

            // 送信オプションを準備する
            var options = new RaiseEventOptions();
            options.TargetActors = new int[]
                    {
                                Player.LocalPlayer.PhotonPlayer.ID
                    };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }
        public static QuestRequestObject SendPresent(int to_user_id, int item_id, int amount)
        {
            // 送信相手プレイヤーが存在しなかったら
            var target_player = Player.Players.Values.SingleOrDefault(p => (int)p.PhotonPlayer.customProperties["user_id"] == to_user_id);
            if (target_player == null)
            {
                // Callers must handle this null; PresentManager.SendPresent gives the consumed
                // item back.
                return null;
            }

            // Captured once, so the reply filter below matches replies carrying this sender's user
            // id.
            int from_user_id = (int)Player.LocalPlayer.PhotonPlayer.customProperties["user_id"];

            var content = new Hashtable
            {
                {"to_user_id",to_user_id},
                {"item_id",item_id},
                {"amount",amount}
            };

            byte sendEventCode = CustomEventCode.SendPresent;
            byte receiveEventCode = CustomEventCode.SendPresent;

            // Both the sender and the recipient are addressed, so the recipient's PresentManager
            // picks the event up, while the sender awaits a reply whose from_user_id matches.
            return new QuestRequestObject(sendEventCode, receiveEventCode, content, observable =>
            {
                return observable
                    .Where(r => (int)r.GetHash()["from_user_id"] == from_user_id);
            }, new RaiseEventOptions() { TargetActors = new int[] { Player.LocalPlayer.PhotonPlayer.ID, target_player.PhotonPlayer.ID } });
        }

        /// <summary>
        /// Claims a received present by its id; only the local actor is addressed, and a reply is
        /// awaited.
        /// </summary>
        public static QuestRequestObject GetPresent(long present_id)
        {
            var content = new Hashtable
            {
                {"present_id", present_id},
            };

            byte sendEventCode = CustomEventCode.GetPresent;
            byte receiveEventCode = CustomEventCode.GetPresent;

            RaiseEventOptions options = new RaiseEventOptions()
            {
                TargetActors = new int[] { Player.LocalPlayer.PhotonPlayer.ID }
            };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        /// <summary>
        /// 自分へのアイテム使用
        /// </summary>
        /// <param name="item_id"></param>
        /// <param name="amount"></param>
        /// <param name="isTensionMax"></param>
        /// <param name="storage_type"></param>
        /// <returns></returns>
        public static QuestRequestObject UseItemForMyself(int item_id, int amount, bool isTensionMax, int storage_type)
        {
            // Like the attack payloads, tension_max is sent as 1 or 0 rather than as a bool.
            var content = new Hashtable
            {
                { "item_id", item_id },
                { "amount", amount },
                { "tension_max", isTensionMax ? 1 : 0 },
                { "storage_type", storage_type }
            };

            byte sendEventCode = CustomEventCode.UseItemForMyself;
            byte receiveEventCode = CustomEventCode.UseItemForMyself;

            RaiseEventOptions options = new RaiseEventOptions()
            {
                TargetActors = new int[] { Player.LocalPlayer.PhotonPlayer.ID }
            };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        /// <summary>
        /// 他プレイヤーへのアイテム使用
        /// </summary>
        /// <param name="item_id"></param>
        /// <param name="amount"></param>
        /// <param name="to_actor_id"></param>
        /// <param name="isTensionMax"></param>
        /// <param name="storage_type"></param>
        /// <returns></returns>
        public static QuestRequestObject UseItemForFriend(int item_id, int amount, int to_actor_id, bool isTensionMax, int storage_type)
        {
            // to_actor_id is a Photon actor number, but the payload carries that player's user_id
            // instead, read from the player's custom properties through Player.Players.
            var content = new Hashtable
            {
                { "item_id", item_id },
                { "amount", amount },
                { "to_user_id", (int)Player.Players[to_actor_id].PhotonPlayer.customProperties["user_id"] },
                { "tension_max", isTensionMax ? 1 : 0 },
                { "storage_type", storage_type }
            };

            byte sendEventCode = CustomEventCode.UseItemForFriend;
            // No reply is awaited; the event goes to both the local actor and the target actor.
            byte receiveEventCode = 0;

            RaiseEventOptions options = new RaiseEventOptions()
            {
                TargetActors = new int[] { Player.LocalPlayer.PhotonPlayer.ID, to_actor_id }
            };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        public static QuestRequestObject JointEmotionSuccess(Emotion jointEmotion, int to_user_id)
        {
            // The emotion enum is sent as its int value.
            var content = new Hashtable
            {
                { "joint_emotion_id", (int)jointEmotion },
                { "to_user_id", to_user_id }
            };

            byte sendEventCode = CustomEventCode.JointEmotionSuccess;
            byte receiveEventCode = CustomEventCode.JointEmotionSuccess;

            RaiseEventOptions options = new RaiseEventOptions()
            {
                TargetActors = new int[] { Player.LocalPlayer.PhotonPlayer.ID }
            };

            return new QuestRequestObject(sendEventCode, receiveEventCode, content, null, options);
        }

        public static QuestRequestObject NoStamina()
        {
            // While any tutorial state other than None is active, no request is made and null is
            // returned, so callers must check for null before subscribing.
            if (GameManager.TutorialStateNo != TutorialState.None)
            {
                return null;
            }

            byte sendEventCode = CustomEventCode.NoStamina;
            byte receiveEventCode = 0;

            RaiseEventOptions options = new RaiseEventOptions()
            {
                TargetActors = new int[] { Player.LocalPlayer.PhotonPlayer.ID }
            };

            // Sent with no payload and no reply awaited.
            return new QuestRequestObject(sendEventCode, receiveEventCode, null, null, options);
        }
        #endregion
    }
}
