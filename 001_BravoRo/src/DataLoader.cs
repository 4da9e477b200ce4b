using UnityEngine;

/// <summary>
/// Start-up loader of the menu scene: makes the lifetime and multiplayer tables when those
/// databases are new, loads the colour settings and the game settings, then reports isReady
/// (UILoadingMenu waits for it).
/// </summary>
public class DataLoader : MonoBehaviour
{
    public GameSettings gameSettings = null;

    public bool isReady { get; private set; }

    void Start()
    {
        DatabaseManager.Instance.CreateInitialLifetimeData();
        DatabaseManager.Instance.CreateInitialMultiplayerData();

        ColorSettings.Load(DatabaseManager.Instance.GetColorSettings());

        gameSettings.LoadSettings(delegate(bool success, bool loadedFromLocal)
        {
            isReady = success;
        });
    }
}
