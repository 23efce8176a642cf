/*
 * Drives a boss enemy: it turns toward the camera during the fight, plays pooled hit, finish and
 * scenery effects, and fires laser attacks taken from a FIFO queue. Each RequestShoot call
 * enqueues an attack and starts it only when the queue was empty. DoNextAttack fires the animator
 * trigger, eases the aim value over 0.1 s, then starts the shot. A shot dequeues itself and chains
 * the next when it ends, at once for a burst or after a 0.4 s sweep for lane and arc. Pool clears
 * the queue, the listeners and the effects before the object goes back to the pool.
 */
using UnityEngine;
using GarleRex;
using DRAVATRO_Audio;

public class Boss : MonoBehaviour
{
    /// <summary>
    /// Set by SpawnSmashHitFX and served by Update once the cooldown has elapsed, so rapid smash
    /// hits collapse into spaced effects.
    /// </summary>
    private bool m_HitFXRequested;
    const string SHOOT_BURST = "ShootBurst";
    const string SHOOT_LANE = "ShootLane";
    const string SHOOT_ARC = "ShootArc";
    const string SHOOT_LANE_SIDE = "ShootLaneSide";
    const string TAUNT = "Taunt";
    const float TARGET_LANE_DURATION = 0.1f;
    const float LANE_ATTACK_DURATION = 0.4f;
    const float ARC_ATTACK_DURATION = 0.4f;
    [HideInInspector]
    public bool m_InBossFight = false;
    public Animator m_BossAnimator;
    public Animator m_BossGunAnimator;
    public GameObject m_Gun;
    public Transform m_GunTip;
    public Transform m_FxSpawnPoint;
    public float m_HitFXCooldownDuration;

    public Transform m_IntroMissileZPosRef;
    Vector3 m_IntroMissilePosition;
    /// <summary>
    /// -1 marks that no smash effect has been served since pooling. Otherwise it is seconds
    /// accumulated toward m_HitFXCooldownDuration.
    /// </summary>
    float m_HitFXCooldown = -1;
    GameObject m_IntroMissile;
    float m_TimeStun;
    bool m_IntroMissileSpawned;
    /// <summary>
    /// Aim values on the -1..1 scale of GetLaneSide. Origin and target bound the current ease, and
    /// current is the value last sent to the animator.
    /// </summary>
    float m_OriginLaneSide;
    float m_CurrentLaneSide;
    float m_TargetLaneSide;
    float m_TargetLaneDuration;
    float m_AttackDuration;
    LevelManager.eLane m_TargetLane;
    GameObject m_MuzzleFlash;
    GameObject m_Projectile;
    GameObject m_Impact;
    int m_Life;

    struct Attack
    {
        public Obstacle.BossAttackType m_Type;
        public LevelManager.eLane m_Target;

        public Attack(Obstacle.BossAttackType i_Type, LevelManager.eLane i_Target)
        {
            m_Type = i_Type;
            m_Target = i_Target;
        }
    }

    /// <summary>
    /// The head is the attack in progress and is removed only when that attack finishes. A count of
    /// 1 right after an enqueue therefore means nothing was running.
    /// </summary>
    readonly System.Collections.Generic.Queue<Attack> m_AttackQueue = new System.Collections.Generic.Queue<Attack>();

    public int Life
    {
        get
        {
            return m_Life;
        }
    }

    void Update()
    {
        if (m_InBossFight)
        {
            // Only the direction changes here, not the position.
            this.transform.LookAt(CameraController.Instance.transform);
        }

        if (m_IntroMissileSpawned && m_IntroMissile != null)
        {
            // The missile keeps the x and y it spawned with and follows only the z of the
            // reference transform.
            m_IntroMissilePosition.z = m_IntroMissileZPosRef.position.z;
            m_IntroMissile.transform.position = m_IntroMissilePosition;
        }

        // Short-circuit: the cooldown advances only on frames where a request is pending. With a
        // duration of 0.5, a request made long after the last effect still waits 0.5 s of pending
        // frames. The first request after pooling is served on the next frame, because
        // SpawnSmashHitFX pre-fills the cooldown.
        if (m_HitFXRequested && (m_HitFXCooldown += Time.deltaTime) >= m_HitFXCooldownDuration)
        {
            m_HitFXRequested = false;
            m_HitFXCooldown = 0;
            GameObject HitFX = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxBossFight_Hit", Vector3.zero, Quaternion.identity);
            HitFX.transform.SetParent(m_FxSpawnPoint, false);
        }
    }

    public void Setup()
    {
        // Pairs with PoolOnDestroy, which must remove this handler, or a game over would call Pool
        // on a recycled boss.
        GameplayManager.Instance.OnGameOver += Pool;
    }

