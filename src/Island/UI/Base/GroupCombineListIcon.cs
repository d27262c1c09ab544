/*
 * Shows one item and its amount in a group-combine list, and once RenderInfo fills it, shows a
 * reject button whose click asks the owning grid content to confirm kicking another user's item or
 * cancelling one's own, by index.
 */
using LitJson;
using UnityEngine;
using System.Collections.Generic;

namespace Island.UI.Base
{
    public class GroupCombineListIcon : ItemIconBase
    {
        protected Island.Base.GridContentGroupCombine content;
        protected ItemPair itemPairGroupCombine;

        protected UILabel amount;
        protected UIButton rejectButton;
		protected int index;
		protected bool isOther;
		protected int user_id;
		protected List<ItemPair> useItems = new List<ItemPair>();

        public GroupCombineListIcon ()
        {
        }

        protected override void Awake ()
        {
            base.Awake ();
            amount = myTransform.Find ("Label").GetComponent<UILabel> ();
            rejectButton = myTransform.Find ("btn_reject").GetComponent<UIButton> ();
          // Hidden until RenderInfo supplies the content, index and owner that cancelItem needs;
          // calling Render alone never shows it.
          rejectButton.gameObject.SetActive(false);
            EventDelegate.Add (rejectButton.onClick, cancelItem);
        }

		public void RenderInfo ( Island.Base.GridContentGroupCombine _content ,ItemPair pair,int _index,bool isOther,int user_id) {
			
			itemPairGroupCombine = pair;
			index = _index;
            content = _content;
            rejectButton.gameObject.SetActive(true);
			this.isOther = isOther;
			this.user_id = user_id;

            Render(_content,pair);
        }

		public void Render (Island.Base.GridContentGroupCombine _content ,ItemPair pair)
		{
			amount.text = pair.amount.ToString();
			base.Render(pair);
		}
	
		/// <summary>
		/// Needs RenderInfo to have run first, since content is only set there; the kick prompt
		/// also passes user_id, the cancel prompt only the index.
		/// </summary>
		protected void cancelItem() {
			if( isOther ) {
				content.PutYesNoPanel(Island.Base.GridContentGroupCombine.YesNoType.kick,index,user_id);
			} else {
				content.PutYesNoPanel(Island.Base.GridContentGroupCombine.YesNoType.cancel,index);
			}
		}
    }
}
