/*
 * Moves the camera through a queue of camera cues, blending position, rotation and field of view
 * from a saved origin toward the next cue as that cue's transform closes in on the world origin. A
 * late-update listener registered with UpdateManager drives the blend each frame and fires the cue
 * once it is within 5 units and no longer ahead. Firing a cue can start a camera animation, the
 * pre-boss phase or the boss state; the cue is then dequeued, and RefreshNextCue saves a new
 * origin snapshot. Cue animations run on a child Animator that is reparented to anchors, and
 * animator signals call StopAnimation to restore gameplay framing. The same pass sets fade
 * distances on shared materials and toggles skyline buildings from the camera's yaw.
 */
using DRAVATRO;
using GarleRex;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using Random = UnityEngine.Random;
using TimeSpan = System.TimeSpan;
using DateTime = System.DateTime;

public class CameraController : Singleton<CameraController>
{
    private CameraCue.AnimationId m_AnimationId;
    private Transform m_AnimationAnchor;
    private string m_PlayingAnimation;

    private bool m_IsAwaitingCutsceneTrigger;
    private bool m_AnimationIsPlaying;
    private bool m_FreefallLerp;

    /// <summary>
    /// Pending cues in order; the head is always mirrored in m_NextCue by RefreshNextCue, and
    /// TriggerNextCameraCue dequeues it once fired.
    /// </summary>
    [Space]
    [SerializeField, ReadOnly]
    private Queue<CameraCue> m_CameraCues = new Queue<CameraCue>();
    [SerializeField]
    private List<Transform> m_ItemToReset = new List<Transform>();
    /// <summary>
    /// Added to a cue's animation time before it is passed to OverrideRotationSpeed; with the
    /// default of -0.75, an animation time of 2 gives 1.25.
    /// </summary>
    [SerializeField]
    public float m_RotationDelay = -0.75f;

    /// <summary>
    /// -1 is a sentinel meaning the next cue does not chase the character; 0 snaps straight to the
    /// character each frame, and other values set a per-second blend rate.
    /// </summary>
    private float m_ChaseDelay = -1f;

    /// <summary>
    /// Duration and elapsed time of the freefall field-of-view ramp; StartFOVLerp shortens the
    /// duration to 0.3 before starting.
    /// </summary>
    private float m_FreefallLerpTime = 1f;
    private float m_FreefallLerpTimer = 1f;

    /// <summary>
    /// Passed to GetRange when collecting the tiles between the current tile and the next cue's
    /// tile.
    /// </summary>
    private readonly List<LevelTile> m_LevelTileCache = new List<LevelTile>();

    public AnimationCurve m_CameraCurve;

    public Material[] m_ObstacleMaterial;
    public Material[] m_RooftopMaterialLeft;
    public Material[] m_RooftopMaterialRight;

    [Space]
    public float m_DisabledDitherMin;
    public float m_DisabledDitherMax;
    public float m_ObstacleDitherMin;
    public float m_ObstacleDitherMax;
    public float m_RooftopDitherMin;
    public float m_RooftopDitherMax;
    public float m_IntroDitherMin;
    public float m_IntroDitherMax;

    private Range<float> m_DisabledDitherRange;
    private Range<float> m_ObstacleDitherRange;
    private Range<float> m_RooftopDitherRange;
    private Range<float> m_IntroDitherRange;

    // Cue Camera Properties
    public CameraCue.AnimationId AnimationId { get { return m_AnimationId; } }
    public Transform AnimationAnchor { get { return m_AnimationAnchor; } }
    public string PlayingAnimation { get { return m_PlayingAnimation; } }
    public bool IsAnimationPlaying { get { return m_AnimationIsPlaying; } }

    // Camera Properties
    [SerializeField]
    private MonoBehaviour[] m_CameraFilters;

    [SerializeField]
    private Material m_Skybox;

    // CameraAnimator
    [SerializeField, Tooltip("Provides an increase in the additive layer's weight. Multiplied with the delta time.")]
    private float m_AdditiveLayerFactor;
    [SerializeField, Space]
    private float m_BuildingHidingAngle;
    [Space]
    public Vector3 m_BaseSinglePlayerPosition;
    public Vector3 m_BaseMultiPlayerPosition;

    public Vector3 m_BaseSinglePlayerRotation;
    public Vector3 m_BaseMultiPlayerRotation;

    /// <summary>
    /// Start point of the cue blend, held relative to m_Target so the world position is this plus
    /// m_Target.
    /// </summary>
    private Vector3 m_OriginRelativePosition;
    private Quaternion m_OriginRotation;
    private float m_BaseFieldOfView;

    /// <summary>
    /// Smoothed offset added to the camera position; it follows the first character while chasing
    /// and otherwise blends back toward zero.
    /// </summary>
    private Vector3 m_Target;
    private float m_OriginFieldOfView;

