/*
 * Drives crowd audio: a stadium ambience loop picked at the first sequence activation, team chants
 * that alternate every twelve game minutes, and random cheers or groans on goals and near misses.
 * Ambience drops to half volume at half time until Update sees the walk-out state, and it pauses
 * and resumes with the game. The pause hook lasts from Start to OnDestroy, while the ball-out and
 * sequence hooks follow enable and disable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CrowdSounds : MonoBehaviour
{
    public SoundGroup m_ambienceSoundGroup;
	public SoundGroup m_goalCheeringSoundGroup;
	public SoundGroup m_goalMissSoundGroup;
    public PlayableSoundObject chantSoundObject;
    public List<AudioClip> chantClips;

    private PlayableSoundObject m_ambienceSound;
    /// <summary>
    /// Held only from the half-time activation until the walk-out state, so Update restores full
    /// ambience once.
    /// </summary>
    private HalfTimeSequence m_activeSequence;

    /// <summary>
    /// Game minute of the next chant; it starts at 0, becomes 12 when Start calls NextChant, then
    /// 24, 36 and so on.
    /// </summary>
    private float playChantAt;
    /// <summary>
    /// Alternates between the two teams on each chant; null means no team has been picked yet.
    /// </summary>
    private Team teamChanting;

    void Start()
    {
        Pause.OnPause += OnPause;
        NextChant();
    }

    void OnEnable()
    {
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventCloseCall += OnCloseCall;
            GameGlobals.BallOut.EventBallOut += OnBallOut;
        }

        SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
    }

    void OnDisable()
    {
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventCloseCall -= OnCloseCall;
            GameGlobals.BallOut.EventBallOut -= OnBallOut;
        }

        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
    }

    void OnDestroy()
    {
        Pause.OnPause -= OnPause;
    }

    void Update()
    {
        if (GameSession.Exists() && GameSession.GameTimeMinutes >= playChantAt)
        {
            PlayChant();
        }

        // measure the half time clapping and stop before going back into the game
        if (m_activeSequence != null && m_activeSequence.State == HalfTimeSequence.EHalfTimeState.WalkOutAgain)
        {
            m_activeSequence = null;

            if (m_ambienceSound != null)
            {
                m_ambienceSound.SetVolume(1.0f * SoundManager.Instance.MasterVolume, true);
            }
        }
    }

    private void PlayChant()
    {
        if (chantSoundObject.m_audioClip != null)
        {
            // Zeroing first lets the chant rise from silence to a quarter of master volume.
            chantSoundObject.SetVolume(0.0f, false);
            chantSoundObject.SetVolume(SoundManager.Instance.MasterVolume * 0.25f, true);
            chantSoundObject.PlaySound();
        }

        // The next chant is scheduled even without a clip, so a team with no chant just loses its
        // turn.
        NextChant();
    }

    private void NextChant()
    {
        if (teamChanting == null)
        {
            teamChanting = TeamManager.Instance.GetTeam(true);
        }
        else
        {
            teamChanting = TeamManager.Instance.GetOpposingTeam(teamChanting);
        }

        // make sure we use the right chants
        List<AudioClip> validCheers = chantClips.FindAll((AudioClip c) => { return teamChanting.TeamName.ToLower().Contains(c.name.ToLower()); });
        // A clip matches when its name appears inside the team name, ignoring case; for example,
        // clip "lions" matches team "Red Lions".
        if (validCheers.Count == 0)
        {
            Debug.LogWarning("Can't find a chant for team: " + teamChanting.TeamName);
        }
        else
        {

            if (validCheers.Count > 1)
            {
                // When several clips match, the list is ordered with the Distance comparison
                // between names and the first entry is used.
                validCheers.Sort((AudioClip s1, AudioClip s2) => s2.name.Distance(s1.name).CompareTo(s1.name.Distance(s2.name)));
            }

            // When nothing matches, the clip assigned earlier stays on the chant object.
            chantSoundObject.m_audioClip = validCheers[0];
        }

        // Adds to the previous time rather than the current game time, so chants keep a fixed
        // twelve-minute grid.
        playChantAt += 12.0f;
    }

    private void OnCloseCall( Player shooter, bool farOut )
    {
        PlayableSoundObject obj = m_goalMissSoundGroup.GetRandomSound();
        // Skipping a sound that is still playing stops the same reaction from stacking on rapid
        // events.
        if( obj != null && !SoundManager.Instance.IsPlaying( obj ) )
        {
            obj.PlaySound();
        }
    }

	private void OnBallOut(BallOut.EBallOutType ballOutType)
	{
        if (ballOutType == BallOut.EBallOutType.GoalMade)
        {
            PlayableSoundObject obj = m_goalCheeringSoundGroup.GetRandomSound();
            if (obj != null && !SoundManager.Instance.IsPlaying(obj))
            {
                obj.PlaySound();
            }
        }
	}

    private void OnSequenceActivated(ESequenceType type)
    {
        if (m_ambienceSound == null)
        {
            // With fewer than two sounds, selection stops and m_ambienceSound stays null, so every
            // later activation tries again.
            if (m_ambienceSoundGroup.Sounds.Count < 2)
            {
                Debug.LogWarning("Not enough ambience sounds!");
                return;
            }

            int numStadiumTiers = 0;
            Competition competition = CareerManager.GetCurrentCompetition();
            if (competition != null)
            {
                numStadiumTiers = competition.StadiumData.lastNumTiers;
            }

            // Stadium size picks the pool: no competition or one tier uses the first sound; two
            // tiers use index 0 or 1, because the upper bound of integer Random.Range is
            // exclusive; larger stadiums use any sound.
            if (numStadiumTiers <= 1)
            {
                m_ambienceSound = m_ambienceSoundGroup.Sounds[0];

            }
            else if (numStadiumTiers == 2)
            {
                m_ambienceSound = m_ambienceSoundGroup.Sounds[Random.Range(0, 2)];
            }
            else
            {
                m_ambienceSound = m_ambienceSoundGroup.Sounds.RandomElement();
            }
        }

        if (m_ambienceSound == null)
        {
            return;
        }

        if (type == ESequenceType.Intro)
        {
            m_ambienceSound.PlaySound();
            // Started, then zeroed, so the intro ambience rises from silence to master volume.
            m_ambienceSound.SetVolume(0.0f, false);
            m_ambienceSound.SetVolume(SoundManager.Instance.MasterVolume, true);
        }
        else if (type == ESequenceType.HalfTime)
        {
            // The cast yields null if the active sequence is not a HalfTimeSequence, and Update
            // then never restores the volume.
            m_activeSequence = GameSession.SequenceOverseer.ActiveSequence as HalfTimeSequence;

            // during the halftime volume
            m_ambienceSound.SetVolume(0.5f * SoundManager.Instance.MasterVolume, true);
        }
        else if (type == ESequenceType.Outro)
        {
            m_ambienceSound.ForceFadeOut();
            // Cleared so the next first activation picks an ambience afresh.
            m_ambienceSound = null;
        }
    }

    private void OnPause(bool gamePaused, bool silent)
    {
        if (m_ambienceSound == null)
        {
            return;
        }

        if (gamePaused)
        {
            m_ambienceSound.PauseSound();
        }
        else
        {
            m_ambienceSound.ResumeSound();
        }
    }
}
