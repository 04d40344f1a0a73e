/*
 * Detects the board the program runs on once per process, exposes what it found through static
 * properties, and routes backlight, LCD resolution, reboot and temperature requests to the
 * matching hardware layer. A static field initializer builds the single instance. Its constructor
 * reads the CPU type, hardware ID, kernel version and primary screen size into static fields,
 * which the flag properties then only read. When WinOS.Ver reports 5, the platform API calls are
 * skipped and fixed defaults are used. The CPU type decides whether backlight calls go to the CNC
 * hardware layer or to PlatformAPI.
 */
using System;
using OpenNETCF.Win32;
using Calleno.MMICommon.PlatformEnum;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon
{
    class Platform
    {

        #region ----- Define -----

        private static CPUType m_CPUType;
        private static PlatformType m_PlatformType;
        private static NKVersionClass.NKVersion m_NKVer;
        private static int m_nScrWidth;
        private static int m_nScrHeight;
        /// <summary>
        /// Set from the screen bounds at startup, and changed afterwards only by a successful
        /// SetLcdResolution.
        /// </summary>
        private static ScrResolution m_ScrResolution;
        #endregion

        #region ----- APIs -----
        /// <summary>
        /// Probes for support by reading the current resolution: any result other than success
        /// means false, and the width and height it reads are discarded.
        /// </summary>
        internal static Boolean isSupportSetLcdResolution()
        {
            PAPI_LcdResResult iPAPIResult;
            UInt32 pdwWidth = 0, pdwHeight = 0;

            iPAPIResult = PlatformAPI.GetLcdResolution(ref pdwWidth, ref pdwHeight);
            if (iPAPIResult != PAPI_LcdResResult.PAPI_LcdRes_SUCCESS)
                return false;
            return true;
        }

        internal static PAPI_LcdResResult SetLcdResolution(ScrResolution newResolution)
        {
            PAPI_LcdResResult iPAPIResult = PAPI_LcdResResult.PAPI_LcdRes_INVALID;
            // Only the three listed sizes reach PlatformAPI; any other value, such as Custom,
            // makes no call and returns PAPI_LcdRes_INVALID.
            switch (newResolution)
            {
                case ScrResolution.E1024x768:
                    iPAPIResult = PlatformAPI.SetLcdResolution(1024, 768);
                    break;
                case ScrResolution.E800x600:
                    iPAPIResult = PlatformAPI.SetLcdResolution(800, 600);
                    break;
                case ScrResolution.E800x480:
                    iPAPIResult = PlatformAPI.SetLcdResolution(800, 480);
                    break;
            }

            // The cached enum changes only on success; m_nScrWidth and m_nScrHeight keep the
            // values read at startup.
            if (iPAPIResult == PAPI_LcdResResult.PAPI_LcdRes_SUCCESS)
                m_ScrResolution = newResolution;

            return iPAPIResult;
        }

        internal static void BackLightOn()
        {
            // ATOM, LX and VX boards drive the panel through the CNC hardware layer, PCA6773
            // boards get no call, and every other CPU type, Unknow included, goes to PlatformAPI.
            switch (CPU)
            {
                case CPUType.ATOM:
                case CPUType.LX:
                case CPUType.VX:
                    OpenCNC.Cnc.Hardware.OnPanelBacklight();
                    break;
                case CPUType.PCA6773:
                    break;
                default:
                    PlatformAPI.BackLightOn();
                    break;
            }
        }

        internal static void BackLightOff()
        {
            // In RD mode the backlight is never switched off, so the method returns before any
            // hardware dispatch.
            if (MMICommon.Tools.RD.isRdMode)
                return;
            switch (CPU)
            {
                case CPUType.ATOM:
                case CPUType.LX:
                case CPUType.VX:
                    OpenCNC.Cnc.Hardware.OffPanelBacklight();
                    break;
                case CPUType.PCA6773:
                    break;
                default:
                    PlatformAPI.BackLightOff();
                    break;
            }
        }

        internal static void CncBackLightOn()
        {
            // Unlike BackLightOn, this skips the CPU check and always uses the CNC hardware layer.
            OpenCNC.Cnc.Hardware.OnPanelBacklight();
        }

        internal static void CncBackLightOff()
        {
            OpenCNC.Cnc.Hardware.OffPanelBacklight();
        }
        internal static void SoftReboot()
        {
            const Int32 POWER_STATE_RESET = 0x800000;
            PAPI_STATUS iPAPIResult;
            iPAPIResult = PlatformAPI.Reboot();
            // Falls back to the OS power-state reset only for these two error codes; success or
            // any other status returns without a second attempt.
            if (iPAPIResult == PAPI_STATUS.PAPI_EINVALID ||
                iPAPIResult == PAPI_STATUS.PAPI_ELASTERROR)
            {
                WinApi.SetSystemPowerState(null, POWER_STATE_RESET, 0);
            }
        }
        #endregion

        internal static CPUType CPU          { get { return m_CPUType; } }
        internal static Boolean isARM        { get { if (m_PlatformType == PlatformType.ARM) return true; else return false; } }
        internal static Boolean isX86        { get { if (m_PlatformType == PlatformType.X86) return true; else return false; } }

        internal static Boolean isATOM       { get { if (m_CPUType == CPUType.ATOM) return true; else return false; } }
        internal static Boolean isLX         { get { if (m_CPUType == CPUType.LX) return true; else return false; } }
        internal static Boolean is6773       { get { if (m_CPUType == CPUType.PCA6773) return true; else return false; } }
        internal static Boolean isSupportIOScan
        {
            get
            {
                // Same test as isHHB: true only when ReadHardwareID mapped code 0x03 or 0x06.
                if (m_HW_ID == HW_ID._HHB)
                    return true;
                else
                    return false;
            }
        }

        internal static Boolean isAM35X      { get { if (m_CPUType == CPUType.AM35x) return true; else return false; } }
        internal static Boolean isAM335X     { get { if (m_CPUType == CPUType.AM335x) return true; else return false; } }
        internal static Boolean isIMX6       { get { if (m_CPUType == CPUType.iMX6) return true; else return false; } }
        internal static Boolean isSupportDiskWriteThrough
        {
            get
            {
                // Constant false on every platform.
                return false;
            }
        }

        internal static Boolean isHHB
        {
            get
            {
                if (m_HW_ID == HW_ID._HHB)
                    return true;
                else
                    return false;
            }
        }

        /// <summary> ----- 讀取主機板上 CPU 溫度 ----- </summary>
        internal static int CPUTemperature
        {
            get
            {
                // On WinOS version 5 the reading comes from the CNC hardware layer instead of
                // PlatformAPI.
                if (MMICommon.Tools.WinOS.Ver == 5)
                    return OpenCNC.Cnc.Hardware.CPUTemperature;

                int iTemperature = 0;
                PAPI_STATUS iRet = PlatformAPI.GetCpuTemperture(ref iTemperature);
                // A failed read returns 0, which callers cannot tell apart from a real reading of
                // zero.
                if (iRet != PAPI_STATUS.PAPI_SUCCESS)
                    return 0;
                return iTemperature;
            }
        }

        /// <summary> ----- 讀取系統 CPU 溫度 ----- </summary>
        internal static int RemoteCPUTemperature
        {
            get { return OpenCNC.Cnc.Hardware.CPUTemperature; }
        }

        /// <summary> ----- 讀取系統主機板 溫度 ----- </summary>
        internal static int RemoteSystemTemperature
        {
            get { return OpenCNC.Cnc.Hardware.SystemTemperature; }
        }
        internal static NKVersionClass.NKVersion NKVer        { get { return m_NKVer;           } }
        internal static ScrResolution            ScrResolution{ get { return m_ScrResolution;   } }
        internal static int                      nScrWidth    { get { return m_nScrWidth;       } }
        internal static int                      nScrHeight   { get { return m_nScrHeight;      } }

        /// <summary>
        /// This initializer must stay above m_Platform. Static field initializers run in textual
        /// order, so if it came after, it would reset the ID that the constructor's ReadHardwareID
        /// had just set back to Unknow.
        /// </summary>
        static HW_ID m_HW_ID = HW_ID.Unknow;

        /// <summary>
        /// Creating this instance runs the private constructor, the only place the static fields
        /// are filled; nothing in the class reads the instance itself.
        /// </summary>
        static Platform m_Platform = new Platform();
        Platform()
        {
            ReadHardware();
            ReadNKInfo();
            GetResolution();
        }

        void ReadHardware()
        {
            // On WinOS version 5 the registry and platform API are skipped: CPU is Unknow,
            // platform is X86, and ReadHardwareID is not called, so m_HW_ID stays Unknow.
            if (MMICommon.Tools.WinOS.Ver == 5)
            {
                m_CPUType = CPUType.Unknow;
                m_PlatformType = PlatformType.X86;
                return;
            }

            ReadPlatformReg();

            string szMainBoardPlatformName = "";
            int iBufferLen = 0;
            // The board ID is requested with a 32-character limit. The four names below must match
            // exactly, and each match reads the hardware ID and returns without consulting the CNC
            // layer.
            PlatformAPI.GetBaseBoardID(ref szMainBoardPlatformName, 32, ref iBufferLen);
            switch (szMainBoardPlatformName)
            {
                case "AM35x":
                    m_CPUType = CPUType.AM35x;
                    ReadHardwareID();
                    return;
                case "AM335x":
                    m_CPUType = CPUType.AM335x;
                    ReadHardwareID();
                    return;
                case "AM3354":
                    m_CPUType = CPUType.AM3354;
                    ReadHardwareID();
                    return;
                case "i.MX6":
                    m_CPUType = CPUType.iMX6;
                    ReadHardwareID();
                    return;
            }

            // Any other board name, including an empty result, falls back to the CNC hardware
            // layer's name. For example, "IPC-LX800" gives LX, and unlisted names give Unknow.
            szMainBoardPlatformName = OpenCNC.Cnc.Hardware.MainBoardPlatformName;
            switch (szMainBoardPlatformName)
            {
                case "IPC-N450-AD":
                case "IPC-N450-AE":
                    m_CPUType = CPUType.ATOM;
                    break;
                case "IPC-LX600":
                case "IPC-LX800":
                case "IPC-LX900":
                case "STLX800":
                case "STLX900":
                    m_CPUType = CPUType.LX;
                    break;
                case "STVX800":
                    m_CPUType = CPUType.VX;
                    break;
                case "PCA-6773":
                    m_CPUType = CPUType.PCA6773;
                    break;
                default:
                    m_CPUType = CPUType.Unknow;
                    break;

            }

            // The hardware ID is read on this path too, whatever CPU type was chosen.
            ReadHardwareID();
        }

        void ReadPlatformReg()
        {
            String platform = "";
            OpenNETCF.Win32.RegistryKey HardwareKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("Hardware", true);
            object osPlatform = HardwareKey.GetValue("Platform");
            if (osPlatform != null) platform = osPlatform.ToString();
            HardwareKey.Close();

            // Only the exact string ARM selects ARM; a missing value leaves platform empty and,
            // like any other string, gives X86.
            switch (platform)
            {
                case "ARM":
                    m_PlatformType = PlatformType.ARM;
                    break;
                default:
                    m_PlatformType = PlatformType.X86;
                    break;
            }
        }

        void ReadNKInfo()
        {
            if (MMICommon.Tools.WinOS.Ver == 5)
            {
                m_NKVer = new NKVersionClass.NKVersion(0, 0, 0, 0);
                return;
            }

            int nNKVer = 0;
            PlatformAPI.PlatformVersion(ref nNKVer);

            int nRelVer = 0;
            int nTestVer = 0;
            RegistryKey IdentKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("Ident", false);
            object NKRelVer = IdentKey.GetValue("NKRelVer");
            // A missing NKRelVer or NKTestVer leaves 0, while a present value that does not parse
            // as an integer makes Convert.ToInt32 throw a FormatException.
            if (NKRelVer != null) nRelVer = Convert.ToInt32(NKRelVer.ToString());
            object NKTestVer = IdentKey.GetValue("NKTestVer");
            if (NKTestVer != null) nTestVer = Convert.ToInt32(NKTestVer.ToString());
            IdentKey.Close();
            // Major and minor are packed into one integer: for example, 650 becomes major 6 and
            // minor 50.
            m_NKVer = new NKVersionClass.NKVersion(nNKVer / 100, nNKVer % 100, nRelVer, nTestVer);
        }

        void ReadHardwareID()
        {
            // Starts at UInt32.MaxValue. Only PAPI_EINVALID returns early, so after any other
            // failure the value still reaches the switch, where an unchanged MaxValue falls to
            // default.
            UInt32 pdwHW_ID = UInt32.MaxValue;
            PAPI_STATUS iResult = PlatformAPI.GetHW_ID(ref pdwHW_ID);
            if (iResult == PAPI_STATUS.PAPI_EINVALID)
                return;

            // Both 0x03 and 0x06 map to HHB. Codes not listed leave m_HW_ID as it was, which is
            // Unknow at startup.
            switch (pdwHW_ID)
            {
                case 0x00:
                    m_HW_ID = HW_ID._3A6Av1;
                    break;
                case 0x10:
                    m_HW_ID = HW_ID._3A6Av2;
                    break;
                case 0x01:
                    m_HW_ID = HW_ID._3B6Bv1;
                    break;
                case 0x11:
                    m_HW_ID = HW_ID._3B6Bv2;
                    break;
                case 0x02:
                    m_HW_ID = HW_ID._30GM;
                    break;
                case 0x03:
                case 0x06:
                    m_HW_ID = HW_ID._HHB;
                    break;
                case 0x04:
                    m_HW_ID = HW_ID._21A;
                    break;
                case 0x05:
                    m_HW_ID = HW_ID._11B;
                    break;
                case 0x0B:
                    m_HW_ID = HW_ID._21AH;
                    break;
                case 0x08:
                    m_HW_ID = HW_ID._HC;
                    break;
                case 0x09:
                    m_HW_ID = HW_ID._4in1;
                    break;
                case 0x12:
                    m_HW_ID = HW_ID._FC;
                    break;
                case 0x15:
                    m_HW_ID = HW_ID._FCM3;
                    break;
                default:
                    break;
            }
        }
        void GetResolution()
        {
            // Reads the primary screen bounds once. Only exact 800x600, 1024x768 and 800x480 get a
            // named enum; anything else, such as 1280x800, becomes Custom, while the raw width and
            // height are still kept.
            System.Drawing.Rectangle iScreenBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            m_nScrWidth = iScreenBounds.Width;
            m_nScrHeight = iScreenBounds.Height;

            if (m_nScrWidth == 800 && m_nScrHeight == 600)
                m_ScrResolution = ScrResolution.E800x600;
            else if (m_nScrWidth == 1024 && m_nScrHeight == 768)
                m_ScrResolution = ScrResolution.E1024x768;
            else if (m_nScrWidth == 800 && m_nScrHeight == 480)
                m_ScrResolution = ScrResolution.E800x480;
            else
                m_ScrResolution = ScrResolution.Custom;
        }


    }
}
