// Test helper: a fresh scene per test, built from the manager prefabs as the start builds it.
using System;
using System.IO;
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

        protected GameScene()
        {
            UnityHost.Reset();
            UnityHost.Output = m_Screen;
            Directory.SetCurrentDirectory(m_WorkDirectory);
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
        }
    }
}
