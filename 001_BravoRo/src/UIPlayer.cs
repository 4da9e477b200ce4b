/*
 * Drives the on-screen sprite, shadow, hair and draw order of one Player from that player's
 * physics state. Setup must run first: until it stores a player, Update does nothing. After that,
 * every Update projects the physics position to pixel-rounded screen space and chooses an
 * animation from the facing direction, speed and state flags. It then places the shadow and copies
 * a sort order derived from world x. The static helpers turn clip names like
 * "goalie_dive_ls_catch_s" into EAnimation ids. The m_last* fields remember the previous choice so
 * a clip is only restarted when something changes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class UIPlayer : AnimationController
{
    public float m_idleThreshold = 0.5f;
    public float m_dribbleNorthAlpha = 0.5f;
    public Vector2 m_diveShadowDisplacement = new Vector2(5, 5); 

    /// <summary>
    /// Order matters: each directional group is a block of eight members in EDirection order, so
    /// GetAnimation adds (int)direction to the block's first member. Idle starts at 0, so a
    /// direction casts straight to its idle animation. Other groups are pairs or blocks reached by
    /// fixed offsets.
    /// </summary>
    public enum EAnimation
    {
        IdleNorth = 0,
        IdleNorthEast,
        IdleEast,
        IdleSouthEast,
        IdleSouth,
        IdleSouthWest,
        IdleWest,
        IdleNorthWest,
        RunNorth,
        RunNorthEast,
        RunEast,
        RunSouthEast,
        RunSouth,
        RunSouthWest,
        RunWest,
        RunNorthWest,
        SlideNorth,
        SlideNorthEast,
        SlideEast,
        SlideSouthEast,
        SlideSouth,
        SlideSouthWest,
        SlideWest,
        SlideNorthWest,
        ThrowInNorth,
        ThrowInSouth,
        GoalIdleNorth,
        GoalIdleSouth,
        GoalRunNorth,
        GoalRunSouth,
        FallNorth,
        FallNorthEast,
        FallEast,
        FallSouthEast,
        FallSouth,
        FallSouthWest,
        FallWest,
        FallNorthWest,
        InjuredEast, // It doesn't matter which direction we use for injured
        InjuredWest,
        DiveLSMidNorth,
        DiveLSMidSouth,
        DiveLSCatchNorth,
        DiveLSCatchSouth,
        DiveLSMissNorth,
        DiveLSMissSouth,
        DiveLSHighNorth,
        DiveLSHighSouth,
        DiveLSLowNorth,
        DiveLSLowSouth,
        DiveRSMidNorth,
        DiveRSMidSouth,
        DiveRSCatchNorth,
        DiveRSCatchSouth,
        DiveRSMissNorth,
        DiveRSMissSouth,
        DiveRSHighNorth,
        DiveRSHighSouth,
        DiveRSLowNorth,
        DiveRSLowSouth,
        HoldEast,
        HoldWest,
        HeadingNorth,
        HeadingNorthEast,
        HeadingEast,
        HeadingSouthEast,
        HeadingSouth,
        HeadingSouthWest,
        HeadingWest,
        HeadingNorthWest,
        BallDiveMissEast,
        BallDiveCatchEast,
        BallDiveMissWest,
        BallDiveCatchWest,
        JumpLSMiss,
        JumpLSCatch,
        JumpRSMiss,
        JumpRSCatch,
        CrouchEast,
        CrouchWest
    }

    /// <summary>
    /// Matched case-insensitively by Enum.Parse against the second underscore part of a clip name.
    /// Invalid is what a failed parse yields; GetAnimation throws on it.
    /// </summary>
    public enum EAnimationGroup
    {
        Invalid = 0,
        Idle = 1,
        Run = 2,
        Slide = 3,
        Throw = 4,
        Goal = 5,
        Fall = 6,
        Injured = 7,
        Dive = 8,
        Hold = 9,
        Heading = 10,
        Jump = 11,
        BallDive = 12,
        Crouch
    }
    
    public enum EBallDiveState
    {
        Miss,
        Catch,
    }

    /// <summary>
    /// GetDirection maps negative world x to North and positive y to East, so these names describe
    /// screen orientation, not world axes.
    /// </summary>
    public enum EDirection
    {
        North = 0,
        NorthEast,
        East,
        SouthEast,
        South,
        SouthWest,
        West,
        NorthWest
    }

    /// <summary>
    /// GetDiveAnimation offsets from the Mid pair: OnGroundWithBall +2 (Catch), OnGroundWithoutBall
    /// +4 (Miss), High +6, Low +8. Crouch skips the dive block entirely.
    /// </summary>
    public enum EDiveState
    {
        Crouch,
        OnGroundWithBall,
        OnGroundWithoutBall,
        Low,
        Mid,
        High
    }

    public enum EJumpState
    {
        Miss,
        Catch
    }

    /// <summary>
    /// A delegate for overriding direction on this player
    /// </summary>
    public delegate Vector3 AnimationDirectionDelegate();
    /// <summary>
    /// When set, UpdateSpritePosition assigns its result to transform.right every frame; OnEnable
    /// clears it.
    /// </summary>
    AnimationDirectionDelegate OnOverrideDirection;

    /// <summary>
    /// If this returns true, its out value is played instead of the normal selection. The
    /// state-change checks and the m_lastRunning/Sliding/Heading/FellOver bookkeeping are then
    /// skipped for that call.
    /// </summary>
    public delegate bool AnimationOverrideDelegate(EDirection direction, UIPlayer player, out EAnimation animation);
    public AnimationOverrideDelegate EventAnimationOverride;

    public delegate void AnimationCompletedDelegate(EAnimation animation);
    /// <summary>
    /// Receives m_lastAnimation, not the clip that actually finished.
    /// </summary>
    public AnimationCompletedDelegate EventAnimationCompleted;

    public Action EventOnAnimationChanged;

    public tk2dSprite m_mainSprite;
    public tk2dSprite m_shadowSprite;
    public GameObject m_diveShadowSprite;
    public UIHair m_uihair;
    public tk2dSprite m_hairMainSprite;

    /// <summary>
    /// Null until Setup; Update and the Update* methods dereference it.
    /// </summary>
    Player m_player;
    Transform m_transform;
    /// <summary>
    /// Direction used by the previous UpdateAnimation; reused while the player is not interactable.
    /// </summary>
    [SerializeField]
    EDirection m_lastDirection;
    /// <summary>
    /// Direction from one call before m_lastDirection.
    /// </summary>
    [SerializeField]
    EDirection m_lastDirectionSecond;
    [SerializeField]
    EAnimation m_lastAnimation;
    bool m_lastRunning;
    bool m_lastSliding;
    bool m_lastHeading;
    /// <summary>
    /// Set when the injured animation is first chosen. This class never clears it, so every later
    /// fall uses the Fall group instead.
    /// </summary>
    bool m_gotInjured;
    bool m_lastFellOver;
    /// <summary>
    /// The id passed to the base animator, including the goalkeeper prefix added by
    /// GetAnimationIndex.
    /// </summary>
    int m_currentAnimationID;

    Material m_playerMaterial;

    public Material PlayerMaterial
    {
        set
        {
            m_playerMaterial = value;
        }
        get
        {
            return m_playerMaterial;
        }
    }

    public Player Player
    {
        get
        {
            return m_player;
        }
    }

    public tk2dSprite MainSprite
    {
        get
        {
            return m_mainSprite;
        }
    }

    public EAnimation LastAnimation
    {
        get
        {
            return m_lastAnimation;
        }
    }

    public bool IsGoalKeeper
    {
        get
        {
            return m_player.IsGoalKeeper;
        }
    }

    public UIHair Hair
    {
        get
        {
            return m_uihair;
        }
    }

    public int CurrentAnimationID
    {
        get
        {
            return m_currentAnimationID;
        }
    }

    public EDirection LastDirection
    {
        get
        {
            return m_lastDirection;
        }
    }

    /// <summary>
    /// Assigning null also resets the facing to (0, 1, 0), undoing any rotation a previous callback
    /// applied.
    /// </summary>
    public AnimationDirectionDelegate OverrideDirectionCallback
    {
        set
        {
            OnOverrideDirection = value;
            if (OnOverrideDirection == null)
            {
                transform.right = new Vector3(0f, 1f, 0f);
            }
        }
    }

    OldDirectionData m_oldDirectionData = new OldDirectionData();

    protected override void Awake()
    {
        base.Awake();
        // Cached for UpdateSpritePosition, which writes localPosition every frame.
        m_transform = transform;
    }

    private void OnEnable()
    {
        if (m_uihair != null)
        {
            m_uihair.gameObject.SetActive(true);
        }

        m_shadowSprite.gameObject.SetActive(true);
        // Paired with the removal in OnDisable, so re-enabling never adds a second handler.
        m_animator.AnimationCompleted += OnAnimationCompleted;
        // Any direction callback set before a disable must be set again after enabling.
        OnOverrideDirection = null;
    }

    private void OnDisable()
    {
        // Errors while hiding the hair or shadow are logged rather than thrown, so the
        // unsubscription below still runs.
        try
        {
            if (m_uihair != null)
            {
                m_uihair.gameObject.SetActive(false);
            }

            if (m_shadowSprite != null)
            {
                m_shadowSprite.gameObject.SetActive(false);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        m_animator.AnimationCompleted -= OnAnimationCompleted;
    }

    void OnDestroy()
    {

    }

    void Update()
    {
        if (m_player == null)
        {
            return;
        }

        UpdateAll();
    }

    /// <summary>
    /// The animation UpdateAnimation last selected, recorded even when it was not replayed.
    /// </summary>
    EAnimation wantToPlayAnim;

    /// <summary>
    /// Animation runs before the shadow because UpdateShadow reads m_lastAnimation and the sprite
    /// bounds of this frame's choice.
    /// </summary>
    public void UpdateAll()
    {
        UpdateSpritePosition();
        UpdateAnimation();
        UpdateShadow();
        UpdateZOrder();
    }

    // Convert world position to sprite screen position
    public void UpdateSpritePosition()
    {
        // Benched players keep whatever position they last had.
        if (m_player.IsBenched)
        {
            return;
        }

        float playerHeight = m_player.Physics.CurrentPlayerHeight;
        // A diving goalkeeper is drawn at its ground position. Everyone else is lifted by height
        // along HeightDisplacementDir.
        bool useCustomPos = m_player.IsGoalKeeper && IsDiveAnimation(m_lastAnimation);
        Vector2 position = useCustomPos ? m_player.Physics.Position : m_player.Physics.Position + playerHeight * m_player.Physics.HeightDisplacementDir;
        Vector3 visualPos = (Vector3)MathHelper.ConvertWorldPosToScreen(position);

        // Rounds to the nearest whole unit: 12.5 becomes 13, 12.49 becomes 12, and -2.5 becomes
        // -2.
        visualPos.x = Mathf.Floor(visualPos.x + 0.5f);
        visualPos.y = Mathf.Floor(visualPos.y + 0.5f);
        visualPos.z = 0.0f;
        m_transform.localPosition = visualPos;

        if (OnOverrideDirection != null)
        {
            m_transform.right = OnOverrideDirection.Invoke();
        }
    }

    private void UpdateZOrder()
    {
        // Depth comes only from world x. Shadow and hair share the main order, which also undoes
        // the +1 hair offset SetSpriteLayer applies, on the next Update.
        m_mainSprite.SortingOrder = MathHelper.CalculateZOrder(m_player.Physics.Position.x);
        m_shadowSprite.SortingOrder = m_mainSprite.SortingOrder;
        m_hairMainSprite.SortingOrder = m_mainSprite.SortingOrder;
    }

    /// <summary>
    /// Setup the sprite for a player
    /// </summary>
    /// <param name="player">Player to refer to</param>
    public void Setup(Player player, SpriteKit spriteKit, Material playerMaterial)
    {
        // Stored before UpdateAnimation(true), which reads the player's facing, physics and flags.
        m_player = player;
        SetAnimationLibrary(spriteKit.AnimationLib);

        // The first library precaches clips through the name parser. Later libraries only relink
        // the existing entries.
        if (m_animations.Count == 0)
        {
            PrecacheAnimations(AnimationNameToIdentifier);
        }
        else
        {
            RelinkAnimationClips();
        }

        UpdateAnimation(true);

        tk2dSprite tkSprite = GetComponent<tk2dSprite>();
        // Set before the shared player material is assigned, so the sprite does not replace it
        // with its own.
        tkSprite.DisregardMaterialUpdate = true; 
        m_playerMaterial = playerMaterial;

        MeshRenderer renderer = GetComponent<MeshRenderer>();
        renderer.material = playerMaterial;
    }

    /// <summary>
    /// Called from PlayAnimation only when the id changes or an update is forced. It recomputes the
    /// collision point and optional bounce rectangle from the clip name and current sprite bounds.
    /// If no player is set, only the event fires.
    /// </summary>
    void OnAnimationChanged(string animationName)
    {
        if (EventOnAnimationChanged != null)
        {
            EventOnAnimationChanged();
        }

        Rect? bounceRect;
        Vector2 collisionPointOffset = CollisionPointOffsetter.GetOffset(animationName, GetSprite().GetBounds(), out bounceRect);

        if (m_player != null)
        {
            m_player.Physics.UpdateCollisionPointOffset(collisionPointOffset);
            m_player.Physics.SetBounceRect(bounceRect);
        }
    }

    public void SetSpriteLayer(int layer)
    {
        m_mainSprite.SortingOrder = layer;
        m_hairMainSprite.SortingOrder = layer + 1;
    }

    static AnimationNameToIntDelegate s_animationNameToIdentifier = AnimationNameToIdentifier;
    static Dictionary<string, int> s_animationIndices = new Dictionary<string, int>();

    /// <summary>
    /// Maps a clip name of at least three underscore parts to an animation id. It returns false,
    /// with index -1, when parts are missing. Example: "player_run_ne" gives group Run and
    /// direction NorthEast, so RunNorth (8) + 1 = 9. "goalie_dive_ls_catch_s" gives LS,
    /// OnGroundWithBall and South, so 40 + 2 + 1 = 43, which the goalkeeper prefix turns into
    /// 100043.
    /// </summary>
    public static bool AnimationNameToIdentifier(string animName, AnimationController controller, out int index)
    {
        index = -1;
        // Format of the anim name is: group(_part)*_direction
        // group == idle, run, throw...
        // part == diving part (ls, rs, mid, high...)
        // direction == botom...
        string[] animNameParts = animName.Split('_');
        if (animNameParts.Length < 3)
        {
            Debug.LogError("Animation names must be built with a minimum of 3 parts! Min: prefix_group_direction, current: " + animName);
            return false;
        }

        // Case-sensitive match on the first part; any other prefix gives a field-player id.
        bool isGoalKeeper = string.Compare(animNameParts[0], "goalie") == 0;
        EAnimationGroup groupName = GetAnimationGroup(animNameParts[1]);
        EDirection direction = EDirection.East;
        EAnimationGroup subGroupName = EAnimationGroup.Invalid;

        // Jump names carry no direction suffix, so their last part is not parsed. An unknown
        // suffix in any other group makes GetAnimationDirection throw.
        if (groupName != EAnimationGroup.Jump)
        {
            direction = GetAnimationDirection(animNameParts[animNameParts.Length - 1]);
        }

        if (groupName == EAnimationGroup.Goal)
        {
            if (animNameParts.Length < 4)
            {
                Debug.LogError("Goal animations needs to have 4 parts in its animation name!");
                return false;
            }

            // The third part picks the goal variant, for example "goalie_goal_run_s" gives 26 + 2
            // + 1 = 29 (GoalRunSouth).
            subGroupName = GetAnimationGroup(animNameParts[2]);
        }

        EAnimation animation = EAnimation.IdleEast;

        if (groupName == EAnimationGroup.Dive)
        {
            if (animNameParts.Length < 5)
            {
                Debug.LogError("Dive animations needs to have 5 parts in its animation name!");
                return false;
            }

            bool isOnLeft = string.Compare(animNameParts[2], "ls", true) == 0;
            EDiveState diveState = EDiveState.Mid;

            // An unrecognised fourth part leaves the Mid dive.
            if (string.Compare(animNameParts[3], "catch", true) == 0)
            {
                diveState = EDiveState.OnGroundWithBall;
            }
            else if (string.Compare(animNameParts[3], "miss", true) == 0)
            {
                diveState = EDiveState.OnGroundWithoutBall;
            }
            else if (string.Compare(animNameParts[3], "high", true) == 0)
            {
                diveState = EDiveState.High;
            }
            else if (string.Compare(animNameParts[3], "low", true) == 0)
            {
                diveState = EDiveState.Low;
            }

            animation = GetDiveAnimation(diveState, direction, isOnLeft);
        }
        else if (groupName == EAnimationGroup.Jump)
        {
            if (animNameParts.Length < 4)
            {
                Debug.LogError("JUMP animations needs to have 4 parts in its animation name!");
                return false;
            }

            bool isOnLeft = string.Compare(animNameParts[2], "ls", true) == 0;
            EJumpState state = EJumpState.Catch;

            // Anything other than "miss" counts as a catch.
            if (string.Compare(animNameParts[3], "miss", true) == 0)
            {
                state = EJumpState.Miss;
            }

            animation = GetJumpAnimation(state, isOnLeft);
        }
        else if (groupName == EAnimationGroup.BallDive)
        {
            EBallDiveState state = EBallDiveState.Catch;

            if (string.Compare(animNameParts[2], "miss", true) == 0)
            {
                state = EBallDiveState.Miss;
            }

            // The direction only chooses the side: West gives the West pair, and every other
            // direction gives the East pair.
            animation = GetBallDiveAnimation(state, direction, direction != EDirection.West);
        }
        else
        {
            // A group name that failed to parse arrives here as Invalid and makes GetAnimation
            // throw.
            animation = GetAnimation(groupName, direction, subGroupName);
        }

        index = GetAnimationIndex(animation, isGoalKeeper);
        Debug.Log(string.Format("Matched: {0} to: {1} ({2})", animName, ((EAnimation)index).ToString(), index));

        return true;
    }

    /// <summary>
    /// Given a group and direction, returns the animation
    /// </summary>
    /// <param name="group">Animation group</param>
    /// <param name="direction">Animation direction</param>
    /// <returns>EAnimation that is a combination of group and direction</returns>
    public static EAnimation GetAnimation(EAnimationGroup group, EDirection direction, EAnimationGroup subGroup = EAnimationGroup.Invalid)
    {
        EAnimation result = EAnimation.IdleNorth;
        switch(group)
        {
            case EAnimationGroup.Idle:
                result = (EAnimation)direction;
                break;
            case EAnimationGroup.Run:
                result = EAnimation.RunNorth + (int)direction;
                break;
            case EAnimationGroup.Slide:
                result = EAnimation.SlideNorth + (int)direction;
                break;
            case EAnimationGroup.Fall:
                result = EAnimation.FallNorth + (int)direction;
                break;
            case EAnimationGroup.Heading:
                result = EAnimation.HeadingNorth + (int)direction;
                break;
            case EAnimationGroup.Throw:
                result = EAnimation.ThrowInNorth;
                break;
            case EAnimationGroup.Goal:
                result = EAnimation.GoalIdleNorth;
                break;
            case EAnimationGroup.Injured:
                result = EAnimation.InjuredEast;
                break;
            case EAnimationGroup.Dive:
                Debug.LogError("GetAnimation does not support Dive animations, use GetDiveAnimation!");
                return EAnimation.InjuredEast;
            case EAnimationGroup.Hold:
                result = EAnimation.HoldEast;
                break;
            case EAnimationGroup.BallDive:
                Debug.LogError("GetAnimation does not support BallDive animations, use GetBallDiveAnimation!");
                result = EAnimation.InjuredEast;
                break;
            case EAnimationGroup.Jump:
                Debug.LogError("GetAnimation does not support Jump animations, use GetBallDiveAnimation!");
                result = EAnimation.InjuredEast;
                break;
            case EAnimationGroup.Crouch:
                result = EAnimation.CrouchEast;
                break;
            default:
                throw new UnityException("Can not get animation without correct group!");
        }

        // Throw picks ThrowInSouth only for South. Hold, Injured and Crouch switch to the West
        // member for the listed directions.
        if ((group == EAnimationGroup.Throw && direction == EDirection.South) ||
            (group == EAnimationGroup.Hold && direction == EDirection.West) ||
            (group == EAnimationGroup.Hold && direction == EDirection.NorthWest) ||
            (group == EAnimationGroup.Hold && direction == EDirection.SouthWest) ||
            (group == EAnimationGroup.Injured && direction == EDirection.West) ||
            (group == EAnimationGroup.Crouch && direction == EDirection.West))
        {
            result += 1;
        }
        else if (group == EAnimationGroup.Goal)
        {
            // Goal is a 2×2 block: +2 selects Run over Idle, +1 selects South. For example, Run
            // and South gives 26 + 3 = 29.
            if (subGroup == EAnimationGroup.Run)
            {
                result += 2;
            }

            if (direction == EDirection.South)
            {
                result += 1;
            }
        }

        return result;
    }

    /// <summary>
    /// Example: right side, High, North gives DiveRSMidNorth (50) + 6 = 56, DiveRSHighNorth. The
    /// same state facing South gives 57. The direction only matters when it is exactly South.
    /// </summary>
    public static EAnimation GetDiveAnimation(EDiveState diveState, EDirection direction, bool isOnLeftSide)
    {
        if (diveState == EDiveState.Crouch)
        {
            return isOnLeftSide ? EAnimation.CrouchEast : EAnimation.CrouchWest;
        }

        EAnimation startingAnimation = isOnLeftSide ? EAnimation.DiveLSMidNorth : EAnimation.DiveRSMidNorth;

        if (diveState == EDiveState.OnGroundWithBall)
        {
            startingAnimation += 2;
        }
        else if (diveState == EDiveState.OnGroundWithoutBall)
        {
            startingAnimation += 4;
        }
        else if (diveState == EDiveState.High)
        {
            startingAnimation += 6;
        }
        else if (diveState == EDiveState.Low)
        {
            startingAnimation += 8;
        }

        if (direction == EDirection.South)
        {
            startingAnimation += 1;
        }

        return startingAnimation;
    }

    public static EAnimation GetJumpAnimation(EJumpState jumpState, bool isOnLeftSide)
    {
        // Example: left side, catch gives 74 + 1 = 75, JumpLSCatch.
        EAnimation startingAnimation = isOnLeftSide ? EAnimation.JumpLSMiss : EAnimation.JumpRSMiss;

        if (jumpState == EJumpState.Catch)
        {
            startingAnimation += 1;
        }

        return startingAnimation;
    }

    /// <summary>
    /// The direction argument does not affect the result; only the side and the catch flag do.
    /// </summary>
    public static EAnimation GetBallDiveAnimation(EBallDiveState diveState, EDirection direction, bool isOnLeftSide)
    {
        EAnimation startingAnimation = isOnLeftSide ? EAnimation.BallDiveMissEast : EAnimation.BallDiveMissWest;

        if (diveState == EBallDiveState.Catch)
        {
            startingAnimation += 1;
        }

        return startingAnimation;
    }

    /// <summary>
    /// Goalkeeper ids are the decimal text "1000" followed by the animation number. IdleNorth (0)
    /// becomes 10000 and RunEast (10) becomes 100010, so the two ranges stay separate.
    /// </summary>
    private static int GetAnimationIndex(EAnimation animation, bool isGoalKeeper)
    {
        if (isGoalKeeper)
        {
            return Convert.ToInt32(string.Format("{0}{1}", 1000, (int)animation));
        }

        return (int)animation;
    }

    private static EAnimationGroup GetAnimationGroup(string groupName)
    {
        try
        {
            return (EAnimationGroup)Enum.Parse(typeof(EAnimationGroup), groupName, true);
        }
        catch
        {
            Debug.LogError("Failed to convert: " + groupName + " to valid group!");
        }

        return EAnimationGroup.Invalid;
    }

    /// <summary>
    /// Only lower-case compass abbreviations match; anything else throws.
    /// </summary>
    private static EDirection GetAnimationDirection(string directionName)
    {
        switch (directionName)
        {
            case "n":
                return EDirection.North;
            case "ne":
                return EDirection.NorthEast;
            case "e":
                return EDirection.East;
            case "se":
                return EDirection.SouthEast;
            case "s":
                return EDirection.South;
            case "sw":
                return EDirection.SouthWest;
            case "w":
                return EDirection.West;
            case "nw":
                return EDirection.NorthWest;
        }

        throw new UnityException("Failed to convert: " + directionName + " to a valid direction!");
    }

    public bool PlayAnimation(EAnimation animation, bool forceUpdate = false)
    {
        // A missing player counts as a field player.
        int animationID = GetAnimationIndex(animation, m_player != null && m_player.IsGoalKeeper);
        // On failure the stored id and collision data stay unchanged.
        if (base.PlayAnimation(animationID))
        {
            if (m_currentAnimationID != animationID || forceUpdate)
            {
                m_currentAnimationID = animationID;
                OnAnimationChanged(CurrentAnimationName);
            }

            return true;
        }
        return false;
    }

    public void UpdateShadow()
    {
        // Bounds are read after UpdateAnimation, so they belong to the clip just chosen.
        Bounds bounds = GetSprite().GetBounds();
        float playerHeight = m_player.Physics.CurrentPlayerHeight;

        GameObject sprite = null;
        Vector2 displacement = Vector2.zero;

        if (m_player.IsGoalKeeper && IsDiveAnimation(m_lastAnimation))
        {
            sprite = m_diveShadowSprite;
            // During a goalkeeper dive the separate dive shadow is used and the normal one is
            // hidden; otherwise the reverse.
            m_shadowSprite.gameObject.SetActive(false);

            // On the ground is Low: CurrentHeightStatus never returns Grounded.
            if (m_player.Physics.CurrentHeightStatus != PlayerMovement.EPlayerHeight.Low)
            {
                displacement = m_diveShadowDisplacement;
            }

            // The default (5, 5) offset is mirrored per side and direction. A right-side south
            // dive gives (-5, -5).
            if (!m_player.IsOnLeftSide)
            {
                displacement.x *= -1;
            }

            if (IsDiveSouthAnimation(m_lastAnimation))
            {
                displacement.y *= -1;
            }
        }
        else
        {
            sprite = m_shadowSprite.gameObject;
            m_diveShadowSprite.SetActive(false);
        }

        // Falling over or sliding hides the active shadow without moving it.
        if (m_player.FellOver || m_player.IsSliding)
        {
            sprite.SetActive(false);
        }
        else
        {
            bool isVisible = true;
            float positionX = bounds.center.x;
            float positionY = 0.0f;

            if (m_player.IsBenched)
            {
                isVisible = false;
            }

            sprite.SetActive(isVisible);

            Vector3 targetPos = new Vector3(positionX, positionY, 0.1f);

            targetPos.x += displacement.x;
            targetPos.y += displacement.y;

            // NOTE: This is the same as the projection of point.position to the world xy plane, so instead of 0, 0
            // we get positions that are calculated from world to screen coordinates
            sprite.transform.localPosition = targetPos + new Vector3(m_player.Physics.HeightDisplacementDir.y * playerHeight * GameGlobals.ToScreenYFactor, m_player.Physics.HeightDisplacementDir.x * playerHeight * GameGlobals.ToScreenXFactor, 0.1f);

            // Adjust the scale of the shadow texture as the target height increases.
            float scale = Mathf.Clamp(1f - (playerHeight * 0.2f), .2f, 1.0f);
            sprite.transform.localScale = new Vector3(scale, scale, scale);
        }
    }

    /// <summary>
    /// Keeps two decimals, so 0.7071 becomes 0.71 before GetDirection compares it with its
    /// thresholds.
    /// </summary>
    void RoundDecimals(ref Vector2 value)
    {
        value.x = Mathf.RoundToInt(value.x * 100) * 0.01f;
        value.y = Mathf.RoundToInt(value.y * 100) * 0.01f;
    }

    public void UpdateAnimation(bool forced = false)
    {
        Vector2 currentFacingDir = m_player.FacingDirectionReal;
        RoundDecimals(ref currentFacingDir);

        // A non-interactable player keeps its last direction unless it is sliding or heading.
        EDirection currentDirection = m_player.Physics.NotInteractable && !m_player.IsSliding && !m_player.IsHeading ? m_lastDirection : GetDirection(currentFacingDir);
        // Compares the squared speed, so the default 0.5 means a speed of about 0.71.
        bool isPlayerRunning = (m_player.Physics.Velocity.sqrMagnitude > m_idleThreshold);
        bool isSliding = m_player.IsSliding;
        bool isHeading = m_player.IsHeading;
        bool fellOver = m_player.FellOver;

        bool handled = false;
        bool changedAnimation = false;
        EAnimation animationToPlay = EAnimation.IdleNorth;

        // Override callback is called, i.e. we cede control maybe because we are doing something special
        if (EventAnimationOverride != null && EventAnimationOverride.Invoke(currentDirection, this, out animationToPlay))
        {
            handled = true;
            changedAnimation = true;
        }

        if (!handled)
        {
            // While a slide, fall or heading continues, the call returns here without touching
            // m_lastDirection or replaying anything. The clip started when the state began keeps
            // running.
            if (m_lastSliding && m_lastSliding == isSliding)
            {
                return;
            }
            else if (m_lastFellOver && m_lastFellOver == fellOver)
            {
                return;
            }
            else if (m_lastHeading && m_lastHeading == isHeading)
            {
                return;
            }

            // On the first frame of a fall, the first injury shows the injured clip and any other
            // fall shows the fall clip for the current direction.
            if (m_lastFellOver != fellOver && fellOver)
            {
                if (m_player.IsInjured && !m_gotInjured)
                {
                    // NOTE: The parameter here doesn't matter.
                    animationToPlay = GetAnimation(EAnimationGroup.Injured, currentDirection);
                    m_gotInjured = true;
                    changedAnimation = true;
                }
                else
                {
                    animationToPlay = GetAnimation(EAnimationGroup.Fall, currentDirection);
                    changedAnimation = true;
                }
            }
            else if (m_player.IsGoalKeeper || currentDirection != m_lastDirection || m_lastHeading != isHeading || m_lastSliding != isSliding || m_lastRunning != isPlayerRunning || m_lastFellOver != fellOver || forced)
            {
                // Priority is slide, then heading, then run, then fall, and idle otherwise.
                EAnimationGroup group = EAnimationGroup.Idle;
                if (isSliding)
                {
                    group = EAnimationGroup.Slide;
                }
                else if (isHeading)
                {
                    group = EAnimationGroup.Heading;
                }
                else if (isPlayerRunning)
                {
                    group = EAnimationGroup.Run;
                }
                else if (fellOver)
                {
                    group = EAnimationGroup.Fall;
                }

                animationToPlay = GetAnimation(group, currentDirection);

                changedAnimation = true;

                m_lastRunning = isPlayerRunning;
                m_lastSliding = isSliding;
                m_lastHeading = isHeading;
            }

            // Updated after both branches, so the frame a fall ends passes the early return and
            // picks an idle or run clip.
            m_lastFellOver = fellOver;
        }

        // If the animation issued by the gameplay logic is the same as the last, ignore it
        if (changedAnimation && m_lastAnimation == animationToPlay)
        {
            changedAnimation = false;
        }

        wantToPlayAnim = animationToPlay;

        // Update new direction
        m_lastDirectionSecond = m_lastDirection;
        m_lastDirection = currentDirection;
        
        // Even when forced, PlayAnimation is called without forceUpdate, so OnAnimationChanged
        // only fires if the id actually differs.
        if (changedAnimation || forced)
        {
            PlayAnimation(animationToPlay);
            m_lastAnimation = animationToPlay;
        }
    }

    /// <summary>
    /// Dot with up is the y component and dot with right is the x component. Examples: (-0.6, 0.8)
    /// fails both 0.85 tests, has positive y and x below -0.35, so it gives NorthEast. (0.2, 0.5)
    /// gives East. A zero vector falls through to West.
    /// </summary>
    public static EDirection GetDirection(Vector2 facingDirection)
    {
        float dotUp = Vector3.Dot(facingDirection, Vector3.up);
        float dotRight = Vector3.Dot(facingDirection, Vector3.right);

        // The x axis is tested first, so a vector with both components at or above 0.85 resolves
        // to North or South.
        if (Mathf.Abs(dotRight) >= 85/100f)
        {
            if(dotRight < 0f)
            {
                return EDirection.North;
            }
            else
            {
                return EDirection.South;
            }
        }
        else if (Mathf.Abs(dotUp) >= 85/100f)
        {
            if(dotUp > 0f)
            {
                return EDirection.East;
            }
            else
            {
                return EDirection.West;
            }
        }
        else
        {
            bool leansSouth = dotRight > 35/100f;
            bool leansNorth = dotRight < -35 / 100f;

            if (dotUp > 0f)
            {
                if (leansNorth)
                {
                    return EDirection.NorthEast;
                }
                else if (leansSouth)
                {
                    return EDirection.SouthEast;
                }
                else
                {
                    return EDirection.East;
                }
            }
            else
            {
                if (leansNorth)
                {
                    return EDirection.NorthWest;
                }
                else if (leansSouth)
                {
                    return EDirection.SouthWest;
                }
                else
                {
                    return EDirection.West;
                }
            }
        }
    }
    
    /// <summary>
    /// Raised for any completed clip of this animator.
    /// </summary>
    void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (EventAnimationCompleted != null)
        {
            EventAnimationCompleted(m_lastAnimation);
        }
    }

    /// <summary>
    /// True for all twenty left- and right-side dive members (40 to 59). Crouch, jump and ball-dive
    /// clips do not count.
    /// </summary>
    bool IsDiveAnimation(EAnimation animation)
    {
        if (animation == EAnimation.DiveLSCatchNorth ||
            animation == EAnimation.DiveLSCatchSouth ||
            animation == EAnimation.DiveLSMidNorth ||
            animation == EAnimation.DiveLSMidSouth ||
            animation == EAnimation.DiveLSMissNorth ||
            animation == EAnimation.DiveLSMissSouth ||
            animation == EAnimation.DiveLSHighNorth ||
            animation == EAnimation.DiveLSHighSouth ||
            animation == EAnimation.DiveLSLowNorth ||
            animation == EAnimation.DiveLSLowSouth)
        {
            return true;
        }
        else if (animation == EAnimation.DiveRSCatchNorth ||
            animation == EAnimation.DiveRSCatchSouth ||
            animation == EAnimation.DiveRSMidNorth ||
            animation == EAnimation.DiveRSMidSouth ||
            animation == EAnimation.DiveRSMissNorth ||
            animation == EAnimation.DiveRSMissSouth ||
            animation == EAnimation.DiveRSHighNorth ||
            animation == EAnimation.DiveRSHighSouth ||
            animation == EAnimation.DiveRSLowNorth ||
            animation == EAnimation.DiveRSLowSouth)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// True for the ten South variants, which flip the dive shadow's y offset in UpdateShadow.
    /// </summary>
    bool IsDiveSouthAnimation(EAnimation animation)
    {
        if (animation == EAnimation.DiveLSCatchSouth ||
            animation == EAnimation.DiveLSMidSouth ||
            animation == EAnimation.DiveLSMissSouth ||
            animation == EAnimation.DiveLSHighSouth ||
            animation == EAnimation.DiveLSLowSouth)
        {
            return true;
        }
        else if (animation == EAnimation.DiveRSCatchSouth ||
            animation == EAnimation.DiveRSMidSouth ||
            animation == EAnimation.DiveRSMissSouth ||
            animation == EAnimation.DiveRSHighSouth ||
            animation == EAnimation.DiveRSLowSouth)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True for the catch and miss variants, the states where the keeper has landed.
    /// </summary>
    bool IsDiveGroundAnimation(EAnimation animation)
    {
        if (animation == EAnimation.DiveLSCatchNorth ||
            animation == EAnimation.DiveLSCatchSouth ||
            animation == EAnimation.DiveLSMissNorth ||
            animation == EAnimation.DiveLSMissSouth)
        {
            return true;
        }
        else if (animation == EAnimation.DiveRSCatchNorth ||
            animation == EAnimation.DiveRSCatchSouth ||
            animation == EAnimation.DiveRSMissNorth ||
            animation == EAnimation.DiveRSMissSouth)
        {
            return true;
        }

        return false;
    }
}