    public void SetupLife(int i_Life)
    {
        m_Life = i_Life;
    }

    public void PoolOnDestroy()
    {
        GameplayManager.Instance.OnGameOver -= Pool;
    }

    public void Hit(float i_Damage)
    {
        // The damage is truncated toward zero, so 2.9 removes 2 life. Nothing clamps the result,
        // so life can go below zero.
        m_Life -= (int)i_Damage;
    }

    public void SpawnQTEHitFX()
    {
        GameObject HitFX = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxBossFight_HitQTE", Vector3.zero, Quaternion.identity);
        HitFX.transform.SetParent(m_FxSpawnPoint, false);
    }

    public void SpawnSmashHitFX()
    {
        m_HitFXRequested = true;
        // Pre-filling to the full duration makes the next Update serve the first request
        // immediately.
        if (m_HitFXCooldown == -1)
        {
            m_HitFXCooldown = m_HitFXCooldownDuration;
        }
    }

    public void SpawnFinishFX()
    {
        GameObject HitFX = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxBossFight_FinishingMove", Vector3.zero, Quaternion.identity);
        HitFX.transform.SetParent(m_FxSpawnPoint, false);
    }

    public void SpawnWebNetFX()
    {
        var webNetFX = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxWebBossFight");
        // Fixed world coordinates with a 270° yaw. The position does not depend on the boss
        // transform.
        webNetFX.transform.position = new Vector3(-18.4f, 8.5f, 9.75f);
        webNetFX.transform.eulerAngles = new Vector3() { y = 270 };
    }

    public void SpawnGlassBreakFX()
    {
        var obj = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxGlassBreak");
        obj.transform.position = new Vector3(-19f, 8.5f, 9.75f);
        obj.transform.eulerAngles = new Vector3() { y = 270 };
        DRAVATRO.Singleton<AudioManager>.Instance.Play(AudioID_Global.ui_mission_success, null);
    }

    public void GoToFade()
    {
        // Outside a fight the call is ignored, so BossManager is only notified during an active
        // encounter.
        if (m_InBossFight)
        {
            BossManager.Instance.FinaleAnimDone();
        }
    }

    public void Pool()
    {
        // Clears the pending hit effect, the attacks queued or under way and their effects, and
        // re-arms the first-hit shortcut so a reused boss starts fresh. A shot still waiting on
        // its delay goes with the deactivation of the pooled object.
        m_HitFXRequested = false;
        m_HitFXCooldown = -1;
        m_InBossFight = false;
        m_AttackQueue.Clear();
        // A lane aim can still be easing when the boss is pooled. Without this it would keep
        // driving the animator.
        DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(OnUpdateTargetLane);
        RemoveAttackFX();
        DRAVATRO.Singleton<PoolManager>.Instance.PoolObject(gameObject);
    }

    public void RequestShootBurst(LevelManager.eLane i_Lane)
    {
        m_AttackQueue.Enqueue(new Attack(Obstacle.BossAttackType.Burst, i_Lane));
        if (m_AttackQueue.Count == 1)
        {
            DoNextAttack();
        }
    }

    public void RequestShootLane(LevelManager.eLane i_Lane)
    {
        m_AttackQueue.Enqueue(new Attack(Obstacle.BossAttackType.Lane, i_Lane));
        if (m_AttackQueue.Count == 1)
        {
            DoNextAttack();
        }
    }

    public void RequestShootArc(LevelManager.eLane i_Lane)
    {
        m_AttackQueue.Enqueue(new Attack(Obstacle.BossAttackType.ArcLeftward, i_Lane));
        if (m_AttackQueue.Count == 1)
        {
            DoNextAttack();
        }
    }

    void DoNextAttack()
    {
        if (m_AttackQueue.Count <= 0)
        {
            return;
        }

        // Peek, not Dequeue: the attack stays at the head until ShootBurst or a sweep's update
        // removes it.
        var attack = m_AttackQueue.Peek();
        string animTrigger;
        System.Action attackStart;
        switch (attack.m_Type)
        {
            case Obstacle.BossAttackType.Burst:
                animTrigger = SHOOT_BURST;
                attackStart = ShootBurst;
                break;

            case Obstacle.BossAttackType.Lane:
                animTrigger = SHOOT_LANE;
                attackStart = ShootLane;
                break;

            case Obstacle.BossAttackType.ArcRightward:
            // Both arc types map to the same shot. ShootArc picks the sweep direction from the
            // target lane alone.
            case Obstacle.BossAttackType.ArcLeftward:
                animTrigger = SHOOT_ARC;
                attackStart = ShootArc;
                break;

            default:
                // Any other attack type throws and leaves that attack at the head of the queue.
                throw new System.NotImplementedException();
        }

        m_BossAnimator.SetTrigger(animTrigger);
        TargetLane(attack.m_Target);
        // The shot is timed to the same 0.1 s as the aim ease started just above.
        this.Invoke(attackStart, TARGET_LANE_DURATION);
    }

