// Stand-in for the LINE sharing plug-in: this device has no LINE app, so a message only goes to the log.
using UnityEngine;

public class LinePluginWrapper
{
    public bool IsLineInstalled()
    {
        return false;
    }

    public void SendMessage(string message)
    {
        Debug.Log("LINE: " + message);
    }

    public void GoLineInstallPage()
    {
        Application.OpenURL("https://line.me/");
    }
}
