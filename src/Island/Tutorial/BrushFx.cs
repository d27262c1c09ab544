/*
 * Brush-stroke flipbook: Awake loads the frames under "Atlas/Textures/BrushFx", sorts them
 * numerically and stacks one UITexture per frame on Mask. Show re-enables all layers, hides the
 * first, and Update hides one more every 1/mFPS seconds (0.05 s at 20). After the last frame it
 * waits 0.5 s, fades the brush, deactivates and calls onDone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Island.Tutorial{
public class BrushFx : MonoBehaviour {
	public static BrushFx Instance{ get; private set; }
	GameObject mask;
	UISprite brush;
	UILabel label;
	int mFPS = 20;
	bool mLoop;
	[System.NonSerialized] List<Texture2D> mTextures = new List<Texture2D>();
	List<UITexture> mUITextures = new List<UITexture>();
	public System.Action onDone;

	CompositeDisposable disposablesondestroy = new CompositeDisposable();

	void Awake(){
		mask = gameObject.FindDeep("Mask", true);
		brush = gameObject.FindDeep("Brush", true).GetComponent<UISprite>();
		label = gameObject.FindDeep("Label", true).GetComponent<UILabel>();
		RebuildTextureList("Atlas/Textures/"+typeof(BrushFx).Name);
		init();
	}

	void Start(){
		Instance = this;
		gameObject.SetActive(false);
	}

	void init(){
		brush.alpha = 1;
		mIndex = 0;
		mDelta = 0f;
		mUITextures.ForEach(t=>t.enabled = true);
	}

	public BrushFx Text(string text){
		label.text = text;
		return this;
	}

	public void Show(){
		init();
		gameObject.SetActive(true);
		mActive = true;
		mUITextures[0].enabled = false;//１番上に描かれる奴は最初透明にして前処理している模様
	}

	private int mIndex = 0;
	private bool mActive = false;
	private float mDelta = 0f;
	void Update () {
		// A single frame never animates.
		if (mActive && mUITextures.Count() > 1 && Application.isPlaying && mFPS > 0f)
		{
			mDelta += RealTime.deltaTime;
			float interval = 1f / mFPS;

			if (interval < mDelta)
			{
				// Leftover time carries over, e.g. 0.07 with interval 0.05 leaves 0.02; at most
				// one frame advances per Update.
				mDelta = (interval > 0f) ? mDelta - interval : 0f;

				if (++mIndex >= mTextures.Count)
				{
					mIndex = 0;
					// mLoop is false unless set, so the flipbook stops after one pass.
					mActive = mLoop;
					this.WaitForAWhile(0.5f, ()=>{
						brush.PlayAlphaForward(()=>{
							gameObject.SetActive(false);
							onDone.Call();
						});
					});
				}

				if (mActive)
				{
					mUITextures[mIndex].enabled = false;
				}
			}
		}
	}

	void RebuildTextureList (string path)
	{
		if (mTextures == null)
		{
			mTextures = new List<Texture2D>();
		}
		mTextures.Clear();
		Debug.Log(path);
		Object[] objs = Resources.LoadAll(path);
		// The cast throws if the folder holds any asset that is not a Texture2D.
		mTextures = objs.Select(tex=>( Texture2D ) tex).ToList();
		mTextures.Sort(new NameComparer());

		foreach(var tex in mTextures){
				// Every layer sits on the same Mask object at depth -1, one per frame.
				var ut = mask.AddComponent<UITexture>();
				ut.mainTexture = tex;
				ut.shader = Shader.Find("Unlit/Depth Cutout");
				ut.depth = -1;
				ut.MakePixelPerfect();
				mUITextures.Add(ut);
		}
	}

	//Destroyでもインスタンス破棄
	void OnDestroy(){
		disposablesondestroy.Dispose();
		Instance = null;
	}
}

public class NameComparer : IComparer<Texture2D>{
	public int Compare(Texture2D x, Texture2D y) {
		// Frame names must parse as short, else Parse throws; numeric order puts "10" after "9".
		var xint = short.Parse(x.name);
		var yint = short.Parse(y.name);
		if(xint > yint)return 1;
		if(xint == yint)return 0;
		return -1;
	}
}
}
