/*
 * Turns analytics events into log lines. The two shorter overloads wrap their arguments in a
 * dictionary, either empty or holding one key and value, and pass it to the dictionary overload,
 * which writes everything as one Debug.Log line.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bridge to the Flurry analytics service. The platform call is empty here; events are logged.
/// </summary>
public class EMStandardFlurryEventSender : MonoBehaviour
{
    public void LogStandardFlurryEvent(string eventName)
    {
        LogStandardFlurryEvent(eventName, new Dictionary<string, string>());
    }

    public void LogStandardFlurryEvent(string eventName, string key, string value)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters[key] = value;
        LogStandardFlurryEvent(eventName, parameters);
    }

    public void LogStandardFlurryEvent(string eventName, Dictionary<string, string> parameters)
    {
        string text = "[analytics] " + eventName;
        foreach (KeyValuePair<string, string> pair in parameters)
        {
            // Pairs are appended in the dictionary's order: event "Won" with level=3 logs
            // "[analytics] Won level=3".
            text += " " + pair.Key + "=" + pair.Value;
        }
        Debug.Log(text);
    }
}
