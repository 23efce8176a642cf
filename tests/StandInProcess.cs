// Runs a stand-in of stubs/ (built through the test project's references) as a child process and collects its lines.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DRAVATRO.Tests
{
    /// <summary>The LED controller stand-in (stubs/ledboard); with i_Silent it decodes but never answers.</summary>
    sealed class LedBoardProcess : StandInProcess
    {
        public LedBoardProcess(bool i_Silent = false) : base("ledboard", "LedBoard.dll", i_Silent ? new[] { "--silent" } : new string[0])
        {
        }

        /// <summary>The board's serial port (pty slave path), its first stdout line.</summary>
        public string Port => FirstLine;
    }

    class StandInProcess : IDisposable
    {
        const int TIMEOUT_MS = 10000;
        readonly Process m_Process;
        readonly List<string> m_Lines = new List<string>();  // stdout lines

        public string FirstLine { get; }

        /// <summary>All lines printed so far, for assertion messages.</summary>
        public string Output { get { lock (m_Lines) return string.Join("\n", m_Lines); } }

        public StandInProcess(string i_Folder, string i_Dll, params string[] i_Args)
        {
            var l_Info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            l_Info.ArgumentList.Add(Dll(i_Folder, i_Dll));
            foreach (string l_Arg in i_Args)
                l_Info.ArgumentList.Add(l_Arg);
            m_Process = Process.Start(l_Info);
            new Thread(() =>
            {
                string l_Line;
                while ((l_Line = m_Process.StandardOutput.ReadLine()) != null)
                {
                    lock (m_Lines)
                    {
                        m_Lines.Add(l_Line);
                        Monitor.PulseAll(m_Lines);
                    }
                }
            }) { IsBackground = true }.Start();
            FirstLine = WaitFor(l => l.Count > 0) ? m_Lines[0] : throw new TimeoutException(i_Folder + " printed nothing");
        }

        /// <summary>Waits until the stand-in has printed exactly this line.</summary>
        public bool WaitForLine(string i_Line)
        {
            return WaitFor(l => l.Contains(i_Line));
        }

        public bool WaitFor(Func<List<string>, bool> i_Done)
        {
            long l_Deadline = System.Environment.TickCount64 + TIMEOUT_MS;
            lock (m_Lines)
            {
                while (!i_Done(m_Lines))
                {
                    long l_Left = l_Deadline - System.Environment.TickCount64;
                    if (l_Left <= 0)
                        return false;
                    Monitor.Wait(m_Lines, (int)l_Left);
                }
                return true;
            }
        }

        public void Dispose() => Stop(TIMEOUT_MS);

        public void Stop(int i_KillAfterMs)
        {
            m_Process.StandardInput.Close();  // the LED board ends when its stdin closes
            if (!m_Process.WaitForExit(i_KillAfterMs))
                m_Process.Kill();
            m_Process.Dispose();
        }

        // stubs/<folder>/bin/<configuration>/<tfm>/<dll>, next to this assembly's bin/<configuration>/<tfm>.
        static string Dll(string i_Folder, string i_Dll)
        {
            var l_Output = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
            for (var l_Dir = l_Output; l_Dir != null; l_Dir = l_Dir.Parent)
            {
                string l_Dll = Path.Combine(l_Dir.FullName, "stubs", i_Folder, "bin", l_Output.Parent.Name, l_Output.Name, i_Dll);
                if (File.Exists(l_Dll))
                    return l_Dll;
            }
            throw new FileNotFoundException(i_Dll + " not found: build stubs/" + i_Folder);
        }
    }
}
