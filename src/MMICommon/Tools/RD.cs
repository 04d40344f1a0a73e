/*
 * Keeps a process-wide RD mode flag, read from the registry value RDMode, and a list of CmdKeys
 * objects, each pairing a handler with a fixed key sequence. The static field m_RD builds an
 * instance during type initialization, so the constructor fills both statics before any static
 * member is used. Key_StateMachine then passes every key event to each CmdKeys in list order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using OpenNETCF.Win32;
using Calleno.MMICommon;


namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// RD mode for all projects
    /// </summary>
    internal class RD
    {
        private static bool m_isRdMode = false;
        private static List<CmdKeys> m_CmdList;
        /// <summary>
        /// Exists to run the constructor when the type is first used; any later instance rereads
        /// the flag and replaces m_CmdList.
        /// </summary>
        private static RD m_RD = new RD();
        public RD()
        {
            ReadRDMode();
            InitCmdKeys();
        }
        public static bool isRdMode { get { return m_isRdMode; } }

        public static void Key_StateMachine(KeyEventArgs e)
        {
            for (int i=0; i< m_CmdList.Count; i++)
            {
                CmdKeys cmdKeys = m_CmdList[i];

                // Each CmdKeys receives the same event, whatever another entry in the list did
                // with it.
                cmdKeys.StateMachine(e);
            }
        }

        private void ReadRDMode()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(
               @"Comm\FTPD", true);
            if (rk == null)
            {
                rk = OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey(@"Comm\FTPD");
            }
            // The key is created if absent, so a missing value leaves RD mode off; only a value
            // converting to 1 turns it on, and nothing here turns it back off.
            object oRDMode = rk.GetValue("RDMode");
            rk.Close();
            if ((oRDMode != null) && (Convert.ToInt32(oRDMode) == 1))
            {
                m_isRdMode = true;
            }
        }

        private void InitCmdKeys()
        {
            m_CmdList = new List<CmdKeys>();
            CmdKeys.Handler handler;
            handler = new CmdKeys.Handler(Explorer);
            // Twelve-key sequence whose handler starts explorer.exe.
            CmdKeys cmdKeys = new CmdKeys(handler, new Keys[] {
               Keys.Up,
                Keys.Up,
                Keys.Down,
                Keys.Down,
                Keys.Left,
                Keys.Right,
                Keys.Left,
                Keys.Right,
                Keys.Escape,
                Keys.Escape,
                Keys.Escape,
                Keys.Down});
            m_CmdList.Add(cmdKeys);


            // A second twelve-key sequence, bound to Platform.SoftReboot.
            handler = new CmdKeys.Handler(Platform.SoftReboot);
            cmdKeys = new CmdKeys(handler, new Keys[] {
               Keys.Up,
                Keys.Left,
                Keys.Down,
                Keys.Right,
                Keys.Up,
                Keys.Left,
                Keys.Down,
                Keys.Right,
                Keys.Escape,
                Keys.Escape,
                Keys.Escape,
                Keys.Escape});
            m_CmdList.Add(cmdKeys);
        }

        private void Explorer()
        {
            Process.Start("explorer.exe", null);
        }
    }
}
