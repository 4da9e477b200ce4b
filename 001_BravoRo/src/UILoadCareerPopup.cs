/*
 * A popup listing saved careers in a fixed set of rows. Show stores the saves and the two
 * callbacks, then fills the rows. A row click either loads its save or starts a new career, then
 * hides the popup. Removing a save first asks for confirmation in a separate popup and updates
 * both the list and the database.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UILoadCareerPopup : MonoBehaviourCached
{
    public List<UILoadCareerRow> rows;

    private List<GameSaveInfo> gameSaves;
    private Action onStartNewCareer;
    private Action<GameSaveInfo> onLoadSavedCareer;

    public void Show(List<GameSaveInfo> saves, Action onStartNewCareer, Action<GameSaveInfo> onLoadSavedCareer)
    {
        gameSaves = saves;
        this.onStartNewCareer = onStartNewCareer;
        this.onLoadSavedCareer = onLoadSavedCareer;

        RefreshRows();

        this.gameObjectCached.SetActive(true);
    }

    private void RefreshRows()
    {
        for (int i = 0; i < this.rows.Count; ++i)
        {
            // Rows beyond the number of saves get null and show as new-career slots. With 3 rows
            // and 1 save, row 0 loads the save and rows 1 and 2 offer a new career.
            this.rows[i].Setup((gameSaves != null && i < gameSaves.Count) ? gameSaves[i] : null, OnLoadOrNewCareer, OnRemoveCareer);
        }
    }

    private void OnRemoveCareer(GameSaveInfo info)
    {
        // Hidden while the confirmation popup is up, and shown again by either answer.
        this.gameObject.SetActive(false);

        // Show popup
        UIPopup.GetPopup().Show(
            LanguageManager.Instance.GetTextValue("Menu.mainmenu.loadcareer.confirmremove.headertext"),
            string.Format(LanguageManager.Instance.GetTextValue("Menu.mainmenu.loadcareer.confirmremove.bodytext"), string.Format("{0} - {1}", info.teamName, info.competitionName)),
            UIPopup.EButtons.Yes | UIPopup.EButtons.No,
            // On Yes
            () =>
            {
                // Removed from both the in-memory list and the database before the refresh, so the
                // remaining saves move up a row.
                this.gameSaves.Remove(info);
                DatabaseManager.Instance.RemoveGameSave(info);

                this.RefreshRows();

                this.gameObject.SetActive(true);

                // Once the last save is gone, a new career starts at once through
                // OnLoadOrNewCareer(null), which also hides this popup.
                if (this.gameSaves.Count == 0 && this.onStartNewCareer != null)
                {
                    this.OnLoadOrNewCareer(null);
                }
            },
            // On No
            () =>
            {
                this.gameObject.SetActive(true);
            });
    }

    private void OnLoadOrNewCareer(GameSaveInfo info)
    {
        if (info == null)
        {
            if (this.onStartNewCareer != null)
            {
                this.onStartNewCareer();
            }
        }
        else if (this.onLoadSavedCareer != null)
        {
            this.onLoadSavedCareer(info);
        }

        // Hides the popup whether or not a callback was set.
        this.gameObjectCached.SetActive(false);
    }
}
