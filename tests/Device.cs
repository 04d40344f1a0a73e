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
        internal const string USB_DIR = "/USBDisk/USBAutoTest";
        internal const string DISK_C_DIR = "/DiskC/AutoTestCase";

        readonly Process m_Process = new Process();
        readonly StringBuilder m_Err = new StringBuilder();
        internal readonly string Registry = Path.Combine(Path.GetTempPath(), "registry" + Guid.NewGuid().ToString("N"));

        /// <summary> clears the test folders, and makes a case folder with its Install and Script folders </summary>
        internal static string Case(string szDestDir, string szName)
        {
            string szCase = Path.Combine(szDestDir, szName);
            Directory.CreateDirectory(Path.Combine(szCase, "Install"));
            Directory.CreateDirectory(Path.Combine(szCase, "Script"));
            return szCase;
        }

        internal static void Clean(params string[] szDirs)
        {
            foreach (string szDir in szDirs)
            {
                if (Directory.Exists(szDir))
                {
                    Directory.Delete(szDir, true);
                }
            }
            Directory.CreateDirectory(USB_DIR);
            Directory.CreateDirectory(DISK_C_DIR);
        }

        internal Device()
        {
            m_Process.StartInfo.FileName = "setsid";
            m_Process.StartInfo.Arguments = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../stubs/device.sh");
            m_Process.StartInfo.UseShellExecute = false;
            m_Process.StartInfo.RedirectStandardError = true;
            m_Process.StartInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            m_Process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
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
            for (int i = 0; i < 600 && !File.Exists(szFile); i++)
            {
                if (m_Process.HasExited)
                {
                    throw new Exception("the device stopped: " + Err);
                }
                Thread.Sleep(500);
            }
            if (!File.Exists(szFile))
            {
                throw new TimeoutException(szFile + " did not come: " + Err);
            }
            Thread.Sleep(500);
        }

        internal int Reboots
        {
            get
            {
                return Err.Split(new[] { "device: reboot" }, StringSplitOptions.None).Length - 1;
            }
        }

        public void Dispose()
        {
            Process.Start("kill", "-KILL -- -" + m_Process.Id).WaitForExit();
            m_Process.WaitForExit();
            Directory.Delete(Registry, true);
        }
    }
}
