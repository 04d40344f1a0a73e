using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// runs the device launcher (stubs/device.sh) with the MMI as a child process, on a registry of its own
    /// </summary>
    sealed class Device : IDisposable
    {
        /// <summary>
        /// Host folders. The test files name the same places in device form, as
        /// \DiskC\AutoTestCase\... .
        /// </summary>
        internal const string USB_DIR = "/USBDisk/USBAutoTest";
        internal const string DISK_C_DIR = "/DiskC/AutoTestCase";

        readonly Process m_Process = new Process();
        readonly StringBuilder m_Err = new StringBuilder();
        /// <summary>
        /// A fresh folder for each Device, so through MONO_REGISTRY_PATH every run gets a registry
        /// of its own. Dispose deletes it.
        /// </summary>
        internal readonly string Registry = Path.Combine(Path.GetTempPath(), "registry" + Guid.NewGuid().ToString("N"));

        /// <summary> makes a case folder with its Install and Script folders </summary>
        internal static string Case(string szDestDir, string szName)
        {
            string szCase = Path.Combine(szDestDir, szName);
            Directory.CreateDirectory(Path.Combine(szCase, "Install"));
            Directory.CreateDirectory(Path.Combine(szCase, "Script"));
            return szCase;
        }

        /// <summary> removes the folders and files that a test made </summary>
        internal static void Clean(params string[] szPaths)
        {
            foreach (string szPath in szPaths)
            {
                if (Directory.Exists(szPath))
                {
                    Directory.Delete(szPath, true);
                }
                // File.Delete does nothing on a missing path, so a folder already removed or an
                // absent path passes.
                File.Delete(szPath);
            }
            // Recreated after every clean because tests write into it straight away.
            Directory.CreateDirectory(DISK_C_DIR);
        }

        internal Device()
        {
            // setsid starts the launcher in a new session whose process group id is its pid. That
            // lets Dispose kill the launcher and the MMI together.
            m_Process.StartInfo.FileName = "setsid";
            m_Process.StartInfo.Arguments = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../stubs/device.sh");
            m_Process.StartInfo.UseShellExecute = false;
            m_Process.StartInfo.RedirectStandardError = true;
            m_Process.StartInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            m_Process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                // The handler runs on a reader thread while tests read Err, hence the lock. At the
                // end of the stream e.Data is null and adds an empty line.
                lock (m_Err)
                {
                    m_Err.AppendLine(e.Data);
                }
            };
            m_Process.Start();
            m_Process.BeginErrorReadLine();
        }

        /// <summary> what the launcher and the MMI wrote to standard error </summary>
        internal string Err
        {
            get
            {
                lock (m_Err)
                {
                    return m_Err.ToString();
                }
            }
        }

        internal void WaitFor(string szFile)
        {
            WaitUntil(() => File.Exists(szFile), szFile);
        }

        internal void WaitFor(string szFile, string szText)
        {
            WaitUntil(() => File.Exists(szFile) && File.ReadAllText(szFile).Contains(szText), szText + " in " + szFile);
        }

        internal void WaitUntil(Func<bool> done, string szWhat)
        {
            // Polls every 500 ms, at most 600 times (about 5 minutes). It stops early with the
            // captured standard error if the device process ends.
            for (int i = 0; i < 600 && !done(); i++)
            {
                if (m_Process.HasExited)
                {
                    throw new Exception("the device stopped: " + Err);
                }
                Thread.Sleep(500);
            }
            // Checked again because the loop can end on its count with the condition still false.
            if (!done())
            {
                throw new TimeoutException(szWhat + " did not come: " + Err);
            }
            // Waits 500 ms more after the condition holds, since a file can exist before its
            // writer has finished with it.
            Thread.Sleep(500);
        }

        internal int Reboots
        {
            get
            {
                return Count("device: reboot");
            }
        }

        /// <summary> how many times the launcher and the MMI wrote the text to standard error </summary>
        internal int Count(string szText)
        {
            // The pieces of a split, minus one, give the number of non-overlapping matches. "xaxa"
            // split on "a" gives 3 pieces, so 2.
            return Err.Split(new[] { szText }, StringSplitOptions.None).Length - 1;
        }

        /// <summary> types keys (xdotool's names) into the MMI window </summary>
        internal void Type(string szKeys)
        {
            // ^MMI$ matches only the window titled exactly MMI. --sync waits until it appears.
            Xdotool("search --sync --onlyvisible --name ^MMI$ windowfocus --sync key --delay 200 " + szKeys);
        }

        /// <summary> clicks an item of the MMI's menu: 0 Pause/Resume, 1 Split Script, 2 Exit Record Mode, 3 Skip Record Mode </summary>
        internal void Menu(int nItem)
        {
            // Opens the AutoTest menu. Items then lie 20 px apart from y 31: item 0 at 31, item 2
            // at 71.
            Xdotool("search --sync --onlyvisible --name ^MMI$ mousemove --window %1 20 10 click 1");
            Thread.Sleep(1000);
            Xdotool("search --sync --onlyvisible --name ^MMI$ mousemove --window %1 30 " + (31 + 20 * nItem) + " click 1");
            Thread.Sleep(1000);
        }

        /// <summary> closes a message box with its OK button </summary>
        internal void CloseBox()
        {
            Xdotool("search --sync --onlyvisible --name ^OK$ mousemove --window %1 5 5 click 1");
            Thread.Sleep(1000);
        }

        static void Xdotool(string szArgs)
        {
            Process process = Process.Start("xdotool", szArgs);
            // Each xdotool call gets 2 minutes. A hung one is killed and reported as a timeout.
            if (!process.WaitForExit(120000))
            {
                process.Kill();
                throw new TimeoutException("xdotool " + szArgs);
            }
        }

        public void Dispose()
        {
            // SIGKILL goes to the whole process group made by setsid, so the MMI dies with the
            // launcher. The registry is deleted only after the launcher has exited.
            Process.Start("kill", "-KILL -- -" + m_Process.Id).WaitForExit();
            m_Process.WaitForExit();
            Directory.Delete(Registry, true);
        }
    }
}
