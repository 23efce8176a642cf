/*
 * Drives one player's reflex button during the boss fight. Setup binds it to a player index and
 * registers DesactivateTrigger as BossManager's hit callback for that index. ActivateTrigger and
 * DesactivateTrigger drive the animator, and their behaviour changes while the boss is in
 * ConfrontationAttack.
 */
using UnityEngine;
using UnityEngine.UI;
using DRAVATRO;

public class ReflexTrigger : MonoBehaviour
{
	public		bool		    m_PlayerIsAlive;	
	
	private	 	int             m_Index = 0;
	public		Animator        m_Animator;
	public		GameObject	    m_Missed;
	public		Sprite		    m_ColorButton;
	public		Sprite		    m_GreyButton;
	public		Image		    m_Button;
	public		Image		    m_SpidermanLogo;
		
	/// <summary>
	/// Alpha 50/255, about 0.2, dims the logo while greyed.
	/// </summary>
	private		Color		    m_SaturatedColor= new Color(1f,1f,1f, 50.0f / 255.0f);
	private		Color		    m_FullColor		= new Color(1f,1f,1f, 1f);
	
	[ReadOnly]
	public		bool		    m_IsActive		= false;
	
	public void Setup( int i_Index )
	{
		m_PlayerIsAlive = true;
		m_Index = i_Index;

		Singleton<BossManager>.Instance.RegisterHitCallback( DesactivateTrigger, m_Index );
		Singleton<BossManager>.Instance.ResetReflexTrigger( m_Index );
	}
	
	private void OnDestroy()
	{
		// Skipped once the player is dead or BossManager no longer exists.
		if( Singleton<BossManager>.Exists() && m_PlayerIsAlive )
		Singleton<BossManager>.Instance.UnregisterHitCallback( DesactivateTrigger, m_Index );
	}

	# region PublicAPI

	public		void			ActivateTrigger()
	{
		if( m_PlayerIsAlive )
		{
			m_Animator.ResetTrigger("OUT");

			m_IsActive = true;

			// During a confrontation the button is mashed rather than faded in.
			if( IsInConfrontation == true )
			{
				m_Animator.SetTrigger("Mash");
			}
			else
			{
				ChangeSaturation( true );
				m_Animator.SetTrigger("FadeIN");
			}
		}
	}
	
	public		void			DesactivateTrigger()
	{
		// Ignored during a confrontation, so the trigger stays active until it ends.
		if( m_PlayerIsAlive && !IsInConfrontation )
		{
			m_IsActive = false;
			Singleton<BossManager>.Instance.ResetReflexTrigger(m_Index);
			m_Animator.SetTrigger("OUT");
			m_Missed.SetActive(false);
		}	
	}
	
	public		void			EnableScript( bool i_Enable )
	{
		// A dead player always forces the script off.
		if( m_PlayerIsAlive == false )
			i_Enable = false;

		enabled = i_Enable;
	}

	public		void			ChangeSaturation( bool i_Sature )
	{
		if (i_Sature)
		{
			m_SpidermanLogo.color   = m_SaturatedColor;
			m_Button.sprite	        = m_GreyButton;
		}
		else
		{
			// Only restoring full colour fires "Activate".
			m_Animator.SetTrigger( "Activate" );
			m_SpidermanLogo.color   = m_FullColor;
			m_Button.sprite	        = m_ColorButton;
		}
	}

	# endregion

    # region Misc

	public bool			IsInConfrontation
	{
		get
		{
			return Singleton<BossManager>.Instance.CurrentState == BossManager.BossState.ConfrontationAttack;
		}
	}

	#endregion
}