    private CameraCue m_NextCue;
    /// <summary>
    /// Next cue's position when it became the next cue; its magnitude is the denominator for blend
    /// progress.
    /// </summary>
    private Vector3 m_TargetDistance;

    private CameraShake m_CamShake;

    private Camera m_Camera;
    private Animator m_Animator;

    /// <summary>
    /// Index of the animator layer named "Additive"; its weight only grows during play and is
    /// zeroed in Reset.
    /// </summary>
    private int m_AdditiveLayer;
    private float m_AdditiveLayerWeight;

    private Vector3 m_CurrentSkyboxRotation;
    private Vector3 m_PreviousCameraRotation;
    /// <summary>
    /// Set by PlayAnimation and consumed on the next late update, which parents the animator to it
    /// and clears it.
    /// </summary>
    private Transform m_AttachAnchor;

    // FX
    [SerializeField]
    private GameObject m_WebswingFX;
    [SerializeField]
    private GameObject m_FreefallFX;

    public PostProcessingProfile m_NormalProfile;
    public PostProcessingProfile m_BoostedProfile;
    public PostProcessingProfile m_TutorialProfile;

    /// <summary>
    /// Multicast delegate invoked from StopAnimation with the animation that ended.
    /// </summary>
    public Action<CameraCue.AnimationId> m_EndAnimCallback;

    // Properties
    public Animator CamAnimator { get { return m_Animator; } }
    public Camera Camera { get { return m_Camera; } }

    // MonoBehaviour
    public override void Awake()
    {
        base.Awake();

        // The ranges are built once here from the inspector values, so later edits to those floats
        // do not reach the materials.
        m_DisabledDitherRange = new Range<float>(m_DisabledDitherMin, m_DisabledDitherMax);
        m_ObstacleDitherRange = new Range<float>(m_ObstacleDitherMin, m_ObstacleDitherMax);
        m_RooftopDitherRange = new Range<float>(m_RooftopDitherMin, m_RooftopDitherMax);
        m_IntroDitherRange = new Range<float>(m_IntroDitherMin, m_IntroDitherMax);

        // A Camera and an Animator must exist in the children, and the camera must carry a
        // CameraShake, or later calls dereference null.
        m_Camera = GetComponentInChildren<Camera>();
        m_CamShake = m_Camera.GetComponent<CameraShake>();
        m_BaseFieldOfView = m_Camera.fieldOfView;

        m_Animator = GetComponentInChildren<Animator>();
        m_AdditiveLayer = m_Animator.GetLayerIndex("Additive");

        // Pause and Resume remove and re-add this same listener, so the per-frame blend stops
        // entirely while paused.
        Singleton<UpdateManager>.Instance.RegisterListener(OnLateUpdate, UpdateManager.DispatcherId.LateUpdate);

        EnableCameraFilters(false);
    }

    private void Start()
    {
        Singleton<BossManager>.Instance.RegisterOnBossDefeated(OnBossDefeated);
        SetGameplayProfile();
    }

    /// <summary>
    /// Restores the start-of-level framing: base position and rotation, base field of view, an
    /// empty cue queue, a zero skybox rotation, no animation, and a zero additive layer weight.
    /// </summary>
    public void Reset()
    {
        ResetPosition();

        m_Camera.fieldOfView = m_BaseFieldOfView;
        m_OriginFieldOfView = m_BaseFieldOfView;
        m_CameraCues.Clear();

        m_NextCue = null;

        m_CurrentSkyboxRotation = Vector3.zero;
        Quaternion rotation = Quaternion.Euler(m_CurrentSkyboxRotation);
        m_Skybox.SetVector("_Quaternion", new Vector4(rotation.x, rotation.y, rotation.z, rotation.w));

        m_AnimationId = CameraCue.AnimationId.None;
        m_AnimationAnchor = null;
        m_AnimationIsPlaying = false;
        m_PlayingAnimation = string.Empty;

        m_Animator.transform.SetParent(transform);
        m_ItemToReset.ForEach(item => item.Reset());

        m_Animator.SetLayerWeight(m_AdditiveLayer, m_AdditiveLayerWeight = 0f);
    }

    /// <summary>
    /// Sets the CameraAnimator's parent.
    /// </summary>
    public void SetAnchor(Transform i_Transform = null)
    {
        m_Animator.transform.SetParent(i_Transform == null ? transform : i_Transform);
        // Local pose is zeroed so the animator sits exactly on the new parent.
        m_Animator.transform.localRotation = Quaternion.identity;
        m_Animator.transform.localPosition = Vector3.zero;
    }

    public void SetGameplayProfile()
    {
        m_Camera.GetComponent<PostProcessingBehaviour>().profile = m_NormalProfile;
    }

