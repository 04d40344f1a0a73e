using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.Plugins.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Calleno.IPlugins
{
    public class AutoTest
    {
        #region member
        /// <summary>
        /// The instance is built no later than the first read of a static field, so its constructor
        /// fills the record fields before any static property returns them. The record fields carry
        /// no initializers, so nothing resets what the constructor sets.
        /// </summary>
        static AutoTest m_AutoTest = new AutoTest();
        #endregion
        #region static
        public static bool RefreshCountEnabled
        {
            get
            {
                return Calleno.MMICommon.Tools.AutoTest.RefreshCountEnabled;
            }
        }
        #endregion
        #region constructor
        /// <summary>
        /// Constructor. Init myself
        /// </summary>
        public AutoTest()
        {
            // The configuration must be loaded before InitRecordStatus, because the shared-folder
            // fallback reads network place 0 from it.
            MMIConfig.ConfigInfo.Init(Paths.Res.Maker.Root + @"\Common\ConfigInfo.xml");

            InitRecordStatus();
        }
        #endregion
        #region public

        /// <summary>
        /// Returns 0 when a destination was found and holds at least one subdirectory. Each
        /// subdirectory is one test case for AutotestThread. Returns 100 when no destination could
        /// be resolved or the lookup threw, 101 when the path does not exist, and 102 when it has
        /// no subdirectories. szDestDir keeps whatever was assigned even when the result is
        /// non-zero.
        /// </summary>
        public static int GetDestDirectory(ref string szDestDir)
        {
            //1. Get destination directory
            try
            {
                //1.1 try to make proccess with USB disk
                szDestDir = GetUSBDiskDir();
                //1.2 if we can't find a valid USB disk, use shared folder path
                if (szDestDir.Length == 0)
                {
                    // A USB marker directory always wins. The shared folder is consulted only when
                    // none of \USBDisk..\USBDisk9 holds one.
                    szDestDir = GetSharedFolder();
                }
            }
            catch
            {
                return 100;
            }
            //if we could not find USB disk and could not find valid networkplace
            //we still can't find valid output directory to proccess with
            if (szDestDir == null)
            {
                return 100;
            }
            if (szDestDir.Length <= 0)
            {
                return 100;
            }

            //check out dir
            if (!Directory.Exists(szDestDir))
            {
                return 101;
            }
            //check in dir
            if (Directory.GetDirectories(szDestDir).Length <= 0)
            {
                return 102;
            }

            //if code had run and success to log in dest directory
            return 0;
        }

        public static string RecordDir
        {
            get
            {
                return m_szRecDir;
            }
        }
        public static string RecordSettingFile
        {
            get
            {
                return m_szRecordSettingFilePath;
            }
        }

        public static bool isRecordMode
        {
            get
            {
                return m_bRecordMode;
            }
        }
        #endregion

        /// <summary>
        /// Record.info is moved to Record.bak, so the next start no longer finds it and stays out
        /// of record mode.
        /// </summary>
        public static void ExitRecordMode()
        {
            if (File.Exists(m_szRecordSettingFilePath))
            {
                Disk.File.CheckAndMove(
                    m_szRecordSettingFilePath,
                    Path.ChangeExtension(m_szRecordSettingFilePath, "bak"));
            }
            m_bRecordMode = false;
        }
        /// <summary>
        /// Clears the flag for this run only. Record.info stays in place, so record mode comes back
        /// at the next start.
        /// </summary>
        public static void SkipRecordMode()
        {
            m_bRecordMode = false;
        }

        #region private
        /// <summary>
        /// Checks \USBDisk\USBAutoTest first, then \USBDisk2 through \USBDisk9. The first one that
        /// exists is returned, and that marker directory itself becomes the destination. Returns ""
        /// when none exists.
        /// </summary>
        private static string GetUSBDiskDir()
        {
            //find USB disk
            string szUSBMkFile = Path.Combine(@"\USBDisk", @"USBAutoTest");
            if (Directory.Exists(szUSBMkFile))
            {
                return szUSBMkFile;
            }
            for (int i = 2; i <= 9; i++)
            {
                szUSBMkFile = Path.Combine(@"\USBDisk" + i.ToString(), @"USBAutoTest");
                if (Directory.Exists(szUSBMkFile))
                {
                    return szUSBMkFile;
                }
            }
            
            return "";
        }
        /// <summary>
        /// Returns the full path of network place 0 only when _SharedFolder.Init succeeds,
        /// otherwise "". Changing place 0 in the configuration (GotoNextSharedFolder) therefore
        /// changes the destination at the next start.
        /// </summary>
        private static string GetSharedFolder()
        {
            //find sharedfolder
            bool bResult = _SharedFolder.Init();
            if (bResult)
            {
                return Path.GetFullPath(MMIConfig.ConfigInfo.GetNetWorkPlace(0).szRemoteName);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Record mode is on exactly when Record.info exists in the destination directory. The
        /// result code of GetDestDirectory is not checked here; only the presence of that file
        /// decides.
        /// </summary>
        private void InitRecordStatus()
        {
            //Set record directory to m_RecDir
            GetDestDirectory(ref m_szRecDir);

            //Set m_szRecordSettingFile
            m_szRecordSettingFilePath = Path.Combine(m_szRecDir, @"Record.info");

            // Record.info has a second use: its first line holds the current script output path,
            // which RecordFunction.SetOutputFilePath reads and SplitScript rewrites.
            if (!File.Exists(m_szRecordSettingFilePath))
            {
                return;
            }

            m_bRecordMode = true;
        }
        #endregion
        #region member
        private static bool m_bRecordMode;
        static string m_szRecDir;
        static string m_szRecordSettingFilePath;
        #endregion
    }

    /// <summary>
    /// Writes key presses as "&lt;seconds&gt;_&lt;key&gt;" lines, the same format
    /// AutotestThread.ExecuteLine parses. For example, a Ctrl+Shift key pressed 3 s after the
    /// previous one is written as "3_CTR+SFT+&lt;key&gt;".
    /// </summary>
    class RecordFunction
    {
        #region member

        DateTime m_dtLastKeyDown;
        string m_szRecDir;
        string m_szScriptOutputPath;
        string m_szHotKeyTableFilePath;

        //Hot Key Replacement Table
        private Dictionary<string, string> m_HotKeyTable = new Dictionary<string, string>();
        #endregion

        #region external method

        [System.Runtime.InteropServices.DllImport("coredll.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool GetCursorPos(ref System.Drawing.Point p);

        #endregion

        #region constructor

        public RecordFunction()
        {
            Init();
        }

        #endregion
        #region public
        public void ParserKeyCode(System.Windows.Forms.KeyEventArgs e)
        {
            Calleno.MMICommon.OPLogKeys enKeydown = (Calleno.MMICommon.OPLogKeys)e.KeyCode;

            bool bIsTabletMode = false;

            bool bIsCtrlDown = e.Control;
            bool bIsAltDown = e.Alt;
            bool bIsShiftDown = e.Shift;

            String szKeyCode = "";

            //Get current time
            DateTime dtNow = DateTime.Now;

            //Calculate Waiting Time (second)
            int nWaitingTime = 1;

            // The modifier-only return comes before m_dtLastKeyDown is updated. A lone
            // Ctrl/Alt/Shift press therefore does not restart the wait measured for the next real
            // key.
            switch (enKeydown)
            {
                case Calleno.MMICommon.OPLogKeys.SHIFT:
                case Calleno.MMICommon.OPLogKeys.CONTROL:
                case Calleno.MMICommon.OPLogKeys.MENU:
                    //ignore modifier key
                    return;

                case Calleno.MMICommon.OPLogKeys.INSERT:
                    bIsTabletMode = true;
                    break;
            }

            if (bIsTabletMode)
            {
                System.Drawing.Point pntDown = new System.Drawing.Point(0, 0);
                GetCursorPos(ref pntDown);
                // INSERT is never written as a key. It becomes a click at the current cursor
                // position, e.g. "TOUCH 120,45", which the player's TOUCH branch replays.
                szKeyCode = "TOUCH " + pntDown.X.ToString() + "," + pntDown.Y.ToString();
            }
            else
            {
                //Conbine modifier key
                if (bIsCtrlDown)
                    szKeyCode += "CTR+";

                if (bIsAltDown)
                    szKeyCode += "ALT+";

                if (bIsShiftDown)
                    szKeyCode += "SFT+";

                //Build current key script            
                szKeyCode += Calleno.MMICommon.OPLogKeysConverter.ConvertToString(enKeydown).ToUpper();
            }

            try
            {
                // Convert.ToInt32 rounds to nearest with ties to even: 3.6 s gives 4 and 2.5 s
                // gives 2. If the conversion throws, the default of 1 s stays.
                nWaitingTime = Convert.ToInt32(
                        dtNow.Subtract(m_dtLastKeyDown).TotalSeconds
                    );
            }
            catch
            {
            }

            //save last key down
            m_dtLastKeyDown = dtNow;

            //if current key is the first character key
            //then decide whether we need to change it to another
            if (m_HotKeyTable != null &&
                !bIsTabletMode &&
                m_HotKeyTable.ContainsKey(szKeyCode))
            {
                // One table entry may expand into several script lines separated by ';'. Only the
                // first line carries the measured wait; the rest get 1 s. The lookup uses the full
                // code including modifiers, so "CTR+ESCAPE" does not match the "ESCAPE" entry.
                string[] arRecordString = m_HotKeyTable[szKeyCode].Split(';');
                for (int i = 0; i < arRecordString.Length; ++i)
                {
                    RecordScript(arRecordString[i], nWaitingTime);
                    nWaitingTime = 1;
                }
            }
            else
            {
                //Write key back to input script
                RecordScript(szKeyCode, nWaitingTime);
            }
        }

        /// <summary>
        /// The next name increments the number after the last '_': ScriptRecord → ScriptRecord_01,
        /// ScriptRecord_01 → ScriptRecord_02, Test_99 → Test_100 ("00" only pads to two digits). A
        /// non-numeric suffix such as My_Test gets "_01" appended.
        /// </summary>
        public void SplitScript()
        {
            string szDir = Path.GetDirectoryName(m_szScriptOutputPath);

            string szNameWithoutExt = Path.GetFileNameWithoutExtension(
                m_szScriptOutputPath);
            string szNextName = "";
            string szNextPath = "";

            //1. Do not have '_' in name
            int nLastIndex = szNameWithoutExt.LastIndexOf("_");
            if (nLastIndex < 0)
            {
                szNextName = szNameWithoutExt + "_01";
            }
            else
            {
                try
                {
                    string szPrefix = szNameWithoutExt.Substring(0, nLastIndex + 1);
                    int number = Convert.ToInt32(szNameWithoutExt.Substring(nLastIndex + 1));
                    szNextName = szPrefix + (number + 1).ToString("00");
                }
                catch
                {
                    szNextName = szNameWithoutExt + "_01";
                }
            }

            szNextPath = Path.Combine(
                szDir,
                Path.ChangeExtension(
                    szNextName,
                    ".in")
                );

            //Save new path info
            try
            {
                // Record.info is rewritten before the in-memory path changes. If the write fails,
                // recording keeps the old file, so Record.info and the live path stay in step.
                using (StreamWriter sw = new StreamWriter(
                        AutoTest.RecordSettingFile,
                        false)
                    )
                {
                    sw.WriteLine(szNextPath);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "Output Script Changed Failed");
                return;
            }

            m_szScriptOutputPath = szNextPath;
            MessageBox.Show(m_szScriptOutputPath, "Output Script Changed");
        }
        #endregion

        #region Private Function

        /// <summary>
        /// Order matters. The default path is set first, then Record.info may override it, and the
        /// last-key time is set last so the first recorded wait counts from construction.
        /// </summary>
        void Init()
        {
            //Set record directory to m_RecDir
            m_szRecDir = AutoTest.RecordDir;

            m_szScriptOutputPath = Path.Combine(m_szRecDir, "ScriptRecord.in");
            m_szHotKeyTableFilePath = Path.Combine(m_szRecDir, "HotKeyTable.info");
            
            SetOutputFilePath();

            MessageBox.Show(m_szScriptOutputPath, "Output Script");

            GetHotKeyTable();

            m_dtLastKeyDown = DateTime.Now;
        }
        /// <summary>
        /// Takes the first line of Record.info only if it is non-empty and ends in ".in"
        /// (case-insensitive). Its directory is created when missing. Any other content, or an
        /// exception, leaves the default ScriptRecord.in path.
        /// </summary>
        void SetOutputFilePath()
        {
            string szFile = AutoTest.RecordSettingFile;
            if (!File.Exists(szFile))
            {
                return;
            }

            try
            {
                using (StreamReader sr = new StreamReader(szFile))
                {
                    //if failed to read path info then we make no change
                    string szOutputPath = sr.ReadLine();
                    if (szOutputPath == null)
                    {
                        return;
                    }

                    //check file name is invalid or not
                    if (szOutputPath.Length == 0)
                    {
                        return;
                    }
                    //check file name extension is invalid or not
                    if (!szOutputPath.ToLower().EndsWith(".in"))
                    {
                        return;
                    }

                    //make sure the output directory is exist
                    string szDir = Path.GetDirectoryName(szOutputPath);
                    if (!Directory.Exists(szDir))
                    {
                        Directory.CreateDirectory(szDir);
                    }

                    //finally we figured out the current output path
                    m_szScriptOutputPath = szOutputPath;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The built-in entries are added first. File lines are
        /// "&lt;recorded&gt;\t&lt;replacement&gt;", and columns after the second are ignored.
        /// Dictionary.Add throws on a duplicate key and each line's exception is swallowed, so a
        /// file entry never overrides a built-in one, and the first occurrence in the file wins.
        /// </summary>
        void GetHotKeyTable()
        {
            //Init
            m_HotKeyTable.Add("ESCAPE", "ESC");
            m_HotKeyTable.Add("PRINTSCREEN", "PRTSC");
            m_HotKeyTable.Add("PAGEUP", "PAGE UP");
            m_HotKeyTable.Add("PAGEDOWN", "PAGE DOWN");

            if (!File.Exists(m_szHotKeyTableFilePath))
            {
                return;
            }

            using (StreamReader sr = new StreamReader(m_szHotKeyTableFilePath))
            {
                while (!sr.EndOfStream)
                {
                    try
                    {
                        string szReadLine = sr.ReadLine();
                        string[] szSplitGroup = szReadLine.Split('\t');
                        if (szSplitGroup.Length >= 2)
                            m_HotKeyTable.Add(szSplitGroup[0], szSplitGroup[1]);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Appends "&lt;wait&gt;_&lt;script&gt;", e.g. 2 and "ESC" give "2_ESC". On a write failure
        /// the user is asked: Yes retries with the same arguments, No drops the line.
        /// </summary>
        void RecordScript(string szScript, int nWaitingTime)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(
                        m_szScriptOutputPath, 
                        true)
                    )
                {
                    sw.WriteLine("{0}_{1}", nWaitingTime, szScript);
                }
            }
            catch (Exception ex)
            {
                // pop up a retry dialog
                DialogResult dr = MessageBox.Show(ex.Message + "\n" + "Do you want to retry?",
                    "Error",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1);

                if (dr == DialogResult.Yes)
                {
                    RecordScript(szScript, nWaitingTime);
                }
            }
        }        
        #endregion
    }
}
