/*
 * Shows a content's name floating above it on the base map. Instance creates the prefab under the
 * UI camera the first time it is asked for. Init restarts the fade and scale tweens, stores the
 * content and shows the label. LateUpdate then keeps the label above the content each frame until
 * Hide.
 */
using Island.Base;
using UnityEngine;


namespace Island.UI.Base
{
    /// <summary>
    /// 管理地画面、施設移動操作の際に現れる施設名のUI
    /// </summary>
	public class GridContentStatus : MyMonoBehaviour 
	{
        #region Singleton
        protected static GridContentStatus instance;
        public static GridContentStatus Instance
        {
            get
            {
                // Creates the prefab lazily; Awake also assigns instance, so the object created
                // here is the one returned.
                if(instance == null)
                {
                    var obj = Util.Instantiate("Prefabs/NewUI/Base/GridContentStatus");
                    obj.transform.parent = GameObject.Find("UI Root/Camera").transform;
                    obj.transform.localPosition = Vector3.zero;
                    
                    instance = obj.GetComponent<GridContentStatus>();
                }
                return instance;
            }
        }
        #endregion
        
	    protected UILabel contentName;
	    protected TweenAlpha tweenAlpha;
	    protected TweenScale tweenScale;

        protected GridContent content;

	    protected override void Awake ()
        {
            base.Awake();

            // Also registers a copy that was placed without going through Instance.
            instance = this;

	        contentName = GetComponent<UILabel>();

	        tweenAlpha = GetComponent<TweenAlpha>();
	        tweenScale = GetComponent<TweenScale>();

            myTransform.parent = GameObject.Find("UI Root/Camera").transform;
            myTransform.localScale = Vector3.one;
	        
	        // Starts hidden until Init.
	        myGameObject.SetActive(false);
        }
        
        protected void LateUpdate()
        {
            if(content == null || !myGameObject.activeSelf)
            {
                return; 
            }
            
            var pos = BaseCamera.Instance.Camera.WorldToScreenPoint(content.Transform.position);
            // Lifts the label by 100 UI units converted to pixels; e.g. with a UI height of 640 on
            // a 1280-pixel-high screen, the label sits 200 pixels higher.
            pos.y += 100f * Screen.height / UIManager.Instance.Height;
            // Z is cleared before the point is mapped back through the UI camera.
            pos.z = 0;
            myTransform.position = UICamera.mainCamera.ScreenToWorldPoint(pos);

        }
        
	    
	    public void Init(GridContent content)
        {
            // Both tweens restart from factor 0, so each Init replays the appear animation.
            tweenAlpha.tweenFactor = 0f; tweenAlpha.Play();
            tweenScale.tweenFactor = 0f; tweenScale.Play();
            
            this.content = content;
            contentName.text = content.Name;
            
            myGameObject.SetActive(true);
        }


        public void Hide()
        {            
            myGameObject.SetActive(false);
        }
        
        void OnDestroy()
        {
            // Clears the static so the next Instance access creates a new one.
            instance = null;
        }
    }
}
