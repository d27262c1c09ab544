// Stand-in for gree/unity-webview's WebViewObject: keeps the URL and visibility; nothing is shown.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    Action<string> callback;
    public string Url { get; private set; }
    public bool Visible { get; private set; }

    public void Init(Action<string> cb = null) { callback = cb; }
    public void LoadURL(string url) { Url = url; }
    public void SetVisibility(bool v) { Visible = v; }

    // Host: the page sends a message to the game, as its JavaScript would.
    public void CallFromJS(string message) { if (callback != null) callback(message); }
}
