/*
 * Gift entry: adds id, title, message and creation date to ResourcePair.
 */
using UnityEngine;
using UniRx;
using LitJson;
using Island.Master;

namespace Island.Model {
    public class Gift : ResourcePair {
		public int id;
		public string title;
		public string message;
		public string create_date;
		public Gift () {
		}
    }
}
