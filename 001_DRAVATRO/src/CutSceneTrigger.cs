/*
 * Fires a one-shot cutscene once this object comes within 10 units of the world origin on its
 * negative-z side during play. When it fires, living characters are animated and anchored to
 * m_Anchor, the camera plays the matching animation, the world may rotate, and the HUD shows a
 * transition message with a sound. The cutscene is picked by the string m_CutsceneType, which must
 * equal an enum name because both lookup tables are keyed by those names. m_Triggered latches the
 * trigger until the game-over event calls Reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DRAVATRO;
using DRAVATRO_Audio;
using GarleRex;



//----------------------------------------------------------------------------------------------//
public class CutSceneTrigger :MonoBehaviour 
{    
    /// <summary>
    /// Turns the inspector string back into a CutSceneType; a string not in the table makes the
    /// indexer throw KeyNotFoundException.
    /// </summary>
    static readonly Dictionary<string, CutSceneType> CutSceneStringToType = new Dictionary<string,CutSceneType>
        {
            {CutSceneType.TransitionWebSwingIN.ToString(), CutSceneType.TransitionWebSwingIN},
            {CutSceneType.TransitionWebSwingOUT.ToString(), CutSceneType.TransitionWebSwingOUT},
            {CutSceneType.CornerRT.ToString(), CutSceneType.CornerRT}, 
            {CutSceneType.CornerLT.ToString(), CutSceneType.CornerLT},
            {CutSceneType.Land.ToString(), CutSceneType.Land},
            {CutSceneType.Leap.ToString(), CutSceneType.Leap}
        };

    /// <summary>
    /// HUD message shown for each cutscene, keyed by the same enum names and read in CheckTrigger.
    /// </summary>
    static readonly Dictionary<string, string> CutSceneToTransitionFxText = new Dictionary<string, string>
        {
            {CutSceneType.TransitionWebSwingIN.ToString(), "Great! Keep going!"},
            {CutSceneType.TransitionWebSwingOUT.ToString(), "Good job!"},
            {CutSceneType.CornerRT.ToString(), "You got this!"}, 
            {CutSceneType.CornerLT.ToString(), "Here's Vulture!"},
            {CutSceneType.Land.ToString(), "Wow, incredible!"},
            {CutSceneType.Leap.ToString(), "You're so close!"}
        };

    public enum CutSceneType
    {
        TransitionWebSwingIN,
        TransitionWebSwingOUT,
        CornerRT,
        CornerLT,
        Land,
        Leap
    }

    //-----------------------------------------------------------------------------//
    // INSPECTOR FIELDS:
    //-----------------------------------------------------------------------------//

    [Enum(typeof(CutSceneType))]
    public string m_CutsceneType;
    public Transform m_Anchor;
    public bool m_RotateWorld;
    private Animator m_CamAnimator;
    /// <summary>
    /// Latch that stops the cutscene from firing again on later frames; only Reset clears it.
    /// </summary>
    bool m_Triggered = false;
    /// <summary>
    /// When set, LateUpdate reparents the camera animator under it once and then clears it.
    /// </summary>
    Transform m_AttachAnchor;
    //-----------------------------------------------------------------------------//
    // Monobehaviour Methods:
    //-----------------------------------------------------------------------------//
    void Start()
    {
        m_CamAnimator = CameraController.Instance.CamAnimator;
        // Subscribing Reset lets a game over re-arm the trigger; OnDestroy removes the
        // subscription.
        GameplayManager.Instance.OnGameOver += Reset; 
    }
    void Update()
    {
        if (GameplayManager.Instance.CurrentState is PlayState)
        {
            for(int i =0 ; i < LevelManager.Instance.Characters.Count; ++i)
            {
                // The test uses this object's own position, not the character's. For example, at
                // (0,0,-5) the distance is 5 and the dot product is -5, so it fires; at (0,0,5)
                // the dot product is positive, so it does not. Because of the latch, CheckTrigger
                // runs at most once even when several characters are alive.
                if (!LevelManager.Instance.Characters[i].IsDeadOrDying && !m_Triggered && Vector3.Distance(Vector3.zero, transform.position) <= 10 && Vector3.Dot(Vector3.forward, transform.position) < 0)
                {
                    m_Triggered = true;
                    CheckTrigger();
                }
            }
        }
    }

    void LateUpdate()
    {
        if (m_AttachAnchor)
        {
            // Passing false keeps the camera's local position and rotation, so it snaps into the
            // anchor's frame.
            m_CamAnimator.transform.SetParent(m_AttachAnchor, false);
            m_AttachAnchor = null;
        }
    }
    void OnDestroy()
    {
        if (GameplayManager.Exists())
        {
            // Unsubscribes only while the manager still exists.
            GameplayManager.Instance.OnGameOver -= Reset;
        }
    }

    //-----------------------------------------------------------------------------//
    // Public Methods:
    //-----------------------------------------------------------------------------//
    public void Reset()
    {
        m_Triggered = false;
    }
    //-----------------------------------------------------------------------------//
    // Private Methods:
    //-----------------------------------------------------------------------------//
    private void CheckTrigger()
    {
        // Demo and attract states get no cutscene, but m_Triggered stays set.
        if (GameplayManager.Instance.CurrentState is DemoState || GameplayManager.Instance.CurrentState is AttractMenuState)
        {
            return;
        }

        // Character positions are recorded for the camera animation before AnimateCharacter
        // re-anchors the characters.
        LevelManager.Instance.SetCharacterPosForCamAnim();

        LevelManager.Instance.Characters.ForAll(CharacterCanTrigger, AnimateCharacter);
        

        PlayAnimation(m_CutsceneType);

        if (m_RotateWorld)
        {
            RotateWorld();
        }

        HUDWindow hudWindow = WindowManager.Instance.GetWindow<HUDWindow>();
        // HUD effects and the sound play only when the progress bar is not already up.
        if (hudWindow != null && !hudWindow.ProgressBarIsUp)
        {       
            hudWindow.ResetCharacterFollowers(LevelManager.Instance.Characters);
            // Vector2.one / (2 * ratio) is the viewport point. With a ratio of 1 it is (0.5,0.5),
            // the screen centre; with a ratio of 2 it is (0.25,0.25).
            hudWindow.PlayHudFx(Camera.main.ViewportToScreenPoint(Vector2.one / (2 * ApplicationManager.ScreenRatio)), "fxText_Transition", CutSceneToTransitionFxText[m_CutsceneType]);
            hudWindow.ActivateProgressBar();
            AudioManager.Instance.Play(AudioID_Global.chr_sm_fast_corner, null);
        }
    }

    bool CharacterCanTrigger(Character i_Character)
    {
        return !i_Character.IsDeadOrDying;
    }

    void AnimateCharacter(Character i_Character)
    {
        i_Character.CutSceneAnim(CutSceneStringToType[m_CutsceneType]);
        i_Character.CutSceneWebAnim(CutSceneStringToType[m_CutsceneType], m_Anchor);
        // Stores the character's x position before SetAnchor moves it under m_Anchor.
        i_Character.m_XPositionBeforeCutscene = i_Character.transform.position.x;
        i_Character.SetAnchor(m_Anchor);
    }

    void RotateWorld()
    {
        // Matching is case-sensitive against the enum names. The two web-swing types have no case,
        // so they cause no rotation. Corners yaw after a delay, while Leap and Land pitch at once
        // with their own third argument.
        switch (m_CutsceneType)
        {
            case "CornerLT": //from here corner left
                StartCoroutine(RotateWorldCoroutine(90f, LevelManager.eRotationType.YAW));
                break;
            case "CornerRT": //from here corner right
                StartCoroutine(RotateWorldCoroutine(-90f, LevelManager.eRotationType.YAW));               
                break;
            case "Leap":
                LevelManager.Instance.StartWorldRotation(-90, LevelManager.eRotationType.PITCH, -1);                
                break;
            case "Land":
                LevelManager.Instance.StartWorldRotation(90, LevelManager.eRotationType.PITCH, 2);
                break;
        }       
    }

    IEnumerator RotateWorldCoroutine(float i_Angle, LevelManager.eRotationType i_Type)
    {
        // Yaw starts 0.1 seconds after the trigger. The coroutine stops if this object is
        // deactivated or destroyed.
        yield return new WaitForSeconds(0.1f);
        LevelManager.Instance.StartWorldRotation(i_Angle, i_Type, -1);
    }

    public void PlayAnimation(string i_Trigger)
    {
        // The cutscene name is passed unchanged as the camera's trigger, together with m_Anchor.
        CameraController.Instance.PlayCutSceneAnimation(i_Trigger, m_Anchor);
    }
}
//----------------------------------------------------------------------------------------------//