    public void SetTutorialProfile()
    {
        m_Camera.GetComponent<PostProcessingBehaviour>().profile = m_TutorialProfile;
    }

    private void ResetPosition()
    {
        SetAnchor();

        transform.Reset();
        // Exactly one character selects the single-player base position and rotation; any other
        // count, including zero, selects the multiplayer ones.
        bool isSinglePlayer = LevelManager.Instance.Characters.Count == 1;
        m_OriginRelativePosition = isSinglePlayer ? m_BaseSinglePlayerPosition : m_BaseMultiPlayerPosition;
        transform.localPosition = m_OriginRelativePosition;

        m_OriginRotation = Quaternion.Euler(isSinglePlayer ? m_BaseSinglePlayerRotation : m_BaseMultiPlayerRotation);
        transform.localRotation = m_OriginRotation;
    }

    public override void OnDestroy()
    {
        // Skips unregistering when no UpdateManager instance exists during teardown.
        if (Singleton<UpdateManager>.Exists())
        {
            Singleton<UpdateManager>.Instance.UnregisterListener(OnLateUpdate, UpdateManager.DispatcherId.LateUpdate);
        }

        base.OnDestroy();
    }

    private void OnLateUpdate()
    {
        // Ramps the field of view from 60 to 80 over m_FreefallLerpTime; with a duration of 0.3
        // and 0.15 seconds elapsed, it reads 70. Mathf.Lerp clamps the fraction, so the last frame
        // lands exactly on 80.
        if (m_FreefallLerp)
        {
            m_FreefallLerpTimer += Time.deltaTime;
            m_Camera.fieldOfView = Mathf.Lerp(60, 80, m_FreefallLerpTimer / m_FreefallLerpTime);

            if (m_FreefallLerpTimer >= m_FreefallLerpTime)
            {
                m_FreefallLerp = false;
            }
        }

        UpdateAdditiveLayer();

        // The blend and the trigger check run only while a cue is pending; without one, the camera
        // keeps its last transform.
        if (m_NextCue != null)
        {
            UpdateCameraPosition();
            TriggerNextCameraCue();
        }

        // The reparent is deferred to this pass with worldPositionStays false, so the animator
        // snaps onto the anchor after PlayAnimation has set its trigger.
        if (m_AttachAnchor != null)
        {
            m_Animator.transform.SetParent(m_AttachAnchor, false);
            m_AttachAnchor = null;
        }
    }

    /// <summary>
    /// The weight increases by deltaTime times m_AdditiveLayerFactor only while unpaused in
    /// PlayState or DemoState; nothing here lowers it.
    /// </summary>
    private void UpdateAdditiveLayer()
    {
        if (!GameplayManager.Instance.IsPaused)
        {
            if (GameplayManager.Instance.CurrentState is PlayState || GameplayManager.Instance.CurrentState is DemoState)
            {
                m_Animator.SetLayerWeight(m_AdditiveLayer, m_AdditiveLayerWeight += Time.deltaTime * m_AdditiveLayerFactor);
            }
        }
    }

    private void UpdateCameraPosition()
    {
        // Raw progress goes through m_CameraCurve and is clamped again, so curve overshoot cannot
        // push the blend past either end.
        float progress = Mathf.Clamp01(GetNextCameraCueProgress());
        progress = Mathf.Clamp01(m_CameraCurve.Evaluate(progress));

        // Adjusting vertical offset.
        Vector3 verticalOffset = Vector3.zero;
        Vector3 target = Vector3.zero;

        float chaseValue = progress;

        // Without chase, the cue endpoint is lowered by its tile's start vertical offset along the
        // cue's up axis, and the target blends to zero at the curve's rate.
        if (m_ChaseDelay == -1f)
        {
            verticalOffset = m_NextCue.transform.up * LevelManager.Instance.GetStartVerticalOffset(m_NextCue.LevelTile);
        }
        else
        {
            target = LevelManager.Instance.Characters[0].transform.position;
            // While chasing, the target moves toward the first character by m_ChaseDelay times
            // deltaTime per frame; a delay of 5 at 0.02 seconds closes 10% of the gap, and a delay
            // of 0 closes it fully.
            chaseValue = (m_ChaseDelay == 0f ? 1f : m_ChaseDelay * Time.deltaTime);
        }

        if (m_Target != target)
        {
            m_Target = Vector3.Lerp(m_Target, target, chaseValue);
        }

        ApplyFadeShaderValues();

        // During a pending or playing animation, while a cutscene trigger lies before the cue, or
        // in the boss state, only the target offset moves; rotation and field of view hold.
        if (m_AnimationId != CameraCue.AnimationId.None || m_IsAwaitingCutsceneTrigger || GameplayManager.Instance.CurrentState is BossState)
        {
            transform.position = m_OriginRelativePosition + m_Target;
        }
        else
        {
            // Position and rotation use the curved progress, while distance and field of view
            // below use the cue's ease curve applied on top of it.
            transform.position =  Vector3.Lerp(m_OriginRelativePosition, m_NextCue.RelativePosition - verticalOffset, progress) + m_Target;

            float oldAngle = transform.eulerAngles.y;

            transform.rotation = Quaternion.Lerp(m_OriginRotation, m_NextCue.LookRotation, progress);
            UpdateSkylineVisibility(oldAngle, transform.eulerAngles.y);

            // progress is overwritten here, so the magnitude and field-of-view steps both use the
            // eased value.
            progress = m_NextCue.m_EaseCurve.Evaluate(progress);

            // Without chase, the distance from the world origin is reset to an eased blend of the
            // start and end distances; a start of 10, an end of 20 and an eased value of 0.5 give
            // 15.
            float originMagnitude = m_OriginRelativePosition.magnitude;
            float targetMagnitude = (m_NextCue.RelativePosition - verticalOffset).magnitude;
            float currentMagnitude = originMagnitude + (targetMagnitude - originMagnitude) * progress;
            if (m_ChaseDelay == -1f)
            {
                transform.position = transform.position.normalized * currentMagnitude;
            }

            // The field of view blends from the value saved at RefreshNextCue to the cue's value.
            m_Camera.fieldOfView = Mathf.Lerp(m_OriginFieldOfView, m_NextCue.m_FieldOfView, progress);
        }
    }

