/*
 * Plays a one-shot reward flight. Create instantiates the prefab under the UI camera, and Init
 * sets the icon, the amount label and the target, then starts the flight. Each Update moves the
 * object from its start toward the Coin or Diamond header position, fires the callback once near
 * the end, and then destroys the object.
 */
using UnityEngine;

using System;

namespace Island.UI
{
	public class GetDiaOrCoin : MonoBehaviour
	{
		private bool start = false;
		private bool end = false;
		private float duration = 1.5f;
        public AnimationCurve curve;
        private UITexture texture;
        private UILabel label;
		private Transform myTransform;
		private float elapsed;
		private Vector3 from;
		private Vector3 to;
		private GameObject myGameObject;
        private Action callback;
        protected UISprite sprite;
        protected Vector3 toCoin;
        protected Vector3 toDia;
        
		public static GetDiaOrCoin Create()
		{
			var go = Util.Instantiate("Prefabs/UI/GetDiaOrCoin");
			var getDiaOrCoin = go.GetComponent<GetDiaOrCoin>();
            getDiaOrCoin.transform.parent = GameObject.Find("UI Root/Camera").transform;
            getDiaOrCoin.transform.localScale = Vector3.one;
			return getDiaOrCoin.GetComponent<GetDiaOrCoin>();
		}
		
		void Awake()
		{
            var texture = transform.Find("Texture");
            sprite = texture.GetComponent<UISprite>();
			myGameObject = gameObject;
			myTransform = transform;
			label = myTransform.Find("Label").GetComponent<UILabel>();
            // The header targets are read once, as local positions, and are used as local
            // positions of this object under the UI camera.
            toCoin = GameObject.Find("UI Root/Camera/Header/Coin").transform.localPosition;
            toDia = GameObject.Find("UI Root/Camera/Header/Diamond").transform.localPosition;
		}
	

		void Update()
		{
			if(!start) return;

			elapsed += Time.deltaTime;

            // For the first 0.4 s the object stays at its start; after that, the eased time runs
            // over duration.
            var tmp = elapsed - 0.4f;
            float easingTime = Easing.EaseInBack(tmp > 0 ? tmp : 0f, 0f, 1f, duration);

            myTransform.localPosition = Vector3.Slerp(from, to, easingTime);
            // Adds a rightward offset of up to 70 units, scaled by the curve at the normalized
            // time.
            myTransform.localPosition += Vector3.right * 70 * curve.Evaluate((tmp > 0 ? tmp : 0f ) / duration);

            // The callback fires once, when more than 1.4 s has passed since the hold. Because of
            // the else-if, destruction happens on a later frame, once more than 1.5 s has passed.
            if (!end && duration - 0.1f < tmp)
            {
                end = true;
                if (callback != null)
                    callback();
            }
            else if(duration < tmp)
			{
				start = false;
				Destroy(myGameObject);
			}
		}
		
		public void Init(bool isDia, int amount, Vector3 from, Action callback = null)
		{
            if(isDia)
            {
                sprite.spriteName = "icon_crystal";
                to = toDia;
            }
            else
            {
                sprite.spriteName = "icon_coin";
                to = toCoin;
            }
			// Resets the duration and the state flags so every Init starts a full flight from the
			// beginning.
			this.duration = 1.5f;
			myGameObject.SetActive(true);
			label.text = string.Format("×{0}", amount);
			start = true;
			end = false;
			elapsed = 0f;
			this.from = from;
            this.callback = callback;
			myTransform.localPosition = this.from;
		}
	}
}
