/*
 * Mission tier identifiers, numbered from 2 after NONE.
 */
using UnityEngine;

public class MissionTierID
{
    public enum ID
    {
        NONE = 0,
        Tier_01 = 2,
        Tier_02 = 3,
        Tier_03 = 4
    };



}
