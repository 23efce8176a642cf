//This class is used to hold game tweaks in ScriptableObject
//To use the infos, use DifficultyManager.Instance.GetCurrentDifficultySetting()
using DRAVATRO;
using UnityEngine;
using System.Collections.Generic;
using System;

//Le ScripableObject, celui ci est enregistré comme ressource ici :
//"Resources/Difficulty/DifficultyInfos.asset"
[System.Serializable]
public class DifficultyInfos : ScriptableObject
{
    /// <summary>
    /// Unity stores these enum fields as their integer values, so inserting or reordering members
    /// changes what existing assets mean.
    /// </summary>
    public enum ConditionType
    {
        Time,
        HighestNbOfObstacles,
        HighestNbOfPerfectsTotal,
        HighestNbOfPerfectsConsecutive,
        TotalNbOfObstacles,
        TotalNbOfPerfectsTotal,
        TotalNbOfPerfectsConsecutive,
        NbOfBossDefeated,
    }

    /// <summary>
    /// One entry of the per-setting condition list; each wraps its own list of type/threshold
    /// pairs.
    /// </summary>
    [System.Serializable]
    public class ConditionsWrapper
    {
        public List<ConditionsGroup> m_GroupInfos = new List<ConditionsGroup>();
    }

    [System.Serializable]
    public class ConditionsGroup
    {
        public ConditionType m_Type;
        public int           m_Value;

        /// <summary>
        /// A new group starts as a Time condition with a threshold of 0.
        /// </summary>
        public ConditionsGroup()
        {
            m_Type  = ConditionType.Time;
            m_Value = 0;
        }
    }

    [System.Serializable]
    public class StartupTweaks
    {
        public float m_InitialScrollSpeed = 8.0f;
    }

    [System.Serializable]
    public class StumbleTweaks
    {
        public float m_RunStumbleTime       = 1.0f;
        public float m_WebSwingStumbleTime  = 1.0f;
        public float m_FreefallStumbleTime  = 1.0f;
    }

    /// <summary>
    /// The two values mean different things per action, going by DifficultyManager's getters: jump
    /// height and length, slide length in m_Value1 only, and web-swing distance and drop distance.
    /// </summary>
    [System.Serializable]
    public class ActionTweaks
    {
        public float m_Value1 = 1.0f;
        public float m_Value2 = 1.0f;
    }

    /// <summary>
    /// Variables globales enregistrées en ScriptableObject
    /// </summary>
    [System.Serializable]
    public class GlobalTweaks
    {
        /// <summary>
        /// Now, the scroll speed can be the "run" speed, or a fast one. If destroying an enemy, or doing a nice move
        /// </summary>
        public float m_ScrollAccelerationPerMinute = 8.0f;
        /// <summary>
        /// The scroll should accelerate in a speed case, but accelerate more when preparing the boss
        /// </summary>
        public float m_PreBossAccelerationPerMinute = 8.0f;
        public float m_MaximumSpeed = 8.0f;
        public float m_RunningSpeedMultiplier = 1.0f;
        public float m_FreefallingSpeedMultiplier = 1.0f;
        public float m_WebswingingSpeedMultiplier = 1.0f;
        public float m_BossSpeedMultiplier = 1.0f;
        public float m_RotationSpeedInSeconds = 1.0f;
        /// <summary>
        /// Normal speed for character to got to the assigned lane
        /// </summary>
        public float m_CharacterMoveSpeedInSeconds = 0.5f;
        public float m_CharacterFreefallMoveSpeedInSeconds = 0.7f;
        public float m_GhostDistanceFromObstacles = 1.75f;
        public float m_GhostTouchRadius = 1.5f;
        public float m_GhostTouchRadiusFreefall = 2.0f;
        public float m_ReflexObstacleDistance = 8;
        public float m_ObstacleDistance = 50;
        public float m_WebswingObstacleDistance = 25;
        public float m_RingFX_100pct_Distance = 5.0f;
        public float m_BossAttackSlowMotionTimeScale = 0.5f;
        public float m_BossAttackSlowMotionLerpSpeed = 3.0f;
        public float m_WebswingMaxSpeed = 18.0f;
        public float m_WebswingMinSpeed = 12.0f;
    }