    /// <summary>
    /// Picks the fade range for each material set from the state and camera yaw. The chosen range
    /// goes to every material in an array, and these are shared assets, so every renderer using
    /// them changes.
    /// </summary>
    private void ApplyFadeShaderValues()
    {
        // The intro state always uses the obstacle range on obstacles, the intro range on left
        // rooftops, and the disabled range on right rooftops.
        if (GameplayManager.Instance.CurrentState is IntroState)
        {
            m_ObstacleMaterial.ForEach(SetMaterialDistances, m_ObstacleDitherRange);
            m_RooftopMaterialLeft.ForEach(SetMaterialDistances, m_IntroDitherRange);
            m_RooftopMaterialRight.ForEach(SetMaterialDistances, m_DisabledDitherRange);
        }
        else
        {
            // A yaw near 0 or 360, with a tolerance of 10, fades obstacles. A yaw above 180 fades
            // only right rooftops, and any other yaw fades only left rooftops.
            float currentAngle = transform.eulerAngles.y;
            if (currentAngle.ApproximateTo(0, 10) || currentAngle.ApproximateTo(360, 10))
            {
                m_ObstacleMaterial.ForEach(SetMaterialDistances, m_ObstacleDitherRange);
                m_RooftopMaterialLeft.ForEach(SetMaterialDistances, m_DisabledDitherRange);
                m_RooftopMaterialRight.ForEach(SetMaterialDistances, m_DisabledDitherRange);
            }
            else if (currentAngle < 0 || currentAngle > 180)
            {
                m_ObstacleMaterial.ForEach(SetMaterialDistances, m_DisabledDitherRange);
                m_RooftopMaterialLeft.ForEach(SetMaterialDistances, m_DisabledDitherRange);
                m_RooftopMaterialRight.ForEach(SetMaterialDistances, m_RooftopDitherRange);
            }
            else
            {
                m_ObstacleMaterial.ForEach(SetMaterialDistances, m_DisabledDitherRange);
                m_RooftopMaterialLeft.ForEach(SetMaterialDistances, m_RooftopDitherRange);
                m_RooftopMaterialRight.ForEach(SetMaterialDistances, m_DisabledDitherRange);
            }
        }
    }

    /// <summary>
    /// Writes the range's minimum and maximum into the material's _FadeMinDistance and
    /// _FadeMaxDistance properties.
    /// </summary>
    private void SetMaterialDistances(Material i_Material, Range<float> i_Range)
    {
        i_Material.SetFloat("_FadeMinDistance", i_Range.Minimum);
        i_Material.SetFloat("_FadeMaxDistance", i_Range.Maximum);
    }

    private void OnBossDefeated(bool i_Success)
    {
    }

    // Utility Functions
    private float GetNextCameraCueProgress()
    {
        // Returns 0 with no cue or a zero start distance, which avoids dividing by zero. Otherwise
        // it returns the share of the start distance already covered: a cue that started 40 away
        // and is now 10 away gives 0.75.
        return (m_NextCue == null || m_TargetDistance.magnitude == 0f) ? 0f : 1f - m_NextCue.transform.position.magnitude / m_TargetDistance.magnitude;
    }

