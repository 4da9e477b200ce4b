/*
 * Places each team's benched players on seat transforms and shows a seat and its player only while
 * the seat is inside the camera bounds. Seats are filled when teams load and refilled for one team
 * on each substitution, with m_playerMapping linking each seat to its current player. Visibility
 * checks run every frame while a sequence is active and for 5 seconds after it ends. With
 * m_useBenchSetup off the object destroys itself in Awake before subscribing to anything.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamBenchSetup : MonoBehaviour
{
    public Transform[] m_homeTeamExtras;
    public Transform[] m_awayTeamExtras;

    public bool m_useBenchSetup = true;

    public int m_numRandomAIMangers = 4;

    CameraFollowTarget m_cameraFollowScript = null;

    bool m_isInSequence = false;
    /// <summary>
    /// Seconds of visibility checks left after a sequence ends; set to 5 in OnSequenceDeactivated.
    /// </summary>
    float m_checkTimer = 0f;

    Dictionary<Transform, Player> m_playerMapping = new Dictionary<Transform, Player>();

    void Awake()
    {
        if (!m_useBenchSetup)
        {
            Destroy(gameObject);
            return;
        }

        SubstitutionManager.EventSubstitutionDone += OnSubstitution;
        TeamManager.EventTeamsLoaded += OnTeamsLoaded;
    }

    private void OnEnable()
    {
        // Removing first keeps a re-enable from adding the handlers twice.
        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivated;

        SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivated;
    }

    private void OnDisable()
    {
        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivated;
    }

    void Update()
    {
        // After a sequence ends the timer starts at 5 and checks run until it drops to zero or
        // below; it is also decremented during sequences, which only lowers an already expired
        // count.
        if (m_isInSequence || m_checkTimer > 0f)
        {
            UpdateBenchedPlayerVisibility();
            m_checkTimer -= Time.deltaTime;
        }
    }

    private void UpdateBenchedPlayerVisibility()
    {
        if (m_cameraFollowScript == null)
        { 
            // Looked up lazily and cached; without a CameraFollowTarget on the main camera nothing
            // is toggled.
            m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();
        }

        if (m_cameraFollowScript == null)
        {
            return;
        }

        UpdateBenchedPlayerVisibility(m_homeTeamExtras);
        UpdateBenchedPlayerVisibility(m_awayTeamExtras);
    }

    private void UpdateBenchedPlayerVisibility(Transform[] transforms)
    {
        foreach (Transform t in transforms)
        {
            bool didContain = m_cameraFollowScript.CameraBounds.Contains(t.position);
            // A seat's active state records whether it was inside the bounds last time, so seats
            // and players are only switched on a change, not every frame.
            bool wasContained = t.gameObject.activeSelf;

            if (wasContained && !didContain)
            {
                t.gameObject.SetActive(false);

                if (m_playerMapping.ContainsKey(t))
                {
                    Player toDeactivate = m_playerMapping[t];
                    if (toDeactivate != null)
                    {
                        toDeactivate.gameObject.SetActive(false);
                    }
                }
            }
            else if (!wasContained && didContain)
            {
                t.gameObject.SetActive(true);

                if (m_playerMapping.ContainsKey(t))
                {
                    Player toActivate = m_playerMapping[t];
                    if (toActivate != null)
                    {
                        toActivate.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        SubstitutionManager.EventSubstitutionDone -= OnSubstitution;
        TeamManager.EventTeamsLoaded -= OnTeamsLoaded;
    }

    void OnSequenceActivated(ESequenceType seq)
    {
        m_isInSequence = true;
    }

    void OnSequenceDeactivated(ESequenceType seq)
    {
        m_isInSequence = false;
        m_checkTimer = 5f;
    }

    void OnTeamsLoaded(Team team1, Team team2)
    {
        Team homeTeam = TeamManager.Instance.HomeTeam;
        Team awayTeam = TeamManager.Instance.AwayTeam;

        // Emptied on each team load so seats don't keep players from an earlier load.
        m_playerMapping.Clear();

        UpdateBenchedPlayers(homeTeam, m_homeTeamExtras);
        UpdateBenchedPlayers(awayTeam, m_awayTeamExtras);
    }

    void OnSubstitution(Team team)
    {
        // Only the substituted team is re-seated; any team other than the home team gets the away
        // seats.
        UpdateBenchedPlayers(team, (TeamManager.Instance.HomeTeam == team ? m_homeTeamExtras : m_awayTeamExtras));
    }

    /// <summary>
    /// Seats are filled in BenchedPlayers order: with 7 benched and 5 seats, the first 5 are seated
    /// and a warning is logged. Seats beyond the bench size keep whatever mapping they had.
    /// </summary>
    void UpdateBenchedPlayers(Team team, Transform[] seats)
    {
        int index = 0;
        foreach (Player p in team.BenchedPlayers)
        {
            if (index >= seats.Length)
            {
                Debug.LogWarning("Got more benched players then seats!");
                break;
            }

            Transform seat = seats[index];

            p.transform.position = seat.position;
            p.GetComponent<Renderer>().enabled = true;

            if (m_playerMapping.ContainsKey(seat))
            {
                m_playerMapping[seat] = p;
            }
            else
            {
                m_playerMapping.Add(seat, p);
            }

            index++;
        }
    }
}
