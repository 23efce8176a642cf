/*
 * Relays calls with at most one argument to the assigned Character, GameplayManager or
 * AudioManager. Fixed arguments are filled in for the calls that need more than one.
 */
using UnityEngine;


public class WebSwingAnimationSetter : MonoBehaviour {
	public Character m_Character;


    public void MediumSwing(){
        m_Character.MediumWebswing();
    }

    public void LeftArmSwing(){
        // The plain variants use a fixed 45° with flags true, false. The AnimIN variants pass the
        // given angle with true, true. The WithoutRotation variants pass false, false.
        m_Character.LeftArmSwing(45f, true, false);
    }
    
    public void RightArmSwing() {
        m_Character.RightArmSwing(45f, true, false);
    }

    public void AnimINLeftArmSwing(float i_Angle)
    {
        m_Character.LeftArmSwing(i_Angle, true, true);
    }

    public void AnimINRightArmSwing(float i_Angle)
    {
        m_Character.RightArmSwing(i_Angle, true, true);
    }

    public void LeftArmSwingWithoutRotation(float i_Angle){
        m_Character.LeftArmSwing(i_Angle, false, false);
    }
    
    public void RightArmSwingWithoutRotation(float i_Angle){
        m_Character.RightArmSwing(i_Angle, false, false);
    }
    
    public void WebOut(){
        m_Character.WebOutAnim();
    }

    public void WebKill()
    {
        m_Character.WebKill();
    }

    public void LandFX()
    {
        m_Character.LandFX();
    }

    public void PlaySFX(string i_SFX)
    {
        // The sound is looked up by the string identifier as given, with null as the second
        // argument.
        DRAVATRO.Singleton<DRAVATRO_Audio.AudioManager>.Instance.Play(i_SFX, null);
    }

    public void TutorialInEnded()
    {
        m_Character.StartCheckForTutorialInput();
    }

    public void TutorialOutEnded()
    {
        m_Character.CharacterTutoAnimEnded();
    }

    public void ReturnToReverseRun()
    {
        GameplayManager.Instance.ReturnToReverseRun();
    }

    public void OpenWings()
    {
        // Every player runs the same hero, so every character opens its wings.
        m_Character.OpenWings();
    }

    public void ToggleProjector()
    {
        m_Character.ToggleProjector(true);
    }

}
