using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace DRAVATRO
{
    /// <summary>
    /// Keeps the machine's saved state in one file in Application.persistentDataPath. Each
    /// registrant (keyed by its full type name) owns one binary block. Register loads the
    /// registrant's block at once, or resets it when there is none or it cannot be read, so the
    /// data is ready as soon as Register returns. SaveAllData writes every block to the file at
    /// once; blocks of keys not registered in this run are kept as they are. The blocks of a file
    /// of any version are loaded; a registrant reads GetCurrentFileVersion to know their layout.
    /// File layout: int version, int block count, then per block: string key, int length, bytes.
    /// </summary>
    public class SaveGameManager : Singleton<SaveGameManager>
    {
        /// <summary>
        /// Version written in the file. A file version below 1 means OperatorMenu reads nothing.
        /// </summary>
        public const int FILE_VERSION = 1;

        /// <summary>
        /// Name of the save file in Application.persistentDataPath.
        /// </summary>
        [SerializeField]
        private string m_FileName = "SaveGame.dat";

        private readonly List<SaveGame.RegisteredGameData> m_Registered = new List<SaveGame.RegisteredGameData>();
        /// <summary>
        /// The blocks of the file, by key; null until the file is read.
        /// </summary>
        private Dictionary<string, byte[]> m_Blocks;
        private int m_FileVersion;

        private string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, m_FileName); }
        }

        /// <summary>
        /// Registers the data of i_Key and loads it at once: Load with its block, or Reset when
        /// the file has no block for it or the block cannot be read. Registering a key again
        /// replaces the earlier registration.
        /// </summary>
        public void Register(string i_Key, SaveGame.RegisteredGameData.Load i_Load, SaveGame.RegisteredGameData.Save i_Save, SaveGame.RegisteredGameData.Reset i_Reset)
        {
            ReadFile();

            m_Registered.RemoveAll(i_Data => i_Data.m_Key == i_Key);

            SaveGame.RegisteredGameData l_Data = new SaveGame.RegisteredGameData();
            l_Data.m_Key = i_Key;
            l_Data.m_Load = i_Load;
            l_Data.m_Save = i_Save;
            l_Data.m_Reset = i_Reset;
            m_Registered.Add(l_Data);

            LoadBlock(l_Data);
        }

        /// <summary>
        /// Saves every registered block and writes the file now.
        /// </summary>
        public void SaveAllData()
        {
            ReadFile();

            for (int i = 0; i < m_Registered.Count; i++)
            {
                SaveGame.RegisteredGameData l_Data = m_Registered[i];
                try
                {
                    using (MemoryStream l_Stream = new MemoryStream())
                    {
                        using (BinaryWriter l_Writer = new BinaryWriter(l_Stream, Encoding.UTF8, true))
                        {
                            l_Data.m_Save(l_Writer);
                        }
                        m_Blocks[l_Data.m_Key] = l_Stream.ToArray();
                    }
                }
                catch (Exception l_Exception)
                {
                    // The block keeps its last saved content.
                    Debug.LogError("SaveGameManager: saving " + l_Data.m_Key + " failed: " + l_Exception.Message);
                }
            }

            WriteFile();
        }

        /// <summary>
        /// Version of the file the data was read from (0 when there was none); FILE_VERSION once
        /// the file has been written.
        /// </summary>
        public int GetCurrentFileVersion()
        {
            ReadFile();
            return m_FileVersion;
        }

        private void LoadBlock(SaveGame.RegisteredGameData i_Data)
        {
            byte[] l_Block;
            if (m_Blocks.TryGetValue(i_Data.m_Key, out l_Block))
            {
                try
                {
                    using (MemoryStream l_Stream = new MemoryStream(l_Block, false))
                    using (BinaryReader l_Reader = new BinaryReader(l_Stream, Encoding.UTF8))
                    {
                        i_Data.m_Load(l_Reader);
                    }
                    return;
                }
                catch (Exception l_Exception)
                {
                    Debug.LogWarning("SaveGameManager: the saved data of " + i_Data.m_Key + " cannot be read (" + l_Exception.Message + "), it is reset");
                }
            }

            i_Data.m_Reset();
        }

        /// <summary>
        /// Reads the file once. A damaged file keeps the blocks read before the damage.
        /// </summary>
        private void ReadFile()
        {
            if (m_Blocks != null)
            {
                return;
            }

            m_Blocks = new Dictionary<string, byte[]>();
            m_FileVersion = 0;

            string l_Path = FilePath;
            if (!File.Exists(l_Path))
            {
                return;
            }

            try
            {
                using (FileStream l_Stream = File.OpenRead(l_Path))
                using (BinaryReader l_Reader = new BinaryReader(l_Stream, Encoding.UTF8))
                {
                    m_FileVersion = l_Reader.ReadInt32();
                    int l_Count = l_Reader.ReadInt32();
                    for (int i = 0; i < l_Count; i++)
                    {
                        string l_Key = l_Reader.ReadString();
                        m_Blocks[l_Key] = l_Reader.ReadBytes(l_Reader.ReadInt32());
                    }
                }
            }
            catch (Exception l_Exception)
            {
                Debug.LogWarning("SaveGameManager: " + l_Path + " is damaged (" + l_Exception.Message + ")");
            }
        }

        private void WriteFile()
        {
            string l_Path = FilePath;

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(l_Path)));

                using (FileStream l_Stream = File.Create(l_Path))
                using (BinaryWriter l_Writer = new BinaryWriter(l_Stream, Encoding.UTF8))
                {
                    l_Writer.Write(FILE_VERSION);
                    l_Writer.Write(m_Blocks.Count);

                    foreach (KeyValuePair<string, byte[]> l_Block in m_Blocks)
                    {
                        l_Writer.Write(l_Block.Key);
                        l_Writer.Write(l_Block.Value.Length);
                        l_Writer.Write(l_Block.Value);
                    }
                }

                m_FileVersion = FILE_VERSION;
            }
            catch (Exception l_Exception)
            {
                Debug.LogError("SaveGameManager: writing " + l_Path + " failed: " + l_Exception.Message);
            }
        }
    }
}
