/*
 * Lets the player swap a field player for a benched one during a match. It lists field players
 * sorted by current position and bench players by best position, with one row selected in each
 * list. Swap registers both players with SubstitutionManager, then locks and fades the panel. When
 * SubstitutionManager reports the swap end, the panel unlocks, hides the swap button if no
 * substitutions remain, and rebuilds both lists. Closing, either directly or through
 * EventSubstitutionDone, ends a substitution still in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PartyGameSoccer.Ingame;

public class UISubstitution : UIIngameMenuBase
{
	public Color colorBenchedPositionBg = Color.black;
	public CanvasGroup contentCanvasGroup;
	public RectTransform fieldPlayersParent;
	public RectTransform benchedPlayersParent;
	public UIPlayerInfo fieldPlayerInfo;
	public UIPlayerInfo benchedPlayerInfo;
	public ScrollRect scrollRect;
	public GameObject arrowUp;
	public GameObject arrowDown;
	public GameObject swapButton;
	public GameObject swapIconNormal;
	public GameObject swapIconActive;
	public GameObject backButton;
	public UIPlayerSelectRow playerRow;
	public float spacing = 5.0f;

	private Team team = null;
	private UIPlayerSelectRow fieldRowSelected = null;
	private UIPlayerSelectRow benchedRowSelected = null;

	private void Awake()
	{
		// The row is only a template; SetupPlayers clones it for each player.
		playerRow.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		contentCanvasGroup.interactable = true;

		SubstitutionManager.EventSubstitutionDone += OnSubstitutionDone;
	}

	private void OnDisable()
	{
		SubstitutionManager.EventSubstitutionDone -= OnSubstitutionDone;
	}

	private void OnSubstitutionDone(Team team)
	{
		Close();
	}

	public override void Close(bool instant = false, float delay = 0.0f)
	{
		// Ends an unfinished substitution with false before the menu closes.
		if(SubstitutionManager.IsSubstitutionStarted)
			SubstitutionManager.SubstitutionDone(false);

		base.Close(instant, delay);
	}

	protected override void Setup()
	{
		team = TeamManager.Instance.PlayerControlledTeam;

		// Destroy takes effect at the end of the frame, so childCount stays the same during the
		// loop and every index stays valid.
		for(int i = 0; i < fieldPlayersParent.childCount; ++i)
			GameObject.Destroy(fieldPlayersParent.GetChild(i).gameObject);

		for(int i = 0; i < benchedPlayersParent.childCount; ++i)
			GameObject.Destroy(benchedPlayersParent.GetChild(i).gameObject);

		var fieldPlayers = new List<Player>(team.AllFieldPlayers);
		var benchedPlayers = new List<Player>(team.BenchedPlayers);

		fieldPlayers.Sort(FormationPositionHelper.CurrentPositionSort);
		benchedPlayers.Sort(FormationPositionHelper.BestPositionSort);

		SetupPlayers(fieldPlayersParent, fieldPlayers, OnFieldPlayerSelected, true);
		SetupPlayers(benchedPlayersParent, benchedPlayers, OnBenchedPlayerSelected);

		scrollRect.verticalNormalizedPosition = 1.0f;
	}

	private void SetupPlayers(RectTransform parent, List<Player> players, System.Action<UIPlayerSelectRow> onSelectRow, bool changeParentSize = false)
	{
		UIPlayerSelectRow instance = null;
		Vector2 pos = Vector2.zero;
		// Rows stack downward: with a row height of 40 and spacing of 5, rows sit at y 0, -45 and
		// -90.
		float rowSpacingY = playerRow.rectTransform.rect.height + spacing;
		bool selectFirst = true;

		foreach(var player in players)
		{
			// instance is reset to null at the end of each pass, so every player gets a new clone.
			if(instance == null)
			{
				instance = GameObject.Instantiate(playerRow);
				instance.rectTransform.SetParent(parent);
				instance.transform.localScale = Vector3.one;
				instance.gameObjectCached.SetActive(true);
			}

			instance.Setup(player.Info, false, colorBenchedPositionBg);
			instance.rectTransform.anchoredPosition = pos;
			instance.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parent.rect.width);
			pos.y -= rowSpacingY;
			instance.OnSelected = onSelectRow;

			// Only the first row of each list starts selected.
			if(selectFirst)
			{
				instance.Select();
				selectFirst = false;
			}

			instance = null;
		}

		if(changeParentSize)
			parent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(pos.y) - spacing);
	}

	private void Update()
	{
		// Each arrow shows while there is still content to scroll toward its end, with a 5%
		// margin.
		arrowUp.SetActive(scrollRect.verticalNormalizedPosition < 0.95f);
		arrowDown.SetActive(scrollRect.verticalNormalizedPosition > 0.05f);
	}

	private void OnFieldPlayerSelected(UIPlayerSelectRow row)
	{
		// Deselects the previous row so that only one row per list is selected.
		if(fieldRowSelected != null)
			fieldRowSelected.Select(false);

		fieldRowSelected = row;
		fieldPlayerInfo.Setup(row.playerData, team.Info);
	}

	private void OnBenchedPlayerSelected(UIPlayerSelectRow row)
	{
		if(benchedRowSelected != null)
			benchedRowSelected.Select(false);

		benchedRowSelected = row;
		benchedPlayerInfo.Setup(row.playerData, team.Info);
	}

	public void Swap()
	{
		// An active swap icon means a swap is already playing, so repeated taps are ignored.
		if(swapIconActive.activeSelf)
			return;

		// Players are found by their Info reference in the team's current lists.
		var fieldPlayer = team.AllFieldPlayers.Find(p => p.Info == fieldRowSelected.playerData);
		var benchedPlayer = team.BenchedPlayers.Find(p => p.Info == benchedRowSelected.playerData);

		SubstitutionManager.RegisterFieldPlayer(fieldPlayer);
		SubstitutionManager.RegisterBenchedPlayer(benchedPlayer);

		if(SubstitutionManager.CheckForSubstitutionReady())
		{
			// The handler is only attached once the swap is ready, and OnPlayerSwapped detaches it
			// again.
			SubstitutionManager.EventSubstitutionSwapEnd += OnPlayerSwapped;

			swapIconNormal.SetActive(false);
			swapIconActive.SetActive(true);
			backButton.SetActive(false);
			contentCanvasGroup.interactable = false;
			canvasGroup.alpha = 0.25f;
			fieldRowSelected.SwapOnOff(true);
			benchedRowSelected.SwapOnOff(true);
		}
		else
		{
			Debug.LogError("Failed to start subs");
		}
	}

	private void OnPlayerSwapped(Team team, Player player1, Player player2)
	{
		SubstitutionManager.EventSubstitutionSwapEnd -= OnPlayerSwapped;

		if(this.team != team)
			throw new System.Exception("Got invalid team back during substitution!");

		swapIconNormal.SetActive(true);
		swapIconActive.SetActive(false);
		backButton.SetActive(true);
		contentCanvasGroup.interactable = true;
		canvasGroup.alpha = 1.0f;
		fieldRowSelected.SwapOnOff(false);
		benchedRowSelected.SwapOnOff(false);

		// The flag passed tells SubstitutionManager whether the player's team is the home team.
		if(!SubstitutionManager.TeamHasSubstitutionLeft(TeamManager.Instance.PlayerControlledTeam == TeamManager.Instance.HomeTeam))
			swapButton.SetActive(false);

		// Rebuilds both lists so they show the new lineup.
		Setup();
	}
}
