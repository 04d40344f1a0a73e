/*
 * Wraps a platform driver, reached through one device handle, so managed code can read board and
 * CPU information, set the LCD resolution and backlight, read and write FRAM and raw memory, drive
 * LEDs and exchange digital I/O bits. The static constructor creates a holder object whose
 * constructor calls PlatformAPIInit, which opens the PAP1: device and sets the shared handle and
 * ready flag. Every public method except Init first checks that flag, fills a parameter struct on
 * the stack whose pointer fields aim at local variables, and sends it through PAP_IOCTL with a
 * code from PAP_CODE. Afterwards it copies any driver-written results into the caller's ref
 * arguments. A false I/O result becomes PAPI_STATUS.ERROR, otherwise the hr the driver wrote is
 * returned, while the two LCD methods map both cases onto PAPI_LcdResResult instead.
 */
namespace Calleno.MMICommon
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    /// <summary>
    /// All members are static, so the driver handle, the open count and the ready flag are shared
    /// by every caller in the process.
    /// </summary>
    internal class PlatformAPI
    {
        #region private Define
        /// <summary>
        /// Holder that ties PlatformAPIInit to its construction and PlatformAPIUninit to its
        /// finalization; the static constructor creates the single instance.
        /// </summary>
        private class PlatformAPIPowerLine
        {
            /// <summary>
            /// Holds PlatformAPIInit's result; Init returns it, and the finalizer calls
            /// PlatformAPIUninit only while it is true.
            /// </summary>
            internal bool m_bPlatformAPIInit;

            #region Object functions
            /// <summary>
            /// Runs during PlatformAPI's static constructor, so the open is attempted before any
            /// public method of the outer class executes.
            /// </summary>
            public PlatformAPIPowerLine()
            {
                m_bPlatformAPIInit = PlatformAPIInit();
            }
            /// <summary>
            /// Runs when the garbage collector finalizes the object, not from any code here.
            /// </summary>
            ~PlatformAPIPowerLine()
            {
                if (m_bPlatformAPIInit)
                {
                    PlatformAPIUninit();
                    // Clearing the flag keeps a repeated pass from lowering the open count a
                    // second time.
                    m_bPlatformAPIInit = false;
                }
            }
            #endregion


        };
        /// <summary>
        /// Holds the I/O control codes sent to the driver; they are readonly statics computed when
        /// the class is first used, so they are not compile-time constants and can't serve as
        /// switch case labels.
        /// </summary>
        internal static class PAP_CODE
        {
            /// <summary>
            /// Shifts the function number left by two and ORs in the fixed high part. For example
            /// CODE(2576) is 2576 &lt;&lt; 2 = 0x2840, ORed with 0x320000 to give 0x322840; the low
            /// two bits always stay zero.
            /// </summary>
            static int CODE(int Function)
            {
                return ((Function) << 2) | 0x320000;
            }
            public static readonly int PlatformVersion = CODE(2576);
            public static readonly int PlatformApiVersion = CODE(2577);
            public static readonly int GetBaseBoardID = CODE(2578);

            public static readonly int GetExtentionBoardID = CODE(2579);
            public static readonly int SetExtentionBoardID = CODE(2580);
            public static readonly int GetHW_ID = CODE(2581);
            public static readonly int DeviceBaseAddr = CODE(2582);
            /// <summary>
            /// Sent by GetBLVersion, whose method name differs from this code's name.
            /// </summary>
            public static readonly int GetBootLoaderVer = CODE(2583);

            public static readonly int GetLcdResolution = CODE(2584);
            public static readonly int SetLcdResolution = CODE(2585);

            /// <summary>
            /// Function numbers are not contiguous; the list jumps from 2585 to 2592, from 2608 to
            /// 2640 and from 2648 to 2672, so new codes can't be derived by counting.
            /// </summary>
            public static readonly int BackLightOn = CODE(2592);
            public static readonly int BackLightOff = CODE(2593);

            public static readonly int GetCpuTemperture = CODE(2594);
            public static readonly int FPGADownload = CODE(2595);

            public static readonly int FramReadByte = CODE(2596);
            public static readonly int FramWriteByte = CODE(2597);
            public static readonly int FramReadByteArray = CODE(2598);

            public static readonly int FramWriteByteArray = CODE(2599);
            public static readonly int FramReadLong = CODE(2600);
            public static readonly int FramWriteLong = CODE(2601);
            public static readonly int FramReadLongArray = CODE(2602);
            public static readonly int FramWriteLongArray = CODE(2603);

            public static readonly int FramLock = CODE(2604);
            public static readonly int FramUnlock = CODE(2605);
            public static readonly int FramSize = CODE(2606);
            public static readonly int FramLockStatus = CODE(2607);

            public static readonly int LEDSetStatus = CODE(2608);

            public static readonly int RawMemReadLong = CODE(2640);
            public static readonly int RawMemWriteLong = CODE(2641);
            public static readonly int Reboot = CODE(2642);
            public static readonly int ISRCallBack = CODE(2643);
            public static readonly int RawMemReadByte = CODE(2644);

            public static readonly int RawMemWriteByte = CODE(2645);
            public static readonly int RawMemReadWord = CODE(2646);
            public static readonly int RawMemWriteWord = CODE(2647);

            public static readonly int GetCpuClock = CODE(2648);
            public static readonly int IOBitArray = CODE(2672);
        }

        /// <summary>
        /// Success status; FAILED and the LCD result switches compare the driver's hr, cast to int,
        /// against it.
        /// </summary>
        const int SOK = 0;
        const uint E_FAIL = 0x80004005;

        const int MemoryErr = 1;
        const int ParamErr = 87;

        /// <summary>
        /// Status values the LCD methods single out: the read and write codes map to
        /// BootCFG_CorruptionErr, the third to NG.
        /// </summary>
        const int ERR_READ_BOOTCFG = 0x10000101;
        const int ERR_WRITE_BOOTCFG = 0x10000102;
        const int ERR_BOOTCFG_SIGN_VER = 0x10000103;

        /// <summary>
        /// Keeps the holder reachable for as long as the class is.
        /// </summary>
        static PlatformAPIPowerLine m_PlatformAPIPowerLine;
        /// <summary>
        /// Device handle from CreateFile that both PAP_IOCTL overloads use; it stays 0 until
        /// PlatformAPIInit opens the device.
        /// </summary>
        static int m_hDriver;
        /// <summary>
        /// Number of PlatformAPIInit calls not yet balanced by PlatformAPIUninit or by a failed
        /// first open; it is changed only through Interlocked.
        /// </summary>
        static int m_nDllLock;
        /// <summary>
        /// Becomes true once the device opens and gates every public method except Init; nothing in
        /// this class sets it back to false.
        /// </summary>
        static bool m_bPlatformAPIReady;

        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint OPEN_EXISTING = 3;
        const uint ERROR_SUCCESS = 0;

        /// <summary>
        /// Runs once, before the first static member access, so the open happens automatically;
        /// Init only reports its outcome.
        /// </summary>
        static PlatformAPI()
        {
            m_PlatformAPIPowerLine = new PlatformAPIPowerLine();
        }

        #endregion

        #region private Function

        /// <summary>
        /// Returns false only for SOK; MemoryErr, ParamErr and any other value all return true, the
        /// same as the default branch.
        /// </summary>
        private static bool FAILED(int hr)
        {
            switch (hr)
            {
                case SOK:
                    return false;
                case MemoryErr:
                    return true;
                case ParamErr:
                    return true;
                default:
                    return true;
            }
        }

        #region unsafe function
        /// <summary>
        /// Passes one buffer as both input and output, so the driver reads the parameter struct and
        /// writes its hr and results back into the same memory.
        /// </summary>
        unsafe static private bool PAP_IOCTL(int dwIoControlCode, int* pBuffer, int nBufferSize)
        {
            return WinApi.DeviceIoControl(m_hDriver, dwIoControlCode, (IntPtr)pBuffer, nBufferSize,
                    (IntPtr)pBuffer, nBufferSize, 0, 0);
        }
        /// <summary>
        /// For calls whose driver input and output are separate structs; a null input with size 0
        /// is used when the driver needs no input, as in GetLcdResolution.
        /// </summary>
        unsafe static private bool PAP_IOCTL(int dwIoControlCode, int* pBufferIn, int nBufferInSize, int* pBufferOut,
                                        int nBufferOutSize)
        {
            return WinApi.DeviceIoControl(m_hDriver, dwIoControlCode, (IntPtr)pBufferIn, nBufferInSize,
                               (IntPtr)pBufferOut, nBufferOutSize, 0, 0);
        }
        #endregion

        /// <summary>
        /// Opens the driver only when the incremented count is 1. For example, the first call
        /// raises m_nDllLock to 1 and opens PAP1:, while a second call raises it to 2, skips the
        /// open and returns the ready flag. If the open fails, the count goes back to 0, so the
        /// next call sees 1 and tries again.
        /// </summary>
        static bool PlatformAPIInit()
        {
            int nDllLock = Interlocked.Increment(ref m_nDllLock);

            if (1 == nDllLock)
            {
                if (!m_bPlatformAPIReady)
                {
                    // Requests read and write access with no sharing, and succeeds only if the
                    // device already exists (OPEN_EXISTING).
                    m_hDriver = WinApi.CreateFile("PAP1:", GENERIC_READ | GENERIC_WRITE,
                                                  0, 0, OPEN_EXISTING, 0, 0);
                    // Success is judged by the last Win32 error being ERROR_SUCCESS rather than by
                    // the handle value returned.
                    int err = Marshal.GetLastWin32Error();
                    if (ERROR_SUCCESS != err)
                    {
                        // Undoes this call's increment so that the next PlatformAPIInit again sees
                        // a count of 1 and retries the open.
                        Interlocked.Decrement(ref m_nDllLock);
                        return false;
                    }
                    m_bPlatformAPIReady = true;
                }
            }

            // With a count above 1 nothing is opened, and the result is whatever an earlier open
            // left in the flag.
            return m_bPlatformAPIReady;
        }

        /// <summary>
        /// Lowers the count raised by PlatformAPIInit; m_hDriver is not closed and
        /// m_bPlatformAPIReady keeps its value.
        /// </summary>
        static void PlatformAPIUninit()
        {
            Interlocked.Decrement(ref m_nDllLock);
        }

        #endregion

        #region Public Function

        /// <summary>
        /// Reports whether the open done by the static constructor succeeded and never retries it;
        /// false is returned if the holder field is unset.
        /// </summary>
        public static bool Init()
        {
            if (m_PlatformAPIPowerLine == null)
            {
                return false;
            }

            return m_PlatformAPIPowerLine.m_bPlatformAPIInit;
        }

        /// <summary>
        /// Shows the pattern most methods follow: check readiness, preset hr, point the struct at a
        /// stack local, send the struct, then read the local back. nVersion changes only when the
        /// I/O call succeeds.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS PlatformVersion(ref Int32 nVersion)
        {
            // Without an open device the method returns E_FAIL before the driver is touched.
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_PlatformVersionParams Params = new PlatformApiStruct.PAP_PlatformVersionParams();
            // Presetting hr means that if the driver succeeds without writing a status, the caller
            // sees E_FAIL rather than the struct's zero default.
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            uint ulVersion;
            // The driver writes the version into this stack local through the pointer, and the
            // local is read back right after the call.
            Params.lpnVersion = &ulVersion;

            // &Params needs no fixed statement because Params is a local struct; Marshal.SizeOf
            // supplies the byte count given to the driver.
            bool bRes = PAP_IOCTL(PAP_CODE.PlatformVersion, (int*)&Params, Marshal.SizeOf(Params));

            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            // Unchecked uint-to-int cast that keeps the bit pattern, so 0x80000000 comes back as
            // -2147483648.
            nVersion = (Int32)(*Params.lpnVersion);
            return Params.hr;
        }

        /// <summary>
        /// Follows the same flow as PlatformVersion, using its own code and struct.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS PlatformApiVersion(ref Int32 nApiVersion)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_PlatformApiVersionParams Params =
                                            new PlatformApiStruct.PAP_PlatformApiVersionParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            uint ulApiVersion;
            Params.lpnApiVersion = &ulApiVersion;

            bool bRes = PAP_IOCTL(PAP_CODE.PlatformApiVersion, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nApiVersion = (Int32)(*Params.lpnApiVersion);
            return Params.hr;
        }

        /// <summary>
        /// Reads a string into an unmanaged block, converts it to a managed string and frees the
        /// block on both exits.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS GetBaseBoardID(ref string szBuffer, Int32 nBufferLength,
                                                                        ref int nLengthRead)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_GetBaseBoardIDParams Params = new PlatformApiStruct.PAP_GetBaseBoardIDParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            // Allocates two bytes per UTF-16 character read back by PtrToStringUni, so 16
            // characters take 32 bytes; the driver is told the character count, not the byte
            // count.
            Params.lpBuffer = Marshal.AllocHGlobal(nBufferLength * 2);
            Params.nBufferLength = (uint)nBufferLength;
            uint ulLengthRead;
            Params.lpnLengthRead = &ulLengthRead;

            bool bRes = PAP_IOCTL(PAP_CODE.GetBaseBoardID, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                // The block must be freed here as well, because the success path's free is never
                // reached after an early return.
                Marshal.FreeHGlobal(Params.lpBuffer);
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            // PtrToStringUni reads up to the first null character, so the string's length comes
            // from the data, and nLengthRead is returned separately from the driver's count.
            szBuffer = Marshal.PtrToStringUni(Params.lpBuffer);
            Marshal.FreeHGlobal(Params.lpBuffer);
            nLengthRead = (Int32)(*Params.lpnLengthRead);
            return Params.hr;
        }

        /// <summary>
        /// Same flow as GetBaseBoardID with the extension-board code.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS GetExtentionBoardID(ref string szBuffer,
                                                                        Int32 nBufferLength, ref int nLengthRead)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_GetExtentionBoardIDParams Params = new PlatformApiStruct.PAP_GetExtentionBoardIDParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.lpBuffer = Marshal.AllocHGlobal(nBufferLength * 2);
            //Marshal.AllocHGlobal fun请求一块没有类型的内存块，要使用它来分配字符串，需要把大小增加一倍。
            //否则：返回的字符串在内存的此刻大小后有半个字的残留字符。

            Params.nBufferLength = (uint)nBufferLength;
            uint ulLengthRead;
            Params.lpnLengthRead = &ulLengthRead;

            bool bRes = PAP_IOCTL(PAP_CODE.GetExtentionBoardID, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                Marshal.FreeHGlobal(Params.lpBuffer);
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            szBuffer = Marshal.PtrToStringUni(Params.lpBuffer);
            Marshal.FreeHGlobal(Params.lpBuffer);
            nLengthRead = (Int32)((*Params.lpnLengthRead));
            return Params.hr;
        }

        /// <summary>
        /// Copies szBuffer into a BSTR for the driver. nIDLength is taken from the caller as given,
        /// not computed from szBuffer.Length.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS SetExtentionBoardID(string szBuffer,
                                                                        Int32 nBufferLength, ref int nLengthWrite)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_SetExtentionBoardIDParams Params = new PlatformApiStruct.PAP_SetExtentionBoardIDParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.lpBuffer = Marshal.StringToBSTR(szBuffer);
            Params.nIDLength = (uint)nBufferLength;
            uint ulLengthWrite;
            Params.lpnLengthWrite = &ulLengthWrite;

            bool bRes = PAP_IOCTL(PAP_CODE.SetExtentionBoardID, (int*)&Params, Marshal.SizeOf(Params));
            // Freed right after the call and before the result check, so the BSTR is released on
            // both the failure and success paths.
            Marshal.FreeBSTR(Params.lpBuffer);
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            // Count that the driver reports, read back through the stack local.
            nLengthWrite = (Int32)((*Params.lpnLengthWrite));
            return Params.hr;
        }

        /// <summary>
        /// The unsigned result is returned as uint with no cast.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS GetHW_ID(ref uint nHW_ID)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_GetHW_IDParams Params = new PlatformApiStruct.PAP_GetHW_IDParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            uint nRet;
            Params.lpnHW_ID = &nRet;

            bool bRes = PAP_IOCTL(PAP_CODE.GetHW_ID, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nHW_ID = (*Params.lpnHW_ID);
            return Params.hr;
        }

        /// <summary>
        /// The device enum is converted to uint to select the device, and its base address comes
        /// back through a stack local.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS DeviceBaseAddr(PlatformApiEnum.PAPI_Device nDeviceID, ref uint nDeviceBaseAddr)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_DeviceBaseAddrParams Params = new PlatformApiStruct.PAP_DeviceBaseAddrParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nDeviceID = (uint)nDeviceID;
            uint nRet;
            Params.lpDeviceBaseAddr = &nRet;

            bool bRes = PAP_IOCTL(PAP_CODE.DeviceBaseAddr, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nDeviceBaseAddr = (*Params.lpDeviceBaseAddr);
            return Params.hr;
        }

        /// <summary>
        /// Sends PAP_CODE.GetBootLoaderVer; the uint result is cast to Int32, keeping its bit
        /// pattern.
        /// </summary>
        unsafe  public static PlatformApiEnum.PAPI_STATUS GetBLVersion(ref Int32 nVersion)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_GetBLVerParams Params = new PlatformApiStruct.PAP_GetBLVerParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            uint nRet;
            Params.lpnBLVersion = &nRet;

            bool bRes = PAP_IOCTL(PAP_CODE.GetBootLoaderVer, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nVersion = (Int32)(*Params.lpnBLVersion);
            return Params.hr;
        }
        unsafe public static PlatformApiEnum.PAPI_STATUS GetCpuClock(ref uint nCpuClock)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_GetCpuClockParams Params = new PlatformApiStruct.PAP_GetCpuClockParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            uint nRet;
            Params.lpnCpuClock=&nRet;
            bool bRes = PAP_IOCTL(PAP_CODE.GetCpuClock, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            // Reads nRet directly; Params.lpnCpuClock points at the same local, so this matches
            // reading through the pointer.
            nCpuClock = nRet;
            return Params.hr;
        }

        /// <summary>
        /// Output-only call: width and height are copied only when hr equals SOK, and on every
        /// other outcome the caller's values stay as they were.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_LcdResResult GetLcdResolution(ref uint nWidth, ref uint nHeight)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_LcdResResult.NG;
            }

            PlatformApiStruct.TWMQ_GetLcdResolutionParams_Out Params = new
                                        PlatformApiStruct.TWMQ_GetLcdResolutionParams_Out();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;

            // The null input with size 0 means no request data is sent, only the output struct.
            bool bRes = PAP_IOCTL(PAP_CODE.GetLcdResolution, null, 0, (int*)&Params, Marshal.SizeOf(Params));

            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_LcdResResult.NG;
            }
            // hr is cast to int to match the int status constants; ERR_BOOTCFG_SIGN_VER and any
            // unlisted code both give NG.
            switch ((int)Params.hr)
            {
                case SOK:
                    nWidth = Params.nWidth;
                    nHeight = Params.nHeight;
                    return PlatformApiEnum.PAPI_LcdResResult.OK;
                case ERR_READ_BOOTCFG:
                    return PlatformApiEnum.PAPI_LcdResResult.BootCFG_CorruptionErr;
                case ERR_WRITE_BOOTCFG:
                    return PlatformApiEnum.PAPI_LcdResResult.BootCFG_CorruptionErr;
                case ERR_BOOTCFG_SIGN_VER:
                    return PlatformApiEnum.PAPI_LcdResResult.NG;

                default:
                    return PlatformApiEnum.PAPI_LcdResResult.NG;
            }
        }

        /// <summary>
        /// Sends width and height in an input struct and reads the status from a separate output
        /// struct, using the same status mapping as GetLcdResolution.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_LcdResResult SetLcdResolution(uint nWidth, uint nHeight)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_LcdResResult.NG;
            }

            PlatformApiStruct.TWMQ_SetLcdResolutionParams_In Params_In = new
                                                PlatformApiStruct.TWMQ_SetLcdResolutionParams_In();
            PlatformApiStruct.TWMQ_SetLcdResolutionParams_Out Params_Out = new
                                                PlatformApiStruct.TWMQ_SetLcdResolutionParams_Out();

            Params_Out.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params_In.nWidth = nWidth;
            Params_In.nHeight = nHeight;

            bool bRes = PAP_IOCTL(PAP_CODE.SetLcdResolution, (int*)&Params_In, Marshal.SizeOf(Params_In),
                                 (int*)&Params_Out, Marshal.SizeOf(Params_Out));

            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_LcdResResult.NG;
            }
            switch ((int)Params_Out.hr)
            {
                case SOK:
                    return PlatformApiEnum.PAPI_LcdResResult.OK;
                case ERR_READ_BOOTCFG:
                    return PlatformApiEnum.PAPI_LcdResResult.BootCFG_CorruptionErr;
                case ERR_WRITE_BOOTCFG:
                    return PlatformApiEnum.PAPI_LcdResResult.BootCFG_CorruptionErr;
                case ERR_BOOTCFG_SIGN_VER:
                    return PlatformApiEnum.PAPI_LcdResResult.NG;

                default:
                    return PlatformApiEnum.PAPI_LcdResResult.NG;
            }
        }

        /// <summary>
        /// The struct carries only hr, so the result is the driver's status alone.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS BackLightOn()
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_BackLightOnParams Params = new PlatformApiStruct.PAP_BackLightOnParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;

            bool bRes = PAP_IOCTL(PAP_CODE.BackLightOn, (int*)&Params, Marshal.SizeOf(Params));

            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// Same shape as BackLightOn with the off code.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS BackLightOff()
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_BackLightOffParams Params = new PlatformApiStruct.PAP_BackLightOffParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;

            bool bRes = PAP_IOCTL(PAP_CODE.BackLightOff, (int*)&Params, Marshal.SizeOf(Params));

            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// The uint result is cast to int, keeping its bit pattern.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS GetCpuTemperture(ref int nCpuTemperture)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_GetCpuTempertureParams Params = new PlatformApiStruct.PAP_GetCpuTempertureParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            uint nRet;
            Params.lpnCpuTemperture = &nRet;

            bool bRes = PAP_IOCTL(PAP_CODE.GetCpuTemperture, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nCpuTemperture = (Int32)(*Params.lpnCpuTemperture);
            return Params.hr;
        }

        /// <summary>
        /// Copies szBuffer into a BSTR and sends nBufferLength as the caller gave it; the BSTR is
        /// freed right after the call, whatever the outcome.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FPGADownload(string szBuffer, int nBufferLength)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FPGADownloadParams Params = new PlatformApiStruct.PAP_FPGADownloadParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.lpBuffer = Marshal.StringToBSTR(szBuffer);
            Params.nBufferLength = (uint)nBufferLength;

            bool bRes = PAP_IOCTL(PAP_CODE.FPGADownload, (int*)&Params, Marshal.SizeOf(Params));
            Marshal.FreeBSTR(Params.lpBuffer);
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// nAddr is cast to uint with its bits kept, so -1 becomes 0xFFFFFFFF; the byte comes back
        /// through a stack local.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramReadByte(Int32 nAddr, ref byte nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramReadByteParams Params = new PlatformApiStruct.PAP_FramReadByteParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = (uint)nAddr;
            byte bRet;
            Params.lpnVal = &bRet;

            bool bRes = PAP_IOCTL(PAP_CODE.FramReadByte, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nVal = (*Params.lpnVal);
            return Params.hr;
        }

        /// <summary>
        /// Address and value travel inside the struct, and only hr is read back.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramWriteByte(Int32 nAddr, byte nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramWriteByteParams Params = new PlatformApiStruct.PAP_FramWriteByteParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = (uint)nAddr;
            Params.nVal = nVal;

            bool bRes = PAP_IOCTL(PAP_CODE.FramWriteByte, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// The driver writes straight into Buffer through the pinned pointer, so no copy back is
        /// needed. nSize is sent as given and is not compared with Buffer.Length.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramReadByteArray(Int32 nAddr, Int32 nSize, ref byte[] Buffer)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramReadByteArrayParams Params = new PlatformApiStruct.PAP_FramReadByteArrayParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = (uint)nAddr;
            Params.nSize = (uint)nSize;
            // Pins the array so the garbage collector can't move it during the driver call. Taking
            // &Buffer[0] throws before the driver is reached if Buffer is null or empty.
            fixed (byte* pBuffer = &Buffer[0])
            {
                Params.lpBuffer = pBuffer;


                bool bRes = PAP_IOCTL(PAP_CODE.FramReadByteArray, (int*)&Params, Marshal.SizeOf(Params));
                if (false == bRes)
                {
                    return PlatformApiEnum.PAPI_STATUS.ERROR;
                }
                return Params.hr;
            }
        }

        /// <summary>
        /// The driver reads the bytes from the pinned Buffer; Buffer is passed by ref but is never
        /// reassigned.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramWriteByteArray(Int32 nAddr, Int32 nSize, ref byte[] Buffer)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramWriteByteArrayParams Params = new PlatformApiStruct.PAP_FramWriteByteArrayParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = (uint)nAddr;
            Params.nSize = (uint)nSize;
            fixed (byte* pBuffer = &Buffer[0])
            {
                Params.lpBuffer = pBuffer;


                bool bRes = PAP_IOCTL(PAP_CODE.FramWriteByteArray, (int*)&Params, Marshal.SizeOf(Params));
                if (false == bRes)
                {
                    return PlatformApiEnum.PAPI_STATUS.ERROR;
                }
                return Params.hr;
            }
        }


        /// <summary>
        /// The uint result is cast to Int32, keeping its bit pattern.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramReadLong(Int32 nAddr, ref Int32 nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramReadLongParams Params = new PlatformApiStruct.PAP_FramReadLongParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = (uint)nAddr;
            uint ulVal;
            Params.lpnVal = &ulVal;


            bool bRes = PAP_IOCTL(PAP_CODE.FramReadLong, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nVal = (Int32)(*Params.lpnVal);
            return Params.hr;
        }

        /// <summary>
        /// The Int32 value is cast to uint with its bits kept, so -1 is written as 0xFFFFFFFF.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramWriteLong(Int32 nAddr, Int32 nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramWriteLongParams Params = new PlatformApiStruct.PAP_FramWriteLongParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = (uint)nAddr;
            Params.nVal = (uint)nVal;

            bool bRes = PAP_IOCTL(PAP_CODE.FramWriteLong, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// The Int32 pointer is reinterpreted as uint*, so the driver fills the array with the same
        /// bits and there is no conversion.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramReadLongArray(Int32 nAddr, Int32 nSize, ref Int32[] Buffer)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramReadLongArrayParams Params = new PlatformApiStruct.PAP_FramReadLongArrayParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = (uint)nAddr;
            Params.nSize = (uint)nSize;
            fixed (Int32* pBuffer = &Buffer[0])
            {
                Params.lpBuffer = (uint*)pBuffer;


                bool bRes = PAP_IOCTL(PAP_CODE.FramReadLongArray, (int*)&Params, Marshal.SizeOf(Params));
                if (false == bRes)
                {
                    return PlatformApiEnum.PAPI_STATUS.ERROR;
                }
                return Params.hr;
            }
        }

        /// <summary>
        /// Uses the same pinning and pointer reinterpretation as FramReadLongArray, with the driver
        /// reading from the array.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramWriteLongArray(Int32 nAddr, int nSize, ref Int32[] Buffer)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramWriteLongArrayParams Params = new PlatformApiStruct.PAP_FramWriteLongArrayParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = (uint)nAddr;
            Params.nSize = (uint)nSize;
            fixed (Int32* pBuffer = &Buffer[0])
            {
                Params.lpBuffer = (uint*)pBuffer;


                bool bRes = PAP_IOCTL(PAP_CODE.FramWriteLongArray, (int*)&Params, Marshal.SizeOf(Params));
                if (false == bRes)
                {
                    return PlatformApiEnum.PAPI_STATUS.ERROR;
                }
                return Params.hr;
            }
        }

        /// <summary>
        /// The struct carries only hr; FramLockStatus reports the resulting state.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramLock()
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramLockParams Params = new PlatformApiStruct.PAP_FramLockParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;


            bool bRes = PAP_IOCTL(PAP_CODE.FramLock, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// Only hr comes back, as in FramLock.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramUnlock()
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramUnlockParams Params = new PlatformApiStruct.PAP_FramUnlockParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;


            bool bRes = PAP_IOCTL(PAP_CODE.FramUnlock, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// The size is returned by the driver as uint and cast to Int32.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramSize(ref Int32 nSize)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramSizeParams Params = new PlatformApiStruct.PAP_FramSizeParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            uint ulRetSize;
            Params.lpnSize = &ulRetSize;


            bool bRes = PAP_IOCTL(PAP_CODE.FramSize, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nSize = (Int32)(*Params.lpnSize);
            return Params.hr;
        }

        /// <summary>
        /// Any nonzero value from the driver reads as locked, so 1 and 0xFFFFFFFF both give true.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS FramLockStatus(ref bool bLockStatus)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_FramLockStatusParams Params = new PlatformApiStruct.PAP_FramLockStatusParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            uint ulbRetLockStatus;
            Params.lpbLockStatus = &ulbRetLockStatus;


            bool bRes = PAP_IOCTL(PAP_CODE.FramLockStatus, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            bLockStatus = *Params.lpbLockStatus != 0;
            return Params.hr;
        }

        /// <summary>
        /// nNo goes into the struct's nID field, and both values are passed on without checks.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS LEDSetStatus(int nNo,int nMode)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_LEDSetStatusParams Params = new PlatformApiStruct.PAP_LEDSetStatusParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nID = nNo;
            Params.nMode = nMode;

            bool bRes = PAP_IOCTL(PAP_CODE.LEDSetStatus, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// The input struct carries the address, and the output struct carries hr plus a pointer to
        /// the stack byte the driver fills.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS RawMemReadByte(uint nAddr, ref byte nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_RawMemReadByteParams_In Params_In = new
                                                PlatformApiStruct.PAP_RawMemReadByteParams_In();
            PlatformApiStruct.PAP_RawMemReadByteParams_Out Params_Out = new
                                                PlatformApiStruct.PAP_RawMemReadByteParams_Out();

            Params_Out.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params_In.nAddr = nAddr;
            byte bRet;
            Params_Out.lpnVal = &bRet;

            bool bRes = PAP_IOCTL(PAP_CODE.RawMemReadByte, (int*)&Params_In, Marshal.SizeOf(Params_In),
                                    (int*)&Params_Out, Marshal.SizeOf(Params_Out));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nVal = (*Params_Out.lpnVal);
            return Params_Out.hr;
        }

        /// <summary>
        /// Address and value go in the input struct; only hr is read from the output struct.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS RawMemWriteByte(uint nAddr, byte nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_RawMemWriteByteParams_In Params_In = new
                                                PlatformApiStruct.PAP_RawMemWriteByteParams_In();
            PlatformApiStruct.PAP_RawMemWriteByteParams_Out Params_Out = new
                                                PlatformApiStruct.PAP_RawMemWriteByteParams_Out();

            Params_Out.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params_In.nAddr = nAddr;
            Params_In.nVal = nVal;


            bool bRes = PAP_IOCTL(PAP_CODE.RawMemWriteByte, (int*)&Params_In, Marshal.SizeOf(Params_In),
                                    (int*)&Params_Out, Marshal.SizeOf(Params_Out));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params_Out.hr;
        }

        /// <summary>
        /// Same shape as RawMemReadByte, with a 16-bit local receiving the value.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS RawMemReadWord(uint nAddr, ref ushort nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_RawMemReadWordParams_In Params_In = new
                                                PlatformApiStruct.PAP_RawMemReadWordParams_In();
            PlatformApiStruct.PAP_RawMemReadWordParams_Out Params_Out = new
                                                PlatformApiStruct.PAP_RawMemReadWordParams_Out();

            Params_Out.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params_In.nAddr = nAddr;
            ushort uRet;
            Params_Out.lpnVal = &uRet;

            bool bRes = PAP_IOCTL(PAP_CODE.RawMemReadWord, (int*)&Params_In, Marshal.SizeOf(Params_In),
                                    (int*)&Params_Out, Marshal.SizeOf(Params_Out));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nVal = (*Params_Out.lpnVal);
            return Params_Out.hr;
        }

        /// <summary>
        /// Same shape as RawMemWriteByte, with a 16-bit value.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS RawMemWriteWord(uint nAddr, ushort nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_RawMemWriteWordParams_In Params_In = new
                                                PlatformApiStruct.PAP_RawMemWriteWordParams_In();
            PlatformApiStruct.PAP_RawMemWriteWordParams_Out Params_Out = new
                                                PlatformApiStruct.PAP_RawMemWriteWordParams_Out();

            Params_Out.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params_In.nAddr = nAddr;
            Params_In.nVal = nVal;


            bool bRes = PAP_IOCTL(PAP_CODE.RawMemWriteWord, (int*)&Params_In, Marshal.SizeOf(Params_In),
                                    (int*)&Params_Out, Marshal.SizeOf(Params_Out));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params_Out.hr;
        }

        /// <summary>
        /// Unlike the byte and word variants, this uses one struct for both input and output.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS RawMemReadLong(uint nAddr, ref uint nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_RawMemReadLongParams Params = new PlatformApiStruct.PAP_RawMemReadLongParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = nAddr;
            uint ulVal;
            Params.lpnVal = &ulVal;


            bool bRes = PAP_IOCTL(PAP_CODE.RawMemReadLong, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            nVal = (*Params.lpnVal);
            return Params.hr;
        }

        /// <summary>
        /// Single in-place struct, with only hr read back.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS RawMemWriteLong(uint nAddr, uint nVal)
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_RawMemWriteLongParams Params = new PlatformApiStruct.PAP_RawMemWriteLongParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;
            Params.nAddr = nAddr;
            Params.nVal = nVal;

            bool bRes = PAP_IOCTL(PAP_CODE.RawMemWriteLong, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// The struct carries only hr, so the driver's status is the sole result.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS Reboot()
        {
            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_RebootParams Params = new PlatformApiStruct.PAP_RebootParams();
            Params.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;


            bool bRes = PAP_IOCTL(PAP_CODE.Reboot, (int*)&Params, Marshal.SizeOf(Params));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }
            return Params.hr;
        }

        /// <summary>
        /// Packs 36 output flags into two words, sends them, and unpacks 36 input bits into Ibit as
        /// 0xFF or 0. Both arrays need at least 36 elements, since indexes 0 to 35 are used. Ibit
        /// is filled in place and only when the I/O call succeeds.
        /// </summary>
        unsafe public static PlatformApiEnum.PAPI_STATUS IOBitArray(ref byte[] Ibit, byte[] Obit)
        {

            if (false == m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.E_FAIL;
            }

            PlatformApiStruct.PAP_IOBitArrayParams_In Params_In = new
                                                PlatformApiStruct.PAP_IOBitArrayParams_In();
            PlatformApiStruct.PAP_IOBitArrayParams_Out Params_Out = new
                                                PlatformApiStruct.PAP_IOBitArrayParams_Out();

            // 36 bits in all: 32 in the first word and the remaining 4 in the low bits of the
            // second.
            const int OBIT_SIZE = 36;
            const int ARRAY_SIZE = 32;
            Params_Out.hr = PlatformApiEnum.PAPI_STATUS.E_FAIL;

            uint ulObitArray = 0;
            // Any nonzero byte counts as set; for example, Obit[0] = 1 and Obit[3] = 0xFF with the
            // rest zero gives nObitArray1 = 0x9.
            for (int i = 0; i < (ARRAY_SIZE); i++)    //32 out
            {
                if (Obit[i] > 0)
                    ulObitArray |= (uint)1 << i;
            }
            Params_In.nObitArray1 = ulObitArray;

            ulObitArray = 0;
            // Obit[32] to Obit[35] become bits 0 to 3; for example, only Obit[33] = 5 gives
            // nObitArray2 = 0x2.
            for (int i = ARRAY_SIZE; i < (OBIT_SIZE); i++)   //OBit 4bit
            {
                if (Obit[i] > 0)
                    ulObitArray |= (uint)1 << (i - ARRAY_SIZE);
            }
            Params_In.nObitArray2 = ulObitArray;

            bool bRes = PAP_IOCTL(PAP_CODE.IOBitArray, (int*)&Params_In, Marshal.SizeOf(Params_In)
                                                                , (int*)&Params_Out, Marshal.SizeOf(Params_Out));
            if (false == bRes)
            {
                return PlatformApiEnum.PAPI_STATUS.ERROR;
            }

            // Each input bit becomes a whole byte; nIbitArray1 = 0x5 sets Ibit[0] and Ibit[2] to
            // 0xFF and every other entry from 0 to 31 to 0.
            for (int i = 0; i < (ARRAY_SIZE); i++)
            {
                uint x = ((uint)1 << i) & Params_Out.nIbitArray1;
                Ibit[i] = (byte)(x > 0 ? 0xff : 0);
            }
            // Only bits 0 to 3 of nIbitArray2 are read, and higher bits are ignored; 0x5 sets
            // Ibit[32] and Ibit[34] to 0xFF.
            for (int i = ARRAY_SIZE; i < (OBIT_SIZE); i++)
            {
                uint x = ((uint)1 << (i - ARRAY_SIZE)) & Params_Out.nIbitArray2;
                Ibit[i] = (byte)(x > 0 ? 0xff : 0);
            }
            return Params_Out.hr;
        }

        #endregion
    }
}
