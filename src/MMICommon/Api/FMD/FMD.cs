/*
 * Opens a driver device for one of two disks and reads or clears its read and write counters
 * through DeviceIoControl. Init must succeed before any counter method is called; until then each
 * one returns S_FAIL without touching the driver. Each counter method builds an output struct on
 * the stack, presets its status to S_NOSUPPORT, and passes it to the five-argument FMD_IOCTL with
 * a control code from FMD_CODE. It then returns the status the driver left in that struct. Init
 * and Uninit share the handle and a holder count, and the finalizer calls Uninit to close the
 * handle.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Calleno.MMICommon.Api.FMD_Enum;
using Calleno.MMICommon.Api.FMD_Code;
using Calleno.MMICommon.Api.FMD_Struct;

namespace Calleno.MMICommon.Api.FMD
{
    class FMD
    {
        const Int32 SOK = 0;
        const UInt32 E_FAIL = unchecked ((UInt32)0x80004005);

        const UInt32 GENERIC_READ = 0x80000000;
        const UInt32 GENERIC_WRITE = 0x40000000;
        const UInt32 OPEN_EXISTING = 3;
        
        const UInt32 ERROR_SUCCESS = 0;


        /// <summary>
        /// Driver handle returned by CreateFile, used by both FMD_IOCTL overloads and closed by
        /// Uninit.
        /// </summary>
        Int32 m_hDriver;
        /// <summary>
        /// Count of holders of the opened driver: Init goes on to open only when its increment
        /// yields 1, and Uninit closes the handle only when its decrement yields 0.
        /// </summary>
        Int32 m_nDllLock;

        /// <summary>
        /// Set only after a successful open; every counter method returns S_FAIL while it is false,
        /// and the finalizer calls Uninit only when it is true.
        /// </summary>
        bool m_bFmdReady;
        FMD_DISK m_DiskName;

        internal FMD(FMD_DISK DiskName)
        {
            this.m_bFmdReady = false;
            this.m_DiskName = DiskName;
        }

        ~FMD()
        {
            if (this.m_bFmdReady)
            {
                this.Uninit();

                this.m_bFmdReady = false;
            }
        }

        internal bool Init()
        {

            // Example: from 0 the increment gives 1 and this call goes on to open the device; if
            // the handle is already held, the count goes from 1 to 2, is put back to 1, and the
            // current ready flag is returned.
            Int32 nLock = Interlocked.Increment(ref m_nDllLock);
            if (nLock != 1)
            {
                Interlocked.Decrement(ref m_nDllLock);
                return this.m_bFmdReady;
            }

            if (!this.m_bFmdReady)
            {
                string szDriverName = "";

                // Only the two named disks map to a device name; any other value returns false.
                switch (this.m_DiskName)
                {
                    case FMD_DISK.DiskC:
                        szDriverName = "DSK1:";
                        break;
                    case FMD_DISK.DiskA:
                        szDriverName = "DSK2:";
                        break;
                    default:
                        return false;
                }

                this.m_hDriver = WinApi.CreateFile(szDriverName,
                                          GENERIC_READ | GENERIC_WRITE,
                                          0,
                                          0,
                                          OPEN_EXISTING,
                                          0,
                                          0);

                // Success is judged from the last Win32 error reported after CreateFile rather
                // than from the returned handle value.
                Int32 lasterr = Marshal.GetLastWin32Error();

                if (lasterr != ERROR_SUCCESS)
                {
                    // Undoing the increment lets a later Init call try the open again.
                    Interlocked.Decrement(ref m_nDllLock);
                    return false;
                }
                this.m_bFmdReady = true;
            }

            return true;
        }

        internal unsafe FMD_STATUS ClearReadCounter()
        {
            if (!this.m_bFmdReady)
            {
                return FMD_STATUS.S_FAIL;
            }

            FMD_ClrReadCounterParams_Out outParams = new FMD_ClrReadCounterParams_Out();

            // Preset so that S_NOSUPPORT comes back if the driver reports success without writing
            // hr.
            outParams.hr = FMD_STATUS.S_NOSUPPORT;

            // No input buffer is sent; the address of the stack struct is taken with the unsafe &
            // operator, and its size comes from Marshal.SizeOf.
            bool bResult = FMD_IOCTL(FMD_CODE.ClrReadCounter, null, 0
             , (int*)&outParams, Marshal.SizeOf(outParams));

            // A failed DeviceIoControl call is reported as S_NOSUPPORT, while S_FAIL comes from
            // the earlier check when Init has not succeeded.
            if (!bResult)
            {
                return FMD_STATUS.S_NOSUPPORT;
            }

            return outParams.hr;
        }

        internal unsafe FMD_STATUS ClearWriteCounter()
        {
            if (!this.m_bFmdReady)
            {
                return FMD_STATUS.S_FAIL;
            }

            FMD_ClrWriteCounterParams_Out outParams = new FMD_ClrWriteCounterParams_Out();

            outParams.hr = FMD_STATUS.S_NOSUPPORT;

            bool bResult = FMD_IOCTL(FMD_CODE.ClrWriteCounter, null, 0
                                    , (int*)&outParams, Marshal.SizeOf(outParams));

            if (!bResult)
            {
                return FMD_STATUS.S_NOSUPPORT;
            }

            return (outParams.hr);
        }

        internal unsafe FMD_STATUS GetReadCounter(ref UInt32 nVal)
        {
            if (!this.m_bFmdReady)
            {
                return FMD_STATUS.S_FAIL;
            }

            FMD_GetReadCounterParams_Out outParams = new FMD_GetReadCounterParams_Out();

            outParams.hr = FMD_STATUS.S_NOSUPPORT;

            bool bResult = FMD_IOCTL(FMD_CODE.GetReadCounter, null, 0,
                               (int*)&outParams, Marshal.SizeOf(outParams));

            if (!bResult)
            {
                return FMD_STATUS.S_NOSUPPORT;
            }

            // nVal is written only after a successful call; on an early return the caller's value
            // is left unchanged.
            nVal = outParams.nReadCounter;

            return (outParams.hr);
        }

        internal unsafe FMD_STATUS GetWriteCounter(ref UInt32 nVal)
        {
            if (!this.m_bFmdReady)
            {
                return FMD_STATUS.S_FAIL;
            }

            FMD_GetWriteCounterParams_Out outParams = new FMD_GetWriteCounterParams_Out();

            outParams.hr = FMD_STATUS.S_NOSUPPORT;

            bool bResult = FMD_IOCTL(FMD_CODE.GetWriteCounter, null, 0,
                               (int*)&outParams, Marshal.SizeOf(outParams));

            if (!bResult)
            {
                return FMD_STATUS.S_NOSUPPORT;
            }

            nVal = outParams.nWriteCounter;

            return (outParams.hr);
        }


        /// <summary>
        /// Passes one buffer as both input and output, with the same size for each, and passes 0
        /// for the last two arguments.
        /// </summary>
        private unsafe bool FMD_IOCTL(Int32 dwIoControlCode
            , Int32* pBuffer
            , Int32 nBufferSize)
        {
            return WinApi.DeviceIoControl(this.m_hDriver
                                             , dwIoControlCode
                                             , new IntPtr(pBuffer)
                                             , nBufferSize
                                             , new IntPtr(pBuffer)
                                             , nBufferSize
                                             , 0
                                             , 0);
        }

        /// <summary>
        /// Overload with separate input and output buffers, used by all four counter methods; a
        /// null input pointer becomes IntPtr.Zero with size 0.
        /// </summary>
        private unsafe bool FMD_IOCTL(Int32 dwIoControlCode
            , Int32* pBufferIn
            , Int32 nBufferInSize
            , Int32* pBufferOut
            , Int32 nBufferOutSize)
        {
            return WinApi.DeviceIoControl(this.m_hDriver
                                             , dwIoControlCode
                                             , new IntPtr(pBufferIn)
                                             , nBufferInSize
                                             , new IntPtr(pBufferOut)
                                             , nBufferOutSize
                                             , 0
                                             , 0);
        }

        /// <summary>
        /// Only the call whose decrement brings the count to 0 closes the handle, so other holders
        /// keep it open.
        /// </summary>
        private void Uninit()
        {
            Int32 nLock = Interlocked.Decrement(ref m_nDllLock);
            if (nLock == 0)
            {
                WinApi.CloseHandle(this.m_hDriver);
            }
        }
    }
}
