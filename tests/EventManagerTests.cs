/*
 * Exercises EventManager's static, name-keyed dispatch in three ways. Triggers and StopListening
 * on names nobody registered must be ignored. A listener may unregister itself mid-dispatch
 * without the others being skipped. The string, string-plus-float and position-plus-int forms each
 * deliver their arguments to their own listeners. Every name carries the class's prefix because
 * the registry is static and outlives each test instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The dispatch rules the game's events rest on.
public class EventManagerTests
{
    [Fact]
    public void UnknownNamesDoNothing()
    {
        // None of these calls may throw; the test passes simply by reaching its end.
        EventManager.TriggerEvent("EventManagerTests.Nobody");
        EventManager.StopListening("EventManagerTests.Never", () => { });
        EventManager.TriggerEventWithString("EventManagerTests.Nobody", "text");
        EventManager.TriggerEventWithStringFloat("EventManagerTests.Nobody", "key", 1);
        EventManager.TriggerEventWithParameter("EventManagerTests.Nobody", Vector2.zero, 25);
    }

    /// <summary>
    /// Instance fields start at zero for each test, since xUnit creates a new instance every time.
    /// </summary>
    int selfRemoving, other;
    void SelfRemoving() { selfRemoving++; EventManager.StopListening("EventManagerTests.BlocksFilled", SelfRemoving); }
    void Other() { other++; }

    [Fact]
    public void ListenerMayStopListeningDuringDispatch()
    {
        // Registered twice, as Barrel and Crucible do; stopping removes both.
        EventManager.StartListening("EventManagerTests.BlocksFilled", SelfRemoving);
        EventManager.StartListening("EventManagerTests.BlocksFilled", SelfRemoving);
        EventManager.StartListening("EventManagerTests.BlocksFilled", Other);

        EventManager.TriggerEvent("EventManagerTests.BlocksFilled");
        EventManager.TriggerEvent("EventManagerTests.BlocksFilled");

        // First trigger: both registrations of SelfRemoving run (1, then 2) and Other runs once;
        // the removal only shows in the second trigger, where Other alone runs (2).
        Assert.Equal(2, selfRemoving);
        Assert.Equal(2, other);
    }

    [Fact]
    public void ParameterFormsReachTheirListeners()
    {
        var got = new List<string>();
        EventManager.StartListeningWithString("EventManagerTests.SendMessage", text => got.Add(text));
        EventManager.StartListeningWithStringFloat("EventManagerTests.Tracking", (key, num) => got.Add(key + num));
        EventManager.StartListeningWithParam("EventManagerTests.SetPlayerSpawn", (pos, layer) => got.Add(pos.x + "," + pos.y + "@" + layer));

        EventManager.TriggerEventWithString("EventManagerTests.SendMessage", "Auto Saving...");
        EventManager.TriggerEventWithStringFloat("EventManagerTests.Tracking", "Jump", 1);
        EventManager.TriggerEventWithParameter("EventManagerTests.SetPlayerSpawn", new Vector2(3, 5), 26);

        // Listeners record in trigger order; the float 1 formats as "1" and the Vector2's
        // components as "3" and "5".
        Assert.Equal(new[] { "Auto Saving...", "Jump1", "3,5@26" }, got);
    }
}
