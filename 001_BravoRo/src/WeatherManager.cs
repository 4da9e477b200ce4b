/*
 * Keeps one weather singleton alive across scenes. From the static database it chooses a weather
 * row, either by week range with a chance roll or by id. It spawns the effect prefab mapped to
 * that row's type and keeps the prefab's AudioSource so the sound follows game pause. The static
 * factor properties return 1 and WeatherId returns -1 whenever no weather is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleSQL;

public class WeatherManager : MonoBehaviour
{
    public enum EType
    {
        Rain = 0,
        Snow
    }

    /// <summary>
    /// Row type read from the Weather table, keyed by id.
    /// </summary>
    public class Weather
    {
        [PrimaryKey]
        public int id { get; private set; }

        public EType type { get; private set; }
        public int weekMin { get; private set; }
        public int weekMax { get; private set; }
        public float chance { get; private set; }

        public float ballBounceFactor { get; private set; }
        public float frictionFactor { get; private set; }
        public float slideVelocityFactor { get; private set; }
    }

    [Serializable]
    public class Mapping
    {
        public EType type;
        public GameObject prefab;
    }

    public static WeatherManager instance = null;
    private Weather currentData = null;
    private AudioSource sound;

    public List<Mapping> mappings = new List<Mapping>();
    public static bool ForceWeatherOn = false;

    /// <summary>
    /// Neutral defaults apply when there is no instance or no active weather: -1 for the id and 1
    /// for each multiplier.
    /// </summary>
    public static int WeatherId { get { return instance != null && instance.currentData != null ? instance.currentData.id : -1; } }
    public static float BallBounceFactor { get { return instance != null && instance.currentData != null ? instance.currentData.ballBounceFactor : 1f; } }
    public static float FrictionFactor { get { return instance != null && instance.currentData != null ? instance.currentData.frictionFactor : 1f; } }
    public static float SlideLenghtFactor { get { return instance != null && instance.currentData != null ? instance.currentData.slideVelocityFactor : 1f; } }

    // Use this for initialization
    void Awake()
    {
        // A later copy destroys itself at once, so only the first instance stays and subscribes to
        // Pause.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        instance = this;

        DontDestroyOnLoad(gameObject);

        Pause.OnPause += OnPause;
    }

    public static void SetupFromWeek(int weekNum)
    {
        if (instance == null)
        {
            Debug.LogError("No weather instance!");
            return;
        }

        // Forced mode always takes the lowest-id row. Otherwise the week range is inclusive at
        // both ends; week 5 matches a row with weekMin 3 and weekMax 8.
        string sql = ForceWeatherOn ? "SELECT * FROM Weather ORDER BY id LIMIT 1" :
            string.Format("SELECT * FROM Weather WHERE {0} >= weekMin AND {0} <= weekMax", weekNum);
        List<Weather> options = DatabaseManager.Instance.m_staticDatabase.Query<Weather>(sql);

        if (options == null || options.Count == 0)
        {
            instance.currentData = null;
            return;
        }

        // One candidate is picked at random and then rolled against its chance. With a chance of
        // 0.3, it applies when the roll is at most 0.3; forced mode skips the roll.
        Weather weather = options.RandomElement();
        if (ForceWeatherOn || UnityEngine.Random.Range(0f, 1f) <= weather.chance)
        {
            Setup(weather);
            return;
        }

        instance.currentData = null;
    }

    /// <summary>
    /// Needs an existing instance, because Setup writes to it. Throws when no row has this id.
    /// </summary>
    public static void SetupFromId(int weatherId)
    {
        string sql = string.Format("SELECT * FROM Weather WHERE id = {0}", weatherId);
        bool success = false;
        Weather weather = DatabaseManager.Instance.m_staticDatabase.QueryFirstRecord<Weather>(out success, sql);
        if (weather == null)
        {
            throw new System.Exception("No weather for ID: " + weatherId);
        }

        Setup(weather);
    }

    private static void Setup(Weather data)
    {
        if (data == null)
        {
            throw new System.Exception("Can't setup weather from NULL!");
        }

        // Set before the mapping lookup and cleared again if no mapping exists, so the factors
        // fall back to 1.
        instance.currentData = data;

        Mapping mapping = instance.mappings.Find(m => m.type == data.type);
        if (mapping == null)
        {
            Debug.LogError("Failed to find weather mapping!");
            instance.currentData = null;
            return;
        }

        // Only store AudioSource, dont keep reference to instance
        GameObject weatherObject = Instantiate(mapping.prefab);
        if (weatherObject != null)
        {
            // A later Setup replaces this with the new prefab's AudioSource.
            instance.sound = weatherObject.GetComponentInChildren<AudioSource>();
        }
    }

    private void OnPause(bool pause, bool silent)
    {
        // Nothing happens if no weather object was spawned or its prefab had no AudioSource.
        if (sound == null)
        {
            return;
        }

        if (pause)
        {
            sound.Pause();
        }
        else
        {
            sound.Play();
        }
    }
}
