using UnityEngine;

namespace Island.UI.Quest
{
    /// <summary>
    /// The tip that names an item icon while it is pressed in the fan menu.
    /// </summary>
    public class ItemIconTip : MonoBehaviour
    {
        static ItemIconTip instance;

        public static ItemIconTip Instance
        {
            get { return instance != null ? instance : (instance = new GameObject("ItemIconTip").AddComponent<ItemIconTip>()); }
        }

        void Awake()
        {
            instance = this;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
