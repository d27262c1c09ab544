/*
 * Takes a screenshot of every map prefab, one at a time. Start collects .prefab paths from each
 * direct subfolder of the map prefab directory; files placed directly in that directory are not
 * collected. Once per second, Update destroys the previous tile, loads the next prefab through
 * Pool, rotates it 90 degrees about Y and requests a screenshot named after it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LitJson;
using Island.Base;
using Island.Model;
using Island.UI.Base;
using System;


namespace Island.Tool
{
	public class MapCapture : MonoBehaviour
	{
		private const string DIR_CAPTURE_ROOT = "Capture";
		private const string DIR_PREFAB_ROOT = "Assets/BundleResources/Prefabs/Quest/Maps/";

		private const string PREFAB_DIR = "Prefabs/Quest/Maps/";

		private const float INTERVAL = 1.0f;
		private int cntPrefab;
		private float currentInterval;

		private GameObject currentTile;

		private Dictionary<int, string> listPrefab = new Dictionary<int, string>();


		private void Awake()
		{

		}


		private void Start()
		{
			if(!Directory.Exists(DIR_CAPTURE_ROOT))
			{
				Directory.CreateDirectory(DIR_CAPTURE_ROOT);
			}

			string [] dir = Directory.GetDirectories(DIR_PREFAB_ROOT);

			foreach(var path in dir)
			{
				string [] files = Directory.GetFiles(path);
				foreach(var f in files)
				{
					if(Path.GetExtension(f) == ".prefab")
					{
						// Keys run from 0 in discovery order.
						listPrefab[cntPrefab] = f;
						cntPrefab++;
					}
				}
			}
 
		}


		private void Update()
		 {

		 	currentInterval += Time.deltaTime;

		 	if(currentInterval < INTERVAL)
		 	{
		 		return;
		 	}
		 	currentInterval = 0;

		 	if(currentTile != null)
		 	{
		 		DestroyImmediate(currentTile);
		 		currentTile = null;
		 	}


		 	// Only the first remaining entry is used. It is removed and the loop breaks at once,
		 	// so the dictionary is not enumerated after the change.
		 	foreach(int key in listPrefab.Keys)
		 	{
		 		string path = listPrefab[key];
		 		// For Maps/Forest/tile01.prefab this gives the bundle path
		 		// Prefabs/Quest/Maps/Forest/tile01 and the screenshot Capture/tile01.png. Equal
		 		// file names in different folders write to the same screenshot.
		 		string parentPath = Directory.GetParent(path).ToString();
		 		string containName = Path.GetFileName(parentPath);
		 		string fileName = Path.GetFileNameWithoutExtension(path);

		 		Debug.Log(PREFAB_DIR + containName +"/" +fileName);
		 		UnityEngine.Object obj = Pool.LoadFromBundle<GameObject>(PREFAB_DIR + containName +"/" +fileName);
				GameObject instanceObj = Instantiate(obj) as GameObject;
				print(instanceObj);

		 		instanceObj.SetActive(true);
		 		instanceObj.gameObject.transform.rotation = Quaternion.Euler(0,90,0);

				Debug.Log(instanceObj.gameObject.transform.rotation);
		 		Application.CaptureScreenshot(DIR_CAPTURE_ROOT +"/"+ fileName +".png");
		 		currentTile = instanceObj;
		 		listPrefab.Remove(key);
		 		break;
		 	}

		 	// Once the list is empty, this logs on every interval.
		 	if(listPrefab.Count == 0)
		 	{
		 		Debug.Log("END");
		 	}



		 }


	}
}
