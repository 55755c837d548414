/*
 * Keeps four dictionaries, one for each listener signature, each keyed by event name. A name used
 * in one dictionary is unrelated to the same name in another, so a listener added with a string
 * must be raised with TriggerEventWithString. Each StartListening method joins the new listener
 * onto the delegate already stored, and each Trigger method invokes that delegate if one is
 * stored. Only plain events have a StopListening.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Named events, as UnityEvents hold them: a listener added twice is called twice, and stopping removes
/// every copy. Listeners are kept as delegates, so a listener may add or remove listeners while an
/// event is dispatched; the dispatch in progress still calls the listeners it started with.
/// </summary>
public static class EventManager
{
    /// <summary>
    /// A key stays here after StopListening removes its last listener, with a null delegate as its
    /// value.
    /// </summary>
    private static Dictionary<string, UnityAction> events = new Dictionary<string, UnityAction>();
    private static Dictionary<string, UnityAction<string>> stringEvents = new Dictionary<string, UnityAction<string>>();
    private static Dictionary<string, UnityAction<string, float>> stringFloatEvents = new Dictionary<string, UnityAction<string, float>>();
    private static Dictionary<string, UnityAction<Vector2, int>> paramEvents = new Dictionary<string, UnityAction<Vector2, int>>();

    public static void StartListening(string eventName, UnityAction listener)
    {
        // On a missing name TryGetValue leaves thisEvent null, and null + listener is just the
        // listener, so the first listener needs no special case.
        events.TryGetValue(eventName, out UnityAction thisEvent);
        events[eventName] = thisEvent + listener;
    }

    public static void StopListening(string eventName, UnityAction listener)
    {
        if (events.TryGetValue(eventName, out UnityAction thisEvent))
        {
            // RemoveAll returns null when no listeners are left, and that null is stored under the
            // key.
            events[eventName] = (UnityAction)System.Delegate.RemoveAll(thisEvent, listener);
        }
    }

    public static void TriggerEvent(string eventName)
    {
        // The null check covers names whose listeners were all removed.
        if (events.TryGetValue(eventName, out UnityAction thisEvent) && thisEvent != null)
        {
            thisEvent.Invoke();
        }
    }

    /// <summary>
    /// "SendMessage" carries the texts shown to the player.
    /// </summary>
    public static void StartListeningWithString(string eventName, UnityAction<string> listener)
    {
        stringEvents.TryGetValue(eventName, out UnityAction<string> thisEvent);
        stringEvents[eventName] = thisEvent + listener;
    }

    public static void TriggerEventWithString(string eventName, string message)
    {
        if (stringEvents.TryGetValue(eventName, out UnityAction<string> thisEvent) && thisEvent != null)
        {
            thisEvent.Invoke(message);
        }
    }

    public static void StartListeningWithStringFloat(string eventName, UnityAction<string, float> listener)
    {
        stringFloatEvents.TryGetValue(eventName, out UnityAction<string, float> thisEvent);
        stringFloatEvents[eventName] = thisEvent + listener;
    }

    public static void TriggerEventWithStringFloat(string eventName, string key, float amount)
    {
        if (stringFloatEvents.TryGetValue(eventName, out UnityAction<string, float> thisEvent) && thisEvent != null)
        {
            thisEvent.Invoke(key, amount);
        }
    }

    /// <summary>
    /// The same pattern as StartListening, for events that carry a position and a layer.
    /// </summary>
    public static void StartListeningWithParam(string eventName, UnityAction<Vector2, int> listener)
    {
        paramEvents.TryGetValue(eventName, out UnityAction<Vector2, int> thisEvent);
        paramEvents[eventName] = thisEvent + listener;
    }

    public static void TriggerEventWithParameter(string eventName, Vector2 pos, int layer)
    {
        if (paramEvents.TryGetValue(eventName, out UnityAction<Vector2, int> thisEvent) && thisEvent != null)
        {
            thisEvent.Invoke(pos, layer);
        }
    }
}
