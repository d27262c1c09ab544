// Stand-in for the F.O.X ad-tracking plug-in: records what would be sent.
using System.Collections.Generic;

public static class FoxPlugin
{
    public static readonly List<string> Sent = new List<string>();

    public static void addParameter(string name, string val) { Sent.Add("param " + name + "=" + val); }
    public static void sendLtv(int cvId) { Sent.Add("ltv " + cvId); }

    public static void sendEventPurchase(string eventName, string action, string label, string orderId, string sku, string itemName, double price, int quantity, string currency)
    {
        Sent.Add(string.Join(" ", "purchase", eventName, orderId, sku, itemName, price, quantity, currency));
    }
}
