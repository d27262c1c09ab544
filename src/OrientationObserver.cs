/*
 * Tracks the game's screen orientation in a static property and notifies listeners when it
 * changes. The early event fires first, then the regular event, then the OnSwitch stream. The
 * component survives scene loads, records the screen aspect ratio in Awake and exposes itself
 * through Instance.
 */
using UnityEngine;
using System;
using UniRx;
using Island;

/// <summary>
/// 画面の回転を管理する
/// </summary>
public class OrientationObserver : MonoBehaviour {
	
    //画面の初期の向き
    public const ScreenOrientation DefaultOrientation = ScreenOrientation.LandscapeLeft;
    
    //オートローテーション
    public const bool EnableAutoRotation = false;

    public delegate void OnOrientationChangeHandler(ScreenOrientation previous, ScreenOrientation current);

    public static OrientationObserver Instance { get; private set; }
    
    //switch動作を感知する
	private readonly static BehaviorSubject<ScreenOrientation> onSwitch = new BehaviorSubject<ScreenOrientation> (DefaultOrientation);
	public static IObservable<ScreenOrientation> OnSwitch { get { return onSwitch.AsObservable (); } }

    //それぞれのアスペクト比を定義する
    private static int originalScreenWidth = 1136;
    private static int originalScreenHeight = 640;

    
    /// <summary>
    /// ゲーム中のアスペクト比を取得する
    /// </summary>
    public float Ratio { get; private set; }

	/// <summary>
	/// Starts at the enum's zero value, which is not a landscape value, so IsLandscape returns
	/// false until Orientation is first assigned.
	/// </summary>
	private static ScreenOrientation orientation;

    //ゲーム中の縦横判定フラグ
    public static ScreenOrientation Orientation
    {
        get { return orientation; }
        set
        {
            //現在(ゲーム中)と以前の縦横を計算する
            ScreenOrientation previous = orientation;

            orientation = value;

            //縦横の方向が違うとき
            if (previous != orientation)
            {
                // Assigning the same orientation again raises nothing. On a change, early handlers
                // run before regular ones, and the stream is updated last.
                if (OnOrientationChangeEalry != null)
                    OnOrientationChangeEalry(previous, orientation);
                if (OnOrientationChange != null)
                    OnOrientationChange(previous, orientation);

                onSwitch.OnNext(Orientation);
            }
        }
    }

    //画面の縦横が変わった（ゲーム中の縦横判定フラグが発生した時
    public static event OnOrientationChangeHandler OnOrientationChangeEalry;

    public static event OnOrientationChangeHandler OnOrientationChange;
    
	void Awake() {
		Instance = this;
		DontDestroyOnLoad(gameObject); 
        // Width over height at startup; 1136 by 640 gives about 1.775.
        Ratio = ((float)Screen.width) / ((float)Screen.height);
	}
    
    void Update()
    {
    }

    //横画面
    public void ShowLandscape()
    {
    }

    //縦画面
    public void ShowPortrait()
    {
    }

    public static bool IsLandscape()
    {
		switch (Orientation) {
        case ScreenOrientation.LandscapeLeft:
		case ScreenOrientation.LandscapeRight:
			return true;
        case ScreenOrientation.Portrait:
        case ScreenOrientation.PortraitUpsideDown:
			return false;
		default:
			return false;
		}
    }

    void OnDestroy() {
        Instance = null;
    }
}
