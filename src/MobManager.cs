/*
 * Spawns mobs on a repeating timer and tracks the live ones by integer ID. Nothing spawns until
 * StartSpawner is called. Each SpawnMobs call picks one prefab and walks the entries of
 * lightController.lvs[1] in dictionary order. It places the mob on the first solid, dark tile that
 * is far enough from the player, has open space above it and has no tracked mob near it. A spawned
 * mob is registered both in baseMobs and with the light controller, and MobDestroyed undoes both.
 */
using System.Collections.Generic;
using UnityEngine;

public class MobManager : MonoBehaviour
{
    [SerializeField]
    private float minMobSpawnDistance = 4;
    [SerializeField]
    private float minPlayerSpawnDistance = 10;
    [SerializeField]
    private float mobSpawnRepeatTime;
    [SerializeField]
    private LightController lightController;
    [SerializeField]
    private GameObject player;
  
    private int spawnLightLevel;
    private int heightNeeded;
    private GameObject mobToSpawn;

    public List<ObjectAndAmount> mobsAndAmounts = new List<ObjectAndAmount>();

    private BaseMob baseMob;
    private Dictionary<int, BaseMob> baseMobs = new Dictionary<int, BaseMob>();

    private Vector2 testPos;
    void Start()
    {
        // The cast truncates the base light level, and tiles whose light level is at or below it
        // count as dark enough.
        spawnLightLevel = (int)LightController.instance.baseLightLevel;
        lightController = LightController.instance;
    }

    public void StartSpawner()
    {
        // Invoked by method name, so renaming SpawnMobs stops spawning without a compile error;
        // the first call comes after 5 seconds.
        InvokeRepeating("SpawnMobs", 5, mobSpawnRepeatTime);
    }

    public void MobDestroyed(int id)
    {
        // Unknown or already-removed IDs are ignored.
        if(baseMobs.ContainsKey(id))
        {
            lightController.RemoveBodyToBeLit(baseMobs[id].transform);
            baseMobs.Remove(id);
        }
    }
    
    public void SpawnMobs()
    {
        mobToSpawn = RandomObjectSelector.instance.GetRandomObjectFromDropChances(mobsAndAmounts, 0);

        // An object named "NULL" from the selector means no mob spawns this tick.
        if(mobToSpawn.name != "NULL")
        {
            baseMob = mobToSpawn.GetComponent<BaseMob>();

            heightNeeded = baseMob.height;

            foreach(KeyValuePair<Vector2, LightController.LightingData> pair in lightController.lvs[1])
            {
                if(!pair.Value.airBlock)
                {
                    if(pair.Value.lightLevel <= spawnLightLevel)
                    {
                        bool foundLocation = true;

                        testPos = pair.Key;

                        if(Vector2.Distance(player.transform.position, testPos) < minPlayerSpawnDistance)
                        {
                            continue;
                        }

                        if(foundLocation)
                        {
                            // Checks the heightNeeded tiles directly above; a tile missing from
                            // the dictionary counts as open, e.g. height 2 on tile (5,3) tests
                            // (5,4) and (5,5).
                            for (int i = 0; i < heightNeeded; i++)
                            {
                                testPos.y++;

                                if(lightController.lvs[1].ContainsKey(testPos))
                                {
                                    if(!lightController.lvs[1][testPos].airBlock)
                                    {
                                        foundLocation = false;
                                        break;
                                    }
                                }
                            }
                        }
                        
                        if(foundLocation)
                        {
                            foreach (int index in baseMobs.Keys)
                            {
                                // Distance is measured from the ground tile, not from the raised
                                // spawn point.
                                if(Vector2.Distance(pair.Key, baseMobs[index].gameObject.transform.position) < minMobSpawnDistance)
                                {
                                    foundLocation = false;
                                    break;
                                }
                            }
                        }

                        if(foundLocation)
                        {
                            // heightNeeded / 2 is integer division, so a height-3 mob on tile
                            // (5,3) appears at (5,5).
                            GameObject mob = Instantiate(mobToSpawn, pair.Key + new Vector2(0, 1 + (heightNeeded / 2)), Quaternion.identity, this.transform);
                            BaseMob baseMob = mob.GetComponent<BaseMob>();
                            int freeID = Utilities.FirstFreeMob(baseMobs, 0);

                            baseMob.Init(player, freeID, this, WeatherManager.instance.GetIsDay());
                            baseMobs.Add(freeID, baseMob);

                            lightController.AddBodyToBeLit(mob.transform, baseMob.bodyRenderers);

                            // At most one mob is spawned per call.
                            break;
                        }
                    }
                }
            }
        }
    }
}
