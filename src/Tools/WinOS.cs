using System;

namespace Calleno.MMICommon.Tools
{
    class WinOS
    {
        internal static int Ver
        {
            get
            {
                return System.Environment.OSVersion.Version.Major;
            }
        }
        internal static bool SetSystemDate(
            short nYear,
            short nMonth,
            short nDay)
        {
            WinApiStruct.SystemTime stm = new WinApiStruct.SystemTime();
            WinApi.GetLocalTime(ref stm);

            stm.wDay = nDay;
            stm.wMonth = nMonth;
            stm.wYear = nYear;

            return WinApi.SetLocalTime(ref stm);
        }
        internal static bool SetSystemTime(
            short nHour,
            short nMinute,
            short nSecond)
        {
            WinApiStruct.SystemTime stm = new WinApiStruct.SystemTime();
            WinApi.GetLocalTime(ref stm);

            stm.wHour = nHour;
            stm.wMinute = nMinute;
            stm.wSecond = nSecond;

            return WinApi.SetLocalTime(ref stm);
        }

        internal class Mem
        {
            internal static uint GetVirtualAvailable()
            {
                WinApiStruct.MemoryStatus stm = new WinApiStruct.MemoryStatus();
                WinApi.GlobalMemoryStatus(out stm);

                return stm.AvailableVirtual;
            }
            internal static uint GetPhysicalAvailable()
            {
                WinApiStruct.MemoryStatus stm = new WinApiStruct.MemoryStatus();
                WinApi.GlobalMemoryStatus(out stm);

                return stm.AvailablePhysical;
            }
            
        }
    }
}
