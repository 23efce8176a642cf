using UnityEngine;
using DRAVATRO;

/// <summary>
/// Put beside an Animator whose clips call another object's script: an animation event only
/// reaches the Animator's own object. It passes the event of the same name on: the camera's cue
/// animations to CameraController (its Animator is a child of the rig), the boss fight's steps
/// to BossManager (from the camera, the boss and the players).
/// </summary>
public class AnimationEventRelay : MonoBehaviour
{
    #region CameraController

    public void StopWebSwingINAnimations()
    {
        Singleton<CameraController>.Instance.StopWebSwingINAnimations();
    }

    public void StopWebSwingOUTAnimations()
    {
        Singleton<CameraController>.Instance.StopWebSwingOUTAnimations();
    }

    public void StopCornerRTAnimation()
    {
        Singleton<CameraController>.Instance.StopCornerRTAnimation();
    }

    public void StopCornerLTAnimation()
    {
        Singleton<CameraController>.Instance.StopCornerLTAnimation();
    }

    public void StopLeapAnimation()
    {
        Singleton<CameraController>.Instance.StopLeapAnimation();
    }

    public void StopLandAnimation()
    {
        Singleton<CameraController>.Instance.StopLandAnimation();
    }

    public void ShakeCameraLanding()
    {
        Singleton<CameraController>.Instance.ShakeCameraLanding();
    }

    #endregion

    #region BossManager

    public void IntroPlan1Done()
    {
        Singleton<BossManager>.Instance.IntroPlan1Done();
    }

    public void IntroMissile()
    {
        Singleton<BossManager>.Instance.IntroMissile();
    }

    public void IntroAnimDone()
    {
        Singleton<BossManager>.Instance.IntroAnimDone();
    }

    public void RumbleAnimDone()
    {
        Singleton<BossManager>.Instance.RumbleAnimDone();
    }

    public void StartSlowMotion()
    {
        Singleton<BossManager>.Instance.StartSlowMotion();
    }

    public void AttackAnimDone()
    {
        Singleton<BossManager>.Instance.AttackAnimDone();
    }

    public void AttackAnimResultDone()
    {
        Singleton<BossManager>.Instance.AttackAnimResultDone();
    }

    public void ConfrontationIntroAnimDone()
    {
        Singleton<BossManager>.Instance.ConfrontationIntroAnimDone();
    }

    public void ConfrontationFeedbackCameraAnimDone()
    {
        Singleton<BossManager>.Instance.ConfrontationFeedbackCameraAnimDone();
    }

    public void ConfrontationFeedbackBossAnimDone()
    {
        Singleton<BossManager>.Instance.ConfrontationFeedbackBossAnimDone();
    }

    public void ConfrontationFeedbackPlayerAnimDone()
    {
        Singleton<BossManager>.Instance.ConfrontationFeedbackPlayerAnimDone();
    }

    public void FinaleAnimDone()
    {
        Singleton<BossManager>.Instance.FinaleAnimDone();
    }

    #endregion
}
