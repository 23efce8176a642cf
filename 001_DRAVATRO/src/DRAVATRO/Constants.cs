namespace DRAVATRO
{
    /// <summary>
    /// Compile-time constants shared by the gameplay scripts. PLAYER_COUNT sizes the per-player
    /// arrays, which have two-element initializers.
    /// </summary>
    public static class Constants
    {
        public const int PLAYER_COUNT = 2;
        public const int FIRST_INDEX = 0;
    }
}
