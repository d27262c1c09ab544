/*
 * Sets up trash dumping. Awake finds the scene's grid and input manager, and Start gives the five
 * trash icons their entries. DumpTrashStart creates trash grid content and hands it to the input
 * manager, and DumpTrashMove then passes points on to that manager.
 */
using UnityEngine;
using System.Linq;
using Island;
using Island.Base;
using Models = Island.Model;

namespace Island.Base
{
	public class DumpTrash : MyMonoBehaviour
	{

		protected Grid grid;


		protected FriendBaseInputManager friendBaseInputManager;

		protected void Awake ()
		{
			base.Awake ();
			friendBaseInputManager = FindObjectOfType<FriendBaseInputManager>();
			grid = FindObjectOfType<Grid>();
		}

		protected void Start ()
		{
			// Icons Trash1 to Trash5 are paired by index with Constants.TrashList, which needs at
			// least five entries.
			UnityEngine.Transform[] trashs = Enumerable.Range(1, 5).Select(i => transform.Find("Grid/Trash" + i)).ToArray();
			
			for (int i = 0; i < trashs.Length; i++)
			{
				trashs[i].GetComponent<Island.UI.Quest.TrashIcon> ().Init (Constants.TrashList [i]);
			}
		}
		
		public void DumpTrashStart (ItemPair trashItem)
		{
			Debug.Log ("DumpTrash#DumpTrashStart");

			Models.Content model = new Models.Content (Constants.TrashObjId);
			// The as cast yields null if the created content is not a GridContentTrash.
			GridContentTrash trash = grid.CreateGridContent(model) as GridContentTrash;

			friendBaseInputManager.DumpTrashStart (trash, trashItem);
		}


		public void DumpTrashMove (Vector2 sp)
		{
			friendBaseInputManager.DumpTrashMove(sp);
		}
	}

}
