using System.Windows.Forms;

namespace Calleno.MMICommon.Tools
{
    //validata how user input keys 
    class CmdKeys
    {
       //Member
        Keys[] m_Keys;
        int m_nKeyState;
        Handler m_Cmd;
        //**********************************************************************
        public delegate void Handler();
        //**********************************************************************
        //Pulish Function
        //Construct
        public CmdKeys(Handler cmd, Keys[] keys)
        {
            m_nKeyState = 0;
            m_Cmd = cmd;
            m_Keys = keys;
        }
        //State Machine
        public void StateMachine(KeyEventArgs e)
        {
            if (e.KeyCode == m_Keys[m_nKeyState])
            {
                if (m_nKeyState == m_Keys.Length - 1)
                {
                    m_Cmd();
                    m_nKeyState = 0;
                    return;
                }
                m_nKeyState++;
            }
            else
            {
                if (e.KeyCode == m_Keys[0])
                {
                    m_nKeyState = 1;
                }
                else
                {
                    m_nKeyState = 0;
                }
            }
        }
    }
}
