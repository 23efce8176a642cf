/*
 * Drives a character's Animator by trigger names and tracks two flags. Tumbling lasts a fixed time
 * counted down in Update, and then the saved scale is restored. Dead is set by the fail animation,
 * which flattens the character. Reset clears both flags and restores the scale and local position.
 */
using UnityEngine;

public class CharacterAnimator : MonoBehaviour
{
	/// <summary>
	/// Seconds a tumble lasts before Update ends it.
	/// </summary>
	private const float TUMBLE_TIME = 1.0f;
	private const string JUMP_ACTION_KEY = "Jump";
	private const string SLIDE_ACTION_KEY = "Slide";
	private const string PUNCH_ACTION_KEY = "PunchAttackBlend";
	private const string TUMBLE_ACTION_KEY = "Tumble";
	private const string FAIL_ACTION_KEY = "Fail";
	private const string RUN_TO_WEBSWING_ACTION_KEY = "RunToWebswing";
	private const string WEBSWING_TO_DROP_ACTION_KEY = "WebSwingRelease";
	private const string WEBSWING_TO_RUN_ACTION_KEY = "WebswingToRun";
	private const string RUN_TO_FREEFALL_ACTION_KEY = "RunToFreefall";
	private const string FREEFALL_TO_RUN_ACTION_KEY = "FreefallToRun";
	private const string LAND_HARD_KEY = "LandHard";
	private const string RIGHT_CORNER_KEY = "CornerRT";
	private const string LEFT_CORNER_KEY = "CornerLT";
	private const string RUN = "Run";
	private const string LAND_TO_RUN = "Land2Run";

	/// <summary>
	/// Squashes the character flat on the fail animation; it stays so until Reset.
	/// </summary>
	private readonly Vector3 FAIL_STATE_SCALE = new Vector3(1.25f, 0.1f, 1.25f);

	private Animator m_Animator;

	private float m_TimeLeftInTumbleState;
	/// <summary>
	/// Captured in Awake; restored by Reset and at the end of a tumble.
	/// </summary>
	private Vector3 m_InitialCharacterScale;
	private bool m_IsTumbling = false;
	private bool m_IsDead = false;

	public bool IsTumbling
	{
		get { return m_IsTumbling; }
	}

	public bool IsDead
	{
		get { return m_IsDead; }
	}

	void Awake()
	{
		// The Animator is taken from a child. Most methods skip their call when it is null.
		m_Animator = GetComponentInChildren<Animator>();
		m_InitialCharacterScale = transform.localScale;
	}

	void Update()
	{
		if (m_IsTumbling)
		{
			// The tumble ends on the first frame the timer goes below zero, so it lasts just over
			// TUMBLE_TIME.
			m_TimeLeftInTumbleState -= Time.deltaTime;
			if (m_TimeLeftInTumbleState < 0)
			{
				FinishTumbleAnim();
			}
		}

	}

	/// <summary>
	/// Local position goes to zero and the saved scale returns, so a failed or tumbling character
	/// is restored.
	/// </summary>
	public void Reset()
	{
		m_IsDead = false;
		m_IsTumbling = false;
		transform.localScale = m_InitialCharacterScale;
		transform.localPosition = Vector3.zero;
	}

	public void SetSpidermanSideForAnim(float i_Side)
	{
		m_Animator.SetFloat("SpidermanSide", i_Side);
	}

	public void DoJumpAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(JUMP_ACTION_KEY);
		}
	}

	public void DoReturnToRunAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(LAND_TO_RUN);
		}
	}

	public void DoSlideAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(SLIDE_ACTION_KEY);
		}
	}

	public void DoRollAnim()
	{
		if (m_Animator != null)
		{
            // Clears a pending RunToWebswing trigger so it cannot fire after the roll; Unity
            // triggers stay set until consumed.
            m_Animator.ResetTrigger(RUN_TO_WEBSWING_ACTION_KEY);
			m_Animator.SetTrigger(LAND_TO_RUN);
		}
	}

	public void DoPunchAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(PUNCH_ACTION_KEY);
		}
	}

	public void DoWebswingAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(RUN_TO_WEBSWING_ACTION_KEY);
		}
	}

	public void DoWebswingDropAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(WEBSWING_TO_DROP_ACTION_KEY);
		}
	}

	public void SetTrigger(string i_Trigger)
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(i_Trigger);
		}
	}

	public void SetFloat(string i_FloatName, float i_Value)
	{
		if (m_Animator != null)
		{
			m_Animator.SetFloat(i_FloatName, i_Value);
		}
	}

	public void DoJumpToFreefallAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(RUN_TO_FREEFALL_ACTION_KEY);
		}
	}

	public void DoLandHardAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(LAND_HARD_KEY);
		}
	}

	public void DoRightCornerAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(RIGHT_CORNER_KEY);
		}
	}

	public void DoLeftCornerAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(LEFT_CORNER_KEY);
		}
	}

	public void DoRollToHorizontalAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(FREEFALL_TO_RUN_ACTION_KEY);
		}
	}

	public void DoTumbleAnim()
	{
		// Calling again mid-tumble restarts the full timer.
		m_TimeLeftInTumbleState = TUMBLE_TIME;
		m_IsTumbling = true;
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(TUMBLE_ACTION_KEY);
		}
	}

	public void DoFailAnim()
	{
		if (m_Animator != null)
		{
			m_Animator.SetTrigger(FAIL_ACTION_KEY);
		}
		transform.localScale = FAIL_STATE_SCALE;
		// Clearing tumbling stops Update from restoring the scale, so the flattened fail scale
		// persists.
		m_IsTumbling = false;
		m_IsDead = true;
	}

	private void FinishTumbleAnim()
	{
		transform.localScale = m_InitialCharacterScale;
		m_IsTumbling = false;
	}
}
