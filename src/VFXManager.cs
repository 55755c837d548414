/*
 * Controls how the tile layers look. It fades every layer except the active one by writing a
 * "_Transparency" shader float on each tile renderer that WorldManager keeps per layer, and on
 * same-layer child sprites. It also keeps a separate set of overlay sprites per layer and
 * position, which it hides, shows for the current layer only, or shows for all layers. Awake
 * subscribes to TileAdded and LevelLoaded. No fading happens on tile additions until LevelLoaded
 * has run SetLoaded, which does a first pass with layer 1 active. Toggle methods for transparency,
 * the effects menu and the overlay mode all re-apply state through the same fade and enable
 * helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs a tile renderer with its own transparency factor; a factor of 0 is treated as none, and
/// the fade formulas then use the plain base value.
/// </summary>
[System.Serializable]
public class RenderFloat
{
    public SpriteRenderer rend;
    public float transparency;
    public RenderFloat(SpriteRenderer rend, float transparency)
    {
        this.rend = rend;
        this.transparency = transparency;
    }
}

/// <summary>
/// Maps a name to a particle system prefab so AttachParticleSystem can look effects up by string.
/// </summary>
[System.Serializable]
public class ParticleSystemString
{
    public ParticleSystem ps;
    public string name;

    public ParticleSystemString(ParticleSystem ps, string name)
    {
        this.ps = ps;
        this.name = name;
    }
}

public class VFXManager : MonoBehaviour
{
    #region Inspector Fields
    public Transform playerHead;
    public Camera sceneCamera;
    [Range(0, 200)] public float transparancyValue;
    public bool transparencyEnabled = true;
    public Image transparencyImage;
    public Image buttonIcon;

    public Color[] layerColors = new Color[5];
    public Sprite[] layerSprites = new Sprite[5];
    #endregion Inspector Fields

    #region Public Fields
    public static VFXManager instance;

    public List<ParticleSystemString> vfxParticleSystems;

    /// <summary>
    /// One dictionary per layer index, keyed by tile position, holding that tile's overlay
    /// renderer; the enable and disable loops walk indices 0 to 4.
    /// </summary>
    public Dictionary<Vector2, SpriteRenderer>[] LayerDispRendererArray = new Dictionary<Vector2, SpriteRenderer>[] { new Dictionary<Vector2, SpriteRenderer>(), new Dictionary<Vector2, SpriteRenderer>(), new Dictionary<Vector2, SpriteRenderer>(), new Dictionary<Vector2, SpriteRenderer>(), new Dictionary<Vector2, SpriteRenderer>(), new Dictionary<Vector2, SpriteRenderer>() };
    #region LayerDisplayInspectorFields
    public Animator LayersAnimator;
    public Animator EffrectsAnimator;
    public Image[] singleLayerDot;
    #endregion
    #endregion Public Fields

    /// <summary>
    /// The active layer, starting at 1; it indexes layerColors and both renderer arrays, so it must
    /// stay within their bounds.
    /// </summary>
    int currentLayer = 1;
    /// <summary>
    /// Defaults to OFF, the first enum member, so overlays start out hidden.
    /// </summary>
    private LayerDisplayMode displayMode;
    private bool layerDisplayEnabled;
    bool menuOpened;
    bool loaded;

    private void Awake()
    {
        instance = this;
        EventManager.StartListeningWithParam("TileAdded", CheckBlockAdded);
        EventManager.StartListening("LevelLoaded", SetLoaded);

        // Runs in Awake, so buttonIcon, layerColors and singleLayerDot must already be assigned in
        // the inspector.
        UpdateIconColourToMatchLayer(currentLayer);
    }

    void SetLoaded()
    {
        loaded = true;
        FadeAllOtherLayers(1);
    }

    /// <summary>
    /// The pos and layer arguments are not used: any added tile triggers a full re-fade and a
    /// re-application of the current overlay mode, while OFF leaves the overlays untouched.
    /// </summary>
    void CheckBlockAdded(Vector2 pos, int layer)
    {
        if (transparencyEnabled && loaded)
        {
            FadeAllOtherLayers(currentLayer);
        }

        if (displayMode == LayerDisplayMode.ALL)
        {
            EnableAllLayerDisplay();
        }
        else if (displayMode == LayerDisplayMode.SINGLE)
        {
            EnableSingleLayerDisplay(currentLayer);
        }
    }
    public void UpdateIconColourToMatchLayer(int layer)
    {
        buttonIcon.color = layerColors[layer];
        // The first dot is recoloured only while it is visible and the mode is SINGLE, so it
        // follows the current layer.
        if (singleLayerDot[0].gameObject.activeSelf && displayMode == LayerDisplayMode.SINGLE)
        {
            singleLayerDot[0].color = layerColors[layer];
        }
    }

    /// <summary>
    /// Stores activeLayer as the current layer, so later refreshes such as CheckBlockAdded and
    /// EnableDisableTransparency reuse it.
    /// </summary>
    public void FadeAllOtherLayers(int activeLayer)
    {
        currentLayer = activeLayer;
        if (displayMode == LayerDisplayMode.SINGLE)
        {
            EnableSingleLayerDisplay(currentLayer);
        }
        if (transparencyEnabled)
        {
            for (int i = 0; i < WorldManager.instance.RendererArray.Length; i++)
            {
                if (i != activeLayer)
                {
                    foreach (RenderFloat item in WorldManager.instance.RendererArray[i].Values)
                    {
                        if (item.transparency != 0)
                        {
                            // activeLayer is an int divided by a float, so the division is in
                            // floating point. For example, with a factor of 0.5, transparancyValue
                            // 20 and active layer 2, this gives 0.6*0.5 - 2/20 = 0.2. A
                            // transparancyValue of 0 yields an infinite term rather than an
                            // exception.
                            item.rend.material.SetFloat("_Transparency", 0.6f * item.transparency - activeLayer / transparancyValue);
                        }
                        else
                        {
                            // With no stored factor, the divisor here is a fixed 10: for active
                            // layer 2 the result is 0.6 - 0.2 = 0.4.
                            item.rend.material.SetFloat("_Transparency", 0.6f - activeLayer / 10f);
                        }


                        // Only children on the same GameObject layer as the tile, and with a
                        // SpriteRenderer, are faded along with it; other children keep their
                        // current value.
                        GameObject itemObj = item.rend.gameObject;
                        if (itemObj.transform.childCount >= 1)
                        {

                            for (int j = 0; j < itemObj.transform.childCount; ++j)
                            {
                                if (itemObj.transform.GetChild(j).gameObject.layer == itemObj.layer)
                                {
                                    if (itemObj.transform.GetChild(j).GetComponent<SpriteRenderer>())
                                    {
                                        Renderer childSpriteRend = itemObj.transform.GetChild(j).GetComponent<SpriteRenderer>();

                                        if (item.transparency != 0)
                                        {
                                            childSpriteRend.material.SetFloat("_Transparency", 0.6f * item.transparency - activeLayer / transparancyValue);
                                        }
                                        else
                                        {
                                            childSpriteRend.material.SetFloat("_Transparency", 0.6f - activeLayer / transparancyValue);

                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            // The active layer uses a base of 1 instead of 0.6, so its tiles stay more opaque than
            // the rest. It is still reduced by activeLayer / transparancyValue, e.g. 1 - 2/20 =
            // 0.9.
            foreach (RenderFloat tile in WorldManager.instance.RendererArray[activeLayer].Values)
            {
                if (tile.transparency != 0)
                {
                    tile.rend.material.SetFloat("_Transparency", 1 * tile.transparency - activeLayer / transparancyValue);
                }
                else
                {
                    tile.rend.material.SetFloat("_Transparency", 1 - activeLayer / transparancyValue);
                }

                GameObject itemObj = tile.rend.gameObject;
                if (itemObj.transform.childCount >= 1)
                {

                    for (int j = 0; j < itemObj.transform.childCount; ++j)
                    {
                        if (itemObj.transform.GetChild(j).gameObject.layer == itemObj.layer)
                        {
                            Renderer childSpriteRend = itemObj.transform.GetChild(j).GetComponent<SpriteRenderer>();
                            if (childSpriteRend != null)
                            {
                                if (tile.transparency != 0)
                                {
                                    childSpriteRend.material.SetFloat("_Transparency", 1 * tile.transparency - activeLayer / transparancyValue);
                                }
                                else
                                {
                                    childSpriteRend.material.SetFloat("_Transparency", 1 - activeLayer / transparancyValue);
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // With transparency off, each tile on layers 0 to 4 gets its own factor, or 1 when
            // none is stored. This branch sets tile renderers only, not their children.
            for (int i = 0; i < 5; i++) //loops of each layer
            {
                foreach (RenderFloat item in WorldManager.instance.RendererArray[i].Values) //loops of each tile in the current layer
                {
                    if (item.transparency != 0)
                    {
                        item.rend.material.SetFloat("_Transparency", 1 * item.transparency);
                    }
                    else
                    {
                        item.rend.material.SetFloat("_Transparency", 1);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Re-applying the fade after flipping the flag updates every renderer at once; the button
    /// image shows red while transparency is off.
    /// </summary>
    public void EnableDisableTransparency()
    {
        if (transparencyEnabled)
        {
            transparencyEnabled = false;
            transparencyImage.color = Color.red;
        }
        else
        {
            transparencyEnabled = true;
            transparencyImage.color = Color.white;
        }
        FadeAllOtherLayers(currentLayer);
    }
    public void HideShowEffectsMenu()
    {
        // menuOpened starts false, so the first call plays the show animations and the next plays
        // the hide animations.
        if (!menuOpened)
        {
            EffrectsAnimator.Play("EffectsPanelShow");
            LayersAnimator.Play("LayersPanelShow");
            menuOpened = true;
        }
        else
        {
            EffrectsAnimator.Play("EffectsPanelHide");
            LayersAnimator.Play("LayersPanelHide");
            menuOpened = false;
        }
    }
    /// <summary>
    /// Dictionary.Add throws if this layer already has an overlay at pos, so callers must remove
    /// the old one first through RemoveRendFromDict.
    /// </summary>
    public void SetupLayerDisplay(SpriteRenderer rend, int layer, Vector2 pos)
    {
        rend.sprite = layerSprites[layer];
        rend.color = layerColors[layer];
        rend.sortingLayerName = "FrontEffects";
        LayerDispRendererArray[layer].Add(pos, rend);
    }
    /// <summary>
    /// Hides all overlays on layers 0 to 4, then enables only the active layer's set.
    /// </summary>
    private void EnableSingleLayerDisplay(int activeLayer)
    {
        for (int i = 0; i < 5; ++i)
        {
            foreach (Renderer rend in LayerDispRendererArray[i].Values)
            {
                rend.enabled = false;
            }
        }


        foreach (Renderer rend in LayerDispRendererArray[activeLayer].Values)
        {
            rend.enabled = true;
        }
    }
    private void EnableAllLayerDisplay()
    {
        for (int i = 0; i < 5; ++i)
        {
            foreach (Renderer rend in LayerDispRendererArray[i].Values)
            {
                rend.enabled = true;
            }
        }
    }
    private void DisableLayerDisplay()
    {
        for (int i = 0; i < 5; ++i)
        {
            foreach (Renderer rend in LayerDispRendererArray[i].Values)
            {
                rend.enabled = false;
            }
        }
    }
    /// <summary>
    /// Cycles OFF, SINGLE, ALL, then back to OFF. The +1 step relies on the enum's declaration
    /// order.
    /// </summary>
    public void ChangeLayerDisplay()
    {
        if (displayMode == LayerDisplayMode.ALL)
        {
            displayMode = LayerDisplayMode.OFF;
        }
        else
        {
            displayMode = displayMode + 1;
        }

        switch (displayMode)
        {
            case LayerDisplayMode.OFF:
                DisableLayerDisplay();
                EffrectsAnimator.Play("SetLayerDispOff", 1);
                singleLayerDot[0].color = Color.white;
                singleLayerDot[1].color = Color.white;
                singleLayerDot[2].color = Color.white;
                break;
            case LayerDisplayMode.SINGLE:
                EnableSingleLayerDisplay(currentLayer);
                EffrectsAnimator.StopPlayback();
                // Plays on animator layer 1 from normalized time 1, so the single-layer state
                // opens at its end pose.
                EffrectsAnimator.Play("SetSingleLayerDispOn", 1, 1f);
                singleLayerDot[0].color = layerColors[currentLayer];
                break;
            case LayerDisplayMode.ALL:
                EnableAllLayerDisplay();
                EffrectsAnimator.Play("SetLayerDispOn", 1);
                singleLayerDot[0].color = layerColors[0];
                singleLayerDot[1].color = layerColors[1];
                singleLayerDot[2].color = layerColors[2];
                break;
        }
        // Each mode change sends one count to the tracking event under a fixed stat name.
        EventManager.TriggerEventWithStringFloat("Tracking", "Layer Display Settings", 1);
    }
    /// <summary>
    /// A missing position is ignored, so repeat removals are harmless.
    /// </summary>
    public void RemoveRendFromDict(int layer, Vector2 pos)
    {
        if (LayerDispRendererArray[layer].ContainsKey(pos))
        {
            LayerDispRendererArray[layer].Remove(pos);
        }
    }

    public ParticleSystem AttachParticleSystem(string psName, Transform parent, Vector2 pos, int layer)
    {
        ParticleSystem ps = null;
        // The first entry with a matching name wins; if none matches, the method returns null and
        // nothing is created.
        foreach (ParticleSystemString pss in vfxParticleSystems)
        {
            if (pss.name == psName)
            {
                ps = pss.ps;
                break;
            }
        }
        if (ps != null)
        {
            ParticleSystem particle = Instantiate(ps, parent);

            if (particle != null)
            {
                // The Vector2 is assigned as a world position, so z becomes 0.
                particle.transform.position = pos;
                particle.gameObject.layer = layer;
                Renderer rend = particle.GetComponent<Renderer>();
                // The sorting order is the negated layer index, e.g. layer 3 gives -3, so
                // particles on higher layers draw behind those on lower ones.
                rend.sortingOrder = layer * -1;
                return particle;
            }

        }
        return null;

    }

    enum LayerDisplayMode
    {
        OFF,
        SINGLE,
        ALL
    }
}
