/// <summary>
/// The grades of the current difficulty setting (DifficultyManager). Kept apart from the rest of
/// the class, which does not need DifficultyManager to compile.
/// </summary>
public static partial class AccuracyCalculator
{
    #region Public Methods

    public static string Calculate(float i_Distance, float i_Radius)
    {
        return Calculate(i_Distance, i_Radius, DifficultyManager.Instance.GetCurrentAccuracyRatios());
    }

    public static AccuracyRatio GetPerfectAccuracyRatio()
    {
        return GetPerfectAccuracyRatio(DifficultyManager.Instance.GetCurrentAccuracyRatios());
    }

    #endregion
}