    private void TriggerNextCameraCue()
    {
        // A cue fires only once it is within 5 units of the origin and no longer in front of it
        // along world forward.
        if (m_NextCue == null || (m_NextCue.transform.position.magnitude > 5f || Vector3.Dot(Vector3.forward, m_NextCue.transform.position) > 0f))
        {
            return;
        }

        switch (m_NextCue.m_TriggerType)
        {
            case CameraCue.TriggerType.Animation:
                m_AnimationId = m_NextCue.m_AnimationId;
                // An animation cue only records its id and anchor; the animation starts when
                // PlayAnimation is called.
                LevelManager.Instance.OverrideRotationSpeed(m_NextCue.m_AnimationTimes[m_NextCue.m_AnimationId] + m_RotationDelay);
                m_AnimationAnchor = m_NextCue.m_AnimationAnchor;
                
                break;

            case CameraCue.TriggerType.PreBoss:
                LevelManager.Instance.PreBossActivated = true;
                Singleton<BossManager>.Instance.StartPreBoss();
                break;

            case CameraCue.TriggerType.Boss:
                Singleton<GameplayManager>.Instance.ChangeState(new BossState());
                break;
        }

        // Dequeuing must come before RefreshNextCue, which peeks the queue for the next cue and
        // saves the current transform as the new origin.
        m_CameraCues.Dequeue();
        RefreshNextCue();
    }

    /// <summary>
    /// Starts a named animator trigger on the given anchor and records it as playing. Calls are
    /// ignored while an animation is already playing, until StopAnimation clears the flag.
    /// </summary>
    public void PlayCutSceneAnimation(string i_Trigger, Transform i_Anchor)
    {
        if (!m_AnimationIsPlaying)
        {

            m_CurrentSkyboxRotation.y = 0;
            Camera.main.fieldOfView = 60; 

            // Clearing a pending "None" trigger first stops a queued stop signal from ending the
            // new animation at once.
            m_Animator.ResetTrigger(CameraCue.AnimationId.None.ToString());

            m_Animator.transform.SetParent(i_Anchor, false);
            m_Animator.SetTrigger(i_Trigger);

            m_PlayingAnimation = i_Trigger;
            m_AnimationIsPlaying = true;
        }
    }

    /// <summary>
    /// Reparents the animator onto the anchor with a zeroed local pose before swapping its
    /// controller.
    /// </summary>
    public void ChangeAnimatorController(Transform i_Anchor, RuntimeAnimatorController i_Controller)
    {
        SetAnchor(i_Anchor);
        m_Animator.runtimeAnimatorController = i_Controller;
    }

    public bool PlayAnimation()
    {
        // Returns false unless a fired animation cue left an id, so calling it without one has no
        // effect.
        if (m_AnimationId == CameraCue.AnimationId.None)
        {
            return false;
        }

        m_AnimationIsPlaying = true;

        //Save player pos to get back at the end of the cutscene
        LevelManager.Instance.SavePlayerPosBeforeAnim();

        // Characters that are dead or dying stay unanchored; every other character is moved onto
        // the animation anchor.
        for (int i = 0; i < LevelManager.Instance.Characters.Count; i++)
        {
            if (!LevelManager.Instance.Characters[i].IsDeadOrDying)
            {
                LevelManager.Instance.Characters[i].SetAnchor(m_AnimationAnchor);
                LevelManager.Instance.Characters[i].SetSide();
            }
        }

        m_Animator.ResetTrigger(CameraCue.AnimationId.None.ToString());

        // At the moment, the FOV must be set before the animation triggers.
        // Otherwise, the game will revert to the default FOV and lose the gameplay rotation/position.
        m_Camera.fieldOfView = 60;
        // The trigger name is the enum name, so the animator controller needs a trigger for each
        // AnimationId used, including "None", which StopAnimation sets.
        m_Animator.SetTrigger(m_AnimationId.ToString());

        m_AttachAnchor = m_AnimationAnchor;

        return true;
    }

    /// <summary>
    /// Only the webswing and freefall modes have effect objects; other modes are ignored.
    /// </summary>
    public void PlayCamFX(LevelManager.ePlayMode i_PlayMode, bool i_Active)
    {
        if (i_PlayMode == LevelManager.ePlayMode.WEBSWING)
        {
            m_WebswingFX.SetActive(i_Active);
        }
        else if (i_PlayMode == LevelManager.ePlayMode.FREEFALL)
        {
            m_FreefallFX.SetActive(i_Active);
        }
    }

    public void RegisterEndAnimCallback(Action<CameraCue.AnimationId> i_Callback)
    {
        m_EndAnimCallback += i_Callback;
    }

    public void UnregisterEndAnimCallback(Action<CameraCue.AnimationId> i_Callback)
    {
        m_EndAnimCallback -= i_Callback;
    }

    /// <summary>
    /// Outside the tutorial state, this ends the current animation and reports its own id to the
    /// callbacks.
    /// </summary>
    private void StopAnimation()
    {
        if (!(GameplayManager.Instance.CurrentState is TutorialState))
        {
            StopAnimation(CameraCue.AnimationId.None);
        }
    }

