using System;
using System.Runtime.InteropServices;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_PlatformVersionParams
    {
        public PAPI_STATUS hr;
        public uint* lpnVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_PlatformApiVersionParams
    {
        public PAPI_STATUS hr;
        public uint* lpnApiVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_GetBaseBoardIDParams
    {
        public PAPI_STATUS hr;
        public IntPtr lpBuffer;
        public uint nBufferLength;
        public uint* lpnLengthRead;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_GetExtentionBoardIDParams
    {
        public PAPI_STATUS hr;
        public IntPtr lpBuffer;
        public uint nBufferLength;
        public uint* lpnLengthRead;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_SetExtentionBoardIDParams
    {
        public PAPI_STATUS hr;
        public IntPtr lpBuffer;
        public uint nIDLength;
        public uint* lpnLengthWrite;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_GetHW_IDParams
    {
        public PAPI_STATUS hr;
        public uint* lpnHW_ID;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_DeviceBaseAddrParams
    {
        public PAPI_STATUS hr;
        public uint nDeviceID;
        public uint* lpDeviceBaseAddr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_GetBLVerParams
    {
        public PAPI_STATUS hr;
        public uint* lpnBLVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_GetCpuClockParams
    {
        public PAPI_STATUS hr;
        public uint* lpnCpuClock;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct TWMQ_GetLcdResolutionParams_Out
    {
        public PAPI_STATUS hr;
        public uint nWidth;
        public uint nHeight;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct TWMQ_SetLcdResolutionParams_In
    {
        public uint nWidth;
        public uint nHeight;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct TWMQ_SetLcdResolutionParams_Out
    {
        public PAPI_STATUS hr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_BackLightOnParams
    {
        public PAPI_STATUS hr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_BackLightOffParams
    {
        public PAPI_STATUS hr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_GetCpuTempertureParams
    {
        public PAPI_STATUS hr;
        public uint* lpnCpuTemperture;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FPGADownloadParams
    {
        public PAPI_STATUS hr;
        public IntPtr lpBuffer;
        public uint nBufferLength;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramReadByteParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public byte* lpnVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramWriteByteParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public byte nVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramReadByteArrayParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nSize;
        public byte* lpBuffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramWriteByteArrayParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nSize;
        public byte* lpBuffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramReadLongParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint* lpnVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramWriteLongParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramReadLongArrayParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nSize;
        public uint* lpBuffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramWriteLongArrayParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nSize;
        public uint* lpBuffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramLockParams
    {
        public PAPI_STATUS hr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramUnlockParams
    {
        public PAPI_STATUS hr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramSizeParams
    {
        public PAPI_STATUS hr;
        public uint* lpnSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_FramLockStatusParams
    {
        public PAPI_STATUS hr;
        public uint* lpbLockStatus;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_LEDSetStatusParams
    {
        public PAPI_STATUS hr;
        public int nID;
        public int nMode;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemReadByteParams_In
    {
        public uint nAddr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemReadByteParams_Out
    {
        public PAPI_STATUS hr;
        public byte* lpnVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemWriteByteParams_In
    {
        public uint nAddr;
        public byte nVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemWriteByteParams_Out
    {
        public PAPI_STATUS hr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemReadWordParams_In
    {
        public uint nAddr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemReadWordParams_Out
    {
        public PAPI_STATUS hr;
        public ushort* lpnVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemWriteWordParams_In
    {
        public uint nAddr;
        public ushort nVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemWriteWordParams_Out
    {
        public PAPI_STATUS hr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemReadLongParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint* lpnVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RawMemWriteLongParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nVal;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_RebootParams
    {
        public PAPI_STATUS hr;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_IOBitArrayParams_In
    {
        public uint nObitArray1;
        public uint nObitArray2;
    }

    [StructLayout(LayoutKind.Sequential)]
    unsafe struct PAP_IOBitArrayParams_Out
    {
        public PAPI_STATUS hr;
        public uint nIbitArray1;
        public uint nIbitArray2;
    }
}
