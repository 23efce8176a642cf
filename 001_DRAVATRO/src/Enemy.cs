/*
 * Pooled enemy attached to an obstacle. It plays attack and hurt triggers with sound. Outside
 * attract mode a knockable enemy is tweened away when knocked out, and on arrival it spawns a
 * death effect and clears the obstacle's visual. The pool hooks restore its start position and
 * stop tweens, resetting the obstacle.
 */
using System.Collections;
using UnityEngine;
using DRAVATRO;
using DRAVATRO_Audio;

public class Enemy : MonoBehaviour
{
    public Animator m_ArrowAnimator;

    public bool m_KnockableEnemy;
    public float m_PlayerDeathVariation;
    public string m_PlayerDeathTrigger;
    public string m_EnemyAttackTrigger;
    public string m_FxPlayerDeathName;

    private string m_FxDeathName = "fxEnemy_Death";
    private string m_FxSpawnName = "fxEnemy_Spawn";

    private Animator m_EnemyAnimator;
    /// <summary>
    /// Captured in Awake and restored whenever the pool reuses the enemy.
    /// </summary>
    private Vector3 m_StartingPos;

    [HideInInspector]
    public Obstacle m_Obstacle;

    private void Awake()
    {
        m_EnemyAnimator = GetComponentInChildren<Animator>();
        m_StartingPos = transform.position;
    }

    private void PoolOnStart()
    {
        transform.position = m_StartingPos;
    }

    private void PoolOnDestroy()
    {
        // Stops a knockout tween still running, so it cannot move or call SpawnDeathFX on a pooled
        // object.
        iTween.Stop(gameObject);
        if (m_Obstacle != null)
        {
            m_Obstacle.Reset();
        }
    }

    public void SetTrigger(string i_Trigger)
    {
        if (m_EnemyAnimator != null)
        {
            m_EnemyAnimator.SetTrigger(i_Trigger);
        }
    }

    public void SetArrowTrigger(string i_Trigger)
    {
        if (m_ArrowAnimator != null)
        {
            m_ArrowAnimator.SetTrigger(i_Trigger);
        }
    }

    public void Attack()
    {
        // No sound plays unless there is an animator and a trigger name.
        if (m_EnemyAnimator != null && !string.IsNullOrEmpty(m_EnemyAttackTrigger))
        {
            AudioManager.Instance.Play(AudioID_Global.chr_enemy_attack, null);
            m_EnemyAnimator.SetTrigger(m_EnemyAttackTrigger);
        }
    }

    public void KnockOut()
    {
        // A hidden enemy is shown first so the knockout is visible.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        KnockOutTween();
    }

    private void KnockOutTween()
    {
        // Non-knockable enemies and attract mode skip the whole knockout.
        if (m_KnockableEnemy && !(GameplayManager.Instance.CurrentState is AttractMenuState))
        {
            AudioManager.Instance.Play(AudioID_Global.chr_enemy_hurt, null);
            PoolManager.Instance.GetObjectForType("fxPlayer_Attack", transform.position + new Vector3(0, 1, -1.5f), Quaternion.identity, false);

            SetTrigger("Hurt");

            Hashtable args = new Hashtable();
            // The target is 3 units to a random side, 5 up and 10 further along z.
            args.Add("position", new Vector3(Random.value > 0.5f ? 3.0f : -3.0f, transform.position.y + 5.0f, transform.position.z + 10.0f));
            // Duration is 6 / ScrollSpeed; at a speed of 12 it is 0.5 s.
            args.Add("time", 1 / LevelManager.Instance.ScrollSpeed * 6.0f);
            args.Add("easetype", iTween.EaseType.linear);
            // iTween calls SpawnDeathFX by name on this object when the move ends.
            args.Add("oncomplete", "SpawnDeathFX");
            iTween.MoveTo(gameObject, args);
        }
    }

    private void SpawnDeathFX()
    {
        AudioManager.Instance.Play(AudioID_Global.obj_obstacle_explode, null);
        PoolManager.Instance.GetObjectForType(m_FxDeathName, transform.position, Quaternion.identity, false);
        m_Obstacle.ClearVisual();
    }

    public void SpawnInFX()
    {
        GameObject fx_SpawnIn = PoolManager.Instance.GetObjectForType(m_FxSpawnName, Vector3.zero, Quaternion.identity, false);
        // With worldPositionStays false, the zero position becomes the enemy's own origin.
        fx_SpawnIn.transform.SetParent(transform, false);
    }
}
