// Stand-in for the native dialog plug-in (DialogManager): dialogs stay open until the host answers one.
using System;
using System.Collections.Generic;
using UnityEngine;

public class DialogManager : MonoBehaviour
{
    public class Dialog { public int id; public bool select; public string title, message, decide, cancel, close; internal Action<bool> del; }

    static DialogManager instance;
    public static DialogManager Instance
    {
        get
        {
            if (instance == null) instance = new GameObject("DialogManager").AddComponent<DialogManager>();
            return instance;
        }
    }

    public readonly List<Dialog> OpenDialogs = new List<Dialog>();
    string decide, cancel, close;
    int lastId;

    public void SetLabel(string decide, string cancel, string close) { this.decide = decide; this.cancel = cancel; this.close = close; }

    public int ShowSubmitDialog(string msg, Action<bool> del) { return Show(false, null, msg, del); }
    public int ShowSubmitDialog(string title, string msg, Action<bool> del) { return Show(false, title, msg, del); }
    public int ShowSelectDialog(string title, string msg, Action<bool> del) { return Show(true, title, msg, del); }

    int Show(bool select, string title, string msg, Action<bool> del)
    {
        OpenDialogs.Add(new Dialog { id = ++lastId, select = select, title = title, message = msg, decide = decide, cancel = cancel, close = close, del = del });
        return lastId;
    }

    // Host: the player presses the oldest open dialog's decide (true) or cancel (false) button.
    public bool Answer(bool result)
    {
        if (OpenDialogs.Count == 0) return false;
        var d = OpenDialogs[0];
        OpenDialogs.RemoveAt(0);
        if (d.del != null) d.del(result);
        return true;
    }
}
