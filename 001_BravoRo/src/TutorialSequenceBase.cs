/*
 * Shared base for the tutorial steps. It hides the visual marker on Setup and provides StartStep
 * and CompletedStep, which show or settle the checkbox instruction, the fading big label and the
 * marker. AttachVisualsTo reparents the marker to an anchor, falling back to the manager's
 * transform. ActivateVisuals always reparents the marker to the manager, so callers attach after
 * activating. MakePlayerStill freezes a player by disabling its components and sprite animators.
 * Deactivate restores normal time scale and records itself as LastDeactivatedSequence.
 */
using UnityEngine;
using SmartLocalization;
using UnityEngine.UI;

public class TutorialSequenceBase : Sequence
{
	public Transform m_visualInstruction;
	public UICheckbox m_sequenceInstruction;
	public Text m_bigInstructionLabel;
	public string m_headerKey = string.Empty;
	public Vector2 m_startOffset = Vector2.zero;
    public Vector2 m_ballOffset = Vector2.zero;
    public string m_bigInstructionKey = string.Empty;

	private AbstractGoTween bigTween;
	protected static TutorialSequenceBase LastDeactivatedSequence = null;

	public override bool Setup()
	{
		if (m_visualInstruction != null)
		{
			m_visualInstruction.gameObject.SetActive(false);
		}
		
		return true;
	}
	
	public override void Activate(bool wasReactivated, SequenceParams sequenceParams = null)
	{
		base.Activate(wasReactivated, sequenceParams);
		TimeHandler.UsePlayerMaxSpeed = false;
	}

	protected virtual void ActivateVisuals(bool activate)
	{
		if (m_visualInstruction != null)
		{
			m_visualInstruction.gameObject.SetActive(activate);
            // Passing a null anchor with zero offsets parks the marker on the manager. StartStep
            // goes through here too, so the marker stays on the manager until a subclass attaches
            // it again.
            AttachVisualsTo(null, 0, 0);
		}
	}

    protected virtual void AttachVisualsTo(Transform anchor, int left = 0, int bottom = 0)
	{
		if (m_visualInstruction != null)
		{
			m_visualInstruction.SetParent(anchor != null ? anchor : TutorialGameManager.Instance.transform);
            // Only half of bottom is applied. For example, bottom 48 moves the marker 24 units
            // along local y.
            m_visualInstruction.localPosition = new Vector3(left, bottom * 0.5f);
		}
	}

	protected void StartStep()
	{
		if (m_sequenceInstruction != null)
		{
			m_sequenceInstruction.SetIsDone(false);
			m_sequenceInstruction.GetComponent<CanvasGroup>().alpha = 1;
			// Pulses the checkbox up to 1.2 scale and back twice, using four half-second ping-pong
			// iterations.
			Go.to(m_sequenceInstruction.transform, 0.5f, new GoTweenConfig().scale(1.2f).setEaseType(GoEaseType.SineInOut).setIterations(4, GoLoopType.PingPong));
		}

        if(m_bigInstructionLabel != null && !string.IsNullOrEmpty(m_bigInstructionKey))
        {
            m_bigInstructionLabel.gameObject.SetActive(true);
            m_bigInstructionLabel.text = LanguageManager.Instance.GetTextValue(m_bigInstructionKey);

			var canvasGroup = m_bigInstructionLabel.transform.parent.GetComponent<CanvasGroup>();
			canvasGroup.alpha = 1f;

			// The label stays for two seconds and then fades out over one. bigTween is kept so
			// CompletedStep can cancel the fade, and it is cleared when the fade finishes.
			bigTween = Go.to(canvasGroup, 1f, new GoTweenConfig()
				.setDelay(2f)
				.floatProp("alpha", 0f)
				.setEaseType(GoEaseType.SineInOut)
				.onComplete(t => bigTween = null));
        }
		
		ActivateVisuals(true);
	}

	protected virtual void CompletedStep()
	{
		if (m_sequenceInstruction != null)
		{
			m_sequenceInstruction.SetIsDone(true);
		}

		Go.removeTween(bigTween);
		bigTween = null;

		ActivateVisuals(false);
	}

	protected void AllPlayerStill(bool still)
	{
        // A null player list is tolerated; an empty list simply does nothing.
        if(TutorialGameManager.Instance.PlayerTeam.AllFieldPlayers == null)
        {
            return;
        }
        
        foreach (Player player in TutorialGameManager.Instance.PlayerTeam.AllFieldPlayers)
		{
			MakePlayerStill(player, still);
		}
	}

	protected void MakePlayerStill(Player player, bool still)
	{
		player.enabled = !still;
		player.GetComponent<PlayerMovement>().enabled = !still;
		var sprites = player.GetComponentsInChildren<tk2dSpriteAnimator>();

		foreach (var sprite in sprites)
		{
			sprite.enabled = !still;
		}
	}

	public override void Deactivate()
	{
		TimeHandler.SetTimeScale(1f, false);
        LastDeactivatedSequence = this;
        ActivateVisuals(false);
        
        base.Deactivate();
	}

    public virtual void ResetBall()
    {
        // A zero offset selects the ball's own start position instead of the pitch centre.
        if (m_ballOffset == Vector2.zero)
        {
            Ball.Instance.SetStartPosition();
        }
        else
        {
            Ball.Instance.SetPosition(GameGlobals.Pitch.CenterPoint + m_ballOffset);
        }
    }
}
