using UnityEngine;
using DRAVATRO;

/// <summary>
/// On the pooled "IntroCutsceneHolder": plays the intro cut-scene, and when it is over starts play
/// (PlayState) and returns itself to the pool.
/// </summary>
public class IntroCutscene : MonoBehaviour
{
    #region Private Fields

    [SerializeField]
    private Animator m_Animator;
    [SerializeField]
    private string m_StartTrigger = "Play";
    /// <summary>Length of the cut-scene in seconds (scaled time).</summary>
    [SerializeField]
    private float m_Duration = 5.0f;

    private float m_TimeLeft;
    private bool m_IsPlaying = false;

    #endregion

    #region Public Methods

    public void StartAnim()
    {
        m_TimeLeft = m_Duration;
        m_IsPlaying = true;

        if (m_Animator != null && !string.IsNullOrEmpty(m_StartTrigger))
        {
            m_Animator.SetTrigger(m_StartTrigger);
        }
    }

    #endregion

    #region Mono

    private void Update()
    {
        if (!m_IsPlaying)
        {
            return;
        }

        m_TimeLeft -= Time.deltaTime;
        if (m_TimeLeft > 0.0f)
        {
            return;
        }

        m_IsPlaying = false;

        // Only the intro moves on to play; a cut-scene outlived by its state just goes away.
        if (GameplayManager.Instance.CurrentState is IntroState)
        {
            GameplayManager.Instance.ChangeState(new PlayState());
        }

        PoolManager.Instance.PoolObject(gameObject);
    }

    private void PoolOnDestroy()
    {
        m_IsPlaying = false;
    }

    #endregion
}
