/*
 * Grows a crop through stages 0 to 3 on a soil block, on timers that run only by day with open sky
 * above and twice as fast while the soil is watered. Every stage change, pause, watering and timer
 * start is written into the plant's save entry, and loading moves the saved times onto the current
 * clock before restarting timers. Sun events pause and resume growth, rain events water the plant,
 * and removal of the block overhead retries growth. Losing the soil destroys the plant, and
 * removing the plant resets the soil below.
 */
using System.Collections.Generic;
using UnityEngine;
using BayatGames.SaveGameFree;
using BayatGames.SaveGameFree.Types;

public class PlantScript : MonoBehaviour,IAnchored,IInteractable
{
    protected float wateredStartTime;
    /// <summary>
    /// Watering lasts the given rain length plus these 600 s; waterTimeMultiplier divides remaining
    /// stage time while watered.
    /// </summary>
    protected float wateredTimeLength = 600;
    private float waterTimeMultiplier = 2;
    protected float pausedTime;
    protected float timeMultiplier=1;
    /// <summary>
    /// Seconds per stage: growthTime is in minutes and split into four, so 10 minutes gives 150 s.
    /// </summary>
    private float nextStageTime;
    private SpriteRenderer rend;
    private SpriteRenderer anchorRend;
    /// <summary>
    /// Rescheduling shifts stageStartTime so that Time.time minus it equals progress through the
    /// stage, rather than storing progress itself.
    /// </summary>
    private float stageStartTime;
    private float waterStartTime;
    private float wateredTotalLength;
    private BasePlant basePlant;

    [SerializeField]
    protected int stage;
    private GameObject anchor;
    protected bool watered;
    protected bool growthPaused;
    private bool shutdown=false;
    /// <summary>
    /// Position and layer of the last block found overhead, used to name its removal event.
    /// </summary>
    private Vector3 blockerPos;
    private int blockerLayer;
    private bool raining;

    private SavablePlant plant;

    /// <summary>
    /// Fertiliser uses counted toward the next forced stage; saved so partial progress survives
    /// loading.
    /// </summary>
    private int boneMealUsed;


