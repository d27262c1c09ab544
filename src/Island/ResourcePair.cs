/*
 * Holds a resource type, id and amount, built either empty or from a Photon Hashtable. It can turn
 * an item resource into an ItemPair or look up a display name in the master data for its type.
 */
using System;
using ExitGames.Client.Photon;
using Island.Master;

namespace Island {
    /// <summary>
    /// リソースの送受信に使われるクラスです
    /// 文字通りリソースのペアで送受信され、
    /// 元のリソースクラスにコンバートして使われます。
    /// </summary>
    public class ResourcePair {
        public ResourceType resource_type;
        public int resource_id;
        public int amount;

        public ResourcePair() { }
        public ResourcePair(Hashtable hash) {
            // Each value must be a boxed int; the type code is unboxed first, then cast to the
            // enum.
            this.resource_type = (ResourceType)(int)hash["resource_type"];
            this.resource_id = (int)hash["resource_id"];
            this.amount = (int)hash["amount"];
        }

        /// <summary>
        /// Only Item has a concrete form; every other type yields null.
        /// </summary>
        public IResource ToConcreteResource() {
            switch(resource_type) {
                case ResourceType.Item:
                    return ToItemPair();
            }
            return null;
        }

        /// <summary>
        /// Throws for any type other than Item.
        /// </summary>
        public ItemPair ToItemPair() {
            if(resource_type == ResourceType.Item) {
                return new ItemPair(resource_id, amount);
            } else {
                throw new Exception("Invalid type.");
            }
        }

        /// <summary>
        /// リソースの名前を取得する
        /// リソースの種類とIDを確認し、対応するマスターから取得する
        /// </summary>
        public string GetName() {
            switch(resource_type) {
                case ResourceType.Item:
                    return Island.Master.Item.Get(resource_id).name;
                case ResourceType.Facility:
                    // Facility names come from the facility master, called with a second argument
                    // fixed at 1.
                    return Island.Master.Facility.Get(resource_id, 1).name;
                default:
                    return null;
            }
        }
    }
}
