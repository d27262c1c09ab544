/*
 * Development test harness. The OnGUI buttons exercise the nested Hoge event: Show adds a logging
 * handler and raises the event, and remove clears the handlers. DownloadMaster saves a downloaded
 * database to persistent storage, then GetData imports top data and runs Init, which logs item ids
 * that lack an image. Test captures avatar textures to PNG files, one avatar at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UniRx;

namespace Island
{
	public class TestZennelin : MonoBehaviour
	{
		UI.Quest.FanMenu fanMenu;

		void Awake()
		{

		}

		public class Hoge
		{
			public event System.Action OnTest;

			public void Execute()
			{
				if (OnTest != null)
				{
					OnTest();
				}
				else
				{
					UnityEngine.Debug.LogError("No events handlers");
				}
			}

			public void Remove()
			{
				OnTest = null;
			}
		}

		Hoge hoge;

		void OnGUI()
		{
			if (GUILayout.Button("Show"))
			{
				if (hoge == null)
				{
					hoge = new Hoge();
				}
				// A new handler is added on every press, so the third press logs aaaa three times.
				hoge.OnTest += () => UnityEngine.Debug.Log("aaaa");

				hoge.Execute();
			}

			if (GUILayout.Button("remove"))
			{
				if (hoge != null)
				{
					hoge.Remove();
				}
			}
		}

		IEnumerator DownloadMaster(string url)
		{

			WWW www = new WWW(url);

			yield return www;

			string dbFilePath = Application.persistentDataPath + "/" + "master.db";
			// FileMode.Create overwrites any previous master.db.
			using (System.IO.FileStream fs = new System.IO.FileStream(dbFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
			{
				fs.Write(www.bytes, 0, www.bytes.Length);
			}
			www.Dispose();
			www = null;
			GetData();
		}

		public void Init()
		{
			IList<Master.DataRow> items = Master.DB.Query("select * from m_item");

			string str = string.Empty;

			foreach (Master.DataRow item in items)
			{
				int item_id = (int)item["item_id"];
				int avatar_combine_id = (int)item["avatar_combine_id"];
				string name = (string)item["name"];
				// Rows with a nonzero avatar_combine_id or with the name checked below are
				// skipped. Any other id without an item_<id>.png under BundleResources/Images/Item
				// is appended as its own line.
				if (avatar_combine_id != 0)
				{
					continue;
				}
				if (name == "ダミー")
				{
					continue;
				}
				if (!System.IO.File.Exists(Application.dataPath + "/BundleResources/Images/Item/" + "item_" + item_id + ".png"))
				{
					str += string.Format("{0}\n", item_id);
				}
			}

			UnityEngine.Debug.Log(str);
		}

		IEnumerator Test()
		{

			string dir = Application.dataPath + "/BundleResources/Avatars/Avatar/";

			// Keeps non-.meta entries whose file-name stem parses to nonzero from its seventh
			// character on, then uses the whole stem as the id. For example, stem 123456789 gives
			// 789, so it is kept with id 123456789.
			int[] avatar_id_list = System.IO.Directory.GetFileSystemEntries(dir)
				.Where(s => !s.Contains(".meta"))
				.Where(s =>
				{
					string[] folder = s.Split('/');
					return int.Parse(folder.Last().Split('.')[0].ToString().Substring(6)) != 0;
				})
				.Select(s =>
				{
					string[] folder = s.Split('/');
					return int.Parse(folder.Last().Split('.')[0]);
				}).ToArray();

			UnityEngine.Debug.Log(avatar_id_list.Count());

			foreach (int avatar_id in avatar_id_list)
			{
				// The loop below yields frames until the callback sets end, so each texture is
				// written before the next one is requested.
				bool end = false;
				// テクスチャ取得
				PartsStudio.Instance.GetTexture(avatar_id, delegate (Texture texture)
				{
					if (texture == null)
					{
						// A null texture still sets end, so the loop moves on without writing a
						// file.
						end = true;
						return;
					}

					// TextureをTexture2Dにコピー
					Texture2D copyTexture = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, true);
					// ReadPixels reads from the active render target. The texture is therefore
					// blitted into a temporary RenderTexture and made active for the read. The
					// previous target is restored before the temporary is released.
					RenderTexture tmpRT = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
					Graphics.Blit(texture, tmpRT);
					RenderTexture prevRT = RenderTexture.active;
					RenderTexture.active = tmpRT;
					copyTexture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
					RenderTexture.active = prevRT;
					RenderTexture.ReleaseTemporary(tmpRT);
					copyTexture.Apply();

					//2.データ作成
					byte[] outBytes = copyTexture.EncodeToPNG();


					//3.提供するアバター
					//3-1.キャラクター図鑑PLAYERの場合はそのまま
					if (avatar_id.ToString()[2] == '1')
					{
						System.IO.File.WriteAllBytes("AvatarCapture/" + avatar_id + ".png", outBytes);
					}
					//3-2.コーディネートアイテムはアイテムIDに変換して書き出し
					else
					{
						int item_id = (int)Master.DB.Query("select * from m_item where avatar_id = " + avatar_id).First()["item_id"];
						System.IO.File.WriteAllBytes("AvatarCapture/" + "item_" + item_id + ".png", outBytes);
					}

					end = true;
				}
				);
				while (!end) yield return null;
			}

			UnityEngine.Debug.Log("End");
		}

		void GetData()
		{
			// Init runs once for each result emitted after ImportTopData.
			API.Top(string.Empty, string.Empty).SelectMany(r => Util.ImportTopData(r.GetJson())).Subscribe(_ =>
			{
				Init();
			});
		}
	}
}
