/*
 * Checks what the player sees after frames run: the camera's position, material _Transparency and
 * layer markers after layer panel presses, the zoom camera and ZoomImage while a touch is held,
 * and the GUI labels and UnityBugReporting.reports after runs at fixed frame times. Input is set
 * through the Input stub and time through Engine.Run and Engine.Frame.
 */
using Unity.Cloud.BugReporting.Plugin;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// What the player sees: the camera on the player, the depth layers faded around the one worked on,
// the layer markers, the magnifier under a finger, and the frame-rate display and monitor.
public class CameraTests : GameTest
{
    [Fact]
    public void TheCameraEasesOntoThePlayer()
    {
        Floor();
        // After 0.1 s the camera has gone only part of the way; after 3 s more it sits on the
        // player to one decimal, keeping z at -10.
        player.transform.position = new Vector3(5, 1.5f, 0);
        Engine.Run(0.1f);
        Assert.InRange(Camera.main.transform.position.x, 0.1f, 4f);

        Engine.Run(3f);
        Assert.Equal(5f, Camera.main.transform.position.x, 1);
        Assert.Equal(1.5f, Camera.main.transform.position.y, 1);
        Assert.Equal(-10f, Camera.main.transform.position.z);
    }

    [Fact]
    public void PickingALayerFadesTheOthersAndTheLayerDisplayMarksItsBlocks()
    {
        Vector2 cell = new Vector2(3, 2);
        // Two blocks on one cell, whose markers are later read at layers 1 and 2.
        Material other = Place(cell, 0, 26).GetComponent<SpriteRenderer>().material, picked = Place(cell, 0, 27).GetComponent<SpriteRenderer>().material;

        Press("LayerPanel/Layers/Layer2");
        // With Layer2 picked, its block's material has _Transparency 0.98 and the other's 0.4; the
        // Transparency button sets the other back to 1.
        Assert.Equal(0.98f, picked.GetFloat("_Transparency"), 4);
        Assert.Equal(0.4f, other.GetFloat("_Transparency"), 4);
        Press("LayerPanel/Transparency");
        Assert.Equal(1f, other.GetFloat("_Transparency"));

        var markers = VFXManager.instance.LayerDispRendererArray;
        // Markers start hidden; the first LayerDisplay press shows only the picked layer's marker,
        // the second shows both.
        Assert.False(markers[1][cell].enabled || markers[2][cell].enabled);
        Press("LayerPanel/Effects/LayerDisplay");
        Assert.False(markers[1][cell].enabled);
        Assert.True(markers[2][cell].enabled);
        Press("LayerPanel/Effects/LayerDisplay");
        Assert.True(markers[1][cell].enabled && markers[2][cell].enabled);

        // A block broken and placed again: its marker goes with it, the new one shows as the display stands.
        SpriteRenderer marker = markers[1][cell];
        Break(cell);
        Place(cell, 0, 26);
        Engine.Frame();
        // Unity's overloaded == makes a destroyed renderer equal null, so this checks that the old
        // marker was destroyed.
        Assert.True(marker == null);
        Assert.True(markers[1][cell].enabled);
    }

    [Fact]
    public void AFingerOnTheWorldShowsTheMagnifierOverIt()
    {
        Floor();
        Vector2 cell = new Vector2(2, 1), finger = Screen(cell);
        Camera zoom = Camera.main.transform.Find("ZoomCamera").GetComponent<Camera>();
        Input.SetTouches(new Touch { position = finger });
        Engine.Run(0.1f);
        Assert.True(zoom.enabled);
        Assert.InRange(Vector3.Distance(new Vector3(2, 1, -13.5f), zoom.transform.position), 0f, 0.001f);
        // The culling mask has exactly bits 26 and 1 set.
        Assert.Equal(1 << 26 | 1 << 1, zoom.cullingMask);
        Assert.True(Ui("ZoomImage").activeSelf);
        Assert.Equal(finger.y + 10.8f, Ui("ZoomImage").transform.position.y, 2);

        // With no touches left, one frame turns the zoom camera off and hides ZoomImage.
        Input.SetTouches();
        Engine.Frame();
        Assert.False(zoom.enabled);
        Assert.False(Ui("ZoomImage").activeSelf);
    }

    [Fact]
    public void TheFrameRateIsShownAndOnlyALongUnbrokenSlowStretchIsReported()
    {
        UnityBugReporting.reports.Clear();
        Engine.Run(5f, 0.05f);
        // GUI.labels holds only the last OnGUI pass, so this reads the display for the 0.05 s
        // frames.
        Assert.Contains("50.0 ms (20 fps)", GUI.labels);

        // 9 s of 0.1 s frames files nothing, and the single Engine.Frame breaks the stretch;
        // carried on to 11 s unbroken, exactly one report is filed.
        Engine.Run(9f, 0.1f);
        Engine.Frame();
        Engine.Run(9f, 0.1f);
        Assert.Empty(UnityBugReporting.reports);
        Engine.Run(2f, 0.1f);
        Assert.Equal(new[] { "FramerateMonitor" }, UnityBugReporting.reports);
    }
}