    private void StopAnimation(CameraCue.AnimationId i_ID)
    {
        // The intro state ignores stop requests entirely, leaving the animation state and the
        // anchors unchanged.
        if (GameplayManager.Instance.CurrentState is IntroState)
        {
            return;
        }

        if (m_EndAnimCallback != null)
        {
            // A specific id is reported as given; None stands for whichever animation is current.
            m_EndAnimCallback.Invoke(i_ID == CameraCue.AnimationId.None ? m_AnimationId : i_ID);
        }

        HUDWindow hudWindow = WindowManager.Instance.GetWindow<HUDWindow>();

        if (hudWindow != null)
        {
            hudWindow.DeactivateProgressBar();
        }

        // The id is cleared before SetTrigger below, so the trigger sent is always "None".
        m_AnimationId = CameraCue.AnimationId.None;
        m_AnimationAnchor = null;
        m_AnimationIsPlaying = false;
        m_PlayingAnimation = string.Empty;

        //Get player back to its original pos
        LevelManager.Instance.SetPlayerPosAfterAnim();

        m_Animator.SetTrigger(m_AnimationId.ToString());
        m_Animator.transform.SetParent(transform);

        m_ItemToReset.ForEach(item => item.Reset());

        // Without a pending cue the camera stays where the animation left it; otherwise it snaps
        // to the cue's endpoint, which becomes the new origin.
        if (m_NextCue == null)
        {
            return;
        }

        transform.position = m_OriginRelativePosition = m_NextCue.RelativePosition;

        // For a chasing cue, the target jumps straight to the first character so the snapped
        // position is not blended again.
        if (m_ChaseDelay != -1f)
        {
            m_Target = LevelManager.Instance.Characters[0].transform.position;
            transform.position = m_OriginRelativePosition + m_Target;
        }
        
        float oldAngle = transform.eulerAngles.y;
        transform.rotation = m_OriginRotation = m_NextCue.LookRotation;
        UpdateSkylineVisibility(oldAngle, transform.eulerAngles.y);

        m_Camera.fieldOfView = m_OriginFieldOfView = m_NextCue.m_FieldOfView;
    }

    // Skybox
    public void ResetSkyBoxCameraRotation()
    {
    }

    /// <summary>
    /// Accumulates Euler angles and passes the resulting quaternion to the skybox shader as a
    /// Vector4; two calls with the up axis and 15 degrees give a yaw of 30.
    /// </summary>
    public void RotateSkyboxCamera(Vector3 i_Axis, float i_Angle)
    {
        m_CurrentSkyboxRotation += i_Axis * i_Angle;
        Quaternion rotation = Quaternion.Euler(m_CurrentSkyboxRotation);
        m_Skybox.SetVector("_Quaternion", new Vector4(rotation.x, rotation.y, rotation.z, rotation.w));
    }

    // Animator Signals
    public void StopWebSwingINAnimations()
    {
        // Animator signal handlers; the webswing ones do nothing in the tutorial state, while the
        // corner, leap and land ones always stop their animation.
        if (GameplayManager.Instance.CurrentState is TutorialState)
        {
            return;
        }

        StopAnimation(CameraCue.AnimationId.TransitionWebSwingIN);
    }

    public void StopWebSwingOUTAnimations()
    {
        if (GameplayManager.Instance.CurrentState is TutorialState)
        {
            return;
        }

        StopAnimation(CameraCue.AnimationId.TransitionWebSwingOUT);
    }

    public void StopCornerRTAnimation()
    {
        StopAnimation(CameraCue.AnimationId.CornerRT);
    }

    public void StopCornerLTAnimation()
    {
        StopAnimation(CameraCue.AnimationId.CornerLT);
    }

    public void StopLeapAnimation()
    {
        StopAnimation(CameraCue.AnimationId.Leap);
    }

    public void StopLandAnimation()
    {
        StopAnimation(CameraCue.AnimationId.Land);
    }

    /// <summary>
    /// Enqueues the cues in order, then refreshes. If cues were already queued, the head stays the
    /// same, but the origin snapshot and start distance are taken again from the current transform.
    /// </summary>
    public void RegisterCameraCues(IEnumerable<CameraCue> i_CameraCues)
    {
        foreach (CameraCue cue in i_CameraCues)
        {
            m_CameraCues.Enqueue(cue);
        }

        RefreshNextCue();
    }

    /// <summary>
    /// Shakes the camera through CameraShake: the boss shake uses a forward vector of 500 and the
    /// landing shake a left vector of 100.
    /// </summary>
    public void ShakeCameraBoss()
    {
        m_CamShake.Shake(Vector3.forward * 500);
    }

