/*
 * A popup that shows one information entry. SetModel fills in the date, title, body and popup
 * title from the model, then returns the popup so it can be chained into a push. The close button
 * pops it. Before showing, the body label's collider is resized to fit its text.
 */
using System;
using Island.Master;
using Island.Model;
using UniRx;
using UnityEngine;


namespace Island.UI.Base
{
	public class InformationPopup : PopupContent<InformationPopup>
	{
        public static InformationPopup Create()
        {
            return CreateInstance<InformationPopup>("Prefabs/NewUI/Base/InformationPopup");
        }
        
	    protected UILabel date;
	    protected UILabel informationTitle;
	    protected UILabel text;

	    protected UIScrollView scrollView;

	    protected override void Awake()
	    {
	        base.Awake();
            
            date = myTransform.Find("Date").GetComponent<UILabel>();
            informationTitle = myTransform.Find("Title").GetComponent<UILabel>();
	        text = myTransform.Find("ScrollView/Anchor/Message").GetComponent<UILabel>();
	        scrollView = myTransform.Find("ScrollView").GetComponent<UIScrollView>();
	        
	        SetPositive("閉じる", () => Fragments.Pop());
	    }
	    
	    public InformationPopup SetModel(Information model)
        {
            Debug.Log("SetModel");
            date.text = model.start_date.ToString("d");
            informationTitle.text = model.title;
            text.text = model.text;

	        // The popup title shows the information type's display string.
	        SetTitle(model.type.ToDisplayString());

	        // Turning the label's object off and on runs its disable and enable handlers after the
	        // new text is set.
	        text.gameObject.SetActive(false);
	        text.gameObject.SetActive(true);
	        scrollView.ResetPositionOnNextUpdate();
            
            return this;
        }

	    
        public override IObservable<Unit> FromBeforeShow()
        {
            return base.FromBeforeShow().Do(_ =>
            {
                // Runs as the base show step emits, fitting the body label's collider to its text.
                text.autoResizeBoxCollider = true;
                text.ResizeCollider();
            });
        }
    }


}
