using System.Collections.Generic;
using UnityEngine;

public class Startup : MonoBehaviour
{
    public static Startup Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    // Reports a verified purchase and its revenue (in US dollars) to the attribution tracker.
    public void TrackRichEvent(string productId, string price, string category)
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("af_content_id", productId);
        eventValues.Add("af_content_type", category);
        eventValues.Add("af_revenue", price);
        eventValues.Add("af_currency", "USD");
        AppsFlyer.trackRichEvent("af_purchase", eventValues);
    }
}
