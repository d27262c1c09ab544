/*
 * Offers a TouchGate subject of network characters; its trigger enter, stay and exit handlers have
 * empty bodies.
 */
using UnityEngine;
using UniRx;

namespace Island.Quest {

    public class AnimalCollider : MonoBehaviour {
        public Subject<NetworkCharacter> TouchGate = new Subject<NetworkCharacter>();

        protected void OnTriggerEnter(Collider c) {
        }

        protected void OnTriggerStay(Collider c) {
        }

        protected void OnTriggerExit(Collider c) {
        }
    }
}
