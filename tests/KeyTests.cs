using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Xunit;

namespace Tests
{
    public class KeyTests
    {
        [Fact]
        public void ConvertFrom_KeysWithShiftAndControl_KeepsBoth()
        {
            OPLogKeys key = OPLogKeysConverter.ConvertFrom(Keys.S | Keys.Shift | Keys.Control);

            // The expected value fixes the combined code, so both modifiers must survive
            // conversion alongside S.
            Assert.Equal((OPLogKeys)0x0353, key);
            // Shift is named before Control in the text form.
            Assert.Equal("Sft+Ctr+S", OPLogKeysConverter.ConvertToString(key));
        }

        [Fact]
        public void ConvertToString_NamesDigitsNumpadOemAndFKeys()
        {
            Assert.Equal("7", OPLogKeysConverter.ConvertToString(OPLogKeys.NUMBER7));
            Assert.Equal("N5", OPLogKeysConverter.ConvertToString(OPLogKeys.NUMPAD5));
            Assert.Equal(";", OPLogKeysConverter.ConvertToString(OPLogKeys.OEM_1));
            Assert.Equal("F12", OPLogKeysConverter.ConvertToString(OPLogKeys.F12));
        }

        [Fact]
        public void ScriptToSendVKCode_WordThatIsNoKey_IsFalse()
        {
            // One word that names no key makes the whole script false.
            Assert.False(OPLogKeysConverter.ScriptToSendVKCode("CTR+NOKEY"));
        }

        [Fact]
        public void CmdKeys_FiresAtTheLastKey_AndAWrongKeyStartsOver()
        {
            int nFired = 0;
            CmdKeys cmdKeys = new CmdKeys(() => nFired++, new[] { Keys.Up, Keys.Up, Keys.Down });
            // Left breaks the first Up, Up. The closing Up, Up leaves the sequence one key short
            // of firing.
            List<Keys> keys = new List<Keys> { Keys.Up, Keys.Up, Keys.Left, Keys.Down, Keys.Up, Keys.Up };

            foreach (Keys key in keys)
            {
                cmdKeys.StateMachine(new KeyEventArgs(key));
            }
            Assert.Equal(0, nFired);

            cmdKeys.StateMachine(new KeyEventArgs(Keys.Down));
            Assert.Equal(1, nFired);
            // After firing, the sequence starts over, so a second Down alone does nothing.
            cmdKeys.StateMachine(new KeyEventArgs(Keys.Down));
            Assert.Equal(1, nFired);
        }
    }
}
