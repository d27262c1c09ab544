// Stand-ins for MegaPageFlip (MegaFiers page turn), Reporter (log viewer) and JitterMotion (camera shake):
// components that keep what is set; nothing is drawn or moved. The log viewer keeps the lines it would show.
using System.Collections.Generic;
using UnityEngine;

public class MegaPageFlip : MonoBehaviour { public float turn; }

public class Reporter : MonoBehaviour
{
    readonly List<string> logs = new List<string>();
    int shownLines;
    void Awake() { EngineLoop.Logged += OnLog; }
    void OnDestroy() { EngineLoop.Logged -= OnLog; }
    void OnLog(string message, LogType type) { logs.Add(message); }
    public void OnGUIDraw() { shownLines = logs.Count; }
}

public class JitterMotion : MonoBehaviour
{
    public int setting;
    public void Setting1() { setting = 1; }
    public void Setting2() { setting = 2; }
}
