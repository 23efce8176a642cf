// Test helper: a fresh scene per test, built from the manager prefabs as the start builds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVATRO.Tests
{
    public abstract class GameScene : IDisposable
    {
        protected readonly StringWriter m_Screen = new StringWriter();
        readonly string m_StartDirectory = Directory.GetCurrentDirectory();

        /// <summary>
        /// Each test runs in a folder of its own: the save file, the backups and the watchdog files go there.
        /// </summary>
        protected readonly string m_WorkDirectory = Directory.CreateTempSubdirectory("dravatro-test-").FullName;

        // The board stand-ins read their settings with getenv when a library opens; .NET keeps its own copy of the
        // environment, so they are set in the process's too, and given back after the test.
        [DllImport("libc.so.6", EntryPoint = "setenv")]
        static extern int SetEnv(string i_Name, string i_Value, int i_Overwrite);
        [DllImport("libc.so.6", EntryPoint = "unsetenv")]
        static extern int UnsetEnv(string i_Name);
        static readonly string[] BOARD_ENV = { "KABOOM_TICKET_STOCK", "KABOOM_TICKET_MS", "KABOOM_TICKET_REFILL_MS" };
        readonly Dictionary<string, string> m_SavedEnv = new Dictionary<string, string>();

        protected GameScene()
        {
            UnityHost.Reset();
            UnityHost.Output = m_Screen;
            Directory.SetCurrentDirectory(m_WorkDirectory);
            foreach (string l_Name in BOARD_ENV)
            {
                m_SavedEnv[l_Name] = System.Environment.GetEnvironmentVariable(l_Name);
            }
        }

        protected static void SetBoardEnv(string i_Name, string i_Value)
        {
            System.Environment.SetEnvironmentVariable(i_Name, i_Value);
            if (i_Value == null)
            {
                UnsetEnv(i_Name);
            }
            else
            {
                SetEnv(i_Name, i_Value, 1);
            }
        }

        protected static GameObject Load(string i_Manager)
        {
            GameObject l_Manager = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Managers/" + i_Manager));
            l_Manager.name = i_Manager;
            return l_Manager;
        }

        /// <summary>
        /// The scene as the start creates it, run until the attract screen shows.
        /// </summary>
        protected static void Boot()
        {
            Program.CreateScene();
            Run(1f);
        }

        protected static void Run(float i_Seconds, float i_Frame = 1f / 60f)
        {
            for (float l_Time = 0f; l_Time < i_Seconds - 1e-4f; l_Time += i_Frame)
            {
                UnityHost.RunFrame(i_Frame);
            }
        }

        public virtual void Dispose()
        {
            UnityHost.Reset();
            UnityHost.Output = Console.Out;
            Directory.SetCurrentDirectory(m_StartDirectory);
            Directory.Delete(m_WorkDirectory, true);
            foreach (KeyValuePair<string, string> l_Saved in m_SavedEnv)
            {
                SetBoardEnv(l_Saved.Key, l_Saved.Value);
            }
        }
    }
}
