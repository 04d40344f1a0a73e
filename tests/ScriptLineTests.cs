using System;
using System.IO;
using System.Reflection;
using Calleno.IPlugins;
using Calleno.OpenCNC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// script lines through AutotestThread's own line handling, on the OpenCNC stand-in
    /// </summary>
    public class ScriptLineTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own directory, so log files never carry over between tests.
        /// </summary>
        readonly string m_szDir = Path.Combine(Path.GetTempPath(), "ScriptLineTests" + Guid.NewGuid().ToString("N"));
        readonly AutotestThread m_Thread = new AutotestThread();

        public ScriptLineTests()
        {
            Directory.CreateDirectory(m_szDir);
        }

        public void Dispose()
        {
            Directory.Delete(m_szDir, true);
        }

        string Log { get { return Path.Combine(m_szDir, "CncLog.out"); } }

        string[] LogLines()
        {
            return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
        }

        string Line(string szLine)
        {
            // ExecuteLine is private, so it is reached by reflection. The arguments are a line
            // number, the line text, the directory and the log path.
            MethodInfo method = typeof(AutotestThread).GetMethod("ExecuteLine", BindingFlags.NonPublic | BindingFlags.Instance);
            return method.Invoke(m_Thread, new object[] { 1, szLine, m_szDir, Log }).ToString();
        }

        string Key(string szKey)
        {
            // SendKey takes the command without the time and underscore prefix.
            MethodInfo method = typeof(AutotestThread).GetMethod("SendKey", BindingFlags.NonPublic | BindingFlags.Instance);
            return method.Invoke(m_Thread, new object[] { 1, szKey, 0, m_szDir, Log }).ToString();
        }

        [Fact]
        public void Print_WritesEachKindOfCncData()
        {
            // Cnc is static and keeps its values across tests, which is why parallel test runs are
            // disabled for this assembly.
            Cnc.PLC.RRegister[5] = 11;
            Cnc.RegistryVar[6] = 12;
            Cnc.GlobalVar[7] = 1.5;
            Cnc.PLC.IBit[8] = 1;
            Cnc.PLC.OBit[9] = 1;
            Cnc.PLC.CBit[10] = 1;
            Cnc.PLC.SBit[11] = 1;
            Cnc.PLC.ABit[12] = 1;

            // Lowercase command words are accepted as well.
            foreach (string szLine in new[] { "0_PRINT R5", "0_print L6", "0_PRINT @7", "0_PRINT I8", "0_PRINT O9",
                "0_PRINT C10", "0_PRINT S11", "0_PRINT A12", "0_PRINT D3" })
            {
                Assert.Equal("ERROR_NoError", Line(szLine));
            }

            // D3 is never set and prints 0.
            Assert.Equal(new[] { "R5 = 11", "L6 = 12", "@7 = 1.5", "I8 = 1", "O9 = 1", "C10 = 1", "S11 = 1", "A12 = 1", "D3 = 0" }, LogLines());
        }

        [Fact]
        public void Set_WritesEachKindOfCncData()
        {
            // 6 is 110 in binary. Setting bit 0 gives 111 (7), and clearing bit 2 then gives 011
            // (3).
            Cnc.PLC.RRegister[115] = 6;

            Line("0_SET R20 = 42");
            Line("0_SET R115.0 = 1");
            Line("0_SET R115.2 = 0");
            Line("0_SET L21 = 43");
            Line("0_SET P1000 = 9");
            Line("0_SET I22 = 1");
            Line("0_SET @23 = 2.4");

            Assert.Equal(42, Cnc.PLC.RRegister[20]);
            Assert.Equal(3, Cnc.PLC.RRegister[115]);
            Assert.Equal(43, Cnc.RegistryVar[21]);
            Assert.Equal(9, Cnc.Param[1000]);
            Assert.Equal(1, Cnc.PLC.IBit[22]);
            Assert.Equal(2, Cnc.GlobalVar[23]);
        }

        [Fact]
        public void Wait_OnAValueAlreadyThere_LogsFromAndUntil()
        {
            Cnc.PLC.RRegister[30] = 5;

            // The value already matches, so the wait returns at once but still logs both lines.
            Assert.Equal("ERROR_NoError", Line("0_WAIT R30 = 5"));

            string[] lines = LogLines();
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("WAIT FROM <", lines[0]);
            Assert.StartsWith("WAIT UNTIL <", lines[1]);
        }

        [Fact]
        public void Init_ClearsWhatItsWordNames()
        {
            Cnc.PLC.RRegister[101] = 1;
            Cnc.PLC.RRegister[192] = 1;
            Cnc.PLC.RRegister[1002] = 1;
            // A bare INIT clears every range checked here.
            Line("0_INIT");
            Assert.Equal(0, Cnc.PLC.RRegister[101]);
            Assert.Equal(0, Cnc.PLC.RRegister[192]);
            Assert.Equal(0, Cnc.PLC.RRegister[1002]);

            Cnc.PLC.RRegister[150] = 1;
            Cnc.PLC.RRegister[1004] = 1;
            // TOOLINFO clears only its own range and leaves 1004 as it was.
            Line("0_INIT TOOLINFO");
            Assert.Equal(0, Cnc.PLC.RRegister[150]);
            Assert.Equal(1, Cnc.PLC.RRegister[1004]);
            Line("0_INIT PARTCOUNT");
            Assert.Equal(0, Cnc.PLC.RRegister[1004]);
            Line("0_INIT MACHPOS");
            Line("0_INIT WORKTIME");

            Assert.Equal(new[] { "INIT", "INIT TOOLINFO", "INIT PARTCOUNT", "INIT MACHPOS", "INIT WORKTIME" }, LogLines());
        }

        [Fact]
        public void Clear_ZeroesWorkpieceFramesAndToolTables()
        {
            Cnc.WorkpieceFrame[0].Origin[0] = 1;
            Cnc.WorkpieceFrame[6].Origin[17] = 2;
            Cnc.ToolTable.Lathe[1].RadiusWear = 4;
            // The tool tables are used here with indices from 1 up to Length.
            Cnc.ToolTable.Lathe[Cnc.ToolTable.Lathe.Length].LengthWear[11] = 5;
            Cnc.ToolTable.Mill[Cnc.ToolTable.Mill.Length].LengthGeometry = 6;
            Cnc.SystemVar[1, 1881] = 7;

            Line("0_CLEAR WORKPIECE");
            Assert.Equal(0, Cnc.WorkpieceFrame[0].Origin[0]);
            Assert.Equal(0, Cnc.WorkpieceFrame[6].Origin[17]);
            Assert.Equal(0, Cnc.SystemVar[1, 1881]);
            // CLEAR WORKPIECE leaves the tool table untouched.
            Assert.Equal(4, Cnc.ToolTable.Lathe[1].RadiusWear);

            Line("0_CLEAR TOOLTABLE");
            Assert.Equal(0, Cnc.ToolTable.Lathe[1].RadiusWear);
            Assert.Equal(0, Cnc.ToolTable.Lathe[Cnc.ToolTable.Lathe.Length].LengthWear[11]);
            Assert.Equal(0, Cnc.ToolTable.Mill[Cnc.ToolTable.Mill.Length].LengthGeometry);
            Assert.Equal(new[] { "CLEAR WORKPIECE", "CLEAR TOOLTABLE" }, LogLines());
        }

        [Fact]
        public void MachineKeys_AreLogged()
        {
            Line("0_RESET");
            // Machine keys are logged in uppercase whatever case they are written in.
            Line("0_cycle start");
            // The trailing comment is cut before the key is logged.
            Line("0_FEED HOLD // stop the axes");

            Assert.Equal(new[] { "RESET", "CYCLE START", "FEED HOLD" }, LogLines());
        }

        [Fact]
        public void FormatErrors_GiveTheirCodeAndRunNothing()
        {
            Assert.Equal("ERROR_UnderlineFormat", Line("RESET"));
            Assert.Equal("ERROR_UnderlineFormat", Line("_RESET"));
            Assert.Equal("ERROR_TimeSpanFormat", Line("-1_RESET"));
            Assert.Equal("ERROR_TimeSpanFormat", Line("x_RESET"));
            Assert.Equal("ERROR_TildeFormat", Line("~0_RESET~"));
            Assert.Equal("ERROR_TildeFormat", Line("0_RESET~"));
            Assert.Equal("ERROR_NoLineContent", Line(""));
            Assert.Equal("ERROR_PrintKeyFormat", Key("PRINT X5"));
            Assert.Equal("ERROR_PrintKeyFormat", Key("PRINT RA"));
            Assert.Equal("ERROR_WaitKeyFormat", Key("WAIT R5"));
            Assert.Equal("ERROR_WaitKeyFormat", Key("WAIT X5 = 1"));
            Assert.Equal("ERROR_SetKeyFormat", Key("SET X5 = 1"));
            // None of the format errors above write to the log.
            Assert.Equal(new string[0], LogLines());

            // INIT and CLEAR log their line before rejecting an unknown word.
            Assert.Equal("ERROR_InitKeyFormat", Key("INIT ALL"));
            Assert.Equal("ERROR_ClearKeyFormat", Key("CLEAR ALL"));
            Assert.Equal(new[] { "INIT ALL", "CLEAR ALL" }, LogLines());
        }

        [Fact]
        public void Comment_IsCutFromTheLine()
        {
            // With the comment cut, nothing is left before an underscore.
            Assert.Equal("ERROR_UnderlineFormat", Line("// 0_RESET"));
            Line("0_PRINT R5 // 0_RESET");

            // R5 is read when the assertion runs, because earlier tests may have changed it.
            Assert.Equal(new[] { "R5 = " + Cnc.PLC.RRegister[5] }, LogLines());
        }
    }
}
