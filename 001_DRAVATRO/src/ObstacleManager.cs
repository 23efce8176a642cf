/*
 * Maps a pair of character actions to obstacle type names configured in the inspector.
 * GetActionType reduces any action whose name contains JUMP or SLIDE to that word. GetObstacles
 * and GetDualObstacles then return the first entry, from the single or the dual table, whose two
 * action strings match in order. Both return null when no entry matches.
 */
using UnityEngine;
using System.Collections.Generic;
using DRAVATRO;

public class ObstacleManager : Singleton<ObstacleManager>
{
    public enum ObstacleType
    {
        EnemyGun,
        EnemyShield,
        EnemyFlying,
        EnemyThugS6,
        EnemyThugYellow,
        ObstacleJump1,
        ObstacleMove1,
        ObstacleSlide1,
        ObstacleSlideJump01,
        Projectile,
        NONE
    }

    [System.Serializable]
    public class ObstaclePossibilities
    {
        [Enum(typeof(CharacterActions.eCharacterActionType))]
        public string m_ActionTypeOne;
        [Enum(typeof(CharacterActions.eCharacterActionType))]
        public string m_ActionTypeTwo;
        [Enum(typeof(ObstacleType))]
        public List<string> m_ObstacleTypes;
    }

    /// <summary>
    /// Entries are searched in list order, so the first match wins and later duplicates are never
    /// reached.
    /// </summary>
    public List<ObstaclePossibilities> m_ObstaclePossibilities;
    public List<ObstaclePossibilities> m_DualObstaclePossibilities;
    
    public List<string> GetObstacles(CharacterActions.eCharacterActionType i_Action1, CharacterActions.eCharacterActionType i_Action2)
    {
        // The match depends on order: a request for (A, B) does not match an entry written as (B,
        // A).
        string action1 = GetActionType(i_Action1);
        string action2 = GetActionType(i_Action2);

        for(int i = 0, count = m_ObstaclePossibilities.Count; i < count; ++i)
        {
            ObstaclePossibilities obstacleposs = m_ObstaclePossibilities[i];
            if(action1 == obstacleposs.m_ActionTypeOne && action2 == obstacleposs.m_ActionTypeTwo)
            {
                // The configured list itself is returned, so a caller that edits it changes the
                // table.
                return obstacleposs.m_ObstacleTypes;
            }
        }

        return null;
    }

    /// <summary>
    /// The obstacle is dual obstacle. In other words, one lane is for the first option. The other lane is for the second option.
    /// </summary>
    public List<string> GetDualObstacles(CharacterActions.eCharacterActionType i_Action1, CharacterActions.eCharacterActionType i_Action2)
    {
        string action1 = GetActionType(i_Action1);
        string action2 = GetActionType(i_Action2);

        for (int i = 0; i < m_DualObstaclePossibilities.Count; ++i)
        {
            ObstaclePossibilities obstacleposs = m_DualObstaclePossibilities[i];
            if (action1 == obstacleposs.m_ActionTypeOne && action2 == obstacleposs.m_ActionTypeTwo)
            {
                return obstacleposs.m_ObstacleTypes;
            }
        }

        return null;
    }

    private string GetActionType(CharacterActions.eCharacterActionType i_Action)
    {
        string action = i_Action.ToString();
        // JUMP is checked first, so a name containing both words maps to JUMP. The test is
        // case-sensitive, and any other name is returned unchanged.
        if (action.Contains("JUMP"))
        {
            return "JUMP";
        }
        else if (action.Contains("SLIDE"))
        {
            return "SLIDE";
        }

        return action;
    }

}
