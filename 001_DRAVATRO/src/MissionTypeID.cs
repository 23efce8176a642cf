/*
 * Mission type identifiers, numbered from 2 after NONE.
 */
using UnityEngine;

public class MissionTypeID
{
    public enum ID
    {
        NONE = 0,
        Type_01 = 2,
        Type_02 = 3
    };
}