    void TargetLane(LevelManager.eLane i_Lane)
    {
        // Unregistering first avoids a double registration. It also makes a new aim ease start
        // from wherever an unfinished one stopped.
        DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(OnUpdateTargetLane);
        m_TargetLane = i_Lane;
        m_OriginLaneSide = m_CurrentLaneSide;
        m_TargetLaneSide = GetLaneSide(i_Lane);
        m_TargetLaneDuration = TARGET_LANE_DURATION;
        DRAVATRO.Singleton<UpdateManager>.Instance.RegisterListener(OnUpdateTargetLane);
    }

    void OnUpdateTargetLane()
    {
        // Linear ease over TARGET_LANE_DURATION. Moving from -1 to 1 with 0.05 s left gives t =
        // 0.5 and a value of 0.
        m_TargetLaneDuration -= Time.deltaTime;
        if (m_TargetLaneDuration <= 0)
        {
            DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(OnUpdateTargetLane);
            // The final frame snaps all three values to the target, so the next aim starts from
            // exactly that lane.
            m_BossAnimator.SetFloat(SHOOT_LANE_SIDE, m_OriginLaneSide = m_CurrentLaneSide = m_TargetLaneSide);
        }
        else
        {
            m_CurrentLaneSide = Mathf.Lerp(m_OriginLaneSide, m_TargetLaneSide, 1 - m_TargetLaneDuration / TARGET_LANE_DURATION);
            m_BossAnimator.SetFloat(SHOOT_LANE_SIDE, m_CurrentLaneSide);
        }
    }

    void ShootBurst()
    {
        // A burst's effects remain until the next shot or Pool removes them. Every shot therefore
        // clears the previous set first.
        RemoveAttackFX();

        DRAVATRO.Singleton<AudioManager>.Instance.Play(AudioID_Global.chr_vulture_laser_shot, null);
        m_MuzzleFlash = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_FiringSingle");
        m_Projectile = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_Burst");
        m_Impact = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_ImpactSingle");
        UpdateAttackPosition(new Vector3() { x = GetLaneOffset(m_TargetLane), z = -2 });

        // A burst finishes at once, so the next queued attack begins its own aim in the same call.
        m_AttackQueue.Dequeue();
        DoNextAttack();
    }

    void ShootLane()
    {
        RemoveAttackFX();

        DRAVATRO.Singleton<AudioManager>.Instance.Play(AudioID_Global.chr_vulture_laser, null);
        m_MuzzleFlash = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_FiringContinuous");
        m_Projectile = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_BurstContinuous");
        m_Impact = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_ImpactContinuous");
        // The impact spot is placed before the first update. From then on OnUpdateShootLane moves
        // it along z.
        UpdateAttackPosition(new Vector3(GetLaneOffset(m_TargetLane), 0, 2));

        m_AttackDuration = LANE_ATTACK_DURATION;
        DRAVATRO.Singleton<UpdateManager>.Instance.RegisterListener(OnUpdateShootLane);
    }

    void OnUpdateShootLane()
    {
        m_AttackDuration -= Time.deltaTime;
        if (m_AttackDuration <= 0)
        {
            DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(OnUpdateShootLane);
            DRAVATRO.Singleton<AudioManager>.Instance.Stop(AudioID_Global.chr_vulture_laser);
            m_AttackQueue.Dequeue();
            DoNextAttack();
        }
        else
        {
            // The impact sweeps z from 4 down to -4 along the lane. With 0.4 s left z = 4, with
            // 0.2 s left z = 0, and at the end z = -4.
            UpdateAttackPosition(new Vector3(GetLaneOffset(m_TargetLane), 0, m_AttackDuration / LANE_ATTACK_DURATION * 8 - 4));
        }
    }

    void ShootArc()
    {
        RemoveAttackFX();

        DRAVATRO.Singleton<AudioManager>.Instance.Play(AudioID_Global.chr_vulture_laser, null);
        m_MuzzleFlash = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_FiringContinuous");
        m_Projectile = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_BurstContinuous");
        m_Impact = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType("fxVultureLaser_ImpactContinuous");
        // The sweep starts on the side of the targeted lane: x = 2.5 for the left lane, otherwise
        // -2.5.
        var side = m_TargetLane == LevelManager.eLane.LEFT_LANE ? 2.5f : -2.5f;
        UpdateAttackPosition(new Vector3() { x = side, z = -2 });

        m_AttackDuration = ARC_ATTACK_DURATION;
        DRAVATRO.Singleton<UpdateManager>.Instance.RegisterListener(OnUpdateShootArc);
    }

