// Runs the LED controller stand-in (stubs/ledboard, built through the test project's reference) as a child process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DRAVATRO.Tests
{
    sealed class LedBoardProcess : IDisposable
    {
        const int TIMEOUT_MS = 10000;
        readonly Process m_Process;
        readonly List<string> m_Lines = new List<string>();  // stdout lines, the port first

        /// <summary>The board's serial port (pty slave path), read from its first stdout line.</summary>
        public string Port { get; }

        /// <summary>All lines the board printed so far, for assertion messages.</summary>
        public string Output { get { lock (m_Lines) return string.Join("\n", m_Lines); } }

        /// <param name="i_Silent">The board decodes but never answers.</param>
        public LedBoardProcess(bool i_Silent = false)
        {
            var l_Info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            l_Info.ArgumentList.Add(BoardDll());
            if (i_Silent)
                l_Info.ArgumentList.Add("--silent");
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
            Port = WaitFor(l => l.Count > 0) ? m_Lines[0] : throw new TimeoutException("the LED board printed no port");
        }

        /// <summary>Waits until the board has printed exactly this line.</summary>
        public bool WaitForLine(string i_Line)
        {
            return WaitFor(l => l.Contains(i_Line));
        }

        bool WaitFor(Func<List<string>, bool> i_Done)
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

        public void Dispose()
        {
            m_Process.StandardInput.Close();  // the board ends when its stdin closes
            if (!m_Process.WaitForExit(TIMEOUT_MS))
                m_Process.Kill();
            m_Process.Dispose();
        }

        // stubs/ledboard/bin/<configuration>/<tfm>/LedBoard.dll, next to this assembly's bin/<configuration>/<tfm>.
        static string BoardDll()
        {
            var l_Output = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
            for (var l_Dir = l_Output; l_Dir != null; l_Dir = l_Dir.Parent)
            {
                string l_Dll = Path.Combine(l_Dir.FullName, "stubs", "ledboard", "bin", l_Output.Parent.Name, l_Output.Name, "LedBoard.dll");
                if (File.Exists(l_Dll))
                    return l_Dll;
            }
            throw new FileNotFoundException("LedBoard.dll not found: build stubs/ledboard/LedBoard.csproj");
        }
    }
}