    public void ShakeCameraLanding()
    {
        m_CamShake.Shake(Vector3.left * 100);
    }

    // Utility Functions
    public void RefreshNextCue()
    {
        // Tracks whether the cue being replaced was chasing, so a switch to a non-chasing cue can
        // fold the target into the origin below.
        bool chasePreviouslyTriggered = m_ChaseDelay != -1f;
        m_NextCue = m_CameraCues.Count > 0 ? m_CameraCues.Peek() : null;
        m_ChaseDelay = m_NextCue == null ? -1f : m_NextCue.m_ChaseDelay;

        // Saves the current transform as the blend start, so the next blend begins exactly where
        // the camera is.
        m_OriginRelativePosition = transform.position - m_Target;
        m_OriginRotation = transform.rotation;
        m_OriginFieldOfView = m_Camera.fieldOfView;

        // With no cue, the start distance is zero, which makes progress 0.
        m_TargetDistance = m_NextCue == null ? Vector3.zero : m_NextCue.transform.position;

        m_IsAwaitingCutsceneTrigger = IsAwaitingCutSceneTrigger();

        // When chasing ends, the absolute position becomes the origin and the target is zeroed, so
        // origin plus target gives the same point and the camera does not jump.
        if (chasePreviouslyTriggered && m_ChaseDelay == -1f)
        {
            m_OriginRelativePosition = transform.position;
            m_Target = Vector3.zero;
        }
    }

    private bool IsAwaitingCutSceneTrigger()
    {
        if (LevelManager.Instance.CurrentTile == null)
        {
            return false;
        }

        // A fired animation cue still waiting for PlayAnimation counts as awaiting.
        if (m_AnimationId != CameraCue.AnimationId.None)
        {
            return true;
        }

        // With no next cue, every level tile is searched for a cutscene trigger ahead; otherwise
        // only the tiles from the current tile to the cue's tile are searched.
        var tilesBeforeNextCue = m_NextCue == null ? LevelManager.Instance.LevelTiles : LevelManager.Instance.LevelTiles.GetRange(LevelManager.Instance.CurrentTile, m_NextCue.LevelTile, m_LevelTileCache);
        return tilesBeforeNextCue.Any(LevelTileHasCutSceneTriggerBeforeNextCue);
    }

    private bool LevelTileHasCutSceneTriggerBeforeNextCue(LevelTile i_LevelTile)
    {
        return i_LevelTile.CutSceneTriggers.Any(CutSceneTriggerIsBeforeNextCue);
    }

    private bool CutSceneTriggerIsBeforeNextCue(CutSceneTrigger i_Trigger)
    {
        // A trigger counts only if it is still ahead of the origin and closer than the next cue, if
        // there is one.
        return Vector3.Dot(Vector3.forward, i_Trigger.transform.position) > 0f && (m_NextCue == null || i_Trigger.transform.position.magnitude < m_NextCue.transform.position.magnitude);
    }

    /// <summary>
    /// Removes the late-update listener so cue blending, freefall zoom and the additive layer
    /// freeze; Resume registers it again.
    /// </summary>
    public void Pause()
    {
        Singleton<UpdateManager>.Instance.UnregisterListener(OnLateUpdate, UpdateManager.DispatcherId.LateUpdate);
    }

    public void Resume()
    {
        Singleton<UpdateManager>.Instance.RegisterListener(OnLateUpdate, UpdateManager.DispatcherId.LateUpdate);
    }

    /// <summary>
    /// Needs a pending cue. It raises the camera by that cue tile's start vertical offset, then
    /// either moves the origin by the same amount or, for cutscenes, sets the origin to the cue's
    /// relative position.
    /// </summary>
    public void AdjustVerticalOffset(float i_Offset, bool i_CutScene = false)
    {
        Vector3 verticalOffset = m_NextCue.transform.up * LevelManager.Instance.GetStartVerticalOffset(m_NextCue.LevelTile);
        transform.position += verticalOffset;

        if (i_CutScene)
        {
            m_OriginRelativePosition = m_NextCue.RelativePosition;
        }
        else
        {
            m_OriginRelativePosition += verticalOffset;
        }
    }

    /// <summary>
    /// Restarts the 60-to-80 field-of-view ramp with a 0.3 second duration, which OnLateUpdate then
    /// advances.
    /// </summary>
    public void StartFOVLerp()
    {
        m_FreefallLerpTimer = 0f;
        m_FreefallLerpTime = 0.3f;
        m_FreefallLerp = true;
    }

    private void UpdateSkylineVisibility(float i_OldAngle, float i_NewAngle)
    {
        // Tiles are walked only when the yaw crosses into a different zone, not on every rotation
        // frame.
        if (!AngleChangeIsAffectingVisibility(i_OldAngle, i_NewAngle))
        {
            return;
        }

        LevelManager.Instance.LevelTiles.ForEach(SetLevelTileSkylineVisibility);
    }

