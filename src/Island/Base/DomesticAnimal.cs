/*
 * Creates and drives one animal living in a fence facility. Create instantiates the animal prefab
 * under the fence's container with unit scale and no local rotation. Init then picks a
 * species-specific IAnimalAnimation from the fence's obj_id and shows the hungry state. Hungry,
 * Moving and Completion forward to that implementation. Moving also shows a cached effect object,
 * created on first use and reactivated later, and Completion hides it.
 */
using UnityEngine;
using Island.UI.Base;

namespace Island.Base
{
    /// <summary>
    /// 畜舎で飼育する動物を生成するする
    /// </summary>
    public class DomesticAnimal : MyMonoBehaviour
    {
        //移動用エフェクト（キャッシュして使いまわす）
        protected GameObject movingEffect = null;
        /// <summary>
        /// Set by Init; every state method forwards to it, and OnDestroy disposes it.
        /// </summary>
        protected IAnimalAnimation animalAnimation = null;
        protected GridContentFence fence = null;
        
        public DomesticAnimal(){}
               
        public static DomesticAnimal Create(GridContentFence fence)
        {
            GameObject myGameObject = Util.Instantiate("Prefabs/Base/DomesticAnimal");
            myGameObject.transform.parent = fence.Container;
            myGameObject.transform.localScale = Vector3.one;
            myGameObject.transform.localRotation = Quaternion.identity;
            DomesticAnimal da = myGameObject.GetComponent<DomesticAnimal>();
            
            da.Init(fence);
            
            return da;
        }
        
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// An obj_id outside the three listed cases logs an error and returns, so no animation is
        /// initialised and Hungry is not called.
        /// </summary>
        public void Init(GridContentFence fence)
        {
            switch(fence.Model.obj_id)
            {
                case 3060001: animalAnimation = new DomesticAnimalSheep(); break; //羊
                case 3060002: animalAnimation = new DomesticAnimalCow(); break; //牛
                case 3060003: animalAnimation = new DomesticAnimalHen(); break; //ニワトリ
                default: Debug.LogError("そんな動物いません"); return;
            }
            
            animalAnimation.Init(fence, this);
            
            //初期化が終わったら空腹状態で表示
            Hungry();
        }
            
    
        public void Hungry() //空腹
        {
            animalAnimation.Hungry();
        }
        
        public void Moving() //移動中
        {
            // The effect is created once, attached to this object, and afterwards only toggled
            // with SetActive.
            if(movingEffect == null)
            {
                movingEffect = Util.Instantiate("Prefabs/Effects/ActiveEffect_musicalnotes");
                movingEffect.transform.localScale = Vector3.one;
                movingEffect.AddComponent<ActiveEffect>().Init(myGameObject);
            }
            else
            {
                movingEffect.SetActive(true);
            }
            
            animalAnimation.Moving();
        }
        
        public void Completion() //餌を食べて生産物を産み終わった
        {
            // Before the first Moving call there is no effect to hide.
            if(movingEffect != null)
            {
                movingEffect.SetActive(false);
            }
            
            animalAnimation.Completion();
        }
        
        protected void OnDestroy()
        {
            animalAnimation.Dispose();
        }

        /// <summary>
        /// 動物固有のアニメーションを実行するInterface
        /// </summary>
        public interface IAnimalAnimation : System.IDisposable
        {
            /// <summary>
            /// Called once by DomesticAnimal.Init with the fence and the owning animal, before any
            /// state method.
            /// </summary>
            void Init(GridContentFence fence, DomesticAnimal animal); // 初期化
            void Hungry(); //空腹
            void Moving(); //移動中
            void Completion(); //餌を食べて生産物を産み終わった
        }
    }
}
