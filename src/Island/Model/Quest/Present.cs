/*
 * Holds a present sent between players, parsed from a Photon hashtable, and claims it from the
 * server. Get rejects overlapping or repeated claims. On success it marks the present as got and
 * adds the item to the quest inventory at the local player's position.
 */
using System;
using System.Linq;

using ExitGames.Client.Photon;
using UniRx;
using Island.Quest;

namespace Island.Model.Quest
{
    public class Present
    {
        public long present_id;
        public int from_user_id;
        public string from_user_name;
        public int to_user_id;
        public ItemPair item;

        public ReactiveProperty<bool> IsGot { get; private set; }

        private bool isRunning = false;

        public Present(Hashtable hash)
        {
            IsGot = new ReactiveProperty<bool>(false);
            
            present_id = (long)hash["present_id"];
            from_user_id = (int)hash["from_user_id"];
            to_user_id = (int)hash["to_user_id"];
            item = new ItemPair((Hashtable)hash["item"]);
            // The sender's name is found among the players currently known by matching their
            // user_id property. It is null when none matches, and SingleOrDefault throws if more
            // than one matches.
            from_user_name = Player.Players.Values.Where(p => (int)p.PhotonPlayer.customProperties["user_id"] == from_user_id)
                                                  .Select(p => (Hashtable)p.PhotonPlayer.customProperties["user_info"])
                                                  .Select(info => (string)info["name"])
                                                  .SingleOrDefault();
        }

        public IObservable<ItemPair> Get()
        {
            // Returns an error observable while a claim is in flight or after one has succeeded.
            if (isRunning || IsGot.Value) {
                return Observable.Throw<ItemPair>(new Exception("今はできません"));
            }

            isRunning = true;

            // Timeouts are retried without limit. Any other error ends the claim, and Finally
            // clears isRunning so that Get can be tried again.
            var observable = QuestAPI.GetPresent(present_id)
                .OnErrorRetry((TimeoutException e) => { })
                .Select(e => new ItemPair((ExitGames.Client.Photon.Hashtable)e.GetHash()["item"]));

            observable.Finally(() => {
                isRunning = false;
            }).Subscribe(item => {
                IsGot.Value = true;
                QuestManager.Instance.Inventory.Add(item.ToArray(), Player.LocalPlayer.Position);
            });

            return observable;
        }
    }
}
