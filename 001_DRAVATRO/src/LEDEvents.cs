/// <summary>
/// The cabinet LED shows. Each member except NONE names its asset,
/// Resources/LED/LEDEvents/&lt;name&gt; (see LEDManager.PlayEvent), so never rename them. NONE plays
/// nothing.
/// </summary>
public enum LEDEvents
{
    NONE,
    AttractMode,
    InsertCoin,
    EducationalStep,
    Game,
    Victory,
    Defeat,
}
