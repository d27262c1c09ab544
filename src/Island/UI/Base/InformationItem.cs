/*
 * A row in the information list. Show binds an Information model, fills in type, title and short
 * date, and keeps the unread mark in step with the model's read_flag. Hide drops that
 * subscription, clears the model and deactivates the row. Clicking the row marks the model read
 * and pushes an InformationPopup for it.
 */
using System;
using Island.Model;
using UniRx;
using UnityEngine;


namespace Island.UI.Base
{
	public class InformationItem : MyMonoBehaviour 
	{
        public static InformationItem Create(Transform parent)
        {
            var obj = Util.Instantiate("Prefabs/NewUI/Base/InformationItem");
            var item = obj.GetComponent<InformationItem>();
            
            obj.transform.parent = parent;
            obj.transform.localScale = Vector3.one;
            obj.transform.localRotation = Quaternion.identity;
            
            return item;
        }
                
        protected UILabel title;
        protected UILabel date;
        protected UILabel type;
        protected GameObject unread;
	    protected Information model;
	    
	    /// <summary>
	    /// Subscriptions of the current model, replaced on each Show and disposed on Hide, so a
	    /// reused row stops following an old model's read_flag.
	    /// </summary>
	    protected CompositeDisposable onHideDisposables;
	    protected CompositeDisposable disposables = new CompositeDisposable();
	    
	    
	    protected override void Awake()
        {
	        base.Awake();
	        
	        type = myTransform.Find("Type/Label").GetComponent<UILabel>();
	        title = myTransform.Find("Title").GetComponent<UILabel>();
	        date = myTransform.Find("Date").GetComponent<UILabel>();
	        unread = myTransform.Find("Unread").gameObject;
	        
	        // Uses whichever model is bound at click time.
	        GetComponent<UIButton>().AsClickObservable().Subscribe(_ =>
            {
                model.Read();
                
                InformationPopup.Create().SetModel(model).PushTo(true);
                
            }).AddTo(disposables);
        }


        public void Hide()
        {
            if (onHideDisposables != null)
            {                
                onHideDisposables.Dispose();
            }
            model = null;
            myGameObject.SetActive(false);
	    }


	    public void Show(Information model)
	    {
	        this.model = model;
            
            myGameObject.SetActive(true);
            
            if (onHideDisposables != null)
            {                
                onHideDisposables.Dispose();
            }
	        onHideDisposables = new CompositeDisposable();
	        // Tied to disposables so it is also disposed in OnDestroy.
	        onHideDisposables.AddTo(disposables);
	        
	        type.text = model.type.ToDisplayString();
	        title.text = model.title;
	        // The "d" format gives the short date pattern of the current culture.
	        date.text = model.start_date.ToString("d");
	        
	        model.read_flag.Subscribe(read =>
            {
                unread.SetActive(!read);
            }).AddTo(onHideDisposables);
	    }
	    
	    
	    protected void OnDestroy()
	    {
            disposables.Dispose();
	    }
	    
	}
}