    /// <summary>
    /// Variables spécifique aux boss enregistrées en ScriptableObject
    /// </summary>
    [System.Serializable]
    public class BossTweaks
    {
        /// <summary>
        /// Max time the player can play to try to beat the boss
        /// </summary>
        public float m_BossMaxTime;
        /// <summary>
        /// Mininal number of step to finish the mission
        /// </summary>
        public int m_BossLife = 5;

        /// <summary>
        /// Minimum interval between two reflexe actions
        /// </summary>
        public float m_ReflexMinInterval = 3.0f;
        /// <summary>
        /// Maximum interval between two reflexe actions
        /// </summary>
        public float m_ReflexMaxInterval = 3.0f;

        /// <summary>
        /// Time that the reflex action stay on screen
        /// </summary>
        public float m_ReflexOnScreen = 3.0f;
        /// <summary>
        /// How many time the player can miss a reflexe action before the boss hit the screen
        /// </summary>
        public int m_ReflexHitBeforeSmash = 3;
        /// <summary>
        /// How many reflexe action the player can miss
        /// </summary>
        public int m_ReflexMaximumMiss = 3;
        /// <summary>
        /// Time the boss stand still during a stunned recover phase
        /// </summary>
        public float m_StunTime = 3.0f;


    }

    /// <summary>
    /// Ensemble des variables tweakables enregistrées en ScriptableObject
    /// </summary>
    [System.Serializable]
    public class Setting
    {
        /// <summary>
        /// Display name of the setting; the constructor gives it a placeholder name.
        /// </summary>
        public string m_ID;

        public GlobalTweaks m_GlobalTweaks;

        public BossTweaks m_BossTweaks;

        public List<ConditionsWrapper> m_Conditions = new List<ConditionsWrapper>();

        /// <summary>
        /// Current active accuracy calculator for the game
        /// </summary>
        public AccuracyCalculator.AccuracyRatio[] m_AccuracyRatios = new AccuracyCalculator.AccuracyRatio[5];
        
        /// <summary>
        /// The level of difficulty to show to the player with the flag
        /// </summary>
        public int m_TutoAccuracyRatioIndex = 3;

        /// <summary>
        /// Only m_ID is set here; m_GlobalTweaks and m_BossTweaks are not created by this
        /// constructor.
        /// </summary>
        public Setting ()
        {
            m_ID = "New Difficulty Setting";
        }

        /// <summary>
        /// Replaces the default five-entry array with one sized to i_Copy, so an empty source gives
        /// an empty array. Each slot gets a new AccuracyRatio holding the source's m_Name and
        /// m_Value, so the two arrays share no slot. A null i_Copy throws.
        /// </summary>
        public void CopyAccuracyRatios(AccuracyCalculator.AccuracyRatio[] i_Copy)
        {
            m_AccuracyRatios = new AccuracyCalculator.AccuracyRatio[i_Copy.Length];
            for (int i = 0; i < m_AccuracyRatios.Length; i++)
            {
                AccuracyCalculator.AccuracyRatio ratio = new AccuracyCalculator.AccuracyRatio();
                ratio.m_Name = i_Copy[i].m_Name;
                ratio.m_Value = i_Copy[i].m_Value;

                m_AccuracyRatios[i] = ratio;
            }
        }