    void OnUpdateShootArc()
    {
        m_AttackDuration -= Time.deltaTime;
        if (m_AttackDuration <= 0)
        {
            DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(OnUpdateShootArc);
            DRAVATRO.Singleton<AudioManager>.Instance.Stop(AudioID_Global.chr_vulture_laser);
            m_AttackQueue.Dequeue();
            DoNextAttack();
        }
        else
        {
            // For the left lane, x runs from 2.5 at 0.4 s left to -2.5 at the end. Any other lane
            // runs the mirror, from -2.5 to 2.5, with 0 at the midpoint in both cases.
            var side = m_TargetLane == LevelManager.eLane.LEFT_LANE ? (m_AttackDuration / ARC_ATTACK_DURATION * 5 - 2.5f) : (2.5f - m_AttackDuration / ARC_ATTACK_DURATION * 5);
            UpdateAttackPosition(new Vector3() { x = side, z = -2 });
        }
    }

    /// <summary>
    /// Idempotent. It is safe to call with nothing active, because each pooled reference is cleared
    /// to null after being returned.
    /// </summary>
    void RemoveAttackFX()
    {
        DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(OnUpdateShootLane);
        DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(OnUpdateShootArc);
        DRAVATRO.Singleton<AudioManager>.Instance.Stop(AudioID_Global.chr_vulture_laser);

        if (m_MuzzleFlash != null)
        {
            DRAVATRO.Singleton<PoolManager>.Instance.PoolObject(m_MuzzleFlash);
            m_MuzzleFlash = null;
        }
        if (m_Projectile != null)
        {
            DRAVATRO.Singleton<PoolManager>.Instance.PoolObject(m_Projectile);
            m_Projectile = null;
        }
        if (m_Impact != null)
        {
            DRAVATRO.Singleton<PoolManager>.Instance.PoolObject(m_Impact);
            m_Impact = null;
        }
    }

    void UpdateAttackPosition(Vector3 i_Target)
    {
        // All three effect objects must be non-null. Every caller runs right after the three
        // GetObjectForType calls of the current shot.
        m_MuzzleFlash.transform.position = m_GunTip.position;
        m_MuzzleFlash.transform.LookAt(i_Target);
        m_Projectile.transform.position = m_GunTip.position;
        m_Projectile.transform.LookAt(i_Target);
        m_Impact.transform.position = i_Target;
    }

    /// <summary>
    /// World x offsets used for the impact position, unlike GetLaneSide's animator scale.
    /// </summary>
    float GetLaneOffset(LevelManager.eLane i_Lane)
    {
        switch (i_Lane)
        {
            case LevelManager.eLane.LEFT_LANE:
                return -1.5f;

            case LevelManager.eLane.CENTER_LANE:
                return 0;

            case LevelManager.eLane.RIGHT_LANE:
                return 1.5f;

            default:
                throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Animator blend values for SHOOT_LANE_SIDE. Unknown lanes throw, as in GetLaneOffset.
    /// </summary>
    float GetLaneSide(LevelManager.eLane i_Lane)
    {
        switch (i_Lane)
        {
            case LevelManager.eLane.LEFT_LANE:
                return -1;

            case LevelManager.eLane.CENTER_LANE:
                return 0;

            case LevelManager.eLane.RIGHT_LANE:
                return 1;

            default:
                throw new System.NotImplementedException();
        }
    }

    public void GunActivation(bool i_Active)
    {
        m_Gun.SetActive(i_Active);
    }

    public void SpawnIntroMissile()
    {
        // Spawned below the boss at ground height. Update then keeps its z locked to
        // m_IntroMissileZPosRef while m_IntroMissileSpawned is set.
        m_IntroMissile = DRAVATRO.Singleton<PoolManager>.Instance.GetObjectForType(
                    "fxVultureLaser_ImpactContinuousIntro",
                    new Vector3(transform.position.x, 0f, m_IntroMissileZPosRef.position.z),
                    Quaternion.identity);
        m_IntroMissilePosition = m_IntroMissile.transform.position;
        m_IntroMissileSpawned = true;
        DRAVATRO.Singleton<AudioManager>.Instance.Play(AudioID_Global.chr_vulture_laser_intro, null);
    }

    public void PoolMissile()
    {
        if (m_IntroMissile != null)
        {
            // Clearing the flag stops Update from moving the missile once it is returned to the
            // pool.
            m_IntroMissileSpawned = false;
            DRAVATRO.Singleton<AudioManager>.Instance.Stop(AudioID_Global.chr_vulture_laser_intro);
            DRAVATRO.Singleton<PoolManager>.Instance.PoolObject(m_IntroMissile);
        }
    }
}
