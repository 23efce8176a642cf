/// <summary>
/// Player slots, also used as indexes into the per-player arrays (scores, followers, coin
/// counters), so One and Two must be 0 and 1. Count means "no player".
/// </summary>
public enum PlayerID
{
    One = 0,
    Two = 1,
    Three = 2,
    Four = 3,
    Count = 4,
}
