/*
 * Pause panel whose quit button is destroyed outside quick matches; QuitGame ends the session.
 */
using UnityEngine;

public class UIPauseMenu : UIIngameMenuBase
{
    public GameObject buttonQuit;

    private void Awake()
    {
        if (GameMode.mode != GameMode.EMode.QuickMatch)
            Destroy(buttonQuit);
    }

    public void QuitGame()
    {
        GameSession.EndGame(false);
    }
}
