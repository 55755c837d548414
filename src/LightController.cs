/*
 * Works out how bright each block should look and writes it to the renderer's "_SelfIllum"
 * property as a level divided by numLightLevels. There are two paths. The older path uses
 * AddBlock(go, blockBase), UpdateLight and UpdateLightSource on lightLevels and highestBlocks. The
 * per-layer path uses the four-argument AddBlock, AddLightSource and RemoveBlock to fill lvs and
 * lightSources, then CallUpdate relights everything. That relighting starts from the top block of
 * each column at rawLightLevel and from each light source, then spreads outwards. Bodies
 * registered through AddBodyToBeLit take the level of the cell they stand in on layer 26.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightController : MonoBehaviour
{
    /// <summary>
    /// Created on the first two-argument AddBlock call and reused by it and by UpdateLight.
    /// </summary>
    MaterialPropertyBlock _propBlock;
    /// <summary>
    /// The greatest y, cut to an int, of any block passed to the two-argument AddBlock.
    /// </summary>
    int highestBlock = 0;
    public static LightController instance;
    public float numLightLevels = 5;

    bool start = true;

    Dictionary<Vector2, LightingData> lightLevels = new Dictionary<Vector2, LightingData>(); //All blocks with only the highest block having light
    Dictionary<float, float> highestBlocks = new Dictionary<float, float>(); //keeps track of highest blocks in each vertical layer

    /// <summary>
    /// Light per block, one map per layer 25 to 29 (index layer - 25), then the fill-object layers
    /// 30 and 31.
    /// </summary>
    public Dictionary<Vector2, LightingData>[] lvs = { new Dictionary<Vector2, LightingData>(), new Dictionary<Vector2, LightingData>(), new Dictionary<Vector2, LightingData>(), new Dictionary<Vector2, LightingData>(), new Dictionary<Vector2, LightingData>(), new Dictionary<Vector2, LightingData>(), new Dictionary<Vector2, LightingData>() };
    /// <summary>
    /// Per layer, with the same index as lvs, maps a cell to its brightness from 0 to 1. CallUpdate
    /// scales that by numLightLevels.
    /// </summary>
    Dictionary<Vector2, float>[] lightSources = { new Dictionary<Vector2, float>(), new Dictionary<Vector2, float>(), new Dictionary<Vector2, float>(), new Dictionary<Vector2, float>(), new Dictionary<Vector2, float>(), new Dictionary<Vector2, float>(), new Dictionary<Vector2, float>() };
    /// <summary>
    /// Keyed by the body's transform, so adding a body again replaces its renderers.
    /// </summary>
    Dictionary<Transform, SpriteRenderer[]> bodiesToBeLit = new Dictionary<Transform, SpriteRenderer[]>();
    public float baseLightLevel = 1;
    public float bottomMaxPub;
    /// <summary>
    /// Sky brightness from 0 to 1. It is only stored here and takes effect at the next CallUpdate.
    /// </summary>
    float rawLightLevel = 1;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// A block is lit fully only when it is the first in its column or higher than the column's top
    /// so far; every other block gets 0. The earlier top block keeps its level.
    /// </summary>
    public void AddBlock(GameObject go, BlockBase blockBase)
    {
        int lightSource = 0;

        if (start)
        {
            _propBlock = new MaterialPropertyBlock();
            start = false;
        }

        if (highestBlocks.ContainsKey(go.transform.position.x))
        {
            if (go.transform.position.y > highestBlocks[go.transform.position.x])
            {
                highestBlocks[go.transform.position.x] = go.transform.position.y;
                if(highestBlock < go.transform.position.y)
                {
                    highestBlock = (int)go.transform.position.y;
                }
                lightSource = (int)numLightLevels;
            }
        }
        else
        {   
            highestBlocks.Add(go.transform.position.x, go.transform.position.y);
            if (highestBlock < go.transform.position.y)
            {
                highestBlock = (int)go.transform.position.y;
            }
            lightSource = (int)numLightLevels;
        }

        if (lightLevels.ContainsKey(go.transform.position))
        {
            lightLevels[go.transform.position] = new LightingData(go.GetComponent<Renderer>(), lightSource, blockBase.transparency, false);
        }
        else
        {
            lightLevels.Add(go.transform.position, new LightingData(go.GetComponent<Renderer>(), lightSource, blockBase.transparency, false));
        }

        //propblock
        lightLevels[go.transform.position].renderer.GetPropertyBlock(_propBlock);

        // A source level of 5 with numLightLevels 5 gives 1; a level of 0 gives 0.
        _propBlock.SetFloat("_SelfIllum", lightSource / numLightLevels);
        lightLevels[go.transform.position].renderer.SetPropertyBlock(_propBlock);
    }

    /// <summary>
    /// Clears every stored level, floods light from each column's top block at lightLevel times
    /// numLightLevels, then writes the result to every entry that is not air.
    /// </summary>
    public void UpdateLight(float lightLevel)
    {
        foreach (LightingData data in lightLevels.Values) //reset lighting levels
        {
            data.lightLevel = 0;
            data.lightSet = false;
        }

        foreach (KeyValuePair<float, float> kv in highestBlocks) //update lighting levels
        {
            UpdateLightSource(new Vector2(kv.Key, kv.Value), (int)(lightLevel*numLightLevels));
        }

        foreach(LightingData data in lightLevels.Values) //update propblocks
        {
            if (!data.airBlock)
            {
                data.renderer.GetPropertyBlock(_propBlock);
                _propBlock.SetFloat("_SelfIllum", data.lightLevel / numLightLevels);
                data.renderer.SetPropertyBlock(_propBlock);
            }
        }
    }

    /// <summary>
    /// Breadth-first walk over the four side neighbours. Each reached cell is set to its parent's
    /// level minus one.
    /// </summary>
    void UpdateLightSource(Vector2 pos, int lightLevel)
    {
        List<Vector2> visited = new List<Vector2>();
        Queue<Vector2> positions = new Queue<Vector2>();

        positions.Enqueue(pos);
        visited.Add(pos);

        if (lightLevels[pos].lightLevel < lightLevel)
            lightLevels[pos].lightLevel = lightLevel;

        lightLevels[pos].lightSet = true;

        while(positions.Count > 0)
        {
            Vector2 cen = positions.Dequeue();
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    int propedX = (int)cen.x + x;
                    int propedY = (int)cen.y + y;
                    if (x == 0 || y == 0)
                    {
                        if (propedX >= 0 && propedX < numLightLevels && propedY >= 0 && propedY < numLightLevels && 
                            !visited.Contains(new Vector2(propedX, propedY)))
                        {
                            visited.Add(new Vector2(propedX, propedY));
                            // A cell not yet known is added as an air entry one level lower, but
                            // it is not queued, so light goes no further through it.
                            if (!lightLevels.ContainsKey(new Vector2(propedX, propedY)))
                                lightLevels.Add(new Vector2(propedX, propedY), new LightingData(null, lightLevel - 1, 1f, true));
                            else
                            {
                                lightLevels[new Vector2(propedX, propedY)].lightLevel = lightLevels[cen].lightLevel - 1;
                                positions.Enqueue(new Vector2(propedX, propedY));
                            }
                        }
                    }
                }
            }
        }
        Debug.Log(visited.Count);
    }

    /// <summary>
    /// Registers a block on a layer with its transparency; an existing entry is replaced, so a light
    /// source there becomes a plain block again.
    /// </summary>
    public void AddBlock(GameObject go, BlockBase blockBase, bool fromFile, int layer)
    {
        // Layer 25 maps to index 0, so layer 26 is index 1, up to layer 31 at index 6.
        lvs[layer - (int)LayerTypes.BACK_BLOCK][go.transform.position] = new LightingData(go.GetComponent<Renderer>(), 0, blockBase.transparency, false);
        lightSources[layer - (int)LayerTypes.BACK_BLOCK].Remove(go.transform.position);
        // While loading from file the relight is skipped and waits for a later CallUpdate.
        if (!fromFile)
        {
            CallUpdate();
        }
    }

    public void RemoveBlock(Vector2 pos, int layer)
    {
        lvs[layer - (int)LayerTypes.BACK_BLOCK].Remove(pos);
        lightSources[layer - (int)LayerTypes.BACK_BLOCK].Remove(pos);
        // Unlike the adding methods, removal relights at once.
        CallUpdate();
    }

    /// <summary>
    /// A block that gives light, lightLevel 0 to 1 of numLightLevels.
    /// </summary>
    public void AddLightSource(Vector2 pos, float lightLevel, GameObject go, BlockBase blockBase, int layer, bool fromFile)
    {
        // This must come before the source is recorded, because AddBlock clears any source on the
        // cell. Passing true stops AddBlock from relighting before the source exists.
        AddBlock(go, blockBase, true, layer);
        lightSources[layer - (int)LayerTypes.BACK_BLOCK][pos] = lightLevel;
        if (!fromFile)
        {
            CallUpdate();
        }
    }

    public void UpdateRawLightLevel(float lightLevel)
    {
        rawLightLevel = lightLevel;
    }

    public void AddBodyToBeLit(Transform body, SpriteRenderer[] renderers)
    {
        bodiesToBeLit[body] = renderers;
    }

    public void RemoveBodyToBeLit(Transform body)
    {
        bodiesToBeLit.Remove(body);
    }

    /// <summary>
    /// Relights every layer: the sky lights the highest block of each column and the cell above it,
    /// light sources their own cell, and light spreads through air and see-through blocks one level
    /// less per cell. Bodies take the light of their cell on layer 26.
    /// </summary>
    public void CallUpdate()
    {
        // One property block serves every renderer, because Shade refills it from each renderer
        // before setting the value.
        MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
        for (int i = 0; i < lvs.Length; i++)
        {
            Dictionary<Vector2, int> levels = new Dictionary<Vector2, int>();
            Queue<Vector2> positions = new Queue<Vector2>();
            Dictionary<float, float> tops = new Dictionary<float, float>();
            // Finds the highest y in each column x of this layer.
            foreach (Vector2 pos in lvs[i].Keys)
            {
                if (!tops.ContainsKey(pos.x) || pos.y > tops[pos.x])
                {
                    tops[pos.x] = pos.y;
                }
            }
            foreach (KeyValuePair<float, float> top in tops)
            {
                // With rawLightLevel 1 and numLightLevels 5, both the top block and the air cell
                // above it start at level 5.
                Light(levels, positions, new Vector2(top.Key, top.Value), (int)(rawLightLevel * numLightLevels));
                Light(levels, positions, new Vector2(top.Key, top.Value + 1), (int)(rawLightLevel * numLightLevels));
            }
            foreach (KeyValuePair<Vector2, float> source in lightSources[i])
            {
                Light(levels, positions, source.Key, (int)(source.Value * numLightLevels));
            }
            while (positions.Count > 0)
            {
                Vector2 cen = positions.Dequeue();
                LightingData data;
                // A block with transparency 0 that is not a light source keeps its own level but
                // passes no light on.
                if (lvs[i].TryGetValue(cen, out data) && data.transparency == 0 && !lightSources[i].ContainsKey(cen))
                {
                    continue;
                }
                // A cell at level 5 offers 4 to each side. Light drops those offers that are not
                // higher than what the neighbour already has, so levels fall by one per step until
                // they reach 0.
                Light(levels, positions, cen + Vector2.up, levels[cen] - 1);
                Light(levels, positions, cen + Vector2.down, levels[cen] - 1);
                Light(levels, positions, cen + Vector2.left, levels[cen] - 1);
                Light(levels, positions, cen + Vector2.right, levels[cen] - 1);
            }
            foreach (KeyValuePair<Vector2, LightingData> pair in lvs[i])
            {
                // A block that no light reached gets 0 here.
                levels.TryGetValue(pair.Key, out pair.Value.lightLevel);
                if (pair.Value.renderer != null)
                {
                    Shade(pair.Value.renderer, pair.Value.lightLevel, propBlock);
                }
            }
            // Index 1 is layer 26, the layer whose levels light the bodies.
            if (i == 1)
            {
                foreach (KeyValuePair<Transform, SpriteRenderer[]> body in bodiesToBeLit)
                {
                    int level;
                    // A body's position is rounded to the nearest cell. For example, (3.4, 7.6)
                    // reads the level of cell (3, 8).
                    levels.TryGetValue(new Vector2(Mathf.Round(body.Key.position.x), Mathf.Round(body.Key.position.y)), out level);
                    foreach (Renderer renderer in body.Value)
                    {
                        Shade(renderer, level, propBlock);
                    }
                }
            }
        }
    }

    void Light(Dictionary<Vector2, int> levels, Queue<Vector2> positions, Vector2 pos, int level)
    {
        int current;
        // Only a positive level that beats the cell's current level is kept and queued. This ends
        // the spread and lets a brighter path overwrite a dimmer one.
        if (level > 0 && (!levels.TryGetValue(pos, out current) || current < level))
        {
            levels[pos] = level;
            positions.Enqueue(pos);
        }
    }

    void Shade(Renderer renderer, int level, MaterialPropertyBlock propBlock)
    {
        renderer.GetPropertyBlock(propBlock);
        // numLightLevels is a float, so level 3 of 5 gives 0.6 and not 0.
        propBlock.SetFloat("_SelfIllum", level / numLightLevels);
        renderer.SetPropertyBlock(propBlock);
    }

public class LightingData
{
    public Renderer renderer;
    public int lightLevel;
    public float transparency;
    public bool airBlock;
    /// <summary>
    /// Set true by UpdateLightSource for the cell a flood starts from, and cleared by UpdateLight
    /// before each pass.
    /// </summary>
    public bool lightSet;

    /// <summary>
    /// Builds an air entry, with no renderer to shade.
    /// </summary>
    public LightingData(int lightLevel, float transparency)
    {
        this.renderer = null;
        this.lightLevel = lightLevel;
        this.transparency = transparency;
        this.airBlock = true;
        this.lightSet = false;
    }

    public LightingData(Renderer renderer, int lightLevel, float transparency, bool airBlock)
    {
        this.renderer = renderer;
        this.lightLevel = lightLevel;
        this.transparency = transparency;
        this.airBlock = airBlock;
        this.lightSet = false;
    }
}
}
