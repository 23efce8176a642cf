/*
 * Drives the boss-fight overlay: one reflex trigger per player, the boss health bar, and pooled
 * success, fail and speed effects. Setup has to run before the triggers are used, because it only
 * sets up the trigger of a character with a matching ID that is not dead or dying. The activation
 * methods show the triggers and pass the same player flags to BossManager for the player meshes.
 * Miss feedback is forwarded to HUDWindow's too-soon/too-late pop-up. Health updates spawn a
 * pooled chunk effect under the bar anchor and resize the bar, and BossBeatenFX returns pooled
 * children to the pool before it hides the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using DRAVATRO;

public class BossFightWindow : BaseWindow
{
    /// <summary>
    /// Holds only the most recently spawned chunk effect, since each UpdateLife call overwrites it.
    /// </summary>
    private GameObject m_HealthBarFX;
    public GameObject m_HealthBarGO;
    public Image m_HealthBar;
    public ReflexTrigger m_P1Trigger;
    public ReflexTrigger m_P2Trigger;
	public GameObject m_SpeedFX;
    public GameObject m_BossDefeatedFX;

    public Transform m_HealthBarFXAnchor;
    public Animator m_HealthBarAnimator;

    private const string GHOST_FAIL_BLUE = "fxBossInput_Fail_Blue";
    private const string GHOST_FAIL_RED = "fxBossInput_Fail_Red";
    private const string GHOST_SUCCESS_BLUE = "fxBossInput_Success_BlueUI";
    private const string GHOST_SUCCESS_RED = "fxBossInput_Success_RedUI";

	private const string BOSSFXQTE = "fxHealthBarChunk_QTE";
    private const string BOSSFXRUMBLE = "fxHealthBarChunk_Rumble";

	public void Setup()
	{
		// A player whose character is dead or dying gets no Setup call on its trigger in this
		// pass.
		for(int i = 0 ; i < GameplayManager.Instance.Players.Count ; ++i)
		{
			if(GameplayManager.Instance.Players[i].Character.m_CharacterId == PlayerID.One && !GameplayManager.Instance.Players[i].Character.IsDeadOrDying)
            {
                m_P1Trigger.Setup((int)PlayerID.One);
            }
			else if(GameplayManager.Instance.Players[i].Character.m_CharacterId == PlayerID.Two && !GameplayManager.Instance.Players[i].Character.IsDeadOrDying)
            {
                m_P2Trigger.Setup((int)PlayerID.Two);
            }
		}
	}

	public void UpdateLife(float i_LifePercentage, bool i_QTE)
    {
		// A QTE hit spawns the QTE chunk effect and anything else spawns the rumble chunk;
		// reparenting with worldPositionStays false keeps it placed relative to the anchor.
		m_HealthBarFX = PoolManager.Instance.GetObjectForType(i_QTE ? BOSSFXQTE : BOSSFXRUMBLE, Vector2.zero, Quaternion.identity, false, false);
		m_HealthBarFX.transform.SetParent(m_HealthBarFXAnchor, false);

        m_HealthBarAnimator.SetTrigger("fxHealthBarDecrease");

        Vector2 size = m_HealthBar.rectTransform.sizeDelta;
        // Only the width changes. For example, 0.5 gives 0.5 * 692.5 + 75 = 421.25 and 1 gives
        // 767.5, while exactly 0 collapses the bar to 0 instead of the 75 floor.
        size.x = i_LifePercentage == 0 ? 0 : ((i_LifePercentage * 692.5f) + 75);
        m_HealthBar.rectTransform.sizeDelta = size;
    }

    public void BossBeatenFX()
    {
        m_BossDefeatedFX.SetActive(true);
        // Must run before m_HealthBarGO is hidden, because GetComponentsInChildren skips inactive
        // objects by default and would then find nothing.
        ForcePoolFX();
        m_HealthBarGO.SetActive(false);
    }

    private void ForcePoolFX()
    {
        ReturnToPool[] array = m_HealthBarGO.GetComponentsInChildren<ReturnToPool>();
        for (int i = 0; i < array.Length; i++)
        {
            array[i].ForcePoolObject();
        }

    }

    /// <summary>
    /// Only the requested triggers are activated, but BossManager always receives both flags, even
    /// when both are false.
    /// </summary>
    public void ActivateTriggers(bool i_P1 = false, bool i_P2 = false)
    {
        if (i_P1)
        {
            m_P1Trigger.ActivateTrigger();
        }
        if (i_P2)
        {
            m_P2Trigger.ActivateTrigger();
        }

        BossManager.Instance.SetPlayerMesh(i_P1, i_P2);
    }

	/// <summary>
	/// Same flow as ActivateTriggers, but the flags come from each trigger's m_PlayerIsAlive
	/// instead of from the caller.
	/// </summary>
	public void ActivateBossTriggers()
	{
		bool i_P1 = false;
		bool i_P2 = false;
		if(m_P1Trigger.m_PlayerIsAlive)
		{
            i_P1 = true;
        }
		if(m_P2Trigger.m_PlayerIsAlive)
		{
            i_P2 = true;
        }

		if (i_P1)
		{
			m_P1Trigger.ActivateTrigger();
		}
		if (i_P2)
		{
			m_P2Trigger.ActivateTrigger();
		}

		BossManager.Instance.SetPlayerMesh(i_P1, i_P2);
	}

    public void DesactivateTriggers()
    {
        m_P1Trigger.DesactivateTrigger();
        m_P2Trigger.DesactivateTrigger();
    }

    /// <summary>
    /// False targets the player two trigger.
    /// </summary>
    public void DesactivateSingleTriggers(bool i_P1)
    {
        if(i_P1)
        {
            m_P1Trigger.DesactivateTrigger();
        }
        else
        {
            m_P2Trigger.DesactivateTrigger();
        }
    }

    /// <summary>
    /// ID 0 maps to player one and 1 to player two. Any other ID, or an inactive trigger, returns
    /// before the HUD pop-up, and the final cast relies on that same numbering.
    /// </summary>
    public void ActivateMissFeedback(int i_ID, bool i_TooSoon)
    {
        if (i_ID == 0 && m_P1Trigger.m_IsActive)
        {
            m_P1Trigger.m_Missed.SetActive(true);
        }
        else if (i_ID == 1 && m_P2Trigger.m_IsActive)
        {
            m_P2Trigger.m_Missed.SetActive(true);
        }
        else
        {
            return;
        }

		WindowManager.Instance.GetWindow<HUDWindow>().ShowBossAccuracyFx((PlayerID)i_ID, i_TooSoon);
    }

    /// <summary>
    /// Passing i_Force also changes a trigger that is not active.
    /// </summary>
    public void ChangeTriggerSaturation(bool i_Sature, bool i_Force = false)
    {
        if(m_P1Trigger.m_IsActive || i_Force)
        {
            m_P1Trigger.ChangeSaturation(i_Sature);
        }
        if (m_P2Trigger.m_IsActive || i_Force)
        {
            m_P2Trigger.ChangeSaturation(i_Sature);
        }
    }

    public void SpeedFXToggle(bool i_Active)
    {
        m_SpeedFX.SetActive(i_Active);
    }

    /// <summary>
    /// Player one gets the red effect and player two the blue one, each parented at local zero so
    /// it sits on its trigger.
    /// </summary>
    public void SuccessFX(bool i_P1)
    {
        GameObject tmp;
        if(i_P1)
        {
            tmp = PoolManager.Instance.GetObjectForType(GHOST_SUCCESS_RED, Vector3.zero, Quaternion.identity);
            tmp.transform.SetParent(m_P1Trigger.transform, false);
        }
        else
        {
            tmp = PoolManager.Instance.GetObjectForType(GHOST_SUCCESS_BLUE, Vector3.zero, Quaternion.identity);
            tmp.transform.SetParent(m_P2Trigger.transform, false);
        }
    }

    /// <summary>
    /// Each active trigger gets its own fail effect, so both players get one when both are active.
    /// </summary>
    public void FailFX()
    {
        GameObject tmp;
        if (m_P1Trigger.m_IsActive)
        {
            tmp = PoolManager.Instance.GetObjectForType(GHOST_FAIL_RED, Vector3.zero, Quaternion.identity);
            tmp.transform.SetParent(m_P1Trigger.transform, false);
        }
        if (m_P2Trigger.m_IsActive)
        {
            tmp = PoolManager.Instance.GetObjectForType(GHOST_FAIL_BLUE, Vector3.zero, Quaternion.identity);
            tmp.transform.SetParent(m_P2Trigger.transform, false);
        }
    }
}
