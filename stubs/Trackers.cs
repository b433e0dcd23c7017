// Stand-ins for the trackers, which can't be had here: Percent.Event.PercentTracker (the component on
// IapManager's GameObject), AppsFlyer (attribution) and Adbrix (purchase analytics). Each records what it is
// sent and writes a line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Percent.Event
{
    public class PercentTracker : MonoBehaviour
    {
        public readonly List<string> purchases = new List<string>();

        public void triggerInAppPurchase(string productId)
        {
            purchases.Add(productId);
            Debug.Log("[PercentTracker] in-app purchase " + productId);
        }
    }
}

public static class AppsFlyer
{
    public static readonly List<string> sent = new List<string>();

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string line = eventName + " " + string.Join(" ", eventValues.Select(value => value.Key + "=" + value.Value));
        sent.Add(line);
        Debug.Log("[AppsFlyer] " + line);
    }
}

public static class Adbrix
{
    public static readonly List<string> sent = new List<string>();

    public static void Purchase(string orderId, string productId, string productName, double price, string currency, string category)
    {
        string line = string.Join(" ", orderId, productId, "\"" + productName + "\"", price, currency, category);
        sent.Add(line);
        Debug.Log("[Adbrix] purchase " + line);
    }
}