        /// <summary>
        /// Writes into the existing m_GlobalTweaks object instead of assigning i_Copy. Code holding
        /// that object then sees the new values and never shares i_Copy. m_GlobalTweaks must not be
        /// null.
        /// </summary>
        public void CopyGlobalTweaks(GlobalTweaks i_Copy)
        {
            m_GlobalTweaks.m_ScrollAccelerationPerMinute        = i_Copy.m_ScrollAccelerationPerMinute;
            m_GlobalTweaks.m_PreBossAccelerationPerMinute       = i_Copy.m_PreBossAccelerationPerMinute;
            m_GlobalTweaks.m_MaximumSpeed                       = i_Copy.m_MaximumSpeed;
            m_GlobalTweaks.m_RunningSpeedMultiplier             = i_Copy.m_RunningSpeedMultiplier;
            m_GlobalTweaks.m_FreefallingSpeedMultiplier   = i_Copy.m_FreefallingSpeedMultiplier;
            m_GlobalTweaks.m_WebswingingSpeedMultiplier = i_Copy.m_WebswingingSpeedMultiplier;
            m_GlobalTweaks.m_BossSpeedMultiplier                = i_Copy.m_BossSpeedMultiplier;
            m_GlobalTweaks.m_RotationSpeedInSeconds             = i_Copy.m_RotationSpeedInSeconds;
            m_GlobalTweaks.m_CharacterMoveSpeedInSeconds        = i_Copy.m_CharacterMoveSpeedInSeconds;
            m_GlobalTweaks.m_CharacterFreefallMoveSpeedInSeconds = i_Copy.m_CharacterFreefallMoveSpeedInSeconds;
            m_GlobalTweaks.m_GhostDistanceFromObstacles         = i_Copy.m_GhostDistanceFromObstacles;
            m_GlobalTweaks.m_GhostTouchRadius                   = i_Copy.m_GhostTouchRadius;
            m_GlobalTweaks.m_GhostTouchRadiusFreefall           = i_Copy.m_GhostTouchRadiusFreefall;
            m_GlobalTweaks.m_ReflexObstacleDistance             = i_Copy.m_ReflexObstacleDistance;
            m_GlobalTweaks.m_ObstacleDistance                   = i_Copy.m_ObstacleDistance;
            m_GlobalTweaks.m_WebswingObstacleDistance           = i_Copy.m_WebswingObstacleDistance;
            m_GlobalTweaks.m_RingFX_100pct_Distance             = i_Copy.m_RingFX_100pct_Distance;
            m_GlobalTweaks.m_BossAttackSlowMotionTimeScale      = i_Copy.m_BossAttackSlowMotionTimeScale;
            m_GlobalTweaks.m_BossAttackSlowMotionLerpSpeed      = i_Copy.m_BossAttackSlowMotionLerpSpeed;
            m_GlobalTweaks.m_WebswingMaxSpeed                   = i_Copy.m_WebswingMaxSpeed;
            m_GlobalTweaks.m_WebswingMinSpeed                   = i_Copy.m_WebswingMinSpeed;
        }

        /// <summary>
        /// Same field-by-field copy into the existing m_BossTweaks, which must not be null.
        /// </summary>
        public void CopyBossTweaks(BossTweaks i_Copy)
        {
            m_BossTweaks.m_BossLife             = i_Copy.m_BossLife;
            m_BossTweaks.m_BossMaxTime          = i_Copy.m_BossMaxTime;
            m_BossTweaks.m_ReflexHitBeforeSmash = i_Copy.m_ReflexHitBeforeSmash;
            m_BossTweaks.m_ReflexMinInterval    = i_Copy.m_ReflexMinInterval;
            m_BossTweaks.m_ReflexMaxInterval    = i_Copy.m_ReflexMaxInterval;
            m_BossTweaks.m_ReflexOnScreen       = i_Copy.m_ReflexOnScreen;
            m_BossTweaks.m_ReflexMaximumMiss    = i_Copy.m_ReflexMaximumMiss;
            m_BossTweaks.m_StunTime             = i_Copy.m_StunTime;
        }
    }

    /// <summary>
    /// HideInInspector only keeps these out of the default inspector; as public fields they are
    /// still serialized into the asset.
    /// </summary>
    [HideInInspector]
    public StartupTweaks m_StartupTweaks;
    [HideInInspector]
    public StumbleTweaks m_StumbleTweaks;

    /// <summary>
    /// DifficultyManager reads jump entries 0 to 4, web-swing entries 0 to 2 and slide entries 0 to
    /// 3 by fixed index. Shorter lists make those lookups throw.
    /// </summary>
    [HideInInspector]
    public List<ActionTweaks> m_JumpTweaks     = new List<ActionTweaks>();
    [HideInInspector]
    public List<ActionTweaks> m_WebSwingTweaks = new List<ActionTweaks>();
    [HideInInspector]
    public List<ActionTweaks> m_SlideTweaks    = new List<ActionTweaks>();

    /// <summary>
    /// Order is the difficulty scale. DifficultyManager maps a difficulty of 0 to index 0 and
    /// higher difficulties to later entries, and uses entry 0 before any game has started.
    /// </summary>
    [HideInInspector]
    public List<Setting> m_Settings = new List<Setting>();
}
