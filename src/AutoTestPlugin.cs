using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.IPlugins
{
    /// <summary>
    /// the plug-in as the MMI loads it
    /// </summary>
    public class AutoTestPlugin
    {
        #region member
        AutotestThread m_AutotestThread = new AutotestThread();
        RecordFunction m_RecordFunction;
        #endregion

        #region public
        /// <summary>
        /// record the keys in record mode, else run the auto test
        /// </summary>
        public void Start()
        {
            // Each start runs either recording or the test thread, never both. m_RecordFunction
            // stays null outside record mode.
            if (AutoTest.isRecordMode)
            {
                m_RecordFunction = new RecordFunction();
            }
            else
            {
                // A background thread does not keep the process alive when it exits.
                Thread thread = new Thread(m_AutotestThread.run);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void KeyDown(KeyEventArgs e)
        {
            RD.Key_StateMachine(e);
            if (AutoTest.isRecordMode)
            {
                // m_RecordFunction exists only if Start ran while record mode was on. Turning the
                // flag off later (SkipRecordMode, ExitRecordMode) stops recording here.
                m_RecordFunction.ParserKeyCode(e);
            }
        }

        public void PauseResume()
        {
            m_AutotestThread.PauseResume();
        }

        public void SplitScript()
        {
            if (m_RecordFunction != null)
            {
                m_RecordFunction.SplitScript();
            }
        }
        #endregion
    }
}
