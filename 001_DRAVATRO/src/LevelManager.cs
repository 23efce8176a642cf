/*
 * Runs the active level each frame by scrolling a container of tiles toward negative Z, tracking
 * which tile the characters are on, and rotating the whole world around a pivot when a rotation is
 * requested. Update takes the tile and character lists from LevelGenerator and picks the current
 * tile. It lets LevelGenerator refresh tiles only when no rotation remains, then either rotates or
 * scrolls, accelerates and reveals nearby obstacles. Reset rebuilds the level in order: startup
 * values from DifficultyManager, then the starting level, then progress, ending paused. Per-mode
 * speed multipliers and timings arrive through the DifficultyManager callback. A boss-attack slow
 * motion eases Time.timeScale through UpdateManager listeners at most once per level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVATRO;
using DRAVATRO_Audio;
using GarleRex;
using UnityEngine;
using Random = UnityEngine.Random;

public class LevelManager : Singleton<LevelManager>
{
    public enum eLane
    {
        LEFT_LANE = 0,
        CENTER_LANE = 1,
        RIGHT_LANE = 2,
    }

    /// <summary>
    /// Each tile carries one of these; it selects the scroll multiplier, fog and ambient loop.
    /// </summary>
    public enum ePlayMode
    {
        RUN,
        WEBSWING,
        FREEFALL,
        BOSS,
    }

    /// <summary>
    /// GetRotationAxis maps PITCH to the X axis, YAW to up and ROLL to back.
    /// </summary>
    public enum eRotationType
    {
        PITCH,
        YAW,
        ROLL
    }

    public float CharacterMoveSpeedInSeconds
    {
        get { return m_CharacterMoveSpeedInSeconds; }
    }

    public float CharacterFreefallMoveSpeedInSeconds
    {
        get { return m_CharacterFreefallMoveSpeedInSeconds; }
    }

    public Vector3 CharactersOffsetInFreefall
    {
        get { return m_CharactersOffsetInFreefall; }
    }

    public float GhostDistanceFromObstacles
    {
        get { return m_GhostDistanceFromObstacles; }
    }

    /// <summary>
    /// Added to the character container when a PITCH rotation starts, with the sign opposite to the
    /// angle's sign.
    /// </summary>
    [SerializeField] private Vector3 m_CharactersOffsetInFreefall = Vector3.zero;

    public float ScrollSpeed
    {
        get { return m_ScrollSpeed; }
        set { m_ScrollSpeed = value; }
    }

    public List<LevelTile> LevelTiles
    {
        get { return m_LevelTiles; }
    }

    public ePlayMode PlayMode
    {
        get { return m_PlayMode; }
    }

    public List<Character> Characters
    {
        get { return m_Characters; }
    }

    public LevelTile CurrentTile
    {
        get { return m_CurrentTile; }
        // Setting null leaves m_PlayMode as it was, so SetupInitialValues sets RUN explicitly
        // afterwards.
        set
        {
            m_CurrentTile = value;
            if (m_CurrentTile != null)
                m_PlayMode = m_CurrentTile.m_PlayMode;
        }
    }

    public bool IsInWebswing()
    {
        // Reads the tile's own mode rather than the cached m_PlayMode, so it expects a current
        // tile.
        return CurrentTile.m_PlayMode == ePlayMode.WEBSWING;
    }

    /// <summary>
    /// Linear search by ID; when no character matches it falls back to the first one, so the list
    /// must not be empty.
    /// </summary>
    public Character GetCharacterByID(PlayerID i_ID)
    {
        for (int i = 0; i < m_Characters.Count; i++)
        {
            if (m_Characters[i].m_CharacterId == i_ID)
                return m_Characters[i];
        }

        return m_Characters[0];
    }

    public float ScrollSpeedFactor
    {
        get { return m_ScrollSpeedFactor; }
    }

    public float Progress
    {
        // Fraction of the level covered, clamped to 0..1; 250 of 1000 units gives 0.25, and
        // negative travel from reversed scrolling reads as 0.
        get { return Mathf.Clamp(m_TraveledDistance / m_TotalDistance, 0.0f, 1.0f); }
    }

    #region Mono

    /// <summary>
    /// Captures the light's starting rotation so Reset can restore it after world rotations have
    /// turned it.
    /// </summary>
    public override void Awake()
    {
        m_DontDestroyOnLoad = true;

        m_TilesContainer = new GameObject().transform;
        m_TilesContainer.name = "Tiles Container";
        m_TilesContainer.parent = transform;

        m_DirectionalLightStartingRotation = m_DirectionalLight.transform.localRotation;

        base.Awake();
    }

    private void Start()
    {
        DifficultyManager.Instance.RegisterOnNextGlobalTweaks(OnNextGlobalTweaks);
        LoadEnvironmentAssetList();
    }

    private void LoadEnvironmentAssetList()
    {
        var environmentAssetListTmp = Resources.Load("LevelDesign/EnvironmentAssetList") as EnvironmentAssetList;
        // A missing asset leaves the array null, and GetEnvironmentAssetList then returns null.
        if (environmentAssetListTmp != null)
        {
            m_EnvironmentAssetListByType = environmentAssetListTmp.m_AssetNameListByType;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Unregisters only while DifficultyManager still exists, since it may be torn down first.
        if (DifficultyManager.Exists())
            DifficultyManager.Instance.UnregisterOnNextGlobalTweaks(OnNextGlobalTweaks);
    }

    protected void Update()
    {
        GameState state = GameplayManager.Instance.CurrentState;
        // Runs only in intro, demo or play states; outside demo it also waits while the level is
        // flagged to reset.
        if (state == null || !(state is IntroState || state is DemoState || state is PlayState) ||
            (!(state is DemoState) && IntroState.m_LevelMustReset))
            return;

        RetreiveUpdatedInfo();

        CurrentTile = GetCurrentTile();
        ShowNextGhosts();

        // Tile generation waits until any world rotation is within 0.1 degrees of done, the same
        // window StartWorldRotation uses.
        if (IsReadyToUpdateTiles())
        {
            LevelGenerator.Instance.UpdateTiles();
        }

        // During the intro, tiles and ghosts are tracked but nothing scrolls or rotates.
        if (GameplayManager.Instance.IsPaused || state is IntroState)
            return;

        // Rotation and scrolling are exclusive: while angle remains, speed doesn't grow, tiles
        // don't move and no obstacles are revealed.
        if (m_RotationAngleToGo != 0)
        {
            RotateWorld();
        }
        else
        {
            AccelerateScrollSpeed();
            ScrollTiles();
            ShowObstacles();
        }
    }

    #endregion Mono

    /// <summary>
    /// Flips the scroll direction and scales it: with multiplier 2, speed 8 becomes -16, and a
    /// second call gives -16 × -(1/2) = 8, restoring the original.
    /// </summary>
    public void TutorialReverse()
    {
        if (m_ScrollSpeed > 0.0f)
        {
            m_ScrollSpeed *= -GameplayManager.Instance.m_RewindSpeedMultiplier;
        }
        else
        {
            m_ScrollSpeed *= -(1.0f / GameplayManager.Instance.m_RewindSpeedMultiplier);
        }

        GameplayManager.Instance.ReversePlayersAnimator();
    }

    public void WebswingSpeedLerp(float i_Delta, bool i_Reverse)
    {
        // Mathf.Lerp clamps the delta to 0..1; the reverse direction eases from max speed down to
        // min.
        if (i_Reverse)
        {
            m_ScrollSpeed = Mathf.Lerp(m_WebswingMaxSpeed, m_WebswingMinSpeed, i_Delta);
            return;
        }

        m_ScrollSpeed = Mathf.Lerp(m_WebswingMinSpeed, m_WebswingMaxSpeed, i_Delta);
    }

    public void SetCharacters(List<Character> i_Characters)
    {
        // Previous characters are unregistered, reset and destroyed before the new list is
        // adopted.
        ClearCharacters();

        m_Characters.AddRange(i_Characters);
        // A lone player always takes path One.
        if (m_Characters.Count == 1)
        {
            m_Characters[0].m_PathId = PlayerID.One;
        }

        CameraController.Instance.Reset();

        var hud = WindowManager.Instance.GetWindow<HUDWindow>();
        if (hud != null)
            hud.SetCharacterFollowers(m_Characters);

        for (int i = 0; i < m_Characters.Count; i++)
        {
            m_Characters[i].RegisterCallback(PlayerDied);
        }
    }

    public void PlayerDied(Character i_Character)
    {
        // In a two-player game, when player one dies, player two recomputes all its ghosts.
        if (m_Characters.Count > 1 && i_Character.m_CharacterId == PlayerID.One)
        {
            var characterTwo = GameplayManager.Instance.GetSpecificPlayer(PlayerID.Two).Character;
            characterTwo.UpdateAllGhost();
        }
    }

    public void StartWorldRotation(float i_RotationAngle, eRotationType i_RotationType,
        float i_TimeOverride = -1.0f)
    {
        // A new request is ignored while more than 0.1 degrees of a previous rotation remain.
        if (m_RotationAngleToGo.ApproximateTo(0.0f, 0.1f) == false)
        {
            return;
        }

        // The pivot is the current tile's exit link unless the tile defines a camera rotation
        // point, so a current tile is required.
        m_RotationPoint = m_CurrentTile.m_NextTileLink.position;

        if (m_CurrentTile.m_CameraRotationPoint != null)
        {
            m_RotationPoint = m_CurrentTile.m_CameraRotationPoint.position;
        }

        m_RotationType = i_RotationType;
        m_RotationAngleToGo = i_RotationAngle;
        m_TotalRotationNeeded = i_RotationAngle;

        // -1 means keep any override already set through OverrideRotationSpeed.
        if (i_TimeOverride != -1.0f)
        {
            m_RotationSpeedOverrideInSeconds = i_TimeOverride;
        }

        if (i_RotationType == eRotationType.PITCH)
        {
            // A negative pitch adds the offset to the character container and a positive pitch
            // subtracts it.
            Vector3 charactersOffset = m_CharactersOffsetInFreefall * (i_RotationAngle < 0.0f ? 1 : -1);
            GameplayManager.Instance.m_CharacterContainer.transform.position += charactersOffset;
        }


        LevelGenerator.Instance.OnRotateWorld();
    }

    public void SavePlayerPosBeforeAnim()
    {
        for (int i = 0; i < m_Characters.Count; i++)
        {
            // Only X is saved; SetPlayerPosAfterAnim restores it for living characters while
            // keeping their current Y and Z.
            m_Characters[i].m_XPositionBeforeCutscene = m_Characters[i].transform.position.x;
        }
    }

    public void SetPlayerPosAfterAnim()
    {
        for (int i = 0; i < m_Characters.Count; i++)
        {
            if (!m_Characters[i].IsDead)
                m_Characters[i].transform.position = new Vector3(m_Characters[i].m_XPositionBeforeCutscene,
                    m_Characters[i].transform.position.y, m_Characters[i].transform.position.z);
        }
    }

    /// <summary>
    /// The override lasts until the current rotation finishes, when RotateWorld resets it to -1.
    /// </summary>
    public void OverrideRotationSpeed(float i_RotationSpeedInSeconds)
    {
        m_RotationSpeedOverrideInSeconds = i_RotationSpeedInSeconds;
    }

    /// <summary>
    /// Each frame turns total × deltaTime ÷ seconds, so the whole turn takes the chosen duration:
    /// 90 degrees over 0.5 s at 0.02 s per frame is 3.6 degrees a frame, 25 frames.
    /// </summary>
    private void RotateWorld()
    {
        float rotationSpeedToUse = m_RotationSpeedInSeconds;

        if (m_RotationSpeedOverrideInSeconds != -1.0f)
        {
            rotationSpeedToUse = m_RotationSpeedOverrideInSeconds;
        }

        var rotationAngle = m_TotalRotationNeeded * Time.deltaTime * (1.0f / rotationSpeedToUse);

        m_RotationAngleToGo -= rotationAngle;
        // When the remainder crosses zero, the overshoot is removed from this step so the steps
        // add up to the total exactly: with 2 left and a step of 3.6, the remainder becomes -1.6
        // and the step becomes 2.
        if ((m_TotalRotationNeeded < 0.0f && m_RotationAngleToGo > 0.0f)
            || (m_TotalRotationNeeded > 0.0f && m_RotationAngleToGo < 0.0f))
        {
            rotationAngle += m_RotationAngleToGo;
            m_RotationAngleToGo = 0.0f;
            m_RotationSpeedOverrideInSeconds = -1.0f;
        }

        var rotationAxis = GetRotationAxis(m_RotationType);

        // Tiles, light and skybox camera turn by the same angle around the same pivot; characters
        // and the main camera are not rotated here.
        m_TilesContainer.RotateAround(m_RotationPoint, rotationAxis,
            rotationAngle);

        m_DirectionalLight.RotateAround(m_RotationPoint, rotationAxis,
            rotationAngle);

        CameraController.Instance.RotateSkyboxCamera(rotationAxis, rotationAngle);
    }

    private Vector3 GetRotationAxis(eRotationType i_Type)
    {
        switch (i_Type)
        {
            case eRotationType.PITCH:
                return Vector3.right;
            case eRotationType.YAW:
                return Vector3.up;
            case eRotationType.ROLL:
                return Vector3.back;
        }

        throw new ArgumentOutOfRangeException("i_Type");
    }

    /// <summary>
    /// Moves the world toward -Z rather than moving the characters, and counts the distance into
    /// progress, including negative distance when the speed is reversed.
    /// </summary>
    private void ScrollTiles()
    {
        Vector3 tilesPosition = Vector3.zero;

        float scrollDistance = GetScrollDistance();

        tilesPosition = m_TilesContainer.transform.position;
        m_TilesContainer.transform.position = new Vector3(
            tilesPosition.x, tilesPosition.y, tilesPosition.z - scrollDistance);
        
        m_TraveledDistance += scrollDistance;
    }

    private void AccelerateScrollSpeed()
    {
        // The per-minute rate divided by 60 gives a per-second rate: 6 per minute adds 0.1 units
        // per second every second.
        if (PreBossActivated)
        {
            m_ScrollSpeed += (m_PreBossAccelerationPerMinute / 60.0f) * Time.deltaTime;
        }
        
        // Speed relative to the level's start speed; 12 against an initial 8 gives 1.5.
        m_ScrollSpeedFactor = m_ScrollSpeed / m_InitialScrollSpeed;
    }

    private void ShowObstacles()
    {
        for (int i = 0; i < m_LevelTiles.Count; i++)
        {
            for (int j = 0; j < m_LevelTiles[i].Obstacles.Count; j++)
            {
                // Measured from the character container each frame, so visible obstacles get
                // ShowObstacle called again on later frames.
                if (Vector3.Distance(m_LevelTiles[i].Obstacles[j].transform.position,
                        GameplayManager.Instance.m_CharacterContainer.position)
                    < OBSTACLE_SHOW_DISTANCE)
                {
                    m_LevelTiles[i].Obstacles[j].ShowObstacle();
                }
            }
        }
    }

    public void SetCharacterPosForCamAnim()
    {
        Characters.ForEach(character => { character.SetCurrentLaneInAnimator(); });
    }

    private void ShowNextGhosts()
    {
        foreach (Character character in m_Characters)
        {
            character.ShowNextGhosts();
        }
    }

    private void RetreiveUpdatedInfo()
    {
        // Both lists are replaced by LevelGenerator's each frame rather than kept from
        // SetCharacters.
        m_LevelTiles = LevelGenerator.Instance.RetreiveLevelTiles();
        m_Characters = LevelGenerator.Instance.RetreiveCharacterData();
    }

    public void Reset(bool i_Demo)
    {
        // Bot runs are pinned to difficulty 1.
        if (ApplicationManager.Instance.m_UseBot)
            DifficultyManager.Instance.CurrentDifficulty = 1;

        m_RotationSpeedOverrideInSeconds = -1.0f;
        m_TilesContainer.transform.position = Vector3.zero;

        CameraController.Instance.Reset();

        m_DirectionalLight.transform.localRotation = m_DirectionalLightStartingRotation;

        // Startup values must be in place before LevelGenerator builds the level, and
        // ConfigureProgress needs that level to measure its total distance.
        SetupInitialValues();
        LevelGenerator.Instance.Reset();
        LevelGenerator.Instance.CreateStartingLevel(m_Characters, m_Camera, m_TilesContainer, i_Demo);
        ConfigureProgress();

        // Picks up the newly created tiles and characters before obstacles and ghosts are shown.
        RetreiveUpdatedInfo();

        if (!i_Demo)
        {
            WindowManager.Instance.AddWindow(WindowID.ID.HUDWindow);
            m_Hud = WindowManager.Instance.GetWindow<HUDWindow>();
        }
        else
            m_Attract = WindowManager.Instance.GetWindow<AttractModeWindow>();

        // Scores start for both players regardless of how many characters exist.
        ScoreManager.Instance.StartNewGame(PlayerID.One);
        ScoreManager.Instance.StartNewGame(PlayerID.Two);

        ShowObstacles();
        ShowNextGhosts();
        GameplayManager.Instance.Pause();
    }

    private void ConfigureProgress()
    {
        m_TotalDistance = LevelGenerator.Instance.GetTotalDistance();
        m_TraveledDistance = 0.0f;
    }

    private void SetupInitialValues()
    {
        //Pull Data From Difficulty Manager
        var startupTweaks = DifficultyManager.Instance.GetStartupTweaks();
        m_InitialScrollSpeed = startupTweaks.m_InitialScrollSpeed;

        m_ScrollSpeed = startupTweaks.m_InitialScrollSpeed;
        m_RotationAngleToGo = 0.0f;
        m_TilesContainer.eulerAngles = Vector3.zero;
        CurrentTile = null;
        m_PlayMode = ePlayMode.RUN;
        SetAmbianceSound();
        PreBossActivated = false;

        BossAttackSlowMotionIsActive = m_HadBossAttackSlowMotion = false;
        // A slow motion under way when the level resets ends with it.
        UpdateManager.Instance.UnregisterListener(OnUpdateApplyBossAttackSlowMotion);
        UpdateManager.Instance.UnregisterListener(OnUpdateCancelBossAttackSlowMotion);
        Time.timeScale = 1.0f;
        AudioManager.Instance.RefreshTimeScale();
    }

    public float GetScrollDistance()
    {
        // Speed × deltaTime × multiplier: 8 units/s at 0.02 s with a multiplier of 1.5 gives 0.24.
        // During the webswing-in camera transition 0.75 replaces the mode multiplier, and a mode
        // with no tweak received uses 1.
        return m_ScrollSpeed * Time.deltaTime *
               (CameraController.Instance.PlayingAnimation == CameraCue.AnimationId.TransitionWebSwingIN.ToString()
                   ? 0.75f
                   : m_PlayModeToSpeedMultiplier.GetValueOrDefault(m_PlayMode, 1.0f));
    }

    /// <summary>
    /// Searches forward from the current tile for the first tile whose exit link still lies at Z ≥
    /// 0 (the dot with forward is its Z). Since the world scrolls toward -Z, a tile stays current
    /// until its exit passes the origin.
    /// </summary>
    private LevelTile GetCurrentTile()
    {
        int firstTileIndexToConsider = m_CurrentTile == null ? 0 : m_LevelTiles.IndexOf(m_CurrentTile);

        // The current tile has to still be in the list; otherwise the search can't resume and this
        // throws.
        if (firstTileIndexToConsider == -1)
            throw new Exception("IndexOf m_CurrentTile not found! " + m_CurrentTile.gameObject.name + " " + m_LevelTiles.Count);

        for (int i = firstTileIndexToConsider, iLen = m_LevelTiles.Count; i < iLen; ++i)
        {
            LevelTile tile = m_LevelTiles[i];
            if (Vector3.Dot(Vector3.forward, tile.m_NextTileLink.position) >= 0.0f)
            {
                if (tile == m_CurrentTile || m_CurrentTile == null)
                    return tile;

                // On a change, the world is levelled using the tile being left, then fog and
                // ambience switch to the new tile's mode.
                AdjustVerticalOffset(m_CurrentTile);
                SetAmbianceSound(tile);

                return tile;
            }
        }

        // When no tile qualifies, the current one is kept.
        return m_CurrentTile;
    }

    private void SetAmbianceSound(LevelTile i_Tile = null)
    {
        // With no tile given, RUN settings apply, as at level start.
        ePlayMode currentMode = i_Tile == null ? ePlayMode.RUN : i_Tile.m_PlayMode;

        if (currentMode == ePlayMode.WEBSWING)
        {
            FogManager.Instance.SetWebswingFog();
        }
        else
        {
            FogManager.Instance.SetGameplayFog();
        }

        // Each case stops some other ambient loops, then starts its own only if it isn't already
        // playing, so repeated calls don't restart the loop.
        switch (currentMode)
        {
            case ePlayMode.RUN:
                AudioManager.Instance.Stop(AudioID_Global.amb_freefall);
                AudioManager.Instance.Stop(AudioID_Global.amb_webswing);
                AudioManager.Instance.Stop(AudioID_Global.amb_boss);
                if (!AudioManager.Instance.IsPlaying(AudioID_Global.amb_run))
                    AudioManager.Instance.Play(AudioID_Global.amb_run);
                break;
            case ePlayMode.WEBSWING:
                AudioManager.Instance.Stop(AudioID_Global.amb_run);
                AudioManager.Instance.Stop(AudioID_Global.amb_freefall);
                if (!AudioManager.Instance.IsPlaying(AudioID_Global.amb_webswing))
                    AudioManager.Instance.Play(AudioID_Global.amb_webswing);
                break;
            case ePlayMode.FREEFALL:
                AudioManager.Instance.Stop(AudioID_Global.amb_run);
                AudioManager.Instance.Stop(AudioID_Global.amb_webswing);
                if (!AudioManager.Instance.IsPlaying(AudioID_Global.amb_freefall))
                    AudioManager.Instance.Play(AudioID_Global.amb_freefall);
                break;
            case ePlayMode.BOSS:
                AudioManager.Instance.Stop(AudioID_Global.amb_run);
                if (!AudioManager.Instance.IsPlaying(AudioID_Global.amb_boss))
                    AudioManager.Instance.Play(AudioID_Global.amb_boss);
                break;
        }
    }

    public void AdjustVerticalOffset(LevelTile i_Tile)
    {
        // Uses the tile being left: entry at Y 0 and exit at Y -5 gives 5, so everything moves up
        // 5 and the new tile starts at the old entry height.
        float adjust = GetEndVerticalOffset(m_CurrentTile);

        if (adjust == 0.0f)
            return;

        bool characterAreInCutscene = false;
        for (int i = 0; i < m_Characters.Count; i++)
        {
            if (m_Characters[i].IsInCutscene)
            {
                characterAreInCutscene = true;
                break;
            }
        }

        // Characters aren't moved during a cutscene; the camera is told so it can adjust the same
        // way.
        if (!characterAreInCutscene)
            m_Characters.ForEach(AdjustVerticalOffset, adjust);

        m_LevelTiles.ForEach(AdjustVerticalOffset, adjust);

        CameraController.Instance.AdjustVerticalOffset(adjust, characterAreInCutscene);
    }

    /// <summary>
    /// Shifts a component's world Y by the offset, leaving X and Z.
    /// </summary>
    private void AdjustVerticalOffset(Component i_Component, float i_Offset)
    {
        Vector3 position = i_Component.transform.position;
        position.y += i_Offset;
        i_Component.transform.position = position;
    }

    /// <summary>
    /// Sums the height drops of tiles from the current one up to, but not including, the given
    /// tile. It gives 0 with no current tile, or when the given tile is at or before the current
    /// one or absent from the list.
    /// </summary>
    public float GetStartVerticalOffset(LevelTile i_Tile)
    {
        float offset = 0;

        if (m_CurrentTile != null)
        {
            for (int i = LevelTiles.IndexOf(m_CurrentTile), end = LevelTiles.IndexOf(i_Tile); i < end; i++)
            {
                offset += GetEndVerticalOffset(LevelTiles[i]);
            }
        }

        return offset;
    }

    private float GetEndVerticalOffset(LevelTile i_Tile)
    {
        // Positive when the exit link sits lower than the entry link.
        return i_Tile.m_PreviousTileLink.transform.localPosition.y - i_Tile.m_NextTileLink.transform.localPosition.y;
    }

    private bool IsReadyToUpdateTiles()
    {
        return m_RotationAngleToGo < 0.1f && m_RotationAngleToGo > -0.1f;
    }

    private void ClearCharacters()
    {
        // Iterates backward, unregistering the death callback before each character is reset and
        // destroyed, and clears the list at the end.
        for (int i = m_Characters.Count - 1; i >= 0; --i)
        {
            m_Characters[i].UnRegisterCallback(PlayerDied);
            m_Characters[i].Reset();
            Destroy(m_Characters[i].gameObject);
        }

        m_Characters.Clear();
    }

    private void OnNextGlobalTweaks(DifficultyInfos.GlobalTweaks i_NewGlobalTweaks)
    {
        m_PreBossAccelerationPerMinute = i_NewGlobalTweaks.m_PreBossAccelerationPerMinute;
        // Per-mode scroll multipliers read by GetScrollDistance.
        m_PlayModeToSpeedMultiplier.AddUnique(ePlayMode.RUN, i_NewGlobalTweaks.m_RunningSpeedMultiplier);
        m_PlayModeToSpeedMultiplier.AddUnique(ePlayMode.FREEFALL, i_NewGlobalTweaks.m_FreefallingSpeedMultiplier);
        m_PlayModeToSpeedMultiplier.AddUnique(ePlayMode.WEBSWING, i_NewGlobalTweaks.m_WebswingingSpeedMultiplier);
        m_PlayModeToSpeedMultiplier.AddUnique(ePlayMode.BOSS, i_NewGlobalTweaks.m_BossSpeedMultiplier);

        m_RotationSpeedInSeconds = i_NewGlobalTweaks.m_RotationSpeedInSeconds;
        m_CharacterMoveSpeedInSeconds = i_NewGlobalTweaks.m_CharacterMoveSpeedInSeconds;
        m_CharacterFreefallMoveSpeedInSeconds = i_NewGlobalTweaks.m_CharacterFreefallMoveSpeedInSeconds;
        m_GhostDistanceFromObstacles = i_NewGlobalTweaks.m_GhostDistanceFromObstacles;
        m_BossAttackSlowMotionTimeScale = i_NewGlobalTweaks.m_BossAttackSlowMotionTimeScale;
        m_BossAttackSlowMotionLerpSpeed = i_NewGlobalTweaks.m_BossAttackSlowMotionLerpSpeed;
        m_WebswingMaxSpeed = i_NewGlobalTweaks.m_WebswingMaxSpeed;
        m_WebswingMinSpeed = i_NewGlobalTweaks.m_WebswingMinSpeed;
    }

    public List<ResourcesAsset> GetEnvironmentAssetList(Environment.eType i_Type)
    {
        // The wrapper array is indexed by the environment type's integer value.
        return m_EnvironmentAssetListByType == null ? null : m_EnvironmentAssetListByType[(int) i_Type].AssetList;
    }

    public void RequestApplyBossAttackSlowMotion()
    {
        // Latches once per level; SetupInitialValues clears the latch.
        if(m_HadBossAttackSlowMotion)
            return;

        BossAttackSlowMotionIsActive = 
        m_HadBossAttackSlowMotion = true;
        UpdateManager.Instance.RegisterListener(OnUpdateApplyBossAttackSlowMotion);
    }

    private void OnUpdateApplyBossAttackSlowMotion()
    {
        // A time scale of 0 (paused) is left alone.
        if(Time.timeScale == 0.0f)
            return;

        // Uses unscaled time so the easing isn't slowed by the slow motion itself: with lerp speed
        // 5 at 0.02 s it closes a tenth of the gap each frame, 1.0 toward 0.3 giving 0.93.
        Time.timeScale = Mathf.Lerp(Time.timeScale, 
                                    m_BossAttackSlowMotionTimeScale, 
                                    Time.unscaledDeltaTime * m_BossAttackSlowMotionLerpSpeed);

        AudioManager.Instance.RefreshTimeScale();
    }

    public void RequestCancelBossAttackSlowMotion()
    {
        //Ensure that all characters have finish
        if(Characters.Any(CharacterRequireSlowMotion))
            return;

        BossAttackSlowMotionIsActive = false;
        // The delay is one second multiplied by the current time scale.
        this.Invoke(DelayCancelBossAttackSlowMotion, 1.0f * Time.timeScale);
    }

    bool CharacterRequireSlowMotion(Character i_Character)
    {
        // True for a living character that hasn't yet asked to cancel.
        return !(i_Character.IsDeadOrDying || i_Character.m_CancelBossAttackSlowMotionRequested);
    }

    void DelayCancelBossAttackSlowMotion()
    {
        // Swaps the easing listener from slowing down to speeding back up.
        UpdateManager.Instance.UnregisterListener(OnUpdateApplyBossAttackSlowMotion);
        UpdateManager.Instance.RegisterListener(OnUpdateCancelBossAttackSlowMotion);
    }

    void OnUpdateCancelBossAttackSlowMotion()
    {
        // If the game pauses during recovery, the listener drops out and the time scale stays at
        // 0.
        if(Time.timeScale == 0.0f)
        {
            UpdateManager.Instance.UnregisterListener(OnUpdateCancelBossAttackSlowMotion);
            return;
        }


        Time.timeScale = Mathf.Lerp(Time.timeScale, 1.0f, Time.unscaledDeltaTime * m_BossAttackSlowMotionLerpSpeed);

        // Snaps to exactly 1 once within 0.01 and stops listening, since the lerp alone only
        // approaches 1.
        if(Time.timeScale.ApproximateTo(1.0f, 0.01f))
        {
            Time.timeScale = 1.0f;
            UpdateManager.Instance.UnregisterListener(OnUpdateCancelBossAttackSlowMotion);
        }

        AudioManager.Instance.RefreshTimeScale();
    }

    private LevelTile m_CurrentTile;

    [Header("Camera Settings")] [SerializeField]
    private Camera m_Camera;

    [Space] [SerializeField] private Transform m_DirectionalLight;
    private Quaternion m_DirectionalLightStartingRotation;

    private List<LevelTile> m_LevelTiles = new List<LevelTile>();

    private Transform m_TilesContainer;
    private ePlayMode m_PlayMode;
    private eRotationType m_RotationType;

    /// <summary>
    /// Signed total of the current turn; m_RotationAngleToGo is the signed remainder, and 0 means
    /// no rotation is under way.
    /// </summary>
    private float m_TotalRotationNeeded;
    private float m_RotationAngleToGo;

    private float m_RotationSpeedInSeconds;
    private float m_CharacterMoveSpeedInSeconds;
    private float m_CharacterFreefallMoveSpeedInSeconds;
    private float m_GhostDistanceFromObstacles;
    private float m_BossAttackSlowMotionTimeScale;
    private float m_BossAttackSlowMotionLerpSpeed;
    private float m_WebswingMaxSpeed;
    private float m_WebswingMinSpeed;

    private float m_InitialScrollSpeed;
    private float m_PreBossAccelerationPerMinute;

    /// <summary>
    /// Level length from LevelGenerator and the signed distance scrolled so far; Progress divides
    /// them.
    /// </summary>
    private float m_TotalDistance;
    private float m_TraveledDistance;

    [HideInInspector] public int m_CurrentObstaclesPress;

    private List<Character> m_Characters = new List<Character>();
    private EnvironmentAssetList.Wrapper[] m_EnvironmentAssetListByType;
    private bool m_HadBossAttackSlowMotion = false;

    private Vector3 m_RotationPoint = Vector3.zero;
    /// <summary>
    /// -1 means no override, so RotateWorld uses m_RotationSpeedInSeconds.
    /// </summary>
    private float m_RotationSpeedOverrideInSeconds = -1.0f;
    /// <summary>
    /// Radius around the character container inside which obstacles are revealed.
    /// </summary>
    private float OBSTACLE_SHOW_DISTANCE = 110f;

    readonly Dictionary<ePlayMode, float> m_PlayModeToSpeedMultiplier = new Dictionary<ePlayMode, float>(4);
    /// <summary>
    /// Replaced by the difficulty's initial speed on every Reset.
    /// </summary>
    private float m_ScrollSpeed = 8.0f;
    private float m_ScrollSpeedFactor = 1.0f;

    private HUDWindow m_Hud;
    private AttractModeWindow m_Attract;
    /// <summary>
    /// Enables scroll acceleration; Reset sets it back to false.
    /// </summary>
    public bool PreBossActivated { get; set; }
    public bool BossAttackSlowMotionIsActive { get; private set; }
}
