/*
 * Plays a character motion picked by a four-character code and then returns the character to a
 * standing clip. Awake loads effect prefabs from Resources and animation assets from a folder
 * under Assets/BundleResources. Start empties the Animation component and plays the clip whose
 * name starts with "200112". Setting go makes Update run motionStart, which picks a clip by number
 * and the man flag and spawns a matching effect under the motionFx child. Looping clips keep
 * playing until loopEnd is set, which runs the same return path as one-shot clips.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class nk_Island_Motion_test : MonoBehaviour {
    private char sex;
    public string number;
    public bool go = false;
    public bool man = true;
    public bool loopEnd = false;
    /// <summary>
    /// Set by motionStart from the sixth name character. loop lets loopEnd end the motion. spLoop
    /// means the next two assets in ac_array were added as companions: animationClipName2 follows
    /// the main clip and animationClipName3 plays before stand.
    /// </summary>
    private bool loop;
    private bool spLoop;
    private Animation animation;
    private int clipCount;
    private string[] animationList;
    private string animationClipName = null;
    private string animationClipName2;
    private string animationClipName3;
    private Object[] pref_array;
    private Object[] ac_array;
    private GameObject motionFx;
    private GameObject fx;
    
    void Awake()
    {
        pref_array = Resources.LoadAll("Fx/Motion", typeof(GameObject));
        
        string path = "Animations/Common/Player/";
        string path2 = Application.dataPath + "/BundleResources/" + path.Substring(0, path.LastIndexOf("/")) + "/";
        // .meta entries are dropped and the listing order is kept, which matters because
        // motionStart takes the two entries after a matching clip.
        string[] paths = System.IO.Directory.GetFileSystemEntries(path2)
            .Where(s => !s.Contains(".meta"))
            .ToArray();
        ac_array = new Object[paths.Length];
        for(int i = 0; i < paths.Length; i++)
        {
            string id = paths[i].Replace(Application.dataPath + "/BundleResources/", string.Empty);
            int idx = id.LastIndexOf(".");
            // The path is made project-relative, starting with Assets/, by removing the part of
            // dataPath before "Assets".
            ac_array[i] = Resources.LoadAssetAtPath(paths[i].Replace(Application.dataPath.Replace("Assets", string.Empty), string.Empty), typeof(Object));
            print(ac_array[i]);
        }       
    }
    
	// Use this for initialization
	void Start () {
        animation = GetComponent<Animation>();
        
        if (!animation)
        {
            animation = gameObject.AddComponent<Animation>(); 
        }        
            
        removeAllAnimationClip();
        motionFx = transform.Find("motionFx").gameObject;
	}
	
	// Update is called once per frame
	void Update () {
	    if (go)
        {
            go = false;
            StartCoroutine(motionStart());
        }
        // loopEnd is cleared only here, so a loopEnd set while no looping motion plays stays
        // pending and fires as soon as a looping motion starts.
        if (loopEnd && loop)
        {
            loopEnd = false;
            StartCoroutine(removeAllAnimationClip2());
            animationClipName = null;
            fx = null;
        }
	}
    
    IEnumerator motionStart()
    {
        if (man) {
            sex = '1';
        }else{
            sex = '2';
        }      
        
        // Codes of any other length leave the current clip and effect untouched.
        if (number.Length == 4)
        {
            for (int i = 0; i < motionFx.transform.GetChildCount(); i++)
            {
                GameObject child = motionFx.transform.GetChild(i).gameObject;
                Destroy(child);
            }            
            
            animationClipName = null;
            fx = null;
            for (int i = 0; i < ac_array.Length; i++)
            {
                print(ac_array[i].name);
                // Example: number "1234" with man true accepts names "12341..." or "12343...". A
                // sixth character of 2 or 3 marks a looping clip, and 3 also adds the next two
                // assets. Only the first accepted asset is used, and names must have at least six
                // characters.
                if (ac_array[i].name.IndexOf(number) == 0)
                {
                    if (ac_array[i].name[4] == sex || ac_array[i].name[4] == '3')
                    {
                        if (ac_array[i].name[5] == '2' || ac_array[i].name[5] == '3')
                        {
                            loop = true;
                            if (ac_array[i].name[5] == '3')
                            {
                                animationClipName2 = ac_array[i+1].name;
                                animation.AddClip((AnimationClip)ac_array[i+1], ac_array[i+1].name);
                                animationClipName3 = ac_array[i+2].name;
                                animation.AddClip((AnimationClip)ac_array[i+2], ac_array[i+2].name);
                                spLoop = true;
                            }
                        }
                        else
                        {
                            loop = false;
                        }
                        animationClipName = ac_array[i].name;
                        animation.AddClip((AnimationClip)ac_array[i], ac_array[i].name);
                        break;
                    }
                    
                }
                
            }
            
            for (int k = 0; k < pref_array.Length; k++)
            {
                if (pref_array[k].name.IndexOf(number) == 0)
                {
                    fx = pref_array[k] as GameObject;                    
                    break;
                }
            }
            
            
            // If no clip matched, nothing plays and no effect spawns, even if a prefab matched.
            if (animationClipName != null)
            {
                animation.CrossFade(animationClipName, 0.3f);
                print("start");
                print(animationClipName);
                if(fx != null) {
                    fx = Instantiate(fx, motionFx.transform.position, motionFx.transform.rotation) as GameObject;
                    fx.transform.parent = motionFx.transform;
                }
                yield return new WaitForSeconds(animation[animationClipName].length);
                // After one clip length, one-shot clips return to stand. Looping clips keep
                // playing until loopEnd, and with spLoop the companion clip takes over with no
                // blend.
                if (!loop) {
                    StartCoroutine(removeAllAnimationClip2());
                }else{
                    if (spLoop) {
                        animation.CrossFade(animationClipName2, 0.0f);
                    }
                }
            }
        }
       
    }
    
    /// <summary>
    /// Clips are copied out first and then removed, so nothing is removed while the animation
    /// states are being enumerated.
    /// </summary>
    void removeAllAnimationClip()
    {
        int i = 0;
        clipCount = animation.GetClipCount();
        AnimationClip[] clip = new AnimationClip[clipCount];
        foreach(AnimationState state in gameObject.animation)
        {
            clip[i] = state.clip;
            i++;
        }
        i--;
        for( ; i >=0 ; i--)
        {
            animation.RemoveClip(clip[i]);            
        }

        // The clip is chosen by the "200112" prefix, but removeAllAnimationClip2 keeps only a clip
        // named exactly "200112_Stand", so that asset must carry this full name.
        for(int j = 0; j < ac_array.Length; j++)
        {
            if(ac_array[j].name.IndexOf("200112") == 0)
            {
                print(ac_array[j]);
                print(ac_array[j].name);
                animation.AddClip((AnimationClip)ac_array[j], ac_array[j].name);
                animation.Play(ac_array[j].name);
                break;
            }
        }
    }
    /// <summary>
    /// With spLoop, the third companion clip plays in full first and spLoop is reset; otherwise a
    /// 0.3 s crossfade to stand is waited out. Every clip except stand is then removed, so the next
    /// motion starts clean.
    /// </summary>
    IEnumerator removeAllAnimationClip2()
    {
        string stand = "200112_Stand";
        if (spLoop)
        {
            animation.CrossFade(animationClipName3, 0.0f);
            yield return new WaitForSeconds(animation[animationClipName3].length);
            animation.CrossFade(stand, 0.0f);
            spLoop = false;
        }else{
            animation.CrossFade(stand, 0.3f);
            yield return new WaitForSeconds(0.3f);
        }

        int i = 0;
        clipCount = animation.GetClipCount();
        AnimationClip[] clip = new AnimationClip[clipCount];
        foreach (AnimationState state in gameObject.animation)
        {
            clip[i] = state.clip;
            i++;
        }
        
        i--;
        while( i >= 0 )
        {
            if (clip[i].name != stand)
            {
                animation.RemoveClip(clip[i]);
            }
            i--;
        }
    }
}
