/*
 * Decides which peer runs the active sequence. On activation it records whether the host should
 * run it, and ShouldRunSequence answers true on the peer whose role matches that choice. Static
 * access goes through the single instance, and Validate throws when it is unset.
 */
using System;

public class MPSequenceControl
{
	private Team hostTeam;

	private Team clientTeam;

	private bool isHost;

	private bool hostShouldRunSequence = true;

	public MPSequenceControl(bool isHost)
	{
		this.isHost = isHost;
		this.hostTeam = TeamManager.Instance.PlayerControlledTeam;
		this.clientTeam = TeamManager.Instance.OpponentControlledTeam;
        SequenceOverseer.OnSequenceActivated += this.OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated += this.OnSequenceDeactivated;
    }

    private static void Validate()
	{
		if (MPSequenceControl.instance == null)
		{
			throw new Exception("No MPSequenceControl!");
		}
	}

	~MPSequenceControl()
	{
        SequenceOverseer.OnSequenceActivated -= this.OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated -= this.OnSequenceDeactivated;
    }

    public static bool ShouldRunSequence()
	{
		MPSequenceControl.Validate();
		return MPSequenceControl.instance.ShouldRunSequenceInternal();
	}

	private bool ShouldRunSequenceInternal()
	{
		// Host on the host's turn, or client on the client's turn, gives true; e.g. when the
		// client team is in control, the host gets false and the client true.
		return this.hostShouldRunSequence == this.isHost;
	}

	private void OnSequenceActivated(ESequenceType type)
	{
		Sequence activeSequence = GameSession.SequenceOverseer.ActiveSequence;
		Team teamInControl = activeSequence.GetTeamInControl();
		// A sequence that no team controls goes to the host.
		this.hostShouldRunSequence = teamInControl == this.hostTeam || teamInControl == null;
	}

	private void OnSequenceDeactivated(ESequenceType type)
	{
	}

	private static MPSequenceControl instance = null;
}
