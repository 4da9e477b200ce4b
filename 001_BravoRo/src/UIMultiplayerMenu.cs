/*
 * Runs the local-network multiplayer lobby. On enable, with a LAN connection, it releases any
 * existing MPClient, listens for discovered matches and team choices, and starts advertising once
 * a team is chosen. Discovered matches are merged by opponent identifier into allMatches, and
 * stale ones are flagged inactive. A match starts from either side: picking a listed or manually
 * entered opponent sends a join request, and an incoming request opens the join popup. After
 * acceptance, StartGame hosts or connects an MPClient on port 29000. When the remote connection
 * arrives, an MPGame is created, and its WaitingForStart state leads on to the next menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using PartyGameSoccer.Ingame;

public class UIMultiplayerMenu : UIBaseMenu
{
	public GameObject noConnectionInfo;
	public CanvasGroup noConnectionTeamSelect;
	public GameObject listedGames;
	public UITeamSelect teamSelect;
	public UITeamInfo teamInfo;
	public UIMultiplayerOpponents opponentSelect;
	public UIMultiplayerJoinRequest joinRequestPopup;
	public GameObject searchingInfo;
	public float deadMatchTime = 10.0f;
	public List<int> availableGameTimes;
	public Text gameTimeLabel;
    public UIURLInput urlInput;

    private FullTeamData selectedTeamData = null;
	private List<UNetMatchInfo> allMatches = new List<UNetMatchInfo>();
	private UNetMatchInfo requestMatchInfo = null;
	private int selectedGameTimeIndex = 0;
	private int localConnectionId = -1;

	void OnEnable()
	{
		var allTeams = DatabaseManager.Instance.GetUnlockedTeams();

		// Anything other than a LAN, including mobile data, shows the offline info. It dims team
		// selection and returns before discovery starts, though a random team is still shown.
		if(Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			noConnectionInfo.SetActive(true);
			listedGames.SetActive(false);
			noConnectionTeamSelect.alpha = 0.5f;
			noConnectionTeamSelect.blocksRaycasts = false;

			var randomTeam = allTeams.RandomElement();
			teamSelect.Setup(allTeams, randomTeam);
			teamInfo.Setup(randomTeam);
			return;
		}
		else
		{
			noConnectionInfo.SetActive(false);
			listedGames.SetActive(true);
			noConnectionTeamSelect.alpha = 1.0f;
			noConnectionTeamSelect.blocksRaycasts = true;
		}

		if(MPClient.Exists())
		{
            MPClient client = MPClient.GetClient();
            client.Disconnect();
            client.Release();
		}

		SetHeader(SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.multiplayer.headertext"));

		allMatches.Clear();

		searchingInfo.SetActive(true);
		opponentSelect.gameObjectCached.SetActive(false);
		joinRequestPopup.gameObjectCached.SetActive(false);
		selectedTeamData = null;

		teamSelect.OnSelected += OnTeamSelected;
		teamSelect.Setup(allTeams, allTeams.RandomElement());

		opponentSelect.OnSelected = OnSelectOpponent;

		UNetLocalMatchFinder.OnMatchFound += OnMatchFound;

		// The stored index can be out of range if the list of times has shrunk;
		// RefreshGameTimeLabel falls back to 0 in that case.
		selectedGameTimeIndex = PlayerPrefs.GetInt("multiplayer_game_time", 0);
		RefreshGameTimeLabel();

		StartCoroutine(StartProcessRoutine());
	}

	void OnDisable()
	{
		UNetLocalMatchFinder.OnMatchFound -= OnMatchFound;
		UNetLocalMatchFinder.StopProcess();

		teamSelect.OnSelected -= OnTeamSelected;
		opponentSelect.OnSelected = null;
	}

	public void NextGameTime()
	{
		selectedGameTimeIndex++;

		// Wraps around: with three game times, index 2 advances to 0.
		if(selectedGameTimeIndex >= availableGameTimes.Count)
			selectedGameTimeIndex = 0;

        PlayerPrefs.SetInt("multiplayer_game_time", selectedGameTimeIndex);
		RefreshGameTimeLabel();
	}

	private void RefreshGameTimeLabel()
	{
		if(availableGameTimes.Count == 0)
			throw new UnityException("No game times available!");

		try {
			// An out-of-range index throws here; the catch resets it to 0 and retries, which works
			// because the list was checked to be non-empty.
			gameTimeLabel.text = availableGameTimes[selectedGameTimeIndex].ToString();
		} catch { selectedGameTimeIndex = 0; RefreshGameTimeLabel(); }
	}

	private IEnumerator StartProcessRoutine()
	{
		// Polled once per frame, because StartProcess needs selectedTeamData.id, which is only set
		// in OnTeamSelected.
		while(!UNetLocalMatchFinder.Exists() || selectedTeamData == null)
			yield return new WaitForEndOfFrame();

		StartProcess();
	}

	private void StartProcess()
	{
		UNetLocalMatchFinder.StartProcess(NetworkIdentifier.Identifier, string.Empty, selectedTeamData.id, OnJoinRequest);
	}

	private void OnMatchFound(UNetMatchInfo info)
	{
		// Matching by opponent identifier means a repeat announcement updates the existing entry
		// in place instead of adding a duplicate.
		var storedInfo = allMatches.Find(m => m.opponent.identifier == info.opponent.identifier);

		if(storedInfo != null)
		{
			storedInfo.isActive = true;
			storedInfo.teamId = info.teamId;
			storedInfo.hostname = info.hostname;
			storedInfo.opponent.displayName = info.opponent.displayName;
			storedInfo.readyTimeStamp = info.readyTimeStamp;
		}
		else
		{
			allMatches.Add(info);
		}

		foreach(var match in allMatches)
		{
			// Stale entries are flagged, not removed. With deadMatchTime 10 and a stamp of 42 s,
			// the match turns inactive from 52 s on. This check only runs when some match is
			// reported.
			if(Time.timeSinceLevelLoad - match.readyTimeStamp >= deadMatchTime)
				match.isActive = false;
		}

		RefreshOpponentSelect();
	}

	private void RefreshOpponentSelect()
	{
		if(allMatches.Count > 0)
		{
			opponentSelect.Setup(allMatches);
			opponentSelect.gameObjectCached.SetActive(true);
			searchingInfo.SetActive(false);
		}
		else
		{
			opponentSelect.gameObjectCached.SetActive(false);
			searchingInfo.SetActive(true);
		}
	}

    public void ManualRequest()
    {
        urlInput.Show("MANUAL CHALLANGE", "IP-ADDRESS", UIPopup.EButtons.Yes | UIPopup.EButtons.No, () =>
        {
            // A manual match has no opponent; OnJoinResponse builds one from the response if the
            // request is accepted.
            UNetMatchInfo info = new UNetMatchInfo()
            {
                hostname = urlInput.labelURL.text,
                port = UNetNetwork.DefaultPort,
                readyTimeStamp = Time.timeSinceLevelLoad,
                isManualConnect = true
            };

            OnSelectOpponent(info);
        });
    }
		
	private void OnSelectOpponent(UNetMatchInfo info)
	{
		requestMatchInfo = info;

		// Advertising stops while this request is pending, and StartProcess restarts it on cancel,
		// on a failed connect or on refusal.
		UNetLocalMatchFinder.StopProcess();

		if(UNetLocalMatchClient.Connect(NetworkIdentifier.Identifier, string.Empty, selectedTeamData.id, info.hostname, info.port, info.isManualConnect, OnJoinResponse))
		{
			UIPopup.GetPopup().Show(SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.JoinRequest"),
					   SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.WaitingForAccept"),
					   UIPopup.EButtons.No,
					   null,
					   () =>
					   {
							UNetLocalMatchClient.Disconnect();
							StartProcess();
					   });
		}
		else
		{
			UIPopup.GetPopup().Show(SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.JoinRequest"),
					   SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.OtherRequestInProgress"),
					   UIPopup.EButtons.Yes);

			StartProcess();
		}
	}
		
	private void OnJoinRequest(UNetMatchInfo info, System.Action<bool> onResponse)
	{
		// A null responder does not ask anything; it closes any open join popup and shows the
		// opponent-left message instead.
		if(onResponse != null)
		{
			joinRequestPopup.Show(info, (accepted) => 
			{
				onResponse(accepted);

				if(accepted)
				{
					// On acceptance the requester becomes the match that OnClientConnect later
					// uses for the opponent, and this side hosts.
					requestMatchInfo = info;
					UNetLocalMatchFinder.StopProcess();
					StartGame(true);
				}
			});
		}
		else
		{
			joinRequestPopup.Hide();
			UIPopup.GetPopup().Show(SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.JoinRequest"),
					   SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.OpponentLeft"),
					   UIPopup.EButtons.Yes);
		}
	}

	private void OnJoinResponse(UNetLocalMatchClient.JoinResponseMessage responseMessage)
	{
		// The request connection is only for the handshake, so it is closed whatever the answer,
		// before the game connection is opened.
		UNetLocalMatchClient.Disconnect();
		
		if(responseMessage.acceptRequest)
		{
			if(requestMatchInfo.opponent == null)
			{
				requestMatchInfo.opponent = MultiplayerMatchHandler.FindOpponent(true, responseMessage.identifier, true, OpponentBase.EIdentifierType.DeviceId, responseMessage.displayName);
				requestMatchInfo.teamId = responseMessage.teamId;
			}
			
			StartGame(false);
		}
		else
		{
			// A refused match is dropped from the list so it is not offered again until it is
			// announced anew.
			allMatches.Remove(requestMatchInfo);
			RefreshOpponentSelect();
			
			UIPopup.GetPopup().Show(SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.JoinRequest"),
					   SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.RequestDenied"),
					   UIPopup.EButtons.Yes);
			
			StartProcess();
		}
	}

	private void StartGame(bool isHosting)
	{
		UIPopup.GetPopup().Show(SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.StartingGameHeader"), 
								SmartLocalization.LanguageManager.Instance.GetTextValue("Menu.Multiplayer.StartingGameBody"),
								UIPopup.EButtons.None);

		// Subscribed before CreateServer or Connect, so the handler is already in place when
		// either call reports a connection.
		MPClient.OnClientConnectEvent += OnClientConnect;

		if(isHosting)
		{
			MPClient.GetClient().CreateServer(29000);
		}
		else
		{
			MPClient.GetClient().Connect(requestMatchInfo.hostname, 29000);
		}
	}

	private void OnClientConnect(bool isLocal, int connectionId)
	{
		// The local connection id is only stored here. The first non-local connection
		// unsubscribes, then creates the game with both ids.
		if(isLocal == true)
		{
			localConnectionId = connectionId;
		}
		else
		{
			MPClient.OnClientConnectEvent -= OnClientConnect;

			selectedTeamData.Initialize();

			MultiplayerMatchHandler.SetOpponent(requestMatchInfo.opponent);

			MPGame.OnStateChange += OnGameStateChange;
			MPGame.Create(string.Empty, selectedTeamData, localConnectionId, connectionId);
		}
	}

	private void OnGameStateChange(MPGame.EState state)
	{
		if(state == MPGame.EState.WaitingForStart)
		{
			UIPopup.GetPopup().Hide();
			MPGame.OnStateChange -= OnGameStateChange;
			ShowNextMenu();
		}
	}

	private void OnTeamSelected(FullTeamData teamData)
	{
		if(selectedTeamData != null)
		{
			// Re-advertising only happens when a team had already been chosen; the first choice is
			// left to StartProcessRoutine. The result is ignored.
			UNetLocalMatchFinder.RefreshInfo(string.Empty, teamData.id, (success) => {});
		}

		selectedTeamData = teamData;
		teamInfo.Setup(teamData);
	}

	protected override void PreShowNextMenu()
	{
		// The chosen game time is applied to the game just before moving on.
		if(MPGame.Exists())
			MPGame.SetGameTime(availableGameTimes[selectedGameTimeIndex]);
	}

	public override void ShowPrevMenu()
	{
		// Leaving the lobby releases the network interface if one exists.
		if(NetworkFactory.InterfaceExists())
			NetworkFactory.Release();

		base.ShowPrevMenu();
	}
}