    /// <summary>
    /// For a newly planted crop and the soil block it sits on: creates the save entry, starts the
    /// first stage timer, subscribes to sun and rain, waters at once if rain falls onto open sky,
    /// and pauses straight away at night or under an opaque block.
    /// </summary>
    public virtual void Init(BasePlant basePlant,GameObject anchorObject)
    {
        anchor = anchorObject;
        anchor.AddComponent<Anchor>().Init(this);

        this.basePlant = basePlant;
        rend = gameObject.GetComponent<SpriteRenderer>();
        rend.sprite = basePlant.altSprites[stage];
        anchorRend = anchor.GetComponent<SpriteRenderer>();

        float totalLength = basePlant.growthTime;

        totalLength *= 60;

        nextStageTime = totalLength / 4;
        GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Add(transform.position, new SavablePlant());
        stageStartTime = Time.time; 
        GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].stageStartTime = stageStartTime;
        Invoke("NextStage", nextStageTime);
        EventManager.StartListening("SunSet", PauseProcess);
        EventManager.StartListening("SunRise", UnPauseProcess);
        raining = WeatherManager.instance.raining;
        EventManager.StartListening("RainChanged", AttemptWaterWithRain);
        // Rain needs a column with no solid block at all, while growth only needs no opaque one,
        // so the two use different sky checks.
        if(raining==true && CanSeeSkyNoTransparency())
        {
            Watered(WeatherManager.instance.rainLength);
        }
        if(!WeatherManager.instance.GetIsDay())
        {
            PauseProcess();
        }
        else
        {
            if(!CanSeeSky())
            {
                PauseProcess();
            }
        }
        

    }
    /// <summary>
    /// Restores stage, watering, fertiliser and pause state from the existing save entry; anchor,
    /// rain and timers wait for AnchorSetup.
    /// </summary>
    public virtual void InitFromFile(BasePlant basePlant)
    {
        this.basePlant = basePlant;
        rend = gameObject.GetComponent<SpriteRenderer>();
        float totalLength = basePlant.growthTime;
        totalLength *= 60;

        nextStageTime = totalLength / 4;
        plant = GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position];
        stageStartTime = plant.stageStartTime;
        stage = plant.stage;
        rend.sprite = basePlant.altSprites[stage];
        wateredTotalLength = plant.wateredLength;
        wateredStartTime = plant.wateredStartTime;
        boneMealUsed = plant.bonemeaalUsed;

        growthPaused = plant.growthPaused;
        pausedTime = plant.pausedTime;

        EventManager.StartListening("SunSet", PauseProcess);
        EventManager.StartListening("SunRise", UnPauseProcess);
        // Delayed so the block below has been loaded and can be found by position.
        // The rain is followed from then on, as its watering shows on that block.
        Invoke("AnchorSetup", 0.5f);

    }
    private void AnchorSetup()
    {
        // The soil is the block directly below, on the same layer.
        anchor = WorldManager.instance.GetObjectFromPosition(transform.position + new Vector3(0, -1)
            , gameObject.layer);
        anchor.AddComponent<Anchor>().Init(this);
        anchorRend = anchor.GetComponent<SpriteRenderer>();
        raining = WeatherManager.instance.raining;
        EventManager.StartListening("RainChanged", AttemptWaterWithRain);
        if(plant.watered)
        {
            watered = true;
            
            
            timeMultiplier = waterTimeMultiplier;
            anchorRend.sprite = WorldManager.instance.dirtSprites[1];
            // The expression reduces to wateredStartTime + wateredTotalLength - saveTime, the
            // watering left at save. Example: watered at 100 for 700, saved at 500: 300 s left,
            // and wateredStartTime becomes now - 400 so elapsed watering carries on.
            float wateredTime = (wateredStartTime + wateredTotalLength - (wateredStartTime + (GameManager.instance.savedList.saveTime - wateredStartTime)));
            wateredStartTime = Time.time - (wateredTotalLength - wateredTime);
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].wateredStartTime = wateredStartTime;
            Invoke("EndWatered", wateredTime);
            
        }
        else
        {
            timeMultiplier = 1;
        }
        if ((!growthPaused && stage != 3)&&CanSeeSky()&&WeatherManager.instance.GetIsDay())
        {
            // Same reduction for the stage. Example: 150 s stages, started at 200, saved at 260
            // leaves 90 s; stageStartTime becomes now - 60, and with watering the timer fires
            // after 45 s.
            float stageTime = (stageStartTime + nextStageTime - (stageStartTime + (GameManager.instance.savedList.saveTime - stageStartTime)));
            stageStartTime = Time.time - (nextStageTime - stageTime);
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].stageStartTime = stageStartTime;
            stageTime /= timeMultiplier;
            Invoke("NextStage", stageTime);
        }
        else if(growthPaused&&stage!=3)
        {
            stageStartTime = Time.time;
            // Moves pausedTime onto the current clock, keeping it as far before now as it was
            // before the save.
            pausedTime = pausedTime - GameManager.instance.savedList.saveTime + Time.time;
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].pausedTime = pausedTime;
        }
        else if(stage==3)
        {
            gameObject.name = basePlant.itemName + "Grown";
        }
        // Rain is checked last; Watered cancels any stage timer set above and restarts it at the
        // watered rate.
        if (raining == true && CanSeeSkyNoTransparency())
        {
            Watered(WeatherManager.instance.rainLength);
        }
    }

    /// <summary>
    /// Runs on its own timer when watering ends: normal speed, dry soil, and if the plant may grow
    /// now the remaining stage time is rescheduled undivided.
    /// </summary>
    protected virtual void EndWatered()
    {
        watered = false;
        GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].watered = watered;
        timeMultiplier = 1;
        anchorRend.sprite = WorldManager.instance.dirtSprites[0];
        CancelInvoke("NextStage");
        if (stage!=3&&CanSeeSky() && WeatherManager.instance.GetIsDay())
        {
            float stageTime = ((nextStageTime) - (Time.time - stageStartTime));
            stageStartTime = Time.time - (nextStageTime - stageTime);
            stageTime /= timeMultiplier;
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].stageStartTime = stageStartTime;
            Invoke("NextStage", stageTime);
        }

    }

    /// <summary>
    /// Advances one stage, from its timer or from fertiliser. Any pending timer is dropped, and a
    /// full new stage starts from now only by day under open sky; otherwise no timer is set. At
    /// stage 3 no timer is set and the object is renamed with a Grown suffix.
    /// </summary>
    protected virtual void NextStage()
    {
        stage++;
        GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].stage = stage;
        rend.sprite = basePlant.altSprites[stage];
        CancelInvoke("NextStage");
        if (stage!=3 &&CanSeeSky() && WeatherManager.instance.GetIsDay())//If the weather is good
        {
            Invoke("NextStage", nextStageTime/timeMultiplier);
            stageStartTime = Time.time;
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].stageStartTime = stageStartTime;
        }
        else if(stage==3)
        {
            gameObject.name = basePlant.itemName + "Grown";
        }
        
    }

    /// <summary>
    /// Scans the column above from the cell over the plant, on the plant's layer; any solid,
    /// non-trigger hit not tagged BaseDropObject blocks, whatever its transparency. A blocker also
    /// subscribes AttemptGrow to that block's removal event, named from its layer and position.
    /// </summary>
    protected virtual bool CanSeeSkyNoTransparency()
    {
        RaycastHit2D[] blockingBlocks = Physics2D.RaycastAll(transform.position + new Vector3(0, 1), Vector2.up, Mathf.Infinity, 1 << gameObject.layer);
        for (int i = 0; i < blockingBlocks.Length; i++)
        {
            if (blockingBlocks[i].collider != null && !blockingBlocks[i].collider.isTrigger && blockingBlocks[i].collider.tag != "BaseDropObject")
            {
                blockerPos = blockingBlocks[i].collider.transform.position;
                blockerLayer = blockingBlocks[i].collider.gameObject.layer;
                EventManager.StartListening(blockerLayer.ToString()+ blockerPos + "Removed", AttemptGrow);
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Like CanSeeSkyNoTransparency, but only a hit whose lighting entry has transparency 0 blocks;
    /// hits with no lighting entry or some transparency let light through.
    /// </summary>
    protected virtual bool CanSeeSky()
    {
        RaycastHit2D[] blockingBlocks = Physics2D.RaycastAll(transform.position + new Vector3(0, 1), Vector2.up, Mathf.Infinity, 1<<gameObject.layer);
        for(int i=0;i<blockingBlocks.Length;i++)
        {
            if(blockingBlocks[i].collider != null && !blockingBlocks[i].collider.isTrigger && blockingBlocks[i].collider.tag != "BaseDropObject")
            {
                LightController.LightingData lightingData;
                if(LightController.instance.lvs[gameObject.layer - (int)LayerTypes.BACK_BLOCK].TryGetValue(blockingBlocks[i].transform.position,out lightingData))
                {
                    if(lightingData.transparency==0)
                    {
                        blockerPos = blockingBlocks[i].collider.transform.position;
                        blockerLayer = blockingBlocks[i].collider.gameObject.layer;
                        EventManager.StartListening(blockerLayer.ToString() + blockerPos + "Removed", AttemptGrow);
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Runs when the tracked blocker is removed: drops that subscription, resumes the stage if it
    /// is day and the sky is now open, and waters if rain can now reach the soil.
    /// </summary>
    protected virtual void AttemptGrow()
    {
        CancelInvoke("NextStage");
        EventManager.StopListening(blockerLayer.ToString() + blockerPos + "Removed", AttemptGrow);
        if (stage!=3 &&CanSeeSky() && WeatherManager.instance.GetIsDay())
        {
            // Progress made before the pause (or until now, if growth was not paused) is pausedTime
            // minus stageStartTime; the rest of the stage is still to run.
            float stageTime = (nextStageTime - ((growthPaused ? pausedTime : Time.time) - stageStartTime));
            stageStartTime = Time.time - (nextStageTime-stageTime);
            stageTime /= timeMultiplier;
            Invoke("NextStage", stageTime);
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].stageStartTime = stageStartTime;
            growthPaused = false;
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].growthPaused = growthPaused;
        }

        raining = WeatherManager.instance.raining;
        if (raining == true && CanSeeSkyNoTransparency())
        {
            Watered(WeatherManager.instance.rainLength);
        }

    }

    /// <summary>
    /// Sunset, or planting in the dark: records when growth stopped and cancels the stage timer; a
    /// grown plant ignores it.
    /// </summary>
    protected virtual void PauseProcess()
    {
        if (stage!=3)
        {
            pausedTime = Time.time;
            growthPaused = true;
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].growthPaused = growthPaused;
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].pausedTime= pausedTime;
            CancelInvoke("NextStage");
        }
    }

    /// <summary>
    /// Sunrise: resumes only under open sky, with the time left when paused. Example: a 150 s stage
    /// started at 100 and paused at 160 leaves 90 s; stageStartTime becomes now - 60. Under a
    /// blocker the plant stays paused, and AttemptGrow can resume it once the blocker is removed.
    /// </summary>
    protected virtual void UnPauseProcess()
    {
        CancelInvoke("NextStage");
        if (stage!=3 && CanSeeSky())
        {
            float stageTime = (nextStageTime - (pausedTime - stageStartTime));
            stageStartTime = Time.time - (nextStageTime-stageTime);
            stageTime /= timeMultiplier;
            Invoke("NextStage", stageTime);
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].stageStartTime = stageStartTime;
            growthPaused = false;
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].growthPaused = growthPaused;
        }
        
    }

    /// <summary>
    /// RainChanged toggles the local rain flag. When rain starts over a clear column the plant is
    /// watered; when it stops, watering simply runs out on its own timer.
    /// </summary>
    private void AttemptWaterWithRain()
    {

        if(raining == true)
        {
            raining = false;
            
        }
        else if(CanSeeSkyNoTransparency())
        {
            raining = true;
            Watered(WeatherManager.instance.rainLength);
        }
    }


    /// <summary>
    /// Restarts watering for waterLength plus 600 s, so a 300 s rain keeps the soil wet for 900 s.
    /// The stage timer is rebuilt so the remaining time is halved from now.
    /// </summary>
    protected virtual void Watered(float waterLength)
    {
        CancelInvoke("EndWatered");
        watered = true;
        anchorRend.sprite = WorldManager.instance.dirtSprites[1];
        GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].watered = watered;
        waterStartTime = Time.time;
        GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].wateredStartTime = waterStartTime;
        wateredTotalLength = waterLength + wateredTimeLength;
        Invoke("EndWatered", wateredTotalLength);
        GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].wateredLength = wateredTotalLength;
        timeMultiplier = waterTimeMultiplier;
        CancelInvoke("NextStage");
        if (stage !=3 &&CanSeeSky()&& WeatherManager.instance.GetIsDay())
        {
            float stageTime = ((nextStageTime) - (Time.time - stageStartTime));
            stageStartTime = Time.time - (nextStageTime - stageTime);
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].stageStartTime = stageStartTime;
            stageTime /= timeMultiplier;
            Invoke("NextStage", stageTime);
        }

    }

    private void OnApplicationQuit()
    {
        shutdown = true;
    }

    /// <summary>
    /// Stops following the sun, the rain and the blocker above, turns the soil below, if it is
    /// still there, into the third dirt variant and drops the plant's save entry.
    /// </summary>
    protected virtual void Deactivate()
    {
        EventManager.StopListening("SunSet", PauseProcess);
        EventManager.StopListening("SunRise", UnPauseProcess);
        EventManager.StopListening("RainChanged", AttemptWaterWithRain);
        EventManager.StopListening(blockerLayer.ToString() + blockerPos + "Removed", AttemptGrow);
        if (anchor != null)
        {
            anchor.name = WorldManager.instance.dirtItems[2].itemName;
            WorldManager.instance.basicBlockArray[anchor.layer - (int)LayerTypes.BACK_BLOCK][anchor.transform.position] = anchor.name;
            anchor.GetComponent<SpriteRenderer>().sprite = WorldManager.instance.dirtSprites[2];
        }

        GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK].Remove(transform.position);
    }

    /// <summary>
    /// Skipped on application quit so saved plants and their soil stay as they were.
    /// </summary>
    private void OnDestroy()
    {
        if(shutdown==false)
        {
            Deactivate();
        }
    }

    /// <summary>
    /// When the soil goes, the plant's tile is removed, a drop of the plant spawns when
    /// Random.Range(0f,1f) is at most 0.5, and destroying the object runs Deactivate through
    /// OnDestroy.
    /// </summary>
    public virtual void AnchorDestroyed(GameObject anchor)
    {
        WorldManager.instance.RemoveTile(transform.position, gameObject.layer);
        if(Random.Range(0f,1f)<=0.5f)
        {
            WorldManager.instance.SpawnDropObject(basePlant, -1, 1, transform.position, gameObject.layer);
        }
        Destroy(gameObject);

    }

    public bool Interact(ItemBase item)
    {
        // Item 50 counts as fertiliser; six uses advance one stage and reset the count. A grown
        // crop takes none.
        if (item.itemID ==50 && stage != 3)
        {
            boneMealUsed += 1;
            if (boneMealUsed == 6)
            {
                NextStage();
                boneMealUsed = 0;
            }
            GameManager.instance.savedList.savableBlocks.savablePlantDictionary[gameObject.layer - (int)LayerTypes.BACK_BLOCK][transform.position].bonemeaalUsed = boneMealUsed;
            return true;
        }
        else
        {
            return false;
        }
    }
}
