using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>
/// Class used to control the weather and lighting throughout the game
/// </summary>
public class WeatherManager : MonoBehaviour
{
    public static WeatherManager instance = null;

    #region time variables
    // Public Variables:
    public static float currentTime;

    public float daySpeedMultiplier = 0.1f;
    public bool controlIntensity = true;
    public float startTime = 12;

    public string timeString = "00:00 AM";

    //Weather Variables
    public float chanceOfRain = 0.1f; // percentage chance of new rain starting
    [TooltipAttribute("In Minutes")]
    public float minRainLength = 1.0f; // Minimum length of time for the weather state to last
    [TooltipAttribute("In Minutes")]
    public float maxRainLength = 10.0f; // Maximum length of time for the weather state to last

    static public float rainIntensity = 0; //The intensity of the rain 

    // Private Variables:
    private bool isDay = true;
    #endregion

    #region Lighting Varaibles
    [SerializeField]
    private LightController lightController; //Controls the lighting in game
    public float lightStength = 0.5f;

    [SerializeField]
    private TextMeshProUGUI timeText; //The main menu text for the game time.

    public bool raining; //Is it raining
    public float rainLength; //What is the duration of this rain event

    public RainScript2D rainScript; //reference to the rain script.

    public Gradient skyColour; //The gradient to control how the day night cycle transitions light levels / colours

    private Color SkyStartColour; //The original sky colour.

    private float oldIntVal; //To turn time into an int for when to update lights
    private float newIntVal;

    private float t;

    #endregion

    private void Awake()
    {
        WeatherManager.instance = this;
    }
    /// <summary>
    /// Initialises to values
    /// </summary>
    void Start()
    {
        SkyStartColour = RenderSettings.skybox.GetColor("_Tint");

        if(BayatGames.SaveGameFree.SaveGame.Exists("SaveData"))
        {
            // Loads the save twice, once for time and once for rain.
            currentTime = GameManager.instance.LoadGame().weatherSave.currentTime;
            rainIntensity = GameManager.instance.LoadGame().weatherSave.rainAmount;

            // Any saved rain above zero restarts rain at that strength with a fresh random length.
            if(rainIntensity > 0)
            {
                StartRaining();
            }
        }
        else
        {
            currentTime = startTime;
        }

        // Offsetting by 1000 keeps the whole-hour value positive, so the hour change check works
        // the same from hour 0.
        oldIntVal = (int)(currentTime + 1000);

        // Light rises from 0 at midnight to 1 at noon and falls back; 18:00 gives (24 - 18) / 12 =
        // 0.5.
        if(currentTime > 12)
        {
            lightStength = ((24 - currentTime) / 12);
        }
        else
        {
            lightStength = (currentTime / 12);
        }

        newIntVal = (int)(currentTime + 1000);

        isDay = GetIsDay();

        lightController.UpdateRawLightLevel(lightStength);
        lightController.CallUpdate();
    }

    private void LightingUpdate()
    {
        lightController.UpdateRawLightLevel(lightStength);
        lightController.CallUpdate();
    }

    /// <summary>
    /// The rain event
    /// </summary>
    public void StartRaining()
    {
        if(!raining)
        {
            // Zero means no strength was carried over, so a new random strength is picked.
            if(rainIntensity == 0)
            {
                rainIntensity = UnityEngine.Random.Range(0f,1f);
            }

            rainScript.RainIntensity = rainIntensity;

            raining = true;

            // Minutes are turned into seconds; with the defaults the rain lasts between 60 and 600
            // seconds.
            rainLength = UnityEngine.Random.Range(minRainLength * 60, maxRainLength * 60);

            Invoke("StopRaining", rainLength);

            EventManager.TriggerEvent("RainChanged");

        }
        
    }
    
    /// <summary>
    /// Stops the rain / weather event
    /// </summary>
    void StopRaining()
    {
        if(raining)
        {
            rainIntensity = 0;
            rainScript.RainIntensity = 0;
            raining = false;
            EventManager.TriggerEvent("RainChanged");
        }
    }
    /// <summary>
    /// Normal Update Method
    /// </summary>
    void Update()
    {
        #region Time and Events control
        // Night hours pass twice as fast as day hours.
        if(currentTime > 6 && currentTime < 18)
        {
            currentTime += Time.deltaTime * daySpeedMultiplier;
        }
        else
        {
            currentTime += Time.deltaTime * (daySpeedMultiplier * 2);
        }


        newIntVal = (int)(currentTime + 1000);

        // Light refresh, rain roll and sunrise/sunset checks happen once per in-game hour, not
        // every frame.
        if(newIntVal != oldIntVal)
        {
            oldIntVal = newIntVal;

            lightController.UpdateRawLightLevel(lightStength); //Updates the light strength in the broad sense
            lightController.CallUpdate(); //Updates the light changes throughout the world

            // chanceOfRain is a fraction checked once per hour, so 0.1 means about one hour in ten
            // starts rain.
            if (UnityEngine.Random.Range(0f, 1f) <= chanceOfRain && !raining)
            {
                StartRaining();
            }

            if(GetIsDay())
            {
                if(!isDay) // This is the edge transition from night to day
                {
                    isDay = true;
                    EventManager.TriggerEvent("SunRise");
                }
            }
            else if (isDay) //This is the transition from day to night
            {
                isDay = false;
                EventManager.TriggerEvent("SunSet");
            }
        }

        // Wraps time back into 0 to 24; the hour value then drops from 1023 to 1000 and counts as
        // a change.
        if (currentTime >= 24) //Reset the tiem if its past 24hours
        {
            currentTime %= 24;
        }
        #endregion

        #region light conrol

        if(currentTime > 12)
        {
            lightStength = ((24 - currentTime) / 12);
        }
        else
        {
            lightStength = (currentTime / 12);
        }
        #endregion

        #region UI display and Skybox controll
        // Maps the 24-hour clock onto the 0 to 1 range of the sky gradient.
        t = currentTime / 24; //pass the current time over 24 hours into the gradient (so time cycles in 24 hours)

        RenderSettings.skybox.SetColor("_Tint", skyColour.Evaluate(t));

        CalculateTime(); //breaking up the time

        timeText.text = timeString; //printing out the time

        #endregion
    }
    /// <summary>
    /// Checks if its day or night
    /// </summary>
    /// <returns></returns>
    public bool GetIsDay()
    {
        // Day runs from hour 6 up to, but not including, hour 20, based on the last whole hour
        // worked out.
        if(newIntVal >= 1006 && newIntVal < 1020)
        {
            return true;
        }

        return false;
    }

    private void OnApplicationQuit()
    {
        // The skybox material is a shared asset, so its tint is put back on quit to keep the edit
        // from staying.
        RenderSettings.skybox.SetColor("_Tint", SkyStartColour);
    }

    private void CalculateTime()
    {
        string amPm = string.Empty; //setting up an empty value

        float mins = Mathf.Floor((currentTime - Mathf.Floor(currentTime)) * 60);
        float hour;

        if (currentTime <= 12)
        {
            amPm = "AM";
            hour = Mathf.Floor(currentTime);
            
        }
        else
        {
            
            hour = Mathf.Floor(currentTime - 12);
            amPm = "PM";
        }

        // Hour 0 and hour 12 of the afternoon both read as 12.
        if (hour == 0)
        { 
            hour = 12;
        }

        //build the time string
        timeString = hour.ToString("0") + " : " + mins.ToString("00") + " " + amPm;
    }

    public void SetTime(int time)
    {
        // newIntVal is not updated here, so day state and lighting follow on the next hour change.
        currentTime = time;
    }
}
