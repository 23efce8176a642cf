/// <summary>
/// Names of the boss fight's pooled prefabs; used through ToString() as pool names, so each must
/// equal its prefab's name.
/// </summary>
public enum PoolObjectType
{
    Web,
    BossGun,
    WebBoss,
    BossSceneAnchor,
    BossHolder,
    Boss,
}
