using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Calleno.MMICommon;
using Xunit;

namespace Tests
{
    /// <summary>
    /// the jobs that the MMI and the test folder steer, run as their users run them: through the device launcher and the MMI
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The MMI reads its network places from here. Tests write it and Clean removes it.
        /// </summary>
        const string CONFIG_INFO = "/DiskC/Res/Maker/Common/ConfigInfo.xml";

        static string[] Keys(string szScript)
        {
            // Drops the leading "number_". A line without it gives "".
            return File.ReadAllLines(szScript).Select(szLine => Regex.Match(szLine, "^[0-9]+_(.*)$").Groups[1].Value).ToArray();
        }

        [Fact]
        public void SharedFolder_RunsItsCases_AndGoesOnToTheNextOne()
        {
            // /SrvA/Share and /SrvB/Share are the host folders behind \\SrvA\Share and
            // \\SrvB\Share.
            Device.Clean(Device.USB_DIR, "/SrvA", "/SrvB", CONFIG_INFO);
            File.WriteAllText(Path.Combine(Device.Case("/SrvA/Share", "case1"), "Script/1.in"), "0_PRINT R1\n");
            File.WriteAllText(Path.Combine(Device.Case("/SrvB/Share", "case1"), "Script/1.in"), "0_PRINT R2\n");
            File.WriteAllText("/SrvA/Share/NEXT.info", "\\\\SrvB\\Share\n");
            // SrvC is no \\server\share name, so the chain stops there with "Next remote name is
            // invalid".
            File.WriteAllText("/SrvB/Share/NEXT.info", "SrvC\n");
            File.WriteAllText(CONFIG_INFO,
                "<XMLRegistry><ComputerInfo><NetWorkPlaceList><NetWorkPlace><RemoteName>\\\\SrvA\\Share</RemoteName>" +
                "<UserName></UserName><Password></Password></NetWorkPlace></NetWorkPlaceList></ComputerInfo></XMLRegistry>");

            using (Device device = new Device())
            {
                device.WaitFor("/SrvB/Share/AutoTestLog.out", "Next remote name is invalid: SrvC");

                // Three reboots over the two shares.
                Assert.Equal(3, device.Reboots);
            }

            Assert.Contains("<ErrorCode> 0 </ErrorCode>", File.ReadAllText("/SrvA/Share/CNCresult.out"));
            Assert.Equal(new[] { "R1 = 0" }, File.ReadAllLines("/SrvA/Share/case1/Output/1/CncLog.out"));
            // Once it has moved on, a share's NEXT.info is renamed to NEXT.done. On SrvB it stays,
            // since the move was refused.
            Assert.True(File.Exists("/SrvA/Share/NEXT.done"));
            Assert.False(File.Exists("/SrvA/Share/NEXT.info"));
            Assert.Contains("Goto: \\\\SrvB\\Share", File.ReadAllText("/SrvA/Share/AutoTestLog.out"));
            Assert.Equal(new[] { "R2 = 0" }, File.ReadAllLines("/SrvB/Share/case1/Output/1/CncLog.out"));
            // The config now names SrvB, so a later boot starts from the second share.
            Assert.Contains("<RemoteName>\\\\SrvB\\Share</RemoteName>", File.ReadAllText(CONFIG_INFO));
            Assert.True(File.Exists("/SrvB/Share/NEXT.info"));
            Device.Clean("/SrvA", "/SrvB", CONFIG_INFO);
        }

        [Fact]
        public void Repeat_RunsThePhasesAgain_AndCountsThePasses()
        {
            Device.Clean(Device.USB_DIR);
            string szCase = Device.Case(Device.USB_DIR, "case1");
            File.WriteAllText(Path.Combine(szCase, "Script/1.in"), "0_PRINT R1\n");
            File.WriteAllText(Path.Combine(Device.USB_DIR, "REPEAT"), "");

            using (Device device = new Device())
            {
                device.WaitFor(Path.Combine(Device.USB_DIR, "REPEAT.out"));
                File.Delete(Path.Combine(Device.USB_DIR, "REPEAT"));
                device.WaitFor(Path.Combine(Device.USB_DIR, "CNCresult.out"));
            }

            // REPEAT.out counts repeats, not passes: 1 here, while the script ran twice.
            Assert.Equal("1", File.ReadAllText(Path.Combine(Device.USB_DIR, "REPEAT.out")).Trim());
            Assert.Matches("\tRepeat\t1\n", File.ReadAllText(Path.Combine(Device.USB_DIR, "AutoTestLog.out")));
            Assert.Equal(new[] { "R1 = 0", "R1 = 0" }, File.ReadAllLines(Path.Combine(szCase, "Output/1/CncLog.out")));
        }

