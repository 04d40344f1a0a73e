using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// the auto test on the stand-in controller, started by the device launcher as the controller boots the MMI
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// The tests take the appearance of this file as the end of a run.
        /// </summary>
        static string Result { get { return Path.Combine(Device.USB_DIR, "CNCresult.out"); } }

        [Fact]
        public void UsbAutoTest_RunsEveryPhaseToItsResults()
        {
            Device.Clean(Device.USB_DIR, Device.DISK_C_DIR);
            string szCase = Device.Case(Device.USB_DIR, "case1");
            string szFile = Path.Combine(Device.DISK_C_DIR, "file.txt");
            string szDir = Path.Combine(Device.DISK_C_DIR, "dir");
            File.WriteAllText(szFile, "before");
            Directory.CreateDirectory(szDir);
            File.WriteAllText(Path.Combine(szDir, "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(szCase, "Install/newdir"));
            File.WriteAllText(Path.Combine(szCase, "Install/new.txt"), "copied");
            File.WriteAllText(Path.Combine(szCase, "Install/newdir/b.txt"), "b");
            // The second line carries a trailing "//" remark after the path. The folder is still
            // expected back as it was.
            File.WriteAllText(Path.Combine(szCase, "Install/Backup.txt"), "\\DiskC\\AutoTestCase\\file.txt\n\\DiskC\\AutoTestCase\\dir // a folder\n");
            // Each line pairs a name under Install with a destination, separated by a TAB.
            File.WriteAllText(Path.Combine(szCase, "Install/Dir.txt"), "new.txt\t\\DiskC\\AutoTestCase\\file.txt\nnewdir\t\\DiskC\\AutoTestCase\\dir\n");
            File.WriteAllText(Path.Combine(szCase, "Install/Uninstall.txt"), "\\DiskC\\AutoTestCase\\file.txt\n\\DiskC\\AutoTestCase\\dir\n");
            // Lines are "number_command". BAD LINE has no such prefix, yet the run must still end
            // with error code 0.
            File.WriteAllText(Path.Combine(szCase, "Script/1.in"),
                "0_F1\n0_SFT+A\n0_CTR+S\n0_ESC\n0_PAGE UP\n0_N5\n0_TOUCH 10,20\n0_PRINT D77\n0_PRTSC\nBAD LINE\n");

            using (Device device = new Device())
            {
                device.WaitFor(Result);

                // A modifier goes down before its key and up after it. TOUCH gives one down and
                // one up mouse event at its point.
                Assert.Contains(
                    "keybd_event 0x70 down\nkeybd_event 0x70 up\n" +
                    "keybd_event 0x10 down\nkeybd_event 0x41 down\nkeybd_event 0x41 up\nkeybd_event 0x10 up\n" +
                    "keybd_event 0x10 down\nkeybd_event 0x11 down\nkeybd_event 0x53 down\nkeybd_event 0x53 up\nkeybd_event 0x10 up\nkeybd_event 0x11 up\n" +
                    "keybd_event 0x1B down\nkeybd_event 0x1B up\nkeybd_event 0x21 down\nkeybd_event 0x21 up\n" +
                    "keybd_event 0x65 down\nkeybd_event 0x65 up\n" +
                    "mouse_event 0x2 at 10,20\nmouse_event 0x4 at 10,20\n", device.Err);
                // One pass of the phases reboots the device three times.
                Assert.Equal(3, device.Reboots);
            }

            string szLog = File.ReadAllText(Path.Combine(szCase, "Output/1/CncLog.out"));
            Assert.Matches(new Regex("^D77 = [0-9]+$", RegexOptions.Multiline), szLog);
            // The log names the picture that PRTSC took, and that file must exist.
            string szJpg = Regex.Match(szLog, "PRTSC : (.*\\.jpg)").Groups[1].Value;
            Assert.True(File.Exists(szJpg), szLog);
            foreach (string szPhase in new[] { "PackageInstalled", "FileBackuped", "FileCopied", "ScriptExecuted", "FileDeleted", "FileRestored" })
            {
                Assert.True(File.Exists(Path.Combine(szCase, szPhase)), szPhase);
            }
            // file.txt was backed up, overwritten from Install, and restored, so it holds "before"
            // again.
            Assert.Equal("before", File.ReadAllText(szFile));
            // b.txt, copied in through newdir, is gone again after the restore.
            Assert.Equal(new[] { Path.Combine(szDir, "a.txt") }, Directory.GetFiles(szDir));
            Assert.Contains("<ErrorCode> 0 </ErrorCode>", File.ReadAllText(Path.Combine(szCase, "Output/VERresult.out")));
            Assert.Contains("AutoTestCase/file.txt  size: 6 bytes", File.ReadAllText(Path.Combine(szCase, "Output/FileCheckList.out")));
            Assert.Contains("<ErrorCode> 0 </ErrorCode>\t//Success", File.ReadAllText(Result));
        }

        [Fact]
        public void RebootAndRestart_InAScript_ResumeAfterTheirLine()
        {
            Device.Clean(Device.USB_DIR, Device.DISK_C_DIR);
            string szCase = Device.Case(Device.USB_DIR, "case1");
            // Each of REBOOT and RESTART ends the process in the middle of the script, and the run
            // must go on from the following line.
            File.WriteAllText(Path.Combine(szCase, "Script/1.in"), "0_PRINT R1\n0_REBOOT\n0_PRINT R2\n0_RESTART\n0_PRINT R3\n");

            using (Device device = new Device())
            {
                device.WaitFor(Result);
            }

            // Exactly three lines, so no line ran twice after a reboot or restart.
            Assert.Equal(new[] { "R1 = 0", "R2 = 0", "R3 = 0" }, File.ReadAllLines(Path.Combine(szCase, "Output/1/CncLog.out")));
            Assert.False(File.Exists(Path.Combine(szCase, "ResumeLastScript")));
        }

        [Fact]
        public void Install_OnePackageIsInstalledAtTheNextBootOfEachPass_TwoAreRefused_NoneWithoutAnInstallFolder()
        {
            // The package's copy on DiskC is removed first, so its absence at the end shows the
            // run removed it.
            Device.Clean(Device.USB_DIR, Device.DISK_C_DIR, "/DiskC/package1.zip");
            string szOne = Device.Case(Device.USB_DIR, "case1");
            string szTwo = Device.Case(Device.USB_DIR, "case2");
            File.WriteAllText(Path.Combine(szOne, "Install/package1.zip"), "zip");
            File.WriteAllText(Path.Combine(szOne, "Script/1.in"), "0_PRINT R1\n");
            File.WriteAllText(Path.Combine(szTwo, "Install/package1.zip"), "zip");
            File.WriteAllText(Path.Combine(szTwo, "Install/package2.zip"), "zip");
            string szNone = Directory.CreateDirectory(Path.Combine(Device.USB_DIR, "case3")).FullName;
            // While REPEAT exists the phases run again. REPEAT.out appears after a pass.
            File.WriteAllText(Path.Combine(Device.USB_DIR, "REPEAT"), "");

            using (Device device = new Device())
            {
                device.WaitFor(Path.Combine(Device.USB_DIR, "REPEAT.out"));
                File.Delete(Path.Combine(Device.USB_DIR, "REPEAT"));
                device.WaitFor(Result);

                // Two installs, one per pass and both for case1. case2, with two packages,
                // installs none. The newline makes the text match a whole line.
                Assert.Equal(2, device.Count("device: install \\DiskC\\package1.zip\n"));
            }

            Assert.False(File.Exists("/DiskC/package1.zip"));
            Assert.StartsWith("installed: ", File.ReadAllText(Path.Combine(szOne, "PackageInstalled")));
            Assert.Equal(new[] { "R1 = 0", "R1 = 0" }, File.ReadAllLines(Path.Combine(szOne, "Output/1/CncLog.out")));
            Assert.Equal("more than 1 package", File.ReadAllText(Path.Combine(szTwo, "PackageInstalled")).Trim());
            // With no Install folder, PackageInstalled is written empty and the case still reaches
            // FileRestored.
            Assert.Equal("", File.ReadAllText(Path.Combine(szNone, "PackageInstalled")));
            Assert.True(File.Exists(Path.Combine(szNone, "FileRestored")));
            Assert.Contains("<ErrorCode> 0 </ErrorCode>", File.ReadAllText(Result));
        }

        [Fact]
        public void DestinationWithoutCaseFolder_Gives102()
        {
            Device.Clean(Device.USB_DIR);
            // The folder exists but holds no case, which gives error 102.
            Directory.CreateDirectory(Device.USB_DIR);

            using (Device device = new Device())
            {
                device.WaitFor(Result);
            }

            Assert.Contains("<ErrorCode> 102 </ErrorCode>\t//No test folder in destination folder", File.ReadAllText(Result));
        }
    }
}
