// Stand-in for the AdWords conversion-tracking plug-in: records what would be sent.
using System.Collections.Generic;

public class AdWordsPlugin
{
    public readonly List<string> Sent = new List<string>();

    public void SendEventTracking(string conversionId, string label)
    {
        Sent.Add(conversionId + " " + label);
    }
}
