using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{
    static class OPLogKeysConverter
    {
        #region external method
        [DllImport("Coredll.dll", SetLastError = true)]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        private const int KEYEVENTF_EXTENDEDKEY = 0x1;
        private const int KEYEVENTF_KEYUP = 0x2;
        private const int KEYEVENTF_KEYDOWN = 0;
        #endregion

        #region convert
        /*****CONVERT****/
        internal static OPLogKeys ConvertFrom(object value)
        {
            if (value is Keys || value is uint)
            {
                uint uiKeyValue = (value is uint) ? (uint)value : (uint)(int)value;
                ushort nModKeys = (ushort)((uiKeyValue >> 8) & 0xff00);
                ushort nOrgKeys = (ushort)(uiKeyValue & 0x00ff);

                return (OPLogKeys)(nModKeys | nOrgKeys);
            }
            else if (value is OPLogKeys || value is ushort)
            {
                return (OPLogKeys)value;
            }
            else
            {
                return (OPLogKeys)0;
            }
            
        }
        internal static string ConvertToString(OPLogKeys value)
        {
            string szScript = "";
            if ((ushort)((int)value & 0x0100) == 0x0100)
            {
                szScript += "Sft+";
            }
            if ((ushort)((int)value & 0x0200) == 0x0200)
            {
                szScript += "Ctr+";
            }
            if ((ushort)((int)value & 0x0400) == 0x0400)
            {
                szScript += "Alt+";
            }
            ushort nOrgKeys = (ushort)((int)value & 0x00ff);
            if (nOrgKeys >= (ushort)OPLogKeys.NUMBER0 && nOrgKeys <= (ushort)OPLogKeys.NUMBER9)
            {
                szScript += (nOrgKeys - (ushort)OPLogKeys.NUMBER0).ToString();
                return szScript;
            }
            else if (nOrgKeys >= (ushort)OPLogKeys.NUMPAD0 && nOrgKeys <= (ushort)OPLogKeys.NUMPAD9)
            {
                szScript += "N" + (nOrgKeys - (ushort)OPLogKeys.NUMPAD0).ToString();
                return szScript;
            }
            switch ((OPLogKeys)nOrgKeys)
            {
                case OPLogKeys.NUMLOCK:
                    szScript += "NumL"; break;
                case OPLogKeys.SCROLL:
                    szScript += "ScrL"; break;
                case OPLogKeys.CAPSLOCK:
                    szScript += "CapL"; break;
                case OPLogKeys.DIVIDE:
                    szScript += "N/"; break;
                case OPLogKeys.MULTIPLY:
                    szScript += "N*"; break;
                case OPLogKeys.SUBTRACT:
                    szScript += "N-"; break;
                case OPLogKeys.ADD:
                    szScript += "N+"; break;
                case OPLogKeys.DECIMAL:
                    szScript += "N."; break;
                case OPLogKeys.CONTROL:
                    szScript += "CtrlKey"; break;

                //控制字符所对应的标示符
                case OPLogKeys.LCONTROL:
                    szScript += "LCtrl"; break;
                case OPLogKeys.RCONTROL:
                    szScript += "RCtrl"; break;
                case OPLogKeys.LMENU:
                    szScript += "LAlt"; break;
                case OPLogKeys.RMENU:
                    szScript += "RAlt"; break;
                case OPLogKeys.OEM_PLUS:
                    szScript += "="; break;
                //根据T+M转化而来
                case OPLogKeys.LSHIFT:
                    szScript += "LShift"; break;
                case OPLogKeys.RSHIFT:
                    szScript += "RShift"; break;
                case OPLogKeys.OEM_1:
                    szScript += ";"; break;
                case OPLogKeys.OEM_COMMA:
                    szScript += ","; break;
                case OPLogKeys.OEM_MINUS:
                    szScript += "-"; break;
                case OPLogKeys.OEM_PERIOD:
                    szScript += "."; break;
                case OPLogKeys.OEM_2:
                    szScript += "/"; break;
                case OPLogKeys.OEM_3:
                    szScript += "`"; break;
                case OPLogKeys.OEM_4:
                    szScript += "["; break;
                case OPLogKeys.OEM_5:
                    szScript += @"\"; break;
                case OPLogKeys.OEM_6:
                    szScript += "]"; break;
                case OPLogKeys.OEM_7:
                    szScript += "'"; break;

                //支持WK9的控制键
                case OPLogKeys.FENUNEXT:
                    szScript += "FenuNext"; break;
                case OPLogKeys.SHIFT:
                    szScript += "ShiftKey"; break;
                case OPLogKeys.MENU:
                    szScript += "AltKey"; break;

                default:
                    try
                    {
                        szScript += ((OPLogKeys)nOrgKeys).ToString();
                    }
                    catch
                    {
                        szScript += string.Format("Kx{0,02:X}", nOrgKeys);
                    }
                    break;
            }
            return szScript;
        }

        internal static bool ScriptToSendVKCode(string szScript)
        {
            szScript = szScript.ToUpper();

            bool bSFT = false;
            bool bCTR = false;
            bool bALT = false;
            int nIndex = -1;

            OPLogKeys osKeys = 0;
            nIndex = szScript.IndexOf("SFT+");
            if (nIndex > -1)
            {
                bSFT = true;
                szScript = szScript.Remove(nIndex, 4);
            }
            nIndex = szScript.IndexOf("CTR+");
            if (nIndex > -1)
            {
                bCTR = true;
                szScript = szScript.Remove(nIndex, 4);
            }
            nIndex = szScript.IndexOf("ALT+");
            if (nIndex > -1)
            {
                bALT = true;
                szScript = szScript.Remove(nIndex, 4);
            }

            switch (szScript)
            {
                case "0": osKeys = OPLogKeys.NUMBER0; break;
                case "1": osKeys = OPLogKeys.NUMBER1; break;
                case "2": osKeys = OPLogKeys.NUMBER2; break;
                case "3": osKeys = OPLogKeys.NUMBER3; break;
                case "4": osKeys = OPLogKeys.NUMBER4; break;
                case "5": osKeys = OPLogKeys.NUMBER5; break;
                case "6": osKeys = OPLogKeys.NUMBER6; break;
                case "7": osKeys = OPLogKeys.NUMBER7; break;
                case "8": osKeys = OPLogKeys.NUMBER8; break;
                case "9": osKeys = OPLogKeys.NUMBER9; break;
                case "N0": osKeys = OPLogKeys.NUMPAD0; break;
                case "N1": osKeys = OPLogKeys.NUMPAD1; break;
                case "N2": osKeys = OPLogKeys.NUMPAD2; break;
                case "N3": osKeys = OPLogKeys.NUMPAD3; break;
                case "N4": osKeys = OPLogKeys.NUMPAD4; break;
                case "N5": osKeys = OPLogKeys.NUMPAD5; break;
                case "N6": osKeys = OPLogKeys.NUMPAD6; break;
                case "N7": osKeys = OPLogKeys.NUMPAD7; break;
                case "N8": osKeys = OPLogKeys.NUMPAD8; break;
                case "N9": osKeys = OPLogKeys.NUMPAD9; break;

                //支援左右Ctrl
                case "LCTRL":
                    osKeys = OPLogKeys.LCONTROL;
                    break;
                case "RCTRL":
                    osKeys = OPLogKeys.RCONTROL;
                    break;
                case "LALT":
                    osKeys = OPLogKeys.LMENU;
                    break;
                case "RALT":
                    osKeys = OPLogKeys.RMENU;
                    break;
                case "LSHIFT":
                    osKeys = OPLogKeys.LSHIFT;
                    break;
                case "RSHIFT":
                    osKeys = OPLogKeys.RSHIFT;
                    break;
                case "NUML": osKeys = OPLogKeys.NUMLOCK; break;
                case "SCRL": osKeys = OPLogKeys.SCROLL; break;
                case "CAPL": osKeys = OPLogKeys.CAPSLOCK; break;
                case "N/": osKeys = OPLogKeys.DIVIDE; break;
                case "N*": osKeys = OPLogKeys.MULTIPLY; break;
                case "N-": osKeys = OPLogKeys.SUBTRACT; break;
                case "N+":
                case "+":
                    osKeys = OPLogKeys.ADD;
                    break;
                case "N.": osKeys = OPLogKeys.DECIMAL; break;

                case ";":
                case "SEMICOLON": osKeys = OPLogKeys.OEM_1; break;
                case "=":
                    osKeys = OPLogKeys.OEM_PLUS;
                    break;
                case ",": osKeys = OPLogKeys.OEM_COMMA; break;
                case "-": osKeys = OPLogKeys.OEM_MINUS; break;
                case ".": osKeys = OPLogKeys.OEM_PERIOD; break;
                case "/": osKeys = OPLogKeys.OEM_2; break;
                case "`": osKeys = OPLogKeys.OEM_3; break;
                case "[": osKeys = OPLogKeys.OEM_4; break;
                case @"\": osKeys = OPLogKeys.OEM_5; break;
                case "]": osKeys = OPLogKeys.OEM_6; break;
                case "'": osKeys = OPLogKeys.OEM_7; break;

                //支持WK9的控制键
                case "CTRLKEY":
                    osKeys = OPLogKeys.CONTROL;
                    break;
                case "ALTKEY":
                    osKeys = OPLogKeys.MENU;
                    break;
                case "SHIFTKEY":
                    osKeys = OPLogKeys.SHIFT;
                    break;
                case "FENUNEXT":
                    osKeys = OPLogKeys.FENUNEXT;
                    break;

                //修改字符串匹配
                case "ESC":
                    osKeys = OPLogKeys.ESCAPE;
                    break;
                case "PAGE UP":
                    osKeys = OPLogKeys.PAGEUP;
                    break;
                case "PAGE DOWN":
                    osKeys = OPLogKeys.PAGEDOWN;
                    break;
                case "DEL":
                    osKeys = OPLogKeys.DELETE;
                    break;

                default:
                    try
                    {
                        osKeys = (OPLogKeys)Enum.Parse(
                            typeof(OPLogKeys), szScript, true);
                    }
                    catch
                    {
                        osKeys = 0;
                        return false;
                    }
                    break;
            }
            byte bVK = 0;
            try
            {
                bVK = (byte)osKeys;
            }
            catch
            {
                return false;
            }
            if (bVK >= 'A' && bVK <= 'Z')
            {
                bSFT = true;
            }
            //如果Shift Key被指定了，按下Shift Key
            if (bSFT) { keybd_event((byte)OPLogKeys.SHIFT, 0, KEYEVENTF_KEYDOWN, 0); }
            //如果Ctr Key被指定了，按下Ctr Key
            if (bCTR) { keybd_event((byte)OPLogKeys.CONTROL, 0, KEYEVENTF_KEYDOWN, 0); }
            //如果Alt Key被指定了，按下Alt Key
            if (bALT) { keybd_event((byte)OPLogKeys.MENU, 0, KEYEVENTF_KEYDOWN, 0); }
            //按下要求Key
            keybd_event(bVK, 0, KEYEVENTF_KEYDOWN, 0);

            keybd_event(bVK, 0, KEYEVENTF_KEYUP, 0);
            //如果Shift Key被指定了，释放Shift Key
            if (bSFT) { keybd_event((byte)OPLogKeys.SHIFT, 0, KEYEVENTF_KEYUP, 0); }
            //如果Ctr Key被指定了，释放Ctr Key
            if (bCTR) { keybd_event((byte)OPLogKeys.CONTROL, 0, KEYEVENTF_KEYUP, 0); }
            //如果Alt Key被指定了，释放Alt Key
            if (bALT) { keybd_event((byte)OPLogKeys.MENU, 0, KEYEVENTF_KEYUP, 0); }
            return true;
        }
        #endregion
    }
}
