/*
 * Drives an automated CNC test from a destination directory, where each subfolder is a test case
 * whose file backup, package install, file copy, key scripts, deletions and restore run in a fixed
 * order. Each phase leaves a marker file named after a Phase member in the case folder, and
 * several phases end with a soft reboot, so when run starts again the finished phases are skipped
 * and a stopped script continues after its saved line. Script lines of the form interval_key are
 * parsed by ExecuteLine and carried out by SendKey, which presses keys, reads or writes PLC
 * registers and CNC variables, waits on signals, clicks or captures the screen. PAUSE, REPEAT and
 * NEXT files in the destination directory let an operator hold execution, repeat the whole pass,
 * or switch the network share for the next session. Results go to CNCresult.out, AutoTestLog.out
 * and each case's Output folder.
 */
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools.DiskEnum;
using static Calleno.MMICommon.Tools.WinOS;
using Calleno.OpenCNC.Threading;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Calleno.IPlugins
{
    /// <summary>
    /// Holds the state of one test session in instance fields; run is the entry point and
    /// PauseResume is the only other public method, toggling the pause marker files.
    /// </summary>
    class AutotestThread
    {
        public AutotestThread()
        {

        }
        /// <summary>
        /// Outcome of parsing one script line in ExecuteLine; ERROR_NoError means the key part was
        /// handed to SendKey, not that the key itself succeeded.
        /// </summary>
        enum LineErrorCode
        {
            ERROR_NoError,
            ERROR_NoLineContent,
            ERROR_TildeFormat,
            ERROR_UnderlineFormat,
            ERROR_TimeSpanFormat
        }

        /// <summary>
        /// Outcome of SendKey; each format value names the key family (PRINT, SET, WAIT, TOUCH,
        /// INIT, CLEAR) whose operand could not be parsed or whose type letter is not handled.
        /// </summary>
        enum KeyErrorCode
        {
            ERROR_NoError,
            ERROR_NoKeyContent,
            ERROR_InvalidKey,
            ERROR_PrintKeyFormat,
            ERROR_SetKeyFormat,
            ERROR_WaitKeyFormat,
            ERROR_TouchKeyFormat,
            ERROR_InitKeyFormat,
            ERROR_ClearKeyFormat
        }

        /// <summary>
        /// Flag bits for the imported mouse_event call; TOUCH passes LeftDown and then LeftUp with
        /// zero coordinates, so the click lands wherever SetCursorPos has just put the cursor.
        /// </summary>
        enum MouseEventValue
        {
            Move = 0x0001,
            LeftDown = 0x0002,
            LeftUp = 0x0004,
            RightDown = 0x0008,
            RightUp = 0x0010,
            MiddleDown = 0x0020,
            MiddleUp = 0x0040,
            XDown = 0x0080,
            XUp = 0x0100,
            Wheel = 0x0800,
            Absolute = 0x8000
        }

        /// <summary>
        /// Imported from coredll.dll; TOUCH moves the cursor here before clicking.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetCursorPos(int nX, int nY);

        /// <summary>
        /// Without the Move or Absolute flag, the zero dx and dy passed by TOUCH leave the cursor
        /// where SetCursorPos placed it.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern void mouse_event(int nFlags, int nX, int nY, int nData, IntPtr ExtraiInfo);

        /// <summary>
        /// Each member name is also a marker file name in a case folder, and a file's presence
        /// tells the matching Run method that its phase is already done. The declaration order is
        /// not the run order, since EnterAutoTest backs up before it installs; TotalPhaseCount
        /// serves as the count for CleanPhaseFiles, which therefore also deletes the
        /// ResumeLastScript file.
        /// </summary>
        private enum Phase
        {
            /// <summary>
            /// Not a phase of its own: the file written by CreateResumeLastScript holding start
            /// time, script name and the line that stopped execution.
            /// </summary>
            ResumeLastScript,
            PackageInstalled,
            FileBackuped,
            FileCopied,
            ScriptExecuted,
            FileDeleted,
            FileRestored,
            TotalPhaseCount
        }
        
        /// <summary>
        /// Start of the script phase; restored from the resume file after a reboot, so the cycle
        /// time in VERresult.out spans the whole phase and not only the last boot.
        /// </summary>
        private DateTime m_StartTime = new DateTime();
        /// <summary>
        /// Full paths built by run from the destination directory; CNCresult.out existing at the
        /// start of a pass means an earlier session finished, which makes EnterAutoTest wipe the
        /// old state.
        /// </summary>
        private string m_szCncResult = "";
        private string m_szAutoTestLog = "";
        /// <summary>
        /// Root of the test tree, filled by AutoTest.GetDestDirectory; every marker, pause, repeat
        /// and next file is looked up relative to it.
        /// </summary>
        private string m_szDestDir = "";
        /// <summary>
        /// Set once a pause has been logged, so a long pause writes one Pause line and one Resume
        /// line instead of one per poll.
        /// </summary>
        private bool m_bRecPause = false;
        /// <summary>
        /// Set by a script line that starts with a tilde; while set, every following key saves a
        /// resume point and stops further lines.
        /// </summary>
        private bool m_bRecStop  = false;
        /// <summary>
        /// While set, RunScript spins before reading the next line; SendKey sets it just before
        /// REBOOT, RESTART or a key after a tilde line, so no later line runs in the meantime.
        /// </summary>
        private bool m_bStopExecute = false;

        /// <summary>
        /// Runs one full session: resolves the destination directory, waits while a pause file
        /// exists, and repeats the pass over all cases while a repeat file is present. Afterwards
        /// it writes the result code, may switch to the next share, which reboots, and shows a
        /// message box.
        /// </summary>
        public void run()
        {
            int nErr = 0;
            // Starts the platform-specific reboot helper if it exists on DiskC, without waiting
            // for it to finish.
            ExecuteRebootTool();

            // A non-zero result skips all testing, but the same code is still written to
            // CNCresult.out below.
            nErr = AutoTest.GetDestDirectory(ref m_szDestDir);
            m_szCncResult = Path.Combine(m_szDestDir, "CNCresult.out");
            m_szAutoTestLog = Path.Combine(m_szDestDir, "AutoTestLog.out");

            MMI_Thread.Sleep(5000);
            if (nErr == 0)
            {
                // Uses the overload without an output folder, so a pause here is logged as a bare
                // Pause line.
                CheckPauseAndRecordLog();
                // Every pass goes over all cases; CheckRepeatExists clears the phase markers and
                // returns true while a repeat file exists, so the next pass starts each case from
                // its first phase.
                do
                {
                    EnterAutoTest();
                }
                while (CheckRepeatExists());
            }

            MMI_Thread.Sleep(5000);
            // Overwrites CNCresult.out, whose presence makes the next EnterAutoTest treat its call
            // as a fresh session.
            WriteCNCResult(nErr);
            // Only acts when NEXT.info holds a valid share path; then it reconfigures the network
            // place and requests a reboot before the message box line is reached.
            GotoNextSharedFolder();
            
            MessageBox.Show("Auto Test Finished");
        }

        #region Pause

        /// <summary>
        /// Toggles the pause state: if either pause file exists both are removed, otherwise
        /// PAUSE.info is created. A running script notices the change at its next key, because
        /// CheckPauseAndRecordLog polls the files every three seconds.
        /// </summary>
        public void PauseResume()
        {
            if (CheckPauseExists())
            {
                Resume();
            }
            else
            {
                Pause();
            }
        }

        /// <summary>
        /// Creates an empty PAUSE.info in the destination directory, overwriting any existing one,
        /// and shows a message; nothing happens if the directory does not exist. The script key
        /// PAUSE also lands here, so its hold takes effect at the next key rather than at once.
        /// </summary>
        private void Pause()
        {
            if (Directory.Exists(m_szDestDir))
            {
                using (StreamWriter sw = new StreamWriter(Path.Combine(m_szDestDir, PAUSE_FILE_INFO), false))
                {
                    sw.Write("");
                }
                MessageBox.Show("Pause");
            }
        }

        /// <summary>
        /// Removes both pause files; CheckPauseAndRecordLog then leaves its loop within one
        /// three-second poll.
        /// </summary>
        private void Resume()
        {
            Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(Path.Combine(m_szDestDir, PAUSE_FILE_INFO));
            Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(Path.Combine(m_szDestDir, PAUSE_FILE));
        }

        #endregion

        #region AutoTest Flow

        /// <summary>
        /// Carries every case folder under the destination directory through the phases in order.
        /// Each Run method returns at once when its marker exists, so after a reboot the same loop
        /// comes back to the first unfinished phase of the first unfinished case.
        /// </summary>
        private void EnterAutoTest()
        {
            // A result file left by a finished session starts a new one: phase markers, Output
            // folders, the session log and the result are removed so no phase is skipped.
            if (File.Exists(m_szCncResult))
            {
                CleanPhaseFiles();
                CleanOutputFiles();
                if (File.Exists(m_szAutoTestLog)) 
                {
                    File.Delete(m_szAutoTestLog);
                }
                File.Delete(m_szCncResult);
            }

            // Backup runs before install, so the listed paths are copied before any package is
            // applied; restore runs last and reads back what backup recorded in its marker.
            foreach (string szDirectory in Directory.GetDirectories(m_szDestDir))
            {

                RunBackupFiles(szDirectory);
                RunInstall(szDirectory);
                RunCopyFiles(szDirectory);
                RunPatterns(szDirectory);
                RunDeleteFiles(szDirectory);
                RunRestoreFiles(szDirectory);
            }
        }

        #region Clean

        /// <summary>
        /// Deletes every Phase-named file in each case folder, including the resume file; a file
        /// that cannot be deleted is skipped silently.
        /// </summary>
        private void CleanPhaseFiles()
        {
            foreach (string szDirectory in Directory.GetDirectories(m_szDestDir))
            {
                // Relies on the Phase members being numbered 0 up to TotalPhaseCount minus 1, so
                // the cast back to Phase yields each name once.
                int nPhaseCount = (int)Phase.TotalPhaseCount;
                for (int nIndex = 0; nIndex < nPhaseCount; nIndex++)
                {
                    string szFileName = Path.Combine(szDirectory, ((Phase)nIndex).ToString());
                    if (File.Exists(szFileName)) 
                    {
                        try
                        {
                            File.Delete(szFileName);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Removes each case's Output folder and its contents so logs, captures and result files of
        /// an earlier session do not mix with the new one; failures are ignored.
        /// </summary>
        private void CleanOutputFiles()
        {
            foreach (string szDirectory in Directory.GetDirectories(m_szDestDir))
            {
                string szOutputDir = Path.Combine(szDirectory, OUTPUT_DIR);
                if (Directory.Exists(szOutputDir))
                {
                    try
                    {
                        Directory.Delete(szOutputDir, true);
                    }
                    catch { }
                }
            }
        }

        #endregion
        #region Install
        /// <summary>
        /// Installs at most one package per case. Exactly one package*.zip in the Install folder is
        /// copied to DiskC and applied through AutoRun.ModifySoftware; more than one is only noted
        /// in the marker, and none leaves an empty marker.
        /// </summary>
        private void RunInstall(string szDirectory)
        {
            string szPhaseFileName = Path.Combine(szDirectory, Phase.PackageInstalled.ToString());
            if (File.Exists(szPhaseFileName))
            {
                return;
            }

            string szInstallDir = Path.Combine(szDirectory, INSTALL_DIR);
            // A case without an Install folder is treated as having zero packages.
            string[] szPackageFiles = Directory.Exists(szInstallDir) ? Directory.GetFiles(szInstallDir, PACKAGE_WILDCARD) : new string[0];

            if (szPackageFiles.Length == 1)
            {
                Calleno.MMICommon.Install_Backup.AutoRun autoRun = new Calleno.MMICommon.Install_Backup.AutoRun();
                File.Copy(szPackageFiles[0], Path.Combine(DISK_C, Path.GetFileName(szPackageFiles[0])));
                autoRun.ModifySoftware(Path.Combine(DISK_C, Path.GetFileName(szPackageFiles[0])));
                // The marker is written before the reboot, so the restarted run does not apply the
                // same package again.
                using (StreamWriter sw = new StreamWriter(szPhaseFileName, false))
                {
                    sw.WriteLine("installed: " + szPackageFiles[0]);
                }

                WaitRWAndReboot();
            }
            else if (szPackageFiles.Length > 0)
            {
                using (StreamWriter sw = new StreamWriter(szPhaseFileName, false))
                {
                    sw.WriteLine("more than 1 package");
                }
            }
            else
            {
                using (StreamWriter sw = new StreamWriter(szPhaseFileName, false))
                {
                    sw.Write("");
                }
            }
        }
        #endregion

        #region Backup

        /// <summary>
        /// Saves each path listed in Install\Backup.txt next to itself with the .atbk suffix. The
        /// marker file doubles as the restore list: each successful copy writes the backup path as
        /// a line, which RunRestoreFiles later reads back.
        /// </summary>
        private void RunBackupFiles(string szDirectory)
        {
            string szPhaseFileName = Path.Combine(szDirectory, Phase.FileBackuped.ToString());
            if (File.Exists(szPhaseFileName))
            {
                return;
            }

            string szInstallDir = Path.Combine(szDirectory, INSTALL_DIR);
            string szBackupFile = Path.Combine(szInstallDir, BACKUP_FILE);
            // Without Backup.txt the marker is still created, empty, so RunRestoreFiles finds
            // nothing to restore.
            if (!File.Exists(szBackupFile))
            {
                using (StreamWriter sw = new StreamWriter(szPhaseFileName, true))
                {
                    sw.Write("");
                }
                return;
            }

            using (StreamReader sr = new StreamReader(szBackupFile))
            {
                while (!sr.EndOfStream)
                {
                    bool bCopySuccess = false;
                    string szBackupName = sr.ReadLine();
                    // Text from the first // onward is a comment; for example \DiskC\a.ini // cfg
                    // becomes \DiskC\a.ini after trimming.
                    int nCommentIndex = szBackupName.IndexOf(COMMENT_FOMATER);
                    if (nCommentIndex >= 0)
                    {
                        szBackupName = szBackupName.Substring(0, nCommentIndex);
                    }
                    szBackupName = szBackupName.Trim();
                    // Example: \DiskC\a.ini is copied to \DiskC\a.ini.atbk, and a folder gets the
                    // same suffix on its name.
                    string szBackupCopiedName = szBackupName + BACKUP_SUFFIX;

                    // An exception in either copy leaves bCopySuccess false and is logged as a
                    // backup failure below; blank lines and paths that do not exist bypass that
                    // logging through continue.
                    try
                    {
                        if (szBackupName.Length <= 0)
                        {
                            // invalid format
                            continue;
                        }
                        else if (File.Exists(szBackupName))
                        {
                            bCopySuccess = Calleno.MMICommon.Tools.Disk.File.CopyFile(szBackupName, szBackupCopiedName, false, true);
                        }
                        else if (Directory.Exists(szBackupName))
                        {
                            Calleno.MMICommon.Tools.Disk.Dir.Copy(szBackupName, szBackupCopiedName, true);
                            bCopySuccess = true;
                        }
                        else
                        {
                            using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                            {
                                swLog.WriteLine("do not exist: " + szBackupName);
                            }
                            continue;
                        }
                    }
                    catch { }

                    // Only a success line carries the .atbk name; failure and not-found lines hold
                    // the listed path, which restore passes over unless that path itself contains
                    // the suffix.
                    if (bCopySuccess)
                    {
                        using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                        {
                            swLog.WriteLine(szBackupCopiedName);
                        }
                    }
                    else
                    {
                        using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                        {
                            swLog.WriteLine("backup failure: " + szBackupName);
                        }
                    }

                }
            }

            // Opening in append mode with an empty write makes sure the marker exists even when
            // every line of the list was blank.
            using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
            {
                swLog.Write("");
            }

            // INNTERNAL_SLOW_COPIED_WAIT_TIME
            MMI_Thread.Sleep(10000);
        }
        #endregion
        #region CopyFiles
        /// <summary>
        /// Copies items listed in Install\Dir.txt, one tab-separated source and destination per
        /// line, then reboots. The source is relative to the Install folder and the destination is
        /// used as written; for example bin\app.exe, a tab, then \DiskC\app.exe copies
        /// Install\bin\app.exe to \DiskC\app.exe.
        /// </summary>
        private void RunCopyFiles(string szDirectory)
        {
            string szPhaseFileName = Path.Combine(szDirectory, Phase.FileCopied.ToString());
            if (File.Exists(szPhaseFileName))
            {
                return;
            }

            string szInstallDir = Path.Combine(szDirectory, INSTALL_DIR);
            string szDirectoryFile = Path.Combine(szInstallDir, DIRECTORY_FILE);
            // Without Dir.txt there is nothing to copy and no reboot either, since the method
            // returns before WaitRWAndReboot.
            if (!File.Exists(szDirectoryFile))
            {
                using (StreamWriter sw = new StreamWriter(szPhaseFileName, false))
                {
                    sw.Write("");
                }
                return;
            }

            using (StreamReader sr = new StreamReader(szDirectoryFile))
            {
                while (!sr.EndOfStream)
                {
                    string szLine = sr.ReadLine();
                    bool bCopySuccess = false;
                    string szCopyMsg = "";

                    try
                    {
                        // Dir.txt lines are neither stripped of // comments nor trimmed; an empty
                        // line is skipped, and fields after the second tab are ignored.
                        if (szLine.Length <= 0)
                        {
                            continue;
                        }

                        string[] szCopyPair = szLine.Split(new char[] { '\t' });
                        if (szCopyPair.Length >= 2)
                        {
                            string szSrcPath = Path.Combine(szInstallDir, szCopyPair[0]);
                            string szDesPath = szCopyPair[1];

                            // A directory is checked before a file, so a source naming a folder is
                            // copied as a folder.
                            if (Directory.Exists(szSrcPath))
                            {
                                Calleno.MMICommon.Tools.Disk.Dir.Copy(szSrcPath, szDesPath, true);
                                bCopySuccess = true;
                                szCopyMsg = "copy directory success: " + szDesPath;
                            }
                            else if (File.Exists(szSrcPath))
                            {
                                bCopySuccess = Calleno.MMICommon.Tools.Disk.File.CopyFile(szSrcPath, szDesPath, false, true);
                                szCopyMsg = "copy file success: " + szDesPath;
                            }
                            else
                            {
                                using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                                {
                                    swLog.WriteLine("do not exist: " + szSrcPath);
                                }
                                continue;
                            }
                        }
                        else
                        {
                            using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                            {
                                swLog.WriteLine("wrong format: " + szLine);
                            }
                            continue;
                        }
                    }
                    catch { }

                    // Exceptions from either copy call arrive here with bCopySuccess false and are
                    // logged as a copy failure with the raw line.
                    if (bCopySuccess)
                    {
                        using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                        {
                            swLog.WriteLine(szCopyMsg);
                        }
                    }
                    else
                    {
                        using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                        {
                            swLog.WriteLine("copy failure: " + szLine);
                        }
                    }
                }
            }

            using (StreamWriter writer = new StreamWriter(szPhaseFileName, true))
            {
                writer.Write("");
            }

            // The marker is complete before the reboot, so this phase is not repeated when run
            // starts again.
            WaitRWAndReboot();
        }
        #endregion
        #region PRESET
        /// <summary>
        /// Runs every .in script of the case's Script folder in sorted order, writing logs under
        /// Output\script name. If a ResumeLastScript file exists, scripts before the saved one are
        /// skipped and that one continues after the saved line; afterwards VERresult.out and
        /// FileCheckList.out are written and the marker closes the phase.
        /// </summary>
        private void RunPatterns(string szDirectory)
        {
            string szPhaseFileName = Path.Combine(szDirectory, Phase.ScriptExecuted.ToString());
            if (File.Exists(szPhaseFileName))
            {
                return;
            }
            string szOutputDir = Path.Combine(szDirectory, OUTPUT_DIR);
            string szScriptDir = Path.Combine(szDirectory, SCRIPT_DIR);
            string[] szScriptFiles = Directory.Exists(szScriptDir) ? Directory.GetFiles(szScriptDir, "*" + SCRIPT_SUFFIX) : new string[0];
            string szResumeLastScript = Path.Combine(szDirectory, Phase.ResumeLastScript.ToString());
            string szLastScriptName = "";
            int nLastLineNo = 0;
            
            Directory.CreateDirectory(szOutputDir);
            // Sorting gives the same order on every boot, which the name-based resume below
            // depends on.
            Array.Sort(szScriptFiles);

            // The resume file holds three lines: start time, script name without extension, and
            // the line number of the key that stopped execution. It is deleted once read, so a
            // later stop writes a fresh one.
            if (File.Exists(szResumeLastScript))
            {
                using (StreamReader reader = new StreamReader(szResumeLastScript))
                {
                    // The first line is written by CreateResumeLastScript in yyyy-MM-dd HH:mm:ss
                    // form and parsed back here; a line number that does not convert clears the
                    // resume point so every script runs from its start.
                    m_StartTime = DateTime.Parse(reader.ReadLine());
                    szLastScriptName = reader.ReadLine();
                    try
                    {
                        nLastLineNo = Convert.ToInt32(reader.ReadLine());
                    }
                    catch
                    {
                        szLastScriptName = "";
                        nLastLineNo = 0;
                    }
                }
                File.Delete(szResumeLastScript);
            }
            else
            {
                m_StartTime = DateTime.Now;
            }

            for (int nScriptIndex = 0; nScriptIndex < szScriptFiles.Length; nScriptIndex++)
            {
                if (szLastScriptName != "")
                {
                    if (szLastScriptName == Path.GetFileNameWithoutExtension(szScriptFiles[nScriptIndex]))
                    {
                        szLastScriptName = "";
                        // RunScript executes only lines numbered above nLastLineNo, so the key
                        // that triggered the stop is not run again.
                        RunScript(nLastLineNo, szScriptFiles[nScriptIndex], szOutputDir);
                    }
                    else
                    {
                        continue;
                    }
                }
                else 
                {
                    // -1 lets every line run, since line numbers start at 1.
                    RunScript(-1, szScriptFiles[nScriptIndex], szOutputDir);
                }
            }

            DateTime EndTime = DateTime.Now;

            // write VERresult.out
            string szVERResult = Path.Combine(szOutputDir, VER_RESULT);
            // The error code written to VERresult.out by this call is always 0.
            WriteVERResult(szVERResult, m_StartTime, EndTime, 0);

            // write FileCheckList.out
            string szFileCheckListResult = Path.Combine(szOutputDir, FILE_CHECK_LIST);
            WriteFileCheckList(szFileCheckListResult);
            
            // write phase full file
            using (StreamWriter writer = new StreamWriter(szPhaseFileName, false))
            {
                writer.Write("");
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Deletes each path listed in Install\Uninstall.txt, as a file or as a whole directory,
        /// logs every outcome to the marker, then reboots. Without the list an empty marker is
        /// written and the method returns without a reboot.
        /// </summary>
        private void RunDeleteFiles(string szDirectory)
        {
            string szPhaseFileName = Path.Combine(szDirectory, Phase.FileDeleted.ToString());
            if (File.Exists(szPhaseFileName))
            {
                return;
            }

            string szInstallDir = Path.Combine(szDirectory, INSTALL_DIR);
            string szDeleteFile = Path.Combine(szInstallDir, DELETE_FILE);
            if (!File.Exists(szDeleteFile))
            {
                using (StreamWriter sw = new StreamWriter(szPhaseFileName, false))
                {
                    sw.Write("");
                }
                return;
            }
            
            using (StreamReader sr = new StreamReader(szDeleteFile))
            {
                // Declared outside the try so the catch can log the line that failed.
                string szLine = string.Empty;
                while (!sr.EndOfStream)
                {
                    try
                    {
                        szLine = sr.ReadLine();
                        int nCommentIndex = szLine.IndexOf(COMMENT_FOMATER);
                        if (nCommentIndex >= 0)
                        {
                            szLine = szLine.Substring(0, nCommentIndex);
                        }
                        szLine = szLine.Trim();

                        // Lines that are empty after the comment is stripped are skipped without a
                        // log entry.
                        if (szLine.Length > 0)
                        {
                            if (File.Exists(szLine))
                            {
                                File.Delete(szLine);
                                using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                                {
                                    swLog.WriteLine("delete file success: " + szLine);
                                }
                            }
                            else if (Directory.Exists(szLine))
                            {
                                Directory.Delete(szLine, true);
                                using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                                {
                                    swLog.WriteLine("delete directory success: " + szLine);
                                }
                            }
                            else
                            {
                                using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                                {
                                    swLog.WriteLine("do not exist: " + szLine);
                                }
                            }
                            
                        }

                        
                    }
                    catch (Exception exc)
                    {
                        // Any failure, including one while reading the line, logs the line and the
                        // exception message and moves on to the next line.
                        using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                        {
                            swLog.WriteLine("delete failure: " + szLine);
                            swLog.WriteLine(exc.Message);
                        }
                    }
                }
            }

            using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
            {
                swLog.Write("");
            }
            WaitRWAndReboot();

        }
        #endregion

        #region Restore

        /// <summary>
        /// Puts back what RunBackupFiles saved: each line of the FileBackuped marker that contains
        /// .atbk past its first character is a backup path, and removing the suffix gives the path
        /// it was copied from. Example: \DiskC\a.ini.atbk is copied over \DiskC\a.ini, while a
        /// folder is moved back with REPLACE. Outcomes are appended to this phase's marker, then it
        /// reboots.
        /// </summary>
        private void RunRestoreFiles(string szDirectory)
        {
            string szPhaseFileName = Path.Combine(szDirectory, Phase.FileRestored.ToString());
            if (File.Exists(szPhaseFileName))
            {
                return;
            }

            string szBackupPhase = Path.Combine(szDirectory, Phase.FileBackuped.ToString());
            // Without a backup marker there is no restore list; an empty marker is written and no
            // reboot follows.
            if (!File.Exists(szBackupPhase))
            {
                using (StreamWriter sw = new StreamWriter(szPhaseFileName, true))
                {
                    sw.Write("");
                }
                return;
            }

            using (StreamReader sr = new StreamReader(szBackupPhase))
            {
                while (!sr.EndOfStream)
                {
                    string szLine = sr.ReadLine().Trim();
                    bool bRestoreSuccess = false;

                    // IndexOf greater than 0 excludes lines without the suffix, such as failure
                    // and not-found messages, and lines that start with it.
                    if (szLine.IndexOf(BACKUP_SUFFIX) > 0)
                    {
                        string szSrcFile = "";
                        try
                        {
                            if (File.Exists(szLine))
                            {
                                // Replace drops every occurrence of the suffix in the path, not
                                // only the trailing one.
                                szSrcFile = szLine.Replace(BACKUP_SUFFIX, "");
                                bRestoreSuccess = Calleno.MMICommon.Tools.Disk.File.CopyFile(szLine, szSrcFile, true, true);
                            }
                            else if (Directory.Exists(szLine))
                            {
                                szSrcFile = szLine.Replace(BACKUP_SUFFIX, "");
                                string szResult = Calleno.MMICommon.Tools.Disk.Dir.CheckAndMove(szLine, szSrcFile, EDirectoryOP.REPLACE);
                                // CheckAndMove reports success by returning a non-empty string.
                                bRestoreSuccess = szResult.Length != 0;
                            }
                            else
                            {
                                using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                                {
                                    swLog.WriteLine("do not exist: " + szLine);
                                }
                                continue;
                            }
                        }
                        catch { }

                        if (bRestoreSuccess)
                        {
                            using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                            {
                                swLog.WriteLine(szSrcFile);
                            }
                        }
                        else
                        {
                            using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
                            {
                                swLog.WriteLine("restore failure: " + szLine);
                            }
                        }
                    }
                }
            }

            using (StreamWriter swLog = new StreamWriter(szPhaseFileName, true))
            {
                swLog.Write("");
            }
            WaitRWAndReboot();
        }

        #endregion

        #endregion

        #region RunScript
        /// <summary>
        /// Reads one script in code page 950 and hands each line numbered above nLastLineNo to
        /// ExecuteLine. Line numbers count every line, blank or comment, so they match the numbers
        /// saved in the resume file. An exception ends this script and is logged with its line
        /// number to CncLog.out, and the caller moves on to the next script; the return value is
        /// always 0.
        /// </summary>
        private int RunScript(int nLastLineNo, string szScriptName, string szOutput)
        {
            // This Output\script name folder is also what CreateResumeLastScript works from: its
            // own name is saved as the script name and its parent's parent is the case folder.
            string szScriptOutputDir = Path.Combine(szOutput, Path.GetFileNameWithoutExtension(szScriptName));
            Directory.CreateDirectory(szScriptOutputDir);
            string szOutputLog = Path.Combine(szScriptOutputDir, CNCLOG_FILE);
            StreamReader sr = null;
            int nLineNo = 0;
            try
            {
                sr = new StreamReader(szScriptName, System.Text.Encoding.GetEncoding(950));
                while (!sr.EndOfStream)
                {
                    // Spins while m_bStopExecute is set, which SendKey does right before a reboot
                    // or restart, so no later line runs meanwhile.
                    while (m_bStopExecute)
                    {
                    }
                    nLineNo++;
                    string szLine = sr.ReadLine();
                    if (nLineNo > nLastLineNo)
                    {
                        ExecuteLine(nLineNo, szLine, szScriptOutputDir, szOutputLog);
                    }
                }
            }
            catch (Exception E)
            {
                using (StreamWriter sw = new StreamWriter(szOutputLog, true))
                {
                    sw.WriteLine("L" + nLineNo + "'ExcuteLine:Exception:" + E);
                    sw.Close();
                }
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
            return 0;
        }

        /// <summary>
        /// Parses one line of the form optional tilde, seconds, underscore, key, optional //
        /// comment. Example: 3_cycle start // go yields 3000 ms and key CYCLE START. A tilde
        /// anywhere but first, a second tilde, a missing or leading underscore, or a negative or
        /// non-numeric interval rejects the line without running anything.
        /// </summary>
        private LineErrorCode ExecuteLine(int nLineNo, string szLine, string szOutputDir, string szOutputLog)
        {
            if (szLine == null || szLine.Length <= 0)
            {
                return LineErrorCode.ERROR_NoLineContent;
            }

            // Comments are removed before the tilde and underscore checks, so a tilde or
            // underscore inside a comment is ignored.
            int nCommentIndex = szLine.IndexOf(COMMENT_FOMATER);
            if (nCommentIndex >= 0)
            {
                szLine = szLine.Substring(0, nCommentIndex);
            }

            const string TILDE_FOMATER = "~";
            int nTildeFinder = szLine.IndexOf(TILDE_FOMATER);
            if (nTildeFinder >= 0)
            {
                if (nTildeFinder == 0)
                {
                    szLine = szLine.Substring(nTildeFinder + 1);
                    nTildeFinder = szLine.IndexOf(TILDE_FOMATER);
                    if (nTildeFinder >= 0) // 2 ~
                    {
                       return LineErrorCode.ERROR_TildeFormat;
                    }
                    // The flag stays set from here on, so every following key saves a resume point
                    // and stops execution.
                    m_bRecStop = true;
                }
                else
                {
                    return LineErrorCode.ERROR_TildeFormat;
                }
            }

            const string INTERVAL_FOMATER = "_";
            int nUnderLineIndex = szLine.IndexOf(INTERVAL_FOMATER);
            // IndexOf finds the first underscore, so a key may itself contain underscores: 2_a_b
            // gives key A_B; an index of 0 means there is no interval before it.
            if (nUnderLineIndex <= 0)
            {
                return LineErrorCode.ERROR_UnderlineFormat;
            }

            int nInterval = 0;
            try
            {
                nInterval = Convert.ToInt32(szLine.Substring(0, nUnderLineIndex).Trim());
                if (nInterval < 0)
                {
                    return LineErrorCode.ERROR_TimeSpanFormat;
                }
                // Whole seconds only; 1.5 fails Convert.ToInt32 and returns ERROR_TimeSpanFormat.
                nInterval *= 1000; // sec to ms
            }
            catch
            {
                return LineErrorCode.ERROR_TimeSpanFormat;
            }
            
            szLine = szLine.Substring(nUnderLineIndex + 1);
            // Upper-casing makes every key comparison in SendKey case-insensitive.
            string szKey = szLine.ToUpper().Trim();
            SendKey(nLineNo, szKey, nInterval, szOutputDir, szOutputLog);
            return LineErrorCode.ERROR_NoError;
        }

        /// <summary>
        /// Carries out one key after waiting its interval. REBOOT, RESTART and any key after a
        /// tilde line first save a resume point and raise m_bStopExecute; then the pause check
        /// runs, then the interval sleep, then the action. Named keys match exactly, PRINT matches
        /// anywhere in the key, SET, WAIT, TOUCH, INIT and CLEAR match as prefixes, and anything
        /// else goes to ScriptToSendVKCode.
        /// </summary>
        private KeyErrorCode SendKey(int nLineNo, string szKey, int nTimeSpan, string szOutputDir, string szOutputLog)
        {
            if (szKey == null || szKey.Length <= 0)
            {
                return KeyErrorCode.ERROR_NoKeyContent;
            }

            // The resume point is saved with this line's number before the reboot is requested, so
            // the next boot continues with the following line.
            if (szKey == "REBOOT" || szKey == "RESTART" || m_bRecStop)
            {
                CreateResumeLastScript(nLineNo, szOutputDir);
                m_bStopExecute = true;
            }

            // Checked before the interval sleep, so a pause set during the previous key holds the
            // script before this key's delay starts.
            CheckPauseAndRecordLog(nLineNo, szOutputDir);
            // time span before execute key
            MMI_Thread.Sleep(nTimeSpan);

            #region switch
            switch (szKey)
            {
                case "REBOOT":
                    Calleno.MMICommon.Platform.SoftReboot();
                    MMI_Thread.Sleep(5000);
                    break;
                case "RESTART":
                    Cnc.Restart();
                    MMI_Thread.Sleep(5000);
                    break;
                case "PRTSC":
                    {
                        // A null capture result is logged as Failed; otherwise the log line holds
                        // the saved image path or a copy failure message.
                        string szResult = PrtScrAutoTest(szOutputDir);
                        if (szResult == null)
                        {
                            szResult = "Failed";
                        }

                        using (StreamWriter sw = new StreamWriter(szOutputLog, true))
                        {
                            sw.WriteLine("PRTSC : " + szResult);
                            sw.Close();
                        }
                        break;
                    }
                case "RESET":
                    {
                        using (StreamWriter sw = new StreamWriter(szOutputLog, true))
                        {
                            sw.WriteLine("RESET");
                            sw.Close();
                        }
                        Cnc.ResetCNC();
                        break;
                    }
                case "CYCLE START":
                    {
                        using (StreamWriter sw = new StreamWriter(szOutputLog, true))
                        {
                            sw.WriteLine("CYCLE START");
                            sw.Close();
                        }
                        Cnc.SWP.CycleStart();
                        break;
                    }
                case "FEED HOLD":
                    {
                        using (StreamWriter sw = new StreamWriter(szOutputLog, true))
                        {
                            sw.WriteLine("FEED HOLD");
                            sw.Close();
                        }
                        Cnc.SWP.FeedHold();
                        break;
                    }

                // Writes PAUSE.info; the pause check of the next key then holds the script until
                // the file is removed.
                case "PAUSE": Pause(); break;
                default:
                    #region PRINT
                    // Tested before the prefix keys, so any key containing PRINT is a print; for
                    // example PRINT R100 gives type R and index 100 and logs R100 = value.
                    if(szKey.IndexOf("PRINT") >= 0)
                    {
                        // Replace removes every PRINT in the key; the first remaining character is
                        // the type letter and the rest must convert to an integer index.
                        szKey = szKey.Replace("PRINT", "").Trim();

                        char cFormat = szKey[0];
                        String szIndex = szKey.Substring(1).Trim();

                        int nIndex=0;
                        try
                        {
                            nIndex = Convert.ToInt32(szIndex);
                        }
                        catch(Exception)
                        {
                            return KeyErrorCode.ERROR_PrintKeyFormat;
                        }

                        using (StreamWriter sw = new StreamWriter(szOutputLog, true))
                        {
                            String szValue=null;
                            int nValue=0;                        
                        
                            // R, I, O, C, S and A read integers from the PLC, L reads
                            // Cnc.RegistryVar, @ reads a global variable as text, and D reads a
                            // debug variable except at indexes 77 and 78, which report available
                            // memory instead. Any other letter returns ERROR_PrintKeyFormat before
                            // a line is written.
                            switch (cFormat)
                            {    
                                case 'R':
                                    nValue = Cnc.PLC.RRegister[nIndex];
                                    break;
                                case 'L':
                                    nValue = Cnc.RegistryVar[nIndex];
                                    break;
                                case '@':
                                    szValue = Cnc.GlobalVar[nIndex].ToString();
                                    break;
                                case 'I':
                                    nValue = Cnc.PLC.IBit[nIndex];
                                    break;
                                case 'O':
                                    nValue = Cnc.PLC.OBit[nIndex];
                                    break;
                                case 'C':
                                    nValue = Cnc.PLC.CBit[nIndex];
                                    break;
                                case 'S':
                                    nValue = Cnc.PLC.SBit[nIndex];
                                    break;
                                case 'A':
                                    nValue = Cnc.PLC.ABit[nIndex];
                                    break;
                                case 'D':
                                    // Index 77 reports the smaller of available physical and
                                    // virtual memory, index 78 only available physical memory.
                                    if (nIndex == 77)
                                    {
                                        uint nMemory = Mem.GetPhysicalAvailable();
                                        nMemory = Math.Min(nMemory, Mem.GetVirtualAvailable());
                                        szValue = nMemory.ToString();
                                    }
                                    else if (nIndex == 78)
                                    {
                                        uint nMemory = Mem.GetPhysicalAvailable();
                                        szValue = nMemory.ToString();
                                    }
                                    else
                                    {
                                        nValue = Cnc.DebugVar.Dump(nIndex, 1)[0];
                                    }
                                    break;
                                default:
                                    return KeyErrorCode.ERROR_PrintKeyFormat;
                            }

                            if (szValue == null)
                            {                            
                                // szValue stays null for the integer cases, which log nValue
                                // instead.
                                sw.WriteLine(cFormat.ToString() + nIndex + " = " + nValue); 
                            }
                            else
                            {
                                sw.WriteLine(cFormat.ToString() + nIndex + " = " + szValue);
                            }

                        }
                        break;
                    }
                    #endregion
                    #region SET
                    else if(szKey.IndexOf("SET") == 0)
                    {
                        // Example: SET R115.3 = 1 leaves R115.3 = 1, giving type R, index text
                        // 115.3 and value 1. Parse errors in this branch are not caught locally;
                        // they reach RunScript, which logs them and ends the script.
                        szKey = szKey.Replace("SET", "").Trim();
                        
                        int nEqFinder = szKey.IndexOf("=");
                        if (nEqFinder <= 0)
                        {
                            return KeyErrorCode.ERROR_SetKeyFormat;
                        }
                        char cFormat = szKey[0];
                        String szValue = szKey.Substring(nEqFinder+1).Trim();

                       int nValue = 0;
                       // The value goes through double, so 2.6 becomes 3, and Convert.ToInt32
                       // rounds ties to even, so 2.5 becomes 2.
                       double dValue = Convert.ToDouble(szValue);
                       nValue = Convert.ToInt32(dValue);

                        //R115.0 = 0
                        //R115 = 0
                        //P1000 = 9
                        //P2000 = 9
                        //@0 = 1
                        string szIndex = szKey.Substring(1, nEqFinder - 1).Trim();
                        int nIndex = 0;
                        // Only R accepts register.bit; for example R115.3 = 1 reads R115, sets bit
                        // 3 through CalculateRValue and writes the whole register back.
                        if(cFormat=='R')
                        {
                            string[] szArray = szIndex.Split(new char[] { '.' });
                            switch (szArray.Length)
                            {
                                case 1:
                                    nIndex = Convert.ToInt32(szArray[0]);
                                    break;
                                case 2:
                                    nIndex = Convert.ToInt32(szArray[0]);
                                    int nBitNo = Convert.ToInt32(szArray[1]);
                                    // Bits 0 to 31 cover the int register; a bit value other than
                                    // 0 or 1 is rejected by CalculateRValue.
                                    if (nBitNo > 31)
                                    {
                                        throw new Exception("RBit Index is out of range");
                                    }
                                    int nTempValue = Cnc.PLC.RRegister[nIndex];
                                    byte nTargetValue = (byte)nValue;
                                    nValue = CalculateRValue(nTempValue, nBitNo, nTargetValue);
                                    break;
                                default:
                                    throw new Exception("Invalid operand of R");
                            }
                        }
                        else
                        {
                            nIndex = Convert.ToInt32(szIndex);
                        }

                        switch (cFormat)
                        {
                            case 'R':
                                Cnc.PLC.RRegister[nIndex] = nValue;
                                break;
                            case 'L':
                                Cnc.RegistryVar[nIndex] = nValue;
                                break;
                            case 'P':
                                Cnc.Param[nIndex] = nValue;
                                break;
                            case 'I':
                                Cnc.PLC.IBit[nIndex] = (byte)nValue;
                                break;
                            case '@':
                                Cnc.GlobalVar[nIndex] = nValue;
                                break;
                            default:
                                return KeyErrorCode.ERROR_SetKeyFormat;
                        }
                    }
                    #endregion
                    #region WAIT
                    else if (szKey.IndexOf("WAIT") == 0)
                    {
                        // Example: WAIT O12 = 1 polls OBit 12 every five seconds until it reads 1;
                        // R compares a whole register and K compares Cnc.State. There is no time
                        // limit on the wait.
                        szKey = szKey.Replace("WAIT", "").Trim();
                        char cFormat = szKey[0];

                        int nEqFinder = szKey.IndexOf("=");
                        if (nEqFinder <= 0)
                        {
                            return KeyErrorCode.ERROR_WaitKeyFormat;
                        }
                        
                        String szIndex = szKey.Substring(1, nEqFinder-1).Trim();
                        int nIndex = 0;
                        try
                        {
                            nIndex = Convert.ToInt32(szIndex);
                        }
                        catch (Exception)
                        {
                            return KeyErrorCode.ERROR_WaitKeyFormat;
                        }

                        String szValue = szKey.Substring(nEqFinder + 1).Trim();
                        int nValue = 0;
                        try
                        {
                            double dValue = Convert.ToDouble(szValue);
                            nValue = Convert.ToInt32(dValue);
                        }
                        catch (Exception)
                        {
                            return KeyErrorCode.ERROR_WaitKeyFormat;
                        }

                        // O, C, R and K are the only wait targets; each wait is bracketed by
                        // timestamped lines in CncLog.out, which show how long it took.
                        switch (cFormat)
                        {

                            case 'O':
                            case 'C':
                            case 'R':
                            case 'K':
                                {
                                    using (StreamWriter writer = new StreamWriter(szOutputLog, true))
                                    {
                                        writer.WriteLine("WAIT FROM <" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ">");
                                        writer.Close();
                                    }

                                    if (cFormat == 'O')
                                    {
                                        // The target value is cast to byte for the O and C bit
                                        // reads, while R and K compare the full integer.
                                        while (Cnc.PLC.OBit[nIndex] != (byte)nValue)
                                        {
                                            MMI_Thread.Sleep(5000);
                                        }
                                    }
                                    else if (cFormat == 'C')
                                    {
                                        while (Cnc.PLC.CBit[nIndex] != (byte)nValue)
                                        {
                                            MMI_Thread.Sleep(5000);
                                        }
                                    }
                                    else if (cFormat == 'R')
                                    {
                                        while (Cnc.PLC.RRegister[nIndex] != nValue)
                                        {
                                            MMI_Thread.Sleep(5000);
                                        }
                                    }
                                    else if (cFormat == 'K')
                                    {
                                        while (Cnc.State[nIndex] != nValue)
                                        {
                                            MMI_Thread.Sleep(5000);
                                        }
                                    }

                                    using (StreamWriter writer = new StreamWriter(szOutputLog, true))
                                    {
                                        writer.WriteLine("WAIT UNTIL <" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ">");
                                        writer.Close();
                                    }
                                    break;
                                }
                            default:
                                return KeyErrorCode.ERROR_WaitKeyFormat;
                        }
                    }
                    #endregion
                    #region Touch
                    else if (szKey.IndexOf("TOUCH") == 0)
                    {
                        // Example: TOUCH 100,200 moves the cursor to x 100, y 200 and sends a left
                        // press and release there; anything but two integer fields returns
                        // ERROR_TouchKeyFormat.
                        szKey = szKey.Replace("TOUCH", "").Trim();
                        string[] szArray = szKey.Split(new char[] { ',' });
                        if (szArray.Length != 2)
                        {
                            return KeyErrorCode.ERROR_TouchKeyFormat;
                        }

                        int nX = 0;
                        int nY = 0;
                        try
                        {
                            // Convert.ToInt32 on a string accepts surrounding spaces, so TOUCH
                            // 100, 200 works as well.
                            nX = Convert.ToInt32(szArray[0]);
                            nY = Convert.ToInt32(szArray[1]);
                        }
                        catch (Exception)
                        {
                            return KeyErrorCode.ERROR_TouchKeyFormat;
                        }

                        SetCursorPos(nX, nY);
                        mouse_event((int)(MouseEventValue.LeftDown), 0, 0, 0, IntPtr.Zero);
                        mouse_event((int)(MouseEventValue.LeftUp), 0, 0, 0, IntPtr.Zero);
                    }
                    #endregion
                    #region Init
                    else if (szKey.IndexOf("INIT") == 0)
                    {

                        // The key is logged before validation, so an unknown INIT target still
                        // leaves its line in CncLog.out.
                        using (StreamWriter writer = new StreamWriter(szOutputLog, true))
                        {
                            writer.WriteLine(szKey);
                            writer.Close();
                        }

                        szKey = szKey.Replace("INIT", "").Trim();

                        // Bare INIT runs all four resets; a named target runs only its own.
                        switch (szKey)
                        {
                            case "":
                                {
                                    InitMachinePostion();
                                    InitToolInformation();
                                    InitPartCount();
                                    InitWorkTime();
                                    break;
                                }
                            case "MACHPOS":
                                {
                                    InitMachinePostion();
                                    break;
                                }
                            case "TOOLINFO":
                                {
                                    InitToolInformation();
                                    break;
                                }
                            case "PARTCOUNT":
                                {
                                    InitPartCount();
                                    break;
                                }
                            case "WORKTIME":
                                {
                                    InitWorkTime();
                                    break;
                                }
                            default:
                                {
                                    return KeyErrorCode.ERROR_InitKeyFormat;
                                }
                        }
                    }
                    #endregion
                    #region Clear
                    else if (szKey.IndexOf("CLEAR") == 0)
                    {
                        // Logged before validation, like INIT; WORKPIECE zeroes workpiece frame
                        // origins and TOOLTABLE clears both lathe and mill tool tables.
                        using (StreamWriter writer = new StreamWriter(szOutputLog, true))
                        {
                            writer.WriteLine(szKey);
                            writer.Close();
                        }

                        szKey = szKey.Replace("CLEAR", "").Trim();

                        switch (szKey)
                        {
                            case "WORKPIECE":
                                {
                                    ClearWorkpieceFrame();
                                    break;
                                }
                            case "TOOLTABLE":
                                {
                                    ClearToolTable();
                                    break;
                                }
                            default:
                                {
                                    return KeyErrorCode.ERROR_ClearKeyFormat;
                                }
                        }
                    }
                #endregion
                    #region Others
                    else
                    {
                        // The remaining text is treated as a key name for the virtual-key
                        // converter; a false result reports ERROR_InvalidKey.
                        if (!Calleno.MMICommon.OPLogKeysConverter.ScriptToSendVKCode(szKey))
                        {
                            return KeyErrorCode.ERROR_InvalidKey;
                        }
                    }
                    
                    // Every prefix key that gets here without an early return reports success.
                    return KeyErrorCode.ERROR_NoError;
                    #endregion
            }
#endregion
            return KeyErrorCode.ERROR_NoError;
        }
        #endregion

        #region Write Log
        /// <summary>
        /// Writes a small tagged summary, overwriting the file: the CNCVER value from debug
        /// variable 79, start and end times, cycle time and error code. Example: a span of 26 h 5
        /// min 3 s prints 26 H 5 M 3 S, because hours come from TotalHours while minutes and
        /// seconds are components. Failures are swallowed.
        /// </summary>
        private void WriteVERResult(string szFileName, DateTime StartTime, DateTime EndTime, int nErr)
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(szFileName)))
                {
                    using (StreamWriter sw = new StreamWriter(szFileName))
                    {
                        int[] nCncVer = Cnc.DebugVar.Dump(79, 1);
                        TimeSpan tsTime = new TimeSpan(EndTime.Ticks - StartTime.Ticks);
                        sw.WriteLine("<Root>");
                        sw.WriteLine("\t<CNCVER> " + nCncVer[0] + " </CNCVER>");
                        sw.WriteLine("\t<StartTime> " + StartTime.ToString("yyyy-MM-dd HH:mm:ss") + " </StartTime>");
                        sw.WriteLine("\t<EndTime> " + EndTime.ToString("yyyy-MM-dd HH:mm:ss") + " </EndTime>");
                        sw.WriteLine(
                            "\t<CycleTime> " +
                            ((int)tsTime.TotalHours).ToString() + " H " +
                            tsTime.Minutes.ToString() + " M " +
                            tsTime.Seconds.ToString() + " S " + " </CycleTime>");
                        sw.WriteLine("\t<ErrorCode> " + nErr + " </ErrorCode>");
                        sw.WriteLine("</Root>");
                        sw.Close();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends, for DiskC and then DiskA, a header and one line per file returned by
        /// Dir.GetFiles with its size in bytes; an exception ends the listing silently, keeping
        /// what was already written.
        /// </summary>
        private void WriteFileCheckList(string szFileName)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(szFileName, true))
                {
                    string[] szDrivers = new string[] { DISK_C, DISK_A };
                    foreach (string szDriver in szDrivers)
                    {
                        writer.WriteLine("all files full path and size in " + szDriver);
                        foreach (string szFileFullPath in Calleno.MMICommon.Tools.Disk.Dir.GetFiles(szDriver, true))
                        {
                            writer.WriteLine(szFileFullPath + "  size: " + Calleno.MMICommon.Tools.Disk.File.GetSize(szFileFullPath) + " bytes");
                        }
                    }

                    writer.Close();
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Pause & Repeat
        /// <summary>
        /// Used before the first pass, when no script line or output folder exists yet.
        /// </summary>
        private void CheckPauseAndRecordLog()
        {
            CheckPauseAndRecordLog(0, "");
        }
        /// <summary>
        /// Blocks while either pause file exists, polling every three seconds, and writes one Pause
        /// line when the wait starts and one Resume line when it ends.
        /// </summary>
        private void CheckPauseAndRecordLog(int nLineNo, string szOutputDir)
        {
            while (CheckPauseExists())
            {
                if (!m_bRecPause)
                {
                    //log
                    if (szOutputDir.Length == 0)
                    {
                        WriteCNCLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + '\t' + "Pause");
                    }
                    else
                    {
                        // The output folder is case\Output\script, so counting from the end the
                        // third element is the case name and the last is the script. Example:
                        // \Share\Case1\Output\T01 logs Case1, T01 and the line number.
                        string[] szFolders = szOutputDir.Split(new char[] { '\\', '/' });
                        string szCaseName = szFolders[szFolders.Length - 3];
                        string szScriptName = szFolders[szFolders.Length - 1];
                        WriteCNCLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + '\t' + "Pause At " + szCaseName + '\t' + szScriptName + '\t' + "Ln" + nLineNo);
                    }
                    //Log end
                    m_bRecPause = true;
                }
                MMI_Thread.Sleep(3000);
            }
            // Logs Resume only when a pause was logged, so a call that never waited writes
            // nothing.
            if (m_bRecPause)
            {
                //Log
                 WriteCNCLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + '\t' + "Resume");
                 m_bRecPause = false;
            }
        }
        /// <summary>
        /// Either PAUSE or PAUSE.info counts as paused; Pause creates only PAUSE.info, while Resume
        /// removes both.
        /// </summary>
        private bool CheckPauseExists()
        {
            string[] szFileList = { Path.Combine(m_szDestDir, PAUSE_FILE), Path.Combine(m_szDestDir, PAUSE_FILE_INFO) };
            foreach (string szFilename in szFileList)
            {
                if (File.Exists(szFilename))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called after each pass; if REPEAT or REPEAT.info exists it clears all phase markers,
        /// increments the count in REPEAT.out, logs it and returns true. A missing or unreadable
        /// count counts as 0, so the first repeat writes 1. The repeat files themselves are left in
        /// place, so passes continue until they are removed.
        /// </summary>
        private bool CheckRepeatExists()
        {
            string[] szFileList = { Path.Combine(m_szDestDir, REPEAT_FILE), Path.Combine(m_szDestDir, REPEAT_FILE_INFO) };
            string szCntFilename = Path.Combine(m_szDestDir, REPEAT_CNT_FILE);
            int nRepCnt = 0;
            for (int i = 0; i < szFileList.Length; i++)
            {
                if (File.Exists(szFileList[i]))
                {
                    CleanPhaseFiles();
                    try
                    {
                        using (StreamReader sr = new StreamReader(szCntFilename))
                        {
                            nRepCnt = Convert.ToInt32(sr.ReadLine());
                        }
                    }
                    catch
                    {
                        nRepCnt = 0;
                    }
                    nRepCnt += 1;
                    using (StreamWriter sw = new StreamWriter(szCntFilename))
                    {
                        sw.WriteLine(nRepCnt.ToString());
                    }
                    //Log
                    WriteCNCLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + '\t' + "Repeat" + '\t' + nRepCnt);
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region GotoNextSharedFolder
        /// <summary>
        /// Switches the session to another share: the first line of NEXT.info must be a
        /// \\server\share path. It becomes network place 0, NEXT.info is renamed to NEXT.done so
        /// the switch happens once, and the system reboots. Without NEXT.info nothing happens; an
        /// invalid path is only logged.
        /// </summary>
        private void GotoNextSharedFolder()
        {
            string szNextInfoFile = Path.Combine(m_szDestDir, NEXT_INFO_FILE);
            string szNextDoneFile = Path.Combine(m_szDestDir, NEXT_DONE_FILE);

            if (!File.Exists(szNextInfoFile))
            {
                return;
            }

            string szRemoteName;
            using (StreamReader srNextInfo = new StreamReader(szNextInfoFile))
            {
                szRemoteName = srNextInfo.ReadLine();
            }

            if (!CheckRemoteNameValid(szRemoteName))
            {
                WriteCNCLog("Next remote name is invalid: " + szRemoteName);
                return;
            }

            // change config
            Calleno.MMICommon.MMIConfig.ConfigInfo.NetPlace netWorkPlace = new Calleno.MMICommon.MMIConfig.ConfigInfo.NetPlace();
            netWorkPlace.szRemoteName = szRemoteName;
            Calleno.MMICommon.MMIConfig.ConfigInfo.PutNetWorkPlace(0, netWorkPlace);

            // write done
            Calleno.MMICommon.Tools.Disk.File.CheckAndMove(szNextInfoFile, szNextDoneFile);

            WriteCNCLog("Goto: " + szRemoteName);
            WaitRWAndReboot();
        }

        /// <summary>
        /// Accepts exactly \\host\share: splitting on backslash must give four parts, the first two
        /// empty and the last two not. Example: \\pc\tests passes, while \\pc\tests\sub has five
        /// parts, \pc\tests has three, and null fails at once.
        /// </summary>
        private bool CheckRemoteNameValid(string szRemoteName)
        {
            if (szRemoteName == null)
            {
                return false;
            }

            string[] szToken = szRemoteName.Split(new char[] { '\\' });
            if (szToken.Length != 4)
            {
                return false;
            }
            
            if (szToken[0].Length != 0 || szToken[1].Length != 0)
            {
                return false;
            }
            
            if (szToken[2].Length == 0 || szToken[3].Length == 0)
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Overwrites CNCresult.out with the code and its text from ErrorCode.GetErrorCodeString;
        /// errors are swallowed. The file's existence makes the next EnterAutoTest clear all
        /// earlier results.
        /// </summary>
        private void WriteCNCResult(int nErr)
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(m_szCncResult)))
                {
                    using (StreamWriter sw = new StreamWriter(m_szCncResult))
                    {
                        sw.WriteLine("<Root>");
                        sw.WriteLine("\t<ErrorCode> " + nErr + " </ErrorCode>" + "\t//" + ErrorCode.GetErrorCodeString(nErr));
                        sw.WriteLine("</Root>");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends one line to AutoTestLog.out in the destination directory and ignores every
        /// failure, so logging never stops a test.
        /// </summary>
        private void WriteCNCLog(string szLog)   
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(m_szAutoTestLog)))
                {
                    using (StreamWriter sw = new StreamWriter(m_szAutoTestLog, true))
                    {
                        sw.WriteLine(szLog);
                    }
                }
            }
            catch
            {
            }
        }

        #region AutoTest & PrintScreen
        /// <summary>
        /// Captures the screen to DiskC under a timestamp name with the .jpg extension, then moves
        /// the image into the script's output folder. Returns null when the capture fails, the
        /// target path on success, or a copy failure message when the move gives up.
        /// </summary>
        private string PrtScrAutoTest(string szOutputDir)
        {
            // Shadows the class constant with a trailing backslash; Path.Combine gives the same
            // path either way.
            const string DISK_C = "\\DiskC\\";
            Calleno.MMICommon.PrintScreen printScreen = new Calleno.MMICommon.PrintScreen();
            string szMoveToPath = Path.Combine(szOutputDir, DateTime.Now.ToString("yyyyMMdd-HHmmss") + PRTSCR_FILE_EXT);
            string szPrintScreenPath = Path.Combine(DISK_C, DateTime.Now.ToString("yyyyMMdd-HHmmss") + PRTSCR_FILE_EXT);
            
            string szResult = printScreen.DoPrintScreen(szPrintScreenPath);

            if (szResult == null)
            {
                return szResult;
            }

            int nRetry = SafeMoveFile(szPrintScreenPath, szMoveToPath, 0);
            if (nRetry >= MAX_PrtScrFileTransferRetry)
            {
                return ("Copy Failure: " + szMoveToPath);
            }
            return szMoveToPath;
        }

        /// <summary>
        /// Copies and then deletes the source, deleting any existing target first. On failure it
        /// calls itself with nRetry plus 1, with no delay, up to MAX_PrtScrFileTransferRetry; the
        /// result is the attempt number that succeeded, or the maximum when the last attempt fails.
        /// Example: success on the first try returns 0.
        /// </summary>
        private int SafeMoveFile(string szSrcPath, string szDesPath, int nRetry)
        {
            try
            {
                if (File.Exists(szDesPath))
                {
                    File.Delete(szDesPath);
                }
                
                File.Copy(szSrcPath, szDesPath);
                File.Delete(szSrcPath);
            }
            catch
            {
                if (nRetry < MAX_PrtScrFileTransferRetry)
                {
                    return SafeMoveFile(szSrcPath, szDesPath, nRetry + 1);
                }

                return MAX_PrtScrFileTransferRetry;
            }
            return nRetry;
        }

        #endregion

        /// <summary>
        /// Sleeps ten seconds before the soft reboot and five after it; each phase that calls this
        /// writes its marker first, so the restarted run skips that phase.
        /// </summary>
        private void WaitRWAndReboot()
        {
            MMI_Thread.Sleep(10000);
            Calleno.MMICommon.Platform.SoftReboot();
            MMI_Thread.Sleep(5000);
        }

        #region Init
        /// <summary>
        /// Sets the machine position of every configured axis to zero.
        /// </summary>
        private void InitMachinePostion()
        {
            int nAxis = Calleno.MMICommon.Machine.Axis.Num;
            for (int nAxisIndex = 0; nAxisIndex < nAxis; nAxisIndex++)
            {
                Cnc.NcSetMachinePosition(nAxisIndex, 0L);
            }
        }

        private void InitToolInformation()
        {
            // Zeroes R101 through R192 inclusive: 101 + 92 - 1 = 192, so 92 registers in all.
            const int RR69_51 = 101;
            const int RR70_32 = RR69_51 + 92 - 1;
            for (int nRIndex = RR69_51; nRIndex <= RR70_32; nRIndex++)
            {
                Cnc.PLC.RRegister[nRIndex] = 0;
            }
        }

        /// <summary>
        /// Zeroes the three R registers 1000, 1002 and 1004.
        /// </summary>
        private void InitPartCount()
        {
            const int PART_COUNTER_DEC_INT = 1000;
            const int PART_COUNTER_INT = 1002;
            const int PART_COUNTER_TOTAL_INT = 1004;

            Cnc.PLC.RRegister[PART_COUNTER_DEC_INT] = 0;
            Cnc.PLC.RRegister[PART_COUNTER_INT] = 0;
            Cnc.PLC.RRegister[PART_COUNTER_TOTAL_INT] = 0;
        }

        private void InitWorkTime()
        {
            Cnc.ClearAccCycleTime();
        }
        #endregion

        #region Clear

        /// <summary>
        /// Zeroes every axis origin of workpiece frames 0 to 100, stopping at the first null frame,
        /// and writes each frame back through the indexer. Then, for coordinate groups 1 up to
        /// getModeGroupCoordNumber, it zeroes the 16 system variables starting at 1881.
        /// </summary>
        private void ClearWorkpieceFrame()
        {
            const int MAX_COORDID = 100;
            for (int nCoordIndex = 0; nCoordIndex <= MAX_COORDID; nCoordIndex++)
            {
                TWorkpieceFrame tFrame = Cnc.WorkpieceFrame[nCoordIndex];
                if (tFrame == null)
                {
                    break;
                }

                int nAxis = Calleno.MMICommon.Machine.Axis.Num;
                for (int nAxisIndex = 0; nAxisIndex < nAxis; nAxisIndex++)
                {
                    tFrame.Origin[nAxisIndex] = 0;
                }

                Cnc.WorkpieceFrame[nCoordIndex] = tFrame;
            }

            int nModeCount = Cnc.OptionProtect.getModeGroupCoordNumber();
            const int EXT_WORK_FRAME_BASE = 1881;//SynvarId.EXT_WORK_FRAME_BASE
            const int SYSTEM_AXES_COUNT = 16;
            for (int nCoordIndex = 1; nCoordIndex <= nModeCount; nCoordIndex++)
            {
                for (int nAxisIndex = EXT_WORK_FRAME_BASE; nAxisIndex < EXT_WORK_FRAME_BASE + SYSTEM_AXES_COUNT; nAxisIndex++)
                {
                    Cnc.SystemVar[nCoordIndex, nAxisIndex] = 0;
                }
            }
        }

        /// <summary>
        /// Clears the lathe table first and then the mill table.
        /// </summary>
        private void ClearToolTable()
        {
            ClearToolTableLathe();
            ClearToolTableMill();
        }

        /// <summary>
        /// Walks tool ids 1 to Lathe.Length inclusive and returns at the first null entry, leaving
        /// later tools untouched; each tool's nose, angle, radius values and 12 length geometry and
        /// wear entries are zeroed and written back.
        /// </summary>
        private void ClearToolTableLathe()
        {
            int nMaxToolId = Cnc.ToolTable.Lathe.Length;
            const int MAX_LENGTH_GEO_SIZE = 12;
            for (int nToolIndex = 1; nToolIndex <= nMaxToolId; nToolIndex++)
            {
                Cnc.TLatheTool tTool = Cnc.ToolTable.Lathe[nToolIndex];
                if (tTool == null)
                {
                    return;
                }

                tTool.ToolNose = 0;
                tTool.ToolAngle = 0;
                tTool.RadiusGeometry = 0;
                tTool.RadiusWear = 0;
                for (int nGeoIndex = 0; nGeoIndex < MAX_LENGTH_GEO_SIZE; nGeoIndex++)
                {
                    tTool.LengthGeometry[nGeoIndex] = 0;
                    tTool.LengthWear[nGeoIndex] = 0;
                }

                Cnc.ToolTable.Lathe[nToolIndex] = tTool;
            }
        }

        /// <summary>
        /// Same walk as the lathe table: ids 1 to Mill.Length, stopping at the first null, zeroing
        /// length and radius geometry and wear before writing each tool back.
        /// </summary>
        private void ClearToolTableMill()
        {
            int nMaxToolId = Cnc.ToolTable.Mill.Length;
            for (int nToolIndex = 1; nToolIndex <= nMaxToolId; nToolIndex++)
            {
                Cnc.TMillTool tTool = Cnc.ToolTable.Mill[nToolIndex];
                if (tTool == null)
                {
                    return;
                }

                tTool.LengthGeometry = 0;
                tTool.LengthWear = 0;
                tTool.RadiusGeometry = 0;
                tTool.RadiusWear = 0;

                Cnc.ToolTable.Mill[nToolIndex] = tTool;
            }
        }
        #endregion

        /// <summary>
        /// Returns the register with one bit forced to the target. Example: 10, binary 1010, with
        /// bit 0 and target 1 gives 11; with bit 1 and target 0 it gives 8. A target other than 0
        /// or 1 throws, which ends the script in RunScript.
        /// </summary>
        private int CalculateRValue(int nPreValue, int nBitNo, byte nBitTargetValue)
        {
            int nMask = 1 << nBitNo;
            if (nBitTargetValue == 0)
            {
                return nPreValue & (~nMask);
            }
            else if (nBitTargetValue == 1)
            {
                return nPreValue | nMask;
            }
            else
            {
                throw new Exception("Invalid value of RBit");
            }
        }

        /// <summary>
        /// Saves the resume point in the case folder two levels above the script output folder:
        /// start time, the output folder name, which is the script name without extension, and the
        /// line number. RunPatterns reads the three lines back in that order.
        /// </summary>
        private void CreateResumeLastScript(int nLineNo, string szOutputDir)
        {
            string szFileName = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(szOutputDir)), Phase.ResumeLastScript.ToString());

            using (StreamWriter sw = new StreamWriter(szFileName))
            {
                sw.WriteLine(m_StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
                sw.WriteLine(Path.GetFileName(szOutputDir));
                sw.WriteLine(nLineNo.ToString());
            }
        }

        /// <summary>
        /// Picks the helper matching the running architecture from DiskC, returns if none matches
        /// or the file is absent, and starts it without waiting.
        /// </summary>
        private void ExecuteRebootTool()
        {
            string szExecuteFile;
            if (Calleno.MMICommon.Platform.isARM)
            {
                szExecuteFile = "\\DiskC\\RebootToolArm.exe";
            }
            else if (Calleno.MMICommon.Platform.isX86)
            {
                szExecuteFile = "\\DiskC\\RebootToolx86.exe";
            }
            else
            {
                //For other
                return;
            }

            if (!Calleno.MMICommon.Tools.Disk.File.Exist(szExecuteFile))
            {
                return;
            }
            
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = szExecuteFile;
            process.Start();
        }
        

        #region variable
        /// <summary>
        /// Combined with file names through Path.Combine, so no trailing backslash is needed.
        /// </summary>
        const string DISK_C = "\\DiskC";
        const string DISK_A = "\\DiskA";
        const string SCRIPT_DIR = "Script";
        const string OUTPUT_DIR = "Output";
        const string INSTALL_DIR = "Install";
        /// <summary>
        /// Only files with this extension in a case's Script folder are run.
        /// </summary>
        const string SCRIPT_SUFFIX = ".in";
        /// <summary>
        /// Marks a trailing comment in scripts, Backup.txt and Uninstall.txt; Dir.txt lines are not
        /// stripped.
        /// </summary>
        const string COMMENT_FOMATER = "//";
        const string PAUSE_FILE = "PAUSE";
        const string PAUSE_FILE_INFO = "PAUSE.info";
        /// <summary>
        /// Counter file written by CheckRepeatExists, holding one integer.
        /// </summary>
        const string REPEAT_CNT_FILE = "REPEAT.out";
        const string REPEAT_FILE = "REPEAT";
        const string REPEAT_FILE_INFO = "REPEAT.info";
        const string NEXT_INFO_FILE = "NEXT.info";
        const string NEXT_DONE_FILE = "NEXT.done";
        const string PACKAGE_WILDCARD = "package*.zip";
        const string BACKUP_FILE = "Backup.txt";
        /// <summary>
        /// Appended to backed-up paths and removed on restore; its presence in a line of the backup
        /// marker is what selects that line for restore.
        /// </summary>
        const string BACKUP_SUFFIX = ".atbk";

        /// <summary>
        /// Holds tab-separated source and destination pairs read by RunCopyFiles.
        /// </summary>
        const string DIRECTORY_FILE = "Dir.txt";
        const string DELETE_FILE = "Uninstall.txt";

        // log
        const string VER_RESULT = "VERresult.out";
        const string FILE_CHECK_LIST = "FileCheckList.out";
        const string CNCLOG_FILE = "CncLog.out";
        // Print Screen
        const string PRTSCR_FILE_EXT = ".jpg";
        /// <summary>
        /// Retry limit for moving a captured image, allowing up to 11 attempts counting the first.
        /// </summary>
        const int MAX_PrtScrFileTransferRetry = 10;
        #endregion
    }
}
