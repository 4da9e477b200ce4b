/*
 * One slot in the load-career popup. A save shows its team and competition title, and null shows
 * the new-career content. Its two button actions pass the stored save, or null, back to the
 * callbacks given in Setup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasGroup))]
public class UILoadCareerRow : MonoBehaviourCached
{
    public GameObject loadContent;
	public GameObject newContent;
    public Text labelTitle;

    private CanvasGroup canvasGroup;
    private GameSaveInfo saveInfo;
    private Action<GameSaveInfo> onLoadOrNewClick;
    private Action<GameSaveInfo> onRemoveClick;

	public void Setup(GameSaveInfo info, Action<GameSaveInfo> onLoadOrNew, Action<GameSaveInfo> onRemove)
    {
        this.saveInfo = info;
        this.onLoadOrNewClick = onLoadOrNew;
        this.onRemoveClick = onRemove;

        // RequireComponent ensures the CanvasGroup exists. It is fetched again on every Setup.
        this.canvasGroup = GetComponent<CanvasGroup>();

		if (info != null)
		{
            this.loadContent.SetActive(true);
            this.newContent.SetActive(false);
            this.labelTitle.text = string.Format("{0} - {1}", info.teamName, info.competitionName);
            canvasGroup.alpha = 1f;
		}
		else
		{
            this.loadContent.SetActive(false);
            this.newContent.SetActive(true);
            canvasGroup.alpha = 1f;
		}
    }

    /// <summary>
    /// The callbacks are called without a null check, so Setup must run before either button is
    /// clicked.
    /// </summary>
    public void DoLoadOrNewAction()
    {
        this.onLoadOrNewClick(saveInfo);
    }

    public void DoRemoveAction()
    {
        this.onRemoveClick(saveInfo);
    }
}
