/*
 * Moves a tutorial teammate each frame while the user doesn't control it. A one-two passer runs to
 * its desired position and then waits to receive. A pass receiver receives the ball. The
 * best-positioned player chases a loose ball when its team has no receiver. Otherwise the player
 * runs toward a desired position that Start works out once from the ball's cell through the
 * formation's cell mapping, mirrored for a team not on the left side. Possession events turn the
 * component off while its own player holds the ball and clear the one-two flag.
 */
using UnityEngine;

[RequireComponent(typeof(Player))]
public class TutorialTeammateAI : MonoBehaviour
{
    public int PlayerIndex {get;set;}

    private Player m_player = null;
    /// <summary>
    /// Set once the one-two passer's run stops; each possession change clears it.
    /// </summary>
    private bool m_hasReachedOneTwoTarget;

    private void Awake()
    {
        m_player = gameObject.GetComponent<Player>();
        // The subscriptions start in Awake and end in OnDestroy, so handlers keep firing while the
        // component is disabled. OnBallPossessionChanged depends on that to re-enable it.
        Ball.EventBallPossessionChanged += OnBallPossessionChanged;
        Ball.EventBallPositionChanged += OnBallPositionChanged;
    }

    // Use this for initialization
    void Start()
    {
        UpdateDesiredPosition();
    }

    void OnEnable()
    {
    }

    void OnDestroy()
    {
        Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
        Ball.EventBallPositionChanged -= OnBallPositionChanged;
    }

    // Update is called once per frame
    void Update()
    {
        if (Ball.Instance.PlayerInPossession == m_player || PlayerController.Instance.ControlledPlayer == m_player)
        {
            // While it holds the ball or is user-controlled, the player only gets defending
            // behaviour.
            if (m_player.IsDefending)
            {
                m_player.UpdateControlledPlayerBehavior();
            }
        }
        else
        {
            if (m_player == m_player.Team.OneTwoPasser)
            {
                if (m_hasReachedOneTwoTarget)
                {
                    m_player.Physics.ReceiveBall(false);
                }
                else
                {
                    // A false result from RunTowardsDesiredPosition is taken to mean the target
                    // has been reached.
                    if (m_player.Physics.RunTowardsDesiredPosition(1f) == false)
                    {
                        m_hasReachedOneTwoTarget = true;
                    }
                }
            }
            else if (m_player.IsReceivingPass)
            {
                m_player.Physics.ReceiveBall(false);
            }
            else if(Ball.HasInstance && Ball.Instance.IsLoose && m_player.Team.Receiver == null && m_player.IsBestPositionedPlayer)
            {
                m_player.Physics.ChaseBall();
            }
            else
            {
                m_player.Physics.RunTowardsDesiredPosition(1f);
            }
        }
    }

    private void OnBallPossessionChanged(Player playerInPossession, Player previousPlayerInPossession)
    {
        // Disabled while its own player has the ball, and enabled on any other possession change.
        enabled = playerInPossession != m_player;
        m_hasReachedOneTwoTarget = false;
    }

    private void OnBallPositionChanged(Vector3 position, Cell ballCell)
    {
    }

    private void UpdateDesiredPosition()
    {
        int ballCell = PitchPositionHelper.GetBallCellId(Ball.Instance.BallCell);
        Vector3 targetPos = PitchPositionHelper.GetPlayerCellPosition(GetPlayerCell(ballCell, (int)m_player.PitchIndex), m_player.Team.IsLeftSide);
        m_player.Physics.SetDesiredPosition(targetPos);
    }

    private Cell GetPlayerCell(int ballCellId, int playerPitchIndex)
    {
        // For the other side, the ball id and the result are mirrored. On a 10 by 6 ball grid (60
        // cells), id 5 becomes 54. On an 8 by 5 player grid, X 2 becomes 5 and Y 1 becomes 3.
        if (!m_player.Team.IsLeftSide)
        {
            // Mirror ball position.
            ballCellId = GameGlobals.Pitch.BallGrid.GetLength(0) * GameGlobals.Pitch.BallGrid.GetLength(1) - 1
                         - ballCellId;
            Cell cell = m_player.Team.Formation.CellMapping[ballCellId][playerPitchIndex];
            // Mirror target cell.
            cell.X = GameGlobals.Pitch.PlayerGrid.GetLength(0) - 1 - cell.X;
            cell.Y = GameGlobals.Pitch.PlayerGrid.GetLength(1) - 1 - cell.Y;
            return cell;
        }

        try
        {
            // A bad index on the left side is logged and gives default(Cell).
            Cell cell = m_player.Team.Formation.CellMapping[ballCellId][playerPitchIndex];
            return cell;
        }catch
        {
            Debug.LogError("Failed to find pitch index: " + playerPitchIndex);
        }
        return default(Cell);
    }
}
