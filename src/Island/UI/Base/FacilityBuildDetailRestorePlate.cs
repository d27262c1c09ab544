/*
 * A list plate for one stored facility. Render fills the icon, level and cost, plus one extra row
 * chosen by the content's type. Pressing the plate's button emits the rendered Content through
 * OnSelect. FacilityBuildDetailBlock pools these plates and shows, hides and re-renders them.
 */
using System;
using Island.Model;
using UniRx;
using UnityEngine;


namespace Island.UI.Base
{
	public class FacilityBuildDetailRestorePlate : MyMonoBehaviour 
	{
        protected ResourceIcon resourceIcon;
        protected UILabel lv;
        protected UILabel costValue;
        protected GameObject custom;
        protected UILabel customKey;
        protected UILabel customValue;
	    protected UIButton button;

	    /// <summary>
	    /// Set by Render; it is null until the first Render, and that null is what OnClickButton
	    /// would emit.
	    /// </summary>
	    protected Content model;
        
        protected Subject<Content> onSelect = new Subject<Content>();
        public IObservable<Content> OnSelect{get{ return onSelect.AsObservable(); } }
        
	    protected override void Awake()
	    {
	        base.Awake();
            resourceIcon = ResourceIcon.Create(myTransform.Find("Container/ResourceIconContainer"));
            resourceIcon.HideName();

	        lv = myTransform.Find("Container/Lv/Label").GetComponent<UILabel>();
            costValue = myTransform.Find("Container/Cost/Value").GetComponent<UILabel>(); 

            custom = myTransform.Find("Container/Custom").gameObject;
	        customKey = myTransform.Find("Container/Custom/Key").GetComponent<UILabel>();
	        customValue = myTransform.Find("Container/Custom/Value").GetComponent<UILabel>();

            button = myTransform.Find("Container/Button").GetComponent<UIButton>();
	        EventDelegate.Add(button.onClick, OnClickButton);
	    }


        public void Render(Content model)
        {
            this.model = model;
            
            resourceIcon.Render(model.Master, false, true);

            lv.text = String.Format("Lv {0}", model.obj_lv);
            costValue.text = model.Master.cost.ToString();

            // Animal shows the animal count, Avatar and Convert share the recipe-count row, and
            // every other type hides the extra row.
            switch(model.Type)
            {
                case Content.FacilityType.Animal: 
                    custom.SetActive(true);
                    customKey.text = "家畜数";
                    customValue.text = model.animal_cnt.ToString();
                    break;
                case Content.FacilityType.Avatar:
                case Content.FacilityType.Convert:
                    custom.SetActive(true);
                    customKey.text = "アイテム\n作成可能数";
                    customValue.text = model.Master.input_recipe_cnt.ToString();
                    break;
                default:
                    custom.SetActive(false);                
                    break;
            }
        }

	    protected void OnClickButton()
	    {
	        // Emits whichever Content was rendered last.
	        onSelect.OnNext(model);
	    }


	    protected void OnDestroy()
	    {
            // Removes the click handler added in Awake.
            EventDelegate.Remove(button.onClick, OnClickButton);
	    }

        
        public void Show()
        {
            myGameObject.SetActive(true);
        }


        public void Hide()
        {
            myGameObject.SetActive(false);
        }
	}
}
