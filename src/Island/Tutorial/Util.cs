/*
 * Static helpers for tutorial code: loading Resources prefabs under a shared NGUI parent or at the
 * scene root, finding objects under UI Root/Camera, binary deep copy, UniRx timing, transform
 * cloning and GUI scaling. Every instantiated object is returned inactive, so callers must
 * activate it when they show it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using DG.Tweening;
using UnityEngine;
using UniRx;

namespace Island.Tutorial {
public static class Util
{
    /// <summary>
    /// Created on the first NGUI instantiation as a child of UI Root/Camera, then reused. The null
    /// check makes a new parent if Unity reports the old one destroyed.
    /// </summary>
    static GameObject oParentWhenInstantiated;

    public static void Log(System.Object message) { return; }

    public static T Instantiate<T>(string prefixpfname, bool useNGUI = true) where T : MonoBehaviour
    {
        GameObject instance = Instantiate(prefixpfname, useNGUI);
        // Looks up the component by the type's simple name on the root object, so T must sit on
        // the prefab root; otherwise the result is null.
        return instance.GetComponent(typeof(T).Name) as T;
    }
    public static GameObject Instantiate(string prefixpfname, bool useNGUI = true)
    {
        GameObject src = Resources.Load<GameObject>(prefixpfname);
        GameObject instance = null;
        if (useNGUI)
        {
            if (oParentWhenInstantiated == null)
            {
                GameObject cam = GameObject.Find("UI Root/Camera");
                GameObject parent = new GameObject ("TutorialObjs");
                parent.transform.parent = cam.transform;
                parent.transform.ResetLocally();
                // The shared parent takes the camera's layer.
                parent.layer = cam.layer;
                oParentWhenInstantiated = parent;
            }
            instance = NGUITools.AddChild(oParentWhenInstantiated, src);
        }
        else
        {
            instance = GameObject.Instantiate(src) as GameObject;
            // Non-NGUI instances go to the scene root, with ResetLocally applied to their
            // transform.
            instance.transform.parent = null;
            instance.transform.ResetLocally();
        }
        // Both paths deactivate the new object. Yajirushi2d.ShowAt is one place that activates it
        // later.
        instance.SetActive(false);
        return instance;
    }

    public static void Destroy<T>(T instance) where T : MonoBehaviour {
        GameObject.DestroyImmediate(instance.gameObject);
        instance = null;
    }

    public static GameObject NGUIFindDeep(string name, bool includeInactive = true)
    {
        GameObject cam = GameObject.Find("UI Root/Camera");
        // Returns null with a log when UI Root/Camera is missing. NGUIFind below has no such check
        // and throws when the camera or the named child path is absent.
        if (cam == null)
        {
            Debug.Log("cam==null");
            return null;
        }
        return cam.FindDeep(name, includeInactive);
    }
    public static GameObject NGUIFind(string name)
    {
        Transform cam = GameObject.Find("UI Root/Camera").transform;
        return cam.Find(name).gameObject;
    }

    /// <summary>
    /// Serializes target into memory with BinaryFormatter and reads it back, so T and everything it
    /// references must be serializable or Serialize throws. The stream is closed either way.
    /// </summary>
    public static T DeepCopy<T>(T target)
    {
        T copy;
        BinaryFormatter formatter = new BinaryFormatter();
        MemoryStream stream = new MemoryStream();
        try
        {
            formatter.Serialize(stream, target);
            stream.Position = 0;
            copy = (T)formatter.Deserialize(stream);
        }
        finally
        {
            stream.Close();
        }
        return copy;
    }

    public static void WaitForAWhile(float duration, Action func) {
        SingletonMonobehaviour.Instance.WaitForAWhile(duration, func);
    }
    // calculate elasped time
    public static IObservable<float> WhileElapsed(float time) {
        // Emits the running sum of frame deltas each frame and completes at the first sum above
        // time. For example, with time 0.05 and 0.02 s frames it emits 0.02 and 0.04, then
        // completes when 0.06 arrives.
        return Observable.EveryUpdate()
                .Select(_ => Time.deltaTime)
                .Scan(0f, (a, b) => a + b)
                .TakeWhile(elapsed => elapsed <= time);
    }

    /// <summary>
    /// Copies src's local position and rotation in its parent's space, then detaches the clone.
    /// Unparenting keeps world placement, so the clone ends up at src's world position and
    /// rotation, but scale is not copied.
    /// </summary>
    public static Transform CreateCloneTransform(this Transform src, string name)
    {
        GameObject clone = new GameObject(name);
        clone.transform.parent = src.parent;
        clone.transform.localPosition = src.localPosition;
        clone.transform.localEulerAngles = src.localEulerAngles;
        clone.transform.parent = null;
        return clone.transform;
    }

    public static IEnumerator GetMaster(IObserver<Unit> observer) {
        observer.OnCompleted();
        yield break;
    }
    public static void AutoResizeGUI(int screenWidth, int screenHeight) {
        // Scales immediate-mode GUI designed for screenWidth by screenHeight to the real screen.
        // For example, 640 by 960 on a 1280 by 1920 screen gives a factor of 2 on each axis.
        Vector2 guisize = new Vector2(((float)Screen.width) / (float)screenWidth, ((float)Screen.height) / (float)screenHeight);
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(guisize.x, guisize.y, 1f));
    }
}
}
