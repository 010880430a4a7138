// Stand-in for the Amplitude analytics SDK for Unity (the global Amplitude class that KoAmplitudeAPI finds by reflection): it accepts each call and logs it.
using System.Collections.Generic;
using UnityEngine;

public class Amplitude
{
    private static Amplitude instance;

    public bool logging;

    public static Amplitude Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Amplitude();
            }
            return instance;
        }
    }

    private void Log(string message)
    {
        if (logging)
        {
            Debug.Log("[Amplitude stand-in] " + message);
        }
    }

    public void init(string apiKey)
    {
        Log("init");
    }

    public void setUserId(string userId)
    {
        Log("setUserId " + userId);
    }

    /// <summary>
    /// Unlike the Amplitude SDK, which uploads the event to Amplitude, this stub sends nothing and
    /// only writes a console line when logging is true.
    /// </summary>
    public void logEvent(string eventType, IDictionary<string, object> eventProperties)
    {
        Log("logEvent " + eventType + (eventProperties != null ? " (" + eventProperties.Count + " properties)" : string.Empty));
    }

    public void setUserProperty(string property, string value)
    {
        Log("setUserProperty " + property + " = " + value);
    }

    public void setUserProperty(string property, int value)
    {
        Log("setUserProperty " + property + " = " + value);
    }

    public void setUserProperty(string property, double value)
    {
        Log("setUserProperty " + property + " = " + value);
    }

    public void logRevenue(string productId, int quantity, double price, string receipt, string receiptSignature)
    {
        Log("logRevenue " + productId + " x" + quantity + " at " + price);
    }
}
