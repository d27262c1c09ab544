/*
 * MonoBehaviour holding an InventoryBlock field, with empty Awake and OnGUI.
 */
using UnityEngine;

namespace Island{
    public class TestZennelin2 : MonoBehaviour {

        UI.Base.InventoryBlock block;

        // Use this for initialization
        void Awake () {

        }
        void OnGUI()
        {
			
        }
    }
}
