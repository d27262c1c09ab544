// Stand-in for ExitGames' Hashtable and the Lite enums: a Dictionary<object, object> whose indexer gives null for a missing key.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public new object this[object key]
        {
            // A null key gives null in this stub. ExitGames' indexer hands the key to TryGetValue,
            // which throws ArgumentNullException.
            get { object v; return key != null && TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (var kv in (Dictionary<object, object>)this) yield return new DictionaryEntry(kv.Key, kv.Value);
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", ((Dictionary<object, object>)this).Select(kv => kv.Key + "=" + kv.Value)) + "}";
        }
    }
}

namespace ExitGames.Client.Photon.Lite
{
    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }
    public enum EventCaching : byte { DoNotCache = 0, AddToRoomCacheGlobal = 5 }
}
