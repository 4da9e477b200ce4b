/*
 * Runs the pre-match squad screen: formation choice, player list, field view and swapping players.
 * It starts on the player's team and can toggle to the opponent, which is view only. Selecting a
 * player in the list or on the field selects it in the other view too. A second selection in swap
 * mode swaps the two players. ReadyForMatch saves career data. In multiplayer it waits until both
 * users are ready, then loads the game scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;


public class UISquadMenu : UIBaseMenu
{
    public UIPlayerSelect playerSelect;
    public UIPlayerInfo playerInfo;
    public UIFormationField formationField;
    public UIFormationSelect formationSelect;
    public GameObject buttonSwap;
    public GameObject swapIconNormal;
    public GameObject swapIconActive;
    public UnityEngine.UI.Text labelOpposition;

    PlayerData selectedPlayerData;
    FullTeamData selectedTeamData;
    bool isShowingPlayerTeam = false;
    bool isSwapping = false;
    static System.Action onAllSynced = null;

    private void OnEnable()
    {
        TeamManager teamManager = TeamManager.Instance;
        SetHeader(string.Format("{0} VS {1}", teamManager.HomeTeam.Info.GetTranslatedName().ToUpper(), teamManager.AwayTeam.Info.GetTranslatedName().ToUpper()));

        playerSelect.OnSelected += OnPlayerSelected;
        formationField.OnSelected += OnPlayerCardSelected;
        formationSelect.OnSelected += OnFormationSelected;
        
        if(GameMode.IsMultiplayer())
        {
            // Disconnects are only listened for in multiplayer, matching the guarded unsubscribe
            // in OnDisable.
            MPClient.OnClientDisconnectEvent += OnDisconnect;
        }

        ShowTeam(true);
    }

    private void OnDisable()
    {
        playerSelect.OnSelected -= OnPlayerSelected;
        formationField.OnSelected -= OnPlayerCardSelected;
        formationSelect.OnSelected -= OnFormationSelected;
        if (GameMode.IsMultiplayer())
        {
            MPClient.OnClientDisconnectEvent -= OnDisconnect;
        }
    }

    void OnDisconnect(bool isLocal, int peerId)
    {
        // The handler removes itself first, so further disconnect events do not stack more popups.
        MPClient.OnClientDisconnectEvent -= OnDisconnect;
        UIPopup.GetPopup().Show(LanguageManager.Instance.GetTextValue("Menu.Multiplayer.JoinRequest"), LanguageManager.Instance.GetTextValue("Menu.Multiplayer.OpponentLeft"), UIPopup.EButtons.Yes, () =>
        {
            ShowPrevMenu();
        });
    }

    void ShowTeam(bool showPlayerTeam)
    {
        isShowingPlayerTeam = showPlayerTeam;

        TeamManager teamManager = TeamManager.Instance;
        // Every view change clears the selected player and rebuilds the formation, field and list
        // from that team.
        Team team = showPlayerTeam ? teamManager.PlayerControlledTeam : teamManager.OpponentControlledTeam;
        selectedTeamData = team.Info;
        selectedPlayerData = null;

        FormationDataHandler.UpdateTeamPlayers(isShowingPlayerTeam ? TeamManager.Instance.PlayerControlledTeam.Info : TeamManager.Instance.OpponentControlledTeam.Info, isShowingPlayerTeam, selectedTeamData.selectedFormation);

        formationSelect.Setup(selectedTeamData);
        // Formation buttons are locked and the swap button hidden while the opponent is shown, so
        // only the own team can be edited.
        formationSelect.LockButtons(!showPlayerTeam);
        formationField.Setup(selectedTeamData);
        
        playerSelect.Setup(selectedTeamData.Players, selectedPlayerData, selectedTeamData.GetBestPlayer(), false, false);

        labelOpposition.text = teamManager.GetOpposingTeam(team).Info.GetTranslatedName();

        buttonSwap.SetActive(showPlayerTeam);
    }
    

    public void ToggleTeam()
    {
        ShowTeam(!isShowingPlayerTeam);
    }

    void OnPlayerSelected(PlayerData playerData)
    {
        UpdateSelectedPlayer(playerData, true);
    }

    void OnPlayerCardSelected(PlayerData playerData)
    {
        UpdateSelectedPlayer(playerData, false);
    }

    void UpdateSelectedPlayer(PlayerData playerData, bool fromPlayerSelect)
    {
        // With swap mode on and a player already selected, this second selection swaps the two
        // instead of changing the selection.
        if (isSwapping && selectedPlayerData != null)
        {
            SwapPlayers(selectedPlayerData, playerData);
        } else
        {
            selectedPlayerData = playerData;
            playerInfo.Setup(playerData, selectedTeamData);
            // A benched player is not on the field, so null is passed to the other view, while
            // playerInfo still shows the player.
            if (playerData.DynamicInfo.CurrentPosition == EFormationPosition.Benched)
            {
                playerData = null;
            }

            // Only the view the selection did not come from is updated, so the two views stay in
            // step without feeding back.
            if (fromPlayerSelect)
            {
                formationField.Select(playerData);
            }
            else
            {
                playerSelect.Select(playerData, !fromPlayerSelect);
            }
        }
    }

    void OnFormationSelected(EFormationType type)
    {
        selectedTeamData.selectedFormation = type;
        FormationDataHandler.UpdateTeamPlayers(isShowingPlayerTeam ? TeamManager.Instance.PlayerControlledTeam : TeamManager.Instance.OpponentControlledTeam, type);
        // The list scroll is reset here, while a swap keeps it.
        RefreshPlayersRelatedUI(false);
    }

    public void ToggleSwap()
    {
        isSwapping = !isSwapping;
        swapIconNormal.SetActive(!isSwapping);
        swapIconActive.SetActive(isSwapping);
        playerSelect.SwapUpdate(selectedPlayerData, isSwapping);
    }

    bool SwapPlayers(PlayerData playerOne, PlayerData playerTwo)
    {
        // If either player is injured or banned, nothing happens and swap mode stays on.
        if (playerOne.DynamicInfo.IsInjured || playerTwo.DynamicInfo.IsInjured ||
            playerOne.DynamicInfo.IsBanned || playerTwo.DynamicInfo.IsBanned)
        {
            return false;
        }

        // A successful swap leaves swap mode first, then swaps, refreshes and saves.
        ToggleSwap();
        selectedTeamData.SwapPlayers(playerOne, playerTwo);
        RefreshPlayersRelatedUI(true);
        SaveTeamData();
        return true;
    }

    void RefreshPlayersRelatedUI(bool keepPlayerSelectScroll = false)
    {
        formationField.Setup(selectedTeamData);
        playerSelect.Setup(selectedTeamData.Players, selectedPlayerData, selectedTeamData.GetBestPlayer(), false, keepPlayerSelectScroll);
    }

    void SaveTeamData()
    {
        // Only career games keep formation changes; other modes skip saving.
        if (!GameMode.IsCareer()) return;
        CareerManager.PlayerData.Team.SaveFormationSetup();
    }

    public override void ShowPrevMenu()
    {
        // Going back from the opponent view returns to the own team instead of leaving the menu.
        if (isShowingPlayerTeam)
        {
            if (GameMode.IsCareer()) SaveTeamData();
            base.ShowPrevMenu();
        } else
        {
            ToggleTeam();
        }
    }

    public void ReadyForMatch()
    {
        if (GameMode.IsCareer())
        {
            SaveTeamData();
            // In career mode the team is saved and GameModificationStart is called before the
            // match begins.
            DatabaseManager.Instance.GameModificationStart();
        }

        if (GameMode.IsMultiplayer())
        {
            StartCoroutine(MultiplayerStartRoutine());
        } else
        {
            StartMatch();
        }        
    }

    IEnumerator MultiplayerStartRoutine()
    {
        MPGame.LocalUserIsReady();
        if (!MPGame.IsBothUsersReady())
        {
            // The waiting popup only appears if the other user is not ready yet; the loop below
            // checks again each frame.
            UIPopup.GetPopup().Show("Waiting", "Waiting for other player to be ready...", UIPopup.EButtons.None, null);
        }

        while (!MPGame.IsBothUsersReady())
        {
            yield return new WaitForEndOfFrame();
        }
        UIPopup.GetPopup().Hide();

        MultiplayerMatchHandler.StartNewMatch();
        StartMatch();
    }

    void StartMatch()
    {        
        GameSession.Release();
        TeamManager.Instance.PrepareForGame();
        TeamFormationData.ClearCache();

        if (!PlayerPrefs.HasKey("rate_dont_show"))
        {
            // Unless "rate_dont_show" is set, each match lowers the counter, starting from a
            // default of 10, so the first match stores 9.
            PlayerPrefs.SetInt("rate_match_count", PlayerPrefs.GetInt("rate_match_count", 10) - 1);
        }
        
        // Once the level has loaded, the callback starts the multiplayer match or the local game.
        LoadingScene.LoadLevel(Scenes.GameSceneName, LanguageManager.Instance.GetTextValue("Loading.Game"), null, () =>
        {
            if(GameMode.IsMultiplayer())
            {
                MPGame.StartMatch();
            } else
            {
                GameMode.StartGame();
            }
        });
    }
}
