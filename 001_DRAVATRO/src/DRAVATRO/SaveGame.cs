using System.IO;

namespace DRAVATRO
{
    /// <summary>
    /// Types of the save game. It must be a type, not a namespace: scripts that have a SaveGame
    /// method of their own still reach SaveGame.RegisteredGameData through `using DRAVATRO;`.
    /// </summary>
    public static class SaveGame
    {
        /// <summary>
        /// One registrant of SaveGameManager: its key and the three calls that load, save and
        /// reset its block.
        /// </summary>
        public class RegisteredGameData
        {
            /// <summary>
            /// Reads the block written by Save, in the same order.
            /// </summary>
            public delegate void Load(BinaryReader i_Reader);
            public delegate void Save(BinaryWriter i_Writer);
            /// <summary>
            /// Restores the defaults when there is no block or it cannot be read.
            /// </summary>
            public delegate void Reset();

            public string m_Key;
            public Load m_Load;
            public Save m_Save;
            public Reset m_Reset;
        }
    }
}