    private void SetLevelTileSkylineVisibility(LevelTile i_LevelTile)
    {
        switch (i_LevelTile.m_PlayMode)
        {
            case LevelManager.ePlayMode.RUN:
                // A yaw that is not wide enough forces every matching skyline building visible;
                // otherwise visibility depends on which side of the camera the building lies.
                i_LevelTile.Environments.ForAll(EnvironmentIsSkyline, SetSkylineVisibility, !AngleIsSufficient(transform.eulerAngles.y));
                break;

            case LevelManager.ePlayMode.WEBSWING:
                i_LevelTile.Environments.ForAll(EnvironmentIsWebswingSkyline, SetWebswingSkylineVisibility, !AngleIsSufficient(transform.eulerAngles.y));
                break;
        }
    }

    private bool AngleChangeIsAffectingVisibility(float i_OldAngle, float i_NewAngle)
    {
        int oldID = GetAngleId(i_OldAngle);
        int newID = GetAngleId(i_NewAngle);
        return newID != oldID;
    }

    /// <summary>
    /// Returns 0 for a yaw that is not wide enough, -1 for a wide yaw below 180, and 1 for a wide
    /// yaw at or above 180; only a change in this value triggers a visibility update.
    /// </summary>
    private int GetAngleId(float i_Angle)
    {
        return AngleIsSufficient(i_Angle) ?
            i_Angle < 180f ? -1 : 1
            : 0;
    }

    /// <summary>
    /// The yaw is compared with 180 using a tolerance of 180 minus m_BuildingHidingAngle, so a
    /// hiding angle of 30 gives a tolerance of 150.
    /// </summary>
    private bool AngleIsSufficient(float i_Angle)
    {
        return i_Angle.ApproximateTo(180, 180 - m_BuildingHidingAngle);
    }

    private bool EnvironmentIsSkyline(Environment i_Environment)
    {
        return i_Environment.m_Type == Environment.eType.SkylineDynamic;
    }

    private bool EnvironmentIsWebswingSkyline(Environment i_Environment)
    {
        return i_Environment.m_Type == Environment.eType.WebswingSkylineDynamic;
    }

    private bool EnvironmentIsBuilding(Environment i_Environment)
    {
        return i_Environment.m_Type == Environment.eType.Building;
    }

    /// <summary>
    /// A yaw below 180 shows objects with a positive local x, and any other yaw shows those with a
    /// negative local x.
    /// </summary>
    private bool ObjectIsShown(Component i_Object)
    {
        return (transform.eulerAngles.y < 180 && i_Object.transform.localPosition.x > 0) ||
                (transform.eulerAngles.y >= 180 && i_Object.transform.localPosition.x < 0);
    }

    private void SetSkylineVisibility(Environment i_Skyline, bool i_ForceVisibility)
    {
        i_Skyline.m_EnvironmentVisualList.ForEach(SetSkylineTileVisibility, i_ForceVisibility);
    }

    /// <summary>
    /// Run skylines judge the side by the skyline tile, so all buildings in a tile share one state.
    /// </summary>
    private void SetSkylineTileVisibility(EnvironmentVisual i_SkylineTile, bool i_ForceVisibility)
    {
        i_SkylineTile.m_ChildEnvironments.ForAll(EnvironmentIsBuilding, SetBuildingVisibility, i_ForceVisibility || ObjectIsShown(i_SkylineTile));
    }

    private void SetBuildingVisibility(Environment i_Building, bool i_Visible)
    {
        i_Building.gameObject.SetActive(i_Visible);
    }

    private void SetWebswingSkylineVisibility(Environment i_Skyline, bool i_ForceVisibility)
    {
        i_Skyline.m_EnvironmentVisualList.ForEach(SetWebswingSkylineTileVisibility, i_ForceVisibility);
    }

    private void SetWebswingSkylineTileVisibility(EnvironmentVisual i_SkylineTile, bool i_ForceVisibility)
    {
        i_SkylineTile.m_ChildEnvironments.ForAll(EnvironmentIsBuilding, SetWebswingBuildingVisibility, i_ForceVisibility);
    }

    /// <summary>
    /// Webswing skylines judge the side by each building's own local position.
    /// </summary>
    private void SetWebswingBuildingVisibility(Environment i_Building, bool i_ForceVisibility)
    {
        i_Building.gameObject.SetActive(i_ForceVisibility || ObjectIsShown(i_Building));
    }

    /// <summary>
    /// Awake calls this with false, so all filters start disabled.
    /// </summary>
    public void EnableCameraFilters(bool i_Enable)
    {
        for (int i = 0; i < m_CameraFilters.Length; i++)
        {
            m_CameraFilters[i].enabled = i_Enable;
        }
    }
}
