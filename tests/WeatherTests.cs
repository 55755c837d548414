/*
 * Checks the WeatherManager clock, the rain and the lighting in the running scene. Tests move the
 * clock with SetTime or currentTime and advance it with Engine.Run. They observe the results
 * through EventManager listeners, the TimeText label, the rain script and LightController's light
 * levels. LightAt reads layer 1 of LightController.lvs, and one test reads the private lightLevels
 * map by reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

// The Managers prefab's WeatherManager: the clock (a tenth of an hour a second by day, twice that
// by night), its events and text, rain rolled once an hour, and the light it pushes to the world.
public class WeatherTests : GameTest
{
    static WeatherManager Weather => WeatherManager.instance;

    static int LightAt(Vector2 cell) => LightController.instance.lvs[1][cell].lightLevel;

    [Fact]
    public void TheClockShowsTheTimeAndRaisesSunsetAndSunrise()
    {
        List<string> events = new List<string>();
        EventManager.StartListening("SunSet", () => events.Add("SunSet"));
        EventManager.StartListening("SunRise", () => events.Add("SunRise"));
        TextMeshProUGUI text = GameObject.Find("TimeText").GetComponent<TextMeshProUGUI>();
        // The scene starts at noon.
        Assert.Equal("12 : 00 PM", text.text);

        Weather.SetTime(19);
        Engine.Run(4.9f);
        Assert.Empty(events);
        // From 19:00, sunset fires between 4.9 s and 5.02 s and the label shows 8 : 00 PM; sunrise
        // follows 5.02 s after 5:00 with 6 : 00 AM.
        Engine.Run(0.12f);
        Assert.Equal(new[] { "SunSet" }, events);
        Assert.Equal("8 : 00 PM", text.text);

        Weather.SetTime(5);
        Engine.Run(5.02f);
        Assert.Equal(new[] { "SunSet", "SunRise" }, events);
        Assert.Equal("6 : 00 AM", text.text);
    }

    [Fact]
    public void RainStartsOnAnHoursRollAndStopsAfterItsLength()
    {
        // A fixed seed makes the rain rolls repeat, so the loop stops at the same step on every
        // run.
        Random.InitState(3);
        RainScript2D rain = GameObject.Find("Rain").GetComponent<RainScript2D>();
        List<float> intensities = new List<float>();
        EventManager.StartListening("RainChanged", () => intensities.Add(rain.RainIntensity));
        // Runs up to 100 steps of 5 s each and stops as soon as rain starts.
        for (int hours = 0; hours < 100 && !Weather.raining; hours++) Engine.Run(5, 0.1f);

        Assert.True(Weather.raining);
        Assert.InRange(Weather.rainLength, 60, 600);
        // Starting rain raises RainChanged once, with a positive intensity equal to the static
        // rainIntensity.
        Assert.Single(intensities);
        Assert.True(intensities[0] > 0);
        Assert.Equal(intensities[0], WeatherManager.rainIntensity);

        // Running for rainLength ends the rain and raises RainChanged a second time with 0.
        Engine.Run(Weather.rainLength, 0.5f);
        Assert.False(Weather.raining);
        Assert.Equal(new[] { intensities[0], 0f }, intensities);
        Assert.Equal(0f, WeatherManager.rainIntensity);
    }

    [Fact]
    public void TheSkyLightsTheTopsAndIsBrightByDayAndLavaLightsItsPitAtNight()
    {
        Vector2[] ground = { new Vector2(0, 0), new Vector2(1, -1), new Vector2(2, 0), new Vector2(6, 0) };
        foreach (Vector2 cell in ground) Place(cell, 0);
        Engine.Frame();
        // At noon the exposed top at (6, 0) has level 5.
        Assert.Equal(5, LightAt(new Vector2(6, 0)));
        Color noon = RenderSettings.skybox.GetColor("_Tint");

        Weather.SetTime(23);
        Engine.Run(5.1f);
        // At 23:00 plus 5.1 s the same top drops to 0.
        Assert.Equal(0, LightAt(new Vector2(6, 0)));
        // The sky darkens with it.
        Assert.True(RenderSettings.skybox.GetColor("_Tint").b < noon.b / 4);

        // Block 56 at (1, 0) makes its own cell 5 and its neighbours at (0, 0) and (1, -1) 4,
        // while (6, 0) stays at 0.
        Place(new Vector2(1, 0), 56);
        Engine.Run(5);
        Assert.Equal(5, LightAt(new Vector2(1, 0)));
        Assert.Equal(4, LightAt(new Vector2(0, 0)));
        Assert.Equal(4, LightAt(new Vector2(1, -1)));
        Assert.Equal(0, LightAt(new Vector2(6, 0)));
    }

    [Fact]
    public void TheColumnLightMapLightsEachColumnFromItsTopBlock()
    {
        // The light map of AddBlock without a layer: the sky lights each column's top, one level
        // less a cell away.
        BlockBase stone = (BlockBase)Item(0);
        LightController.instance.AddBlock(Place(new Vector2(1, 0), 0), stone);
        LightController.instance.AddBlock(Place(new Vector2(1, 1), 0), stone);
        // UpdateLight(1) recomputes the map before it is read.
        LightController.instance.UpdateLight(1);
        // lightLevels is private and read by its name through reflection, so renaming the field
        // breaks this test.
        var levels = (Dictionary<Vector2, LightController.LightingData>)typeof(LightController)
            .GetField("lightLevels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LightController.instance);
        Assert.Equal(5, levels[new Vector2(1, 1)].lightLevel);
        Assert.Equal(4, levels[new Vector2(1, 0)].lightLevel);
    }

    [Fact]
    public void AGameSavedInTheRainWithACropPlantedLoadsWithTheLightOfItsHour()
    {
        Place(new Vector2(6, 0), 0);
        Place(new Vector2(2, 1), 1);
        Place(new Vector2(2, 2), 211);
        Weather.StartRaining();
        // Stone at (6, 0), block 1 at (2, 1) with 211 above it, rain started and the clock at 23,
        // all before the restart.
        WeatherManager.currentTime = 23;

        Restart();

        // Right after the load, the light already matches hour 23.
        Assert.Equal(0, LightAt(new Vector2(6, 0)));
        Engine.Run(0.5f);
        // Half a second after the load, the block at (2, 1) shows dirtSprites[1].
        Assert.Same(WorldManager.instance.dirtSprites[1], Block(new Vector2(2, 1)).GetComponent<SpriteRenderer>().sprite);
    }
}