        [Fact]
        public void Pause_ByFileAndByScript_HoldsTheScriptUntilResumed()
        {
            Device.Clean(Device.USB_DIR);
            string szCase = Device.Case(Device.USB_DIR, "case1");
            string szLog = Path.Combine(Device.USB_DIR, "AutoTestLog.out");
            string szCncLog = Path.Combine(szCase, "Output/1/CncLog.out");
            File.WriteAllText(Path.Combine(szCase, "Script/1.in"), "0_PRINT R1\n10_PRINT R2\n0_PRINT R3\n0_PAUSE\n0_PRINT R4\n");

            using (Device device = new Device())
            {
                device.WaitFor(szCncLog, "R1 = 0");
                File.WriteAllText(Path.Combine(Device.USB_DIR, "PAUSE"), "");
                device.WaitFor(szLog, "Pause At case1\t1\tLn3");
                Assert.Equal(new[] { "R1 = 0", "R2 = 0" }, File.ReadAllLines(szCncLog));
                // Deleting the file lifts the file pause. The script's PAUSE is lifted later
                // through the menu's Pause/Resume.
                File.Delete(Path.Combine(Device.USB_DIR, "PAUSE"));

                device.CloseBox();
                device.WaitFor(szLog, "Pause At case1\t1\tLn5");
                Assert.Equal(new[] { "R1 = 0", "R2 = 0", "R3 = 0" }, File.ReadAllLines(szCncLog));
                device.Menu(0);
                device.WaitFor(Path.Combine(Device.USB_DIR, "CNCresult.out"));
            }

            Assert.Equal(new[] { "Pause At case1\t1\tLn3", "Resume", "Pause At case1\t1\tLn5", "Resume" },
                File.ReadAllLines(szLog).Select(szLine => szLine.Substring(20)).ToArray());
            Assert.Equal(new[] { "R1 = 0", "R2 = 0", "R3 = 0", "R4 = 0" }, File.ReadAllLines(szCncLog));
        }

        [Fact]
        public void RecordMode_WritesTheTypedKeysIntoScripts()
        {
            Device.Clean(Device.USB_DIR);
            Directory.CreateDirectory(Device.USB_DIR);
            File.WriteAllText(Path.Combine(Device.USB_DIR, "Record.info"), "");
            // F2 maps to two script lines, separated by ';'.
            File.WriteAllText(Path.Combine(Device.USB_DIR, "HotKeyTable.info"), "F2\tPRINT R1;PRINT R2\n");

            using (Device device = new Device())
            {
                device.CloseBox();
                device.Type("Escape F2 ctrl+s semicolon equal");
                // Split Script starts ScriptRecord_01.in. Keys typed after Skip Record Mode (F4)
                // are not recorded.
                device.Menu(1);
                device.CloseBox();
                device.Type("F3");
                device.Menu(3);
                device.Type("F4");
                device.Menu(2);
            }

            string[] szKeys = Keys(Path.Combine(Device.USB_DIR, "ScriptRecord.in"));
            Assert.Equal(new[] { "ESC", "PRINT R1", "PRINT R2", "CTR+S", ";", "=" }, szKeys);
            // Every recorded name from CTR+S on must convert back to a key.
            Assert.True(szKeys.Skip(3).All(OPLogKeysConverter.ScriptToSendVKCode));
            Assert.Equal(new[] { "F3" }, Keys(Path.Combine(Device.USB_DIR, "ScriptRecord_01.in")));
            Assert.False(File.Exists(Path.Combine(Device.USB_DIR, "Record.info")));
            // Record.bak ends with the name of the last script written.
            Assert.EndsWith("ScriptRecord_01.in", File.ReadAllText(Path.Combine(Device.USB_DIR, "Record.bak")).Trim());
        }

        [Fact]
        public void RdKeys_StartExplorer_AndReboot()
        {
            Device.Clean(Device.USB_DIR, CONFIG_INFO);

            using (Device device = new Device())
            {
                device.CloseBox();
                // The first sequence must start explorer.exe. The second must reboot the device
                // once.
                device.Type("Up Up Down Down Left Right Left Right Escape Escape Escape Down");
                device.WaitUntil(() => device.Err.Contains("explorer.exe started"), "explorer.exe");

                device.Type("Up Left Down Right Up Left Down Right Escape Escape Escape Escape");
                device.WaitUntil(() => device.Reboots == 1, "the reboot");
            }
        }
    }
}
