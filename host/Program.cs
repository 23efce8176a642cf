// The start: creates the entry scene's objects from their prefabs (its download screen loads the game's scene, the managers),
// then runs frames at 60 a second, feeding the terminal's keys to Input, until the game quits or standard input ends. Every
// decision is the game's scripts'.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    // The entry scene's objects, 001_DRAVATRO/Resources/EntryScene/.
    public static readonly string[] ENTRY_SCENE = { "GooglePlayDownloaderManager", "DownloadScreen" };

    // The managers of 001_DRAVATRO/Resources/Managers/, in the order the scene creates them.
    public static readonly string[] MANAGERS =
    {
        "UpdateManager",
        "CallbackQueueManager",
        "PoolManager",
        "AudioManager",
        "LocalizationManager",
        "SaveGameManager",
        "ApplicationManager",
        "FogManager",
        "ServerRequestManager",
        "WindowManager",
        "KaboomManager",
        "DRAVATROInputManager",
        "ArcadeManager",
        "ScoreManager",  // loads its score history before OperatorMenu's load sets the bonus target from it
        "OperatorMenu",
        "DifficultyManager",
        "LEDManager",
        "ObstacleManager",
        "LevelManager", // holds the CameraController rig, whose camera is its m_Camera
        "LevelGenerator",
        "BossManager",
        "GameplayManager",
        "MetricManager",
    };

    const float FRAME_TIME = 1f / 60f;

    static int Main(string[] i_Args)
    {
        // With arguments, the named prefabs of 001_DRAVATRO/Resources/ instead of the entry scene, e.g. the LED test
        // tool: dotnet run --project host -- TestLEDLights
        if (i_Args.Length > 0)
        {
            CreateObjects("", i_Args);
        }
        else
        {
            CreateEntryScene();
        }

        // Ctrl+C closes the application as closing its window would: OnApplicationQuit and OnDestroy run.
        Console.CancelKeyPress += (i_Sender, i_Event) =>
        {
            i_Event.Cancel = true;
            UnityHost.QuitRequested = true;
        };
        var l_Keys = new BlockingCollection<KeyCode>();
        var l_Reader = new Thread(() => ReadKeys(l_Keys)) { IsBackground = true };
        l_Reader.Start();

        var l_Clock = Stopwatch.StartNew();
        long l_Frame = 0;
        bool l_Pressed = false;
        while (!UnityHost.QuitRequested && !l_Keys.IsCompleted)
        {
            // One key a frame, with a frame between two presses so that each one is seen going down.
            l_Pressed = !l_Pressed && l_Keys.TryTake(out KeyCode l_Key) && Press(l_Key);
            UnityHost.RunFrame(FRAME_TIME);
            l_Frame++;
            int l_Wait = (int)(l_Frame * FRAME_TIME * 1000 - l_Clock.ElapsedMilliseconds);
            if (l_Wait > 0)
            {
                Thread.Sleep(l_Wait);
            }
        }
        UnityHost.Quit();
        return 0;
    }

    /// <summary>
    /// The entry scene. Its download screen loads the game's scene, "ApplicationLauncher" (CreateScene).
    /// </summary>
    public static void CreateEntryScene()
    {
        UnityHost.Scenes["ApplicationLauncher"] = CreateScene;
        CreateObjects("EntryScene/", ENTRY_SCENE);
    }

    /// <summary>
    /// The game's scene, "ApplicationLauncher": one object per manager, instantiated from its prefab.
    /// </summary>
    public static void CreateScene()
    {
        CreateObjects("Managers/", MANAGERS);
    }

    /// <summary>
    /// One object per prefab, instantiated from 001_DRAVATRO/Resources/&lt;i_Folder&gt;&lt;name&gt;.
    /// </summary>
    public static void CreateObjects(string i_Folder, string[] i_Names)
    {
        // The game's scripts, found by name as Unity finds a scene's components.
        System.Reflection.Assembly.Load("DRAVATRO");
        foreach (string l_Name in i_Names)
        {
            UnityEngine.Object.Instantiate(Resources.Load(i_Folder + l_Name)).name = l_Name;
        }
    }

    static bool Press(KeyCode i_Key)
    {
        UnityHost.PressKey(i_Key);
        return true;
    }

    // A terminal gives keys one by one (arrows too); piped input gives characters, each one key press. Digits are the
    // keypad's.
    static void ReadKeys(BlockingCollection<KeyCode> i_Keys)
    {
        while (true)
        {
            string l_Name;
            if (Console.IsInputRedirected)
            {
                int l_Char = Console.In.Read();
                if (l_Char < 0)
                {
                    break;
                }
                l_Name = l_Char == 27 ? "Escape" : char.IsDigit((char)l_Char) ? "Keypad" + (char)l_Char : char.ToUpperInvariant((char)l_Char).ToString();
            }
            else
            {
                ConsoleKeyInfo l_Info = Console.ReadKey(true);
                l_Name = l_Info.Key >= ConsoleKey.D0 && l_Info.Key <= ConsoleKey.D9 ? "Keypad" + (l_Info.Key - ConsoleKey.D0) : l_Info.Key.ToString();
            }
            if (Enum.TryParse(l_Name, out KeyCode l_Key))
            {
                i_Keys.Add(l_Key);
            }
        }
        i_Keys.CompleteAdding();
    }
}
