using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Structures of the Windows API's in WinApi
    /// </summary>
    internal class WinApiStruct
    {
        #region common
        [StructLayout(LayoutKind.Sequential)]
        internal struct SystemTime
        {
            internal short wYear;
            internal short wMonth;
            internal short wDayOfWeek;
            internal short wDay;
            internal short wHour;
            internal short wMinute;
            internal short wSecond;
            internal short wMilliseconds;
        }
        #endregion

        #region system
        [StructLayout(LayoutKind.Sequential)]
        internal struct MemoryStatus
        {
            internal uint Length;
            internal uint MemoryLoad;
            internal uint TotalPhysical;
            internal uint AvailablePhysical;
            internal uint TotalPageFile;
            internal uint AvailablePageFile;
            internal uint TotalVirtual;
            internal uint AvailableVirtual;
        }
        #endregion

        #region file and store
        internal struct WIN32_FIND_DATA
        {
        }
        internal struct TPartInfo
        {
        }
        internal struct TStoreInfo
        {
        }
        internal struct TScanParams
        {
        }
        #endregion
    }
}
