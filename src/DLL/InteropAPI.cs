/*
 * Declares the native functions and constants that the rest of the library calls on Windows CE,
 * mostly from coredll.dll, plus disk scanning from fatutil.dll and adapter queries from
 * iphlpapi.dll. Each extern only forwards to the native function, and callers own the handles and
 * memory those functions return. Matching pairs must be called in order:
 * FindFirstStore/FindNextStore/FindCloseStore, OpenStore/CloseHandle, LocalAlloc/LocalFree and
 * CreateFile/DeviceIoControl/CloseHandle. The one managed helper, UartWriteLine, writes formatted
 * text to the kernel debug output.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Calleno.MMICommon.NKVersionClass;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Class to define Windows 32 API's
    /// </summary>
    internal class WinApi
    {
        #region internal constants

        /// <summary>
        /// Flags for LocalAlloc and LocalReAlloc. LMEM_FIXED is zero, so LPTR is the same as
        /// LMEM_ZEROINIT: fixed memory filled with zeros.
        /// </summary>
        internal const uint LMEM_FIXED = 0x0000;
        internal const uint LMEM_MOVEABLE = 0x0002;
        internal const uint LMEM_ZEROINIT = 0x0040;
        internal const uint LPTR = 0x0040;

        /// <summary>
        /// Index values for GetWindowLong and SetWindowLong. The negative offsets select built-in
        /// window fields rather than a window's extra bytes.
        /// </summary>
        internal const int GWL_WNDPROC = -4;
        internal const int GWL_HINSTANCE = -6;
        internal const int GWL_HWNDPARENT = -8;
        internal const int GWL_STYLE = -16;
        internal const int GWL_EXSTYLE = -20;
        internal const int GWL_USERDATA = -21;
        internal const int GWL_ID = -12;

        /// <summary>
        /// The value WaitForSingleObject returns when the wait ends without the object being
        /// signaled.
        /// </summary>
        internal const int WAIT_TIMEOUT = 258;

        /// <summary>
        /// Style bits for the dwStyle argument of CreateWindowEx, combined with bitwise OR. They
        /// are uint because WS_POPUP sets the top bit, which does not fit in a positive int.
        /// </summary>
        internal const uint WS_POPUP = 0x80000000;
        internal const uint WS_BORDER = 0x00800000;
        internal const uint WS_CHILD = 0x40000000;
        internal const uint WS_VISIBLE = 0x10000000;
        internal const uint WS_CAPTION = 0x00C00000;

        /// <summary>
        /// HWND_BROADCAST is a uint, so it must be converted to IntPtr before it is passed as the
        /// hWnd of PostMessage or SendMessage. WM_FONTCHANGE is the message other windows receive
        /// after the font set changes through AddFontResource or RemoveFontResource.
        /// </summary>
        internal const uint HWND_BROADCAST = 0xFFFF;
        internal const int WM_FONTCHANGE = 0x001D;

        /// <summary>
        /// wCmd values for GetWindow: the first, last, next or previous sibling, the owner, or the
        /// first child.
        /// </summary>
        internal const int GW_HWNDFIRST = 0;
        internal const int GW_HWNDLAST = 1;
        internal const int GW_HWNDNEXT = 2;
        internal const int GW_HWNDPREV = 3;
        internal const int GW_OWNER = 4;
        internal const int GW_CHILD = 5;

        /// <summary>
        /// dwFlags for keybd_event. One key press takes two calls, the second one with
        /// KEYEVENTF_KEYUP.
        /// </summary>
        internal const int KEYEVENTF_EXTENDEDKEY = 1;
        internal const int KEYEVENTF_KEYUP = 2;

        /// <summary>
        /// dwFlags for mouse_event. A left click is a LEFTDOWN call followed by a LEFTUP call.
        /// </summary>
        internal const int MEF_LEFTDOWN = 2;
        internal const int MEF_LEFTUP = 4;

        /// <summary>
        /// Creation disposition and attributes for CreateFile. INVALID_HANDLE_VALUE is an int so it
        /// can be compared with the int handle that this CreateFile declaration returns.
        /// </summary>
        internal const uint OPEN_EXISTING = 3;
        internal const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        internal const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// ERROR_BUFFER_OVERFLOW is what GetAdaptersInfo returns when the buffer is too small.
        /// GETINFOSUCCESS is its success value, and the MAX_ lengths match the fixed array sizes in
        /// the native adapter record.
        /// </summary>
        internal const int ERROR_BUFFER_OVERFLOW = 111;
        internal const int IOCTL_NDIS_REBIND_ADAPTER = 0x17002E;
        internal const int GETINFOSUCCESS = 0;
        internal const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        internal const int MAX_ADAPTER_NAME_LENGTH = 256;
        internal const int MAX_ADAPTER_ADDRESS_LENGTH = 8;

        #endregion

        #region internal struct and enum

        /// <summary>
        /// Receives the process and thread handles and IDs of a process started with CreateProcess.
        /// Both handles belong to the caller and are closed with CloseHandle.
        /// </summary>
        internal sealed class PROCESS_INFORMATION
        {
            internal IntPtr hProcess = IntPtr.Zero;
            internal IntPtr hThread = IntPtr.Zero;
            internal int dwProcessID = 0;
            internal int dwThreadID = 0;
        }

        /// <summary>
        /// Passed by ref to WNetAddConnection3. The four fields are raw char pointers, so the
        /// caller must keep the strings fixed in memory for the whole call.
        /// </summary>
        internal struct UnmanagedNETRESOURCEA
        {
            internal int nScope;
            internal int nType;
            internal int nDisplayType;
            internal int nUsage;
            internal unsafe char* szlpLocalName;
            internal unsafe char* szlpRemoteName;
            internal unsafe char* szlpComment;
            internal unsafe char* szlpProvider;
        }
        #endregion

        #region API

        #region Common Lib
        /// <summary>
        /// Creates or opens a named or unnamed event object.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern IntPtr CreateEvent(
                   IntPtr lpEventAttributes,	// SD
                   bool bManualReset,		// reset type
                   bool bInitialState,		// initial state
                   string lpName);	// object name

        /// <summary>
        /// Allocates the specified number of bytes from the heap.
        /// </summary>
        /// <param name="uFlags">Allocation attributes</param>
        [DllImport("coredll.dll")]
        internal static extern IntPtr LocalAlloc(uint uFlags, int uBytes);

        /// <summary>
        /// Frees the specified local memory object and invalidates its handle.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Changes the size or attributes of a specified local memory object.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern IntPtr LocalReAlloc(IntPtr hMem, int uBytes, uint uFlags);

        /// <summary>
        /// Converts a system time to file time format.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern int SystemTimeToFileTime(IntPtr lpSystemTime, ref long lpFileTime);

        /// <summary>
        /// Reads the current local clock into the SystemTime passed by ref. SetLastError lets
        /// Marshal.GetLastWin32Error report the cause when it returns false.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        internal static extern bool GetLocalTime(ref WinApiStruct.SystemTime lpSystemTime);

        /// <summary>
        /// Sets the local clock from the SystemTime passed by ref and returns false on failure.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        internal static extern bool SetLocalTime(ref WinApiStruct.SystemTime lpSystemTime);

        #endregion

        #region file

        /// <summary>
        /// Returns the file found from the the search in FindFileData. 
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "FindFirstFileW", SetLastError = true)]
        internal static extern IntPtr FindFirstFile(string lpFileName, ref WinApiStruct.WIN32_FIND_DATA lpFindFileData);


        /// <summary>
        /// Closes a search handle from FindFirstFile. Every handle that FindFirstFile returns,
        /// other than the invalid value, must be passed here.
        /// </summary>
        [DllImport("Coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool FindClose(IntPtr hFindFile);

        #endregion

        #region system

        /// <summary>
        /// Fills status with the current memory load and the totals.
        /// </summary>
        [DllImport("Coredll.dll")]
        internal static extern void GlobalMemoryStatus(out WinApiStruct.MemoryStatus status);

        /// <summary>
        /// Queues the message and returns without waiting for it to be handled. A nonzero result
        /// means it was posted.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Walks the window tree from hwnd in the direction chosen by a GW_ constant. It returns
        /// IntPtr.Zero when no such window exists.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern IntPtr GetWindow(IntPtr hwnd, int wCmd);

        /// <summary>
        /// Copies up to cch characters of the window title into sb, so sb's capacity must be at
        /// least cch. It returns the number of characters copied.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetWindowTextW")]
        internal static extern int GetWindowText(
          IntPtr hwnd,
          System.Text.StringBuilder sb,
          int cch);

        /// <summary>
        /// Either argument may be null, in which case that criterion is ignored. It returns
        /// IntPtr.Zero when no window matches.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "FindWindowW")]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// hMenu and hInstance are int here, so callers pass 0 or a window ID. It returns
        /// IntPtr.Zero on failure.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateWindowExW")]
        internal static extern IntPtr CreateWindowEx
                    (int dwExStyle,
                    String ClassName,
                    String WindowName,
                    UInt32 dwStyle,
                    int X,
                    int Y,
                    int nWidth,
                    int nHeight,
                    IntPtr hParent,
                    int hMenu,
                    int hInstance,
                    IntPtr lpParam);

        /// <summary>
        /// uFlags selects which of position, size and Z order are applied.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
           int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Blocks until the target window's procedure has handled the message, then returns that
        /// procedure's result.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr WParam, IntPtr LParam);

        /// <summary>
        /// Returns immediately when the target window belongs to another thread, and waits only
        /// when it belongs to the calling thread.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SendNotifyMessageW")]
        public static extern IntPtr SendNotifyMessage(IntPtr hWnd, int Msg, IntPtr WParam, IntPtr LParam);

        /// <summary>
        /// Reads the window field chosen by a GWL_ index.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Returns the previous value of the field. With GWL_WNDPROC, that old procedure must be
        /// kept so it can be restored or chained.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// Injects a key event for virtual key bVk. Flags come from the KEYEVENTF_ constants.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        internal static extern void keybd_event(int bVk, int bScan, int dwFlags, int dwExtraInfo);

        /// <summary>
        /// Brings hwnd to the front and gives it focus. A nonzero result means success.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern int SetForegroundWindow(IntPtr hwnd);

        /// <summary>
        /// Returns the handle of the window that currently has focus, or IntPtr.Zero if there is
        /// none.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Returns the amount of space that is available on a disk volume, that which is total space on the Disk,
        /// and the total amount of free space.
        /// </summary>
        [DllImport("coredll.dll")]
        //Please reference it to OpenCNC and using in other project,don't change the function definition.
        internal static extern bool GetDiskFreeSpaceEx(string directory,
                                    ref ulong lpFreeBytesAvailableToCaller,
                                    ref ulong lpTotalNumberOfBytes,
                                    ref ulong lpTotalNumberOfFreeBytes);
        #endregion

        #region system format
        /// <summary>
        /// The kernel treats strMsg as a printf-style format string, so literal percent signs must
        /// be doubled first.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern void NKDbgPrintfW(string strMsg);

        /// <summary>
        /// Add a font resource from a file
        /// </summary>
        /// <param name="fontSource">Relative Font file</param>
        [DllImport("coredll")]
        internal static extern int AddFontResource(
                    [In, MarshalAsAttribute(UnmanagedType.LPWStr)] string fontSource);



        /// <summary>
        /// Remove a font resource from a file
        /// </summary>
        /// <param name="fontSource">Relative Font file</param>
        [DllImport("coredll")]
        internal static extern int RemoveFontResource(
                    [In, MarshalAsAttribute(UnmanagedType.LPWStr)] string fontSource);

        /// <summary>
        /// Reports through its ref arguments how many pages are given to object storage and to
        /// program RAM, and the page size.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        internal static extern int GetSystemMemoryDivision(
                   ref int storage,
                   ref int ram,
                   ref int pageSize);

        /// <summary>
        /// Gives the stated number of pages to object storage. The rest goes to program RAM.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        internal static extern int SetSystemMemoryDivision(int pages);

        /// <summary>
        /// Returns nonzero on success and fills pi. Unused pointer arguments are passed as
        /// IntPtr.Zero.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        internal static extern int CreateProcess(string pszImageName,
            string pszCmdLine, IntPtr psaProcess, IntPtr psaThread,
            int fInheritHandles, int fdwCreate, IntPtr pvEnvironment,
            IntPtr pszCurDir, IntPtr psiStartInfo,
            WinApi.PROCESS_INFORMATION pi);

        /// <summary>
        /// Pass -1 as milliseconds to wait without a time limit. It returns WAIT_TIMEOUT if the
        /// limit passes first.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        /// <summary>
        /// Writes the process exit code into ExitCode and returns false if the query fails.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern bool GetExitCodeProcess(
            IntPtr ProcessHandle,
            out int ExitCode);

        /// <summary>
        /// When a mutex with lpName already exists, its handle is returned and
        /// Marshal.GetLastWin32Error reports that it already existed. This is how a second instance
        /// can be detected.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        /// <summary>
        /// Only the thread that owns the mutex can release it. It returns zero on failure.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern int ReleaseMutex(IntPtr hMutex);

        /// <summary>
        /// psState names the target power state. StateFlags and Options control the transition.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        #endregion

        /// <summary>
        /// Changes the display counter by one and returns the new count. The cursor shows only
        /// while the count is zero or more.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern int ShowCursor(bool bShow);

        /// <summary>
        /// Moves the cursor to screen coordinates X, Y.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool SetCursorPos(int X, int Y);
        /// <summary>
        /// Injects a mouse event built from MEF_ flags. dx and dy give the position.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);


        /// <summary>
        /// Deletes the file at path and returns false on failure, with the cause available from
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool DeleteFile(string path);
        /// <summary>
        /// Replaces all attributes of the file with dwFileAttributes.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetFileAttributes(string path, int dwFileAttributes);


        /// <summary>
        /// Calls lpProgressRoutine as the copy runs, so the delegate must stay referenced until the
        /// call returns. pbCancel is passed by reference for the native copy to check.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool CopyFileEx(
            string lpExistingFileName,
            string lpNewFileName,
            Calleno.MMICommon.Tools.CopyProgress.Routine lpProgressRoutine,
            IntPtr lpData,
            ref bool pbCancel,
            int dwCopyFlags
            );

        /// <summary>
        /// Starts listing the partitions of an open store and fills pInfo with the first one. The
        /// handle it returns is continued with FindNextPartition and must be closed with
        /// FindClosePartition.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern IntPtr FindFirstPartition(
            IntPtr hStore,
            ref WinApiStruct.TPartInfo pInfo
            );

        /// <summary>
        /// Fills pInfo with the next partition and returns false when there are no more.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool FindNextPartition(
            IntPtr hSearch,
            ref WinApiStruct.TPartInfo pInfo
            );

        /// <summary>
        /// Ends a partition search started by FindFirstPartition.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool FindClosePartition(
            IntPtr hSearch
            );

        /// <summary>
        /// Starts listing storage devices and fills sInfo with the first one. The handle it returns
        /// is continued with FindNextStore and closed with FindCloseStore.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern IntPtr FindFirstStore(
            ref WinApiStruct.TStoreInfo sInfo
            );

        /// <summary>
        /// Fills sInfo with the next store and returns false when the list is exhausted.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool FindNextStore(
            IntPtr hSearch,
            ref WinApiStruct.TStoreInfo sInfo
            );

        /// <summary>
        /// Ends a store search started by FindFirstStore.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool FindCloseStore(
            IntPtr hSearch
            );

        /// <summary>
        /// Opens a store by device name and returns a handle that must be closed with CloseHandle.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern IntPtr OpenStore(
            string szDeviceName
            );

        /// <summary>
        /// The IntPtr overload closes handles such as those from OpenStore and OpenPartition.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool CloseHandle(
            IntPtr hObject
            );

        /// <summary>
        /// Opens a named partition on an open store. The handle is used for mounting, dismounting
        /// and scanning.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern IntPtr OpenPartition(
            IntPtr hStore,
            string szPartitionName
            );

        /// <summary>
        /// Mounts the file system on the opened partition.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool MountPartition(
            IntPtr hPartition
            );

        /// <summary>
        /// Unmounts the file system on the opened partition.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool DismountPartition(
            IntPtr hPartition
            );

        /// <summary>
        /// Runs a volume scan on hVolume with the options set in pScanParams.
        /// </summary>
        [DllImport("fatutil.dll")]
        internal static extern int ScanVolumeEx(
            IntPtr hVolume,
            ref WinApiStruct.TScanParams pScanParams
            );

        /// <summary>
        /// Formats the whole store that hStore refers to.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool FormatStore(
            IntPtr hStore
            );

        /// <summary>
        /// Unmounts every partition on the store.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool DismountStore(
            IntPtr hStore
            );

        /// <summary>
        /// Creates a partition of nNumberSectors sectors with the given name on the store.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool CreatePartition(
            IntPtr hStore,
            string szPartitionName,
            Int64 nNumberSectors
            );

        /// <summary>
        /// Version lookup takes three calls in order. GetFileVersionInfoSize gives the byte count,
        /// the caller allocates buffer of that size, and GetFileVersionInfo fills it.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        internal static extern bool GetFileVersionInfo(string filename,
                        int handle, int len, IntPtr buffer);

        [DllImport("coredll", SetLastError = true)]
        internal static extern int GetFileVersionInfoSize(
            string filename, ref int handle);

        /// <summary>
        /// Sets blockbuffer to point inside buffer at the subblock's data and len to its size.
        /// buffer must stay allocated while blockbuffer is read.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        internal static extern bool VerQueryValue(
            IntPtr buffer, string subblock, ref IntPtr blockbuffer, ref int len);

        /// <summary>
        /// The result is an error code, zero on success. With SetLastError false, that return value
        /// is the only error report.
        /// </summary>
        [DllImport("Coredll.dll",
            SetLastError = false,
            CharSet = CharSet.Auto)]
        internal static extern int WNetAddConnection3(
            IntPtr hWndOwner,
            ref UnmanagedNETRESOURCEA lpNetResource,
            string szlpPassword,
            string szlpUserName,
            int dwFlags);


        /// <summary>
        /// With bForce true, the connection is dropped even if files are still open on it.
        /// </summary>
        [DllImport("Coredll.dll",
            SetLastError = false,
            CharSet = CharSet.Auto)]
        internal static extern int WNetCancelConnection2(
            string szlpName,
            int dwFlags,
            bool bForce);

        /// <summary>
        /// Returns the handle as an int, which is compared with INVALID_HANDLE_VALUE and then
        /// passed to the int overloads of DeviceIoControl and CloseHandle.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern
          int CreateFile(
              string FileName, // file name
              uint dwDesiredAccess, // access mode
              uint dwShareMode, // share mode
              uint lpSecurityAttributes, // SD
              uint dwCreationDisposition, // how to create
              uint dwFlagsAndAttributes, // file attributes
              uint hTemplateFile // handle to template file
            );

        /// <summary>
        /// The int overload matches the int handle returned by CreateFile above.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool CloseHandle(
            int hObject
            );

        /// <summary>
        /// pBytesReturned and pOverlapped are raw pointer values, so passing 0 means a null
        /// pointer. A control code such as IOCTL_NDIS_REBIND_ADAPTER selects the operation.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern bool DeviceIoControl(
            int hDevice,                // handle to device
            int dwIoControlCode,              // operation to perform
            IntPtr InBuffer,                 // input data buffer
            int nInBufferSize,                // size of input data buffer
            IntPtr OutBuffer,                // output data buffer
            int nOutBufferSize,               // size of output data buffer
            int pBytesReturned,              // byte count
            int pOverlapped                   // overlapped information
        );

        /// <summary>
        /// A first call with too small an nSize returns ERROR_BUFFER_OVERFLOW and sets nSize to the
        /// needed byte count. The caller then allocates that size and calls again, expecting
        /// GETINFOSUCCESS.
        /// </summary>
        [DllImport("iphlpapi.dll")]
        internal static extern int GetAdaptersInfo(IntPtr abyAdaptor, ref int nSize);

        #region APIs in MMI_Base
        /// <summary>
        /// The first step turns a UTC file time into local file time. FileTimeToSystemTime can then
        /// split it into date and time fields.
        /// </summary>
        [DllImport("Coredll.dll",
            SetLastError = true)]
        internal static extern int FileTimeToLocalFileTime(
            ref Calleno.OpenCNC.FILETIME FileTime,
            ref Calleno.OpenCNC.FILETIME LocalFileTime);

        /// <summary>
        /// Splits a file time into the fields of SystemTime. It returns zero on failure.
        /// </summary>
        [DllImport("Coredll.dll",
            SetLastError = true)]
        internal static extern int FileTimeToSystemTime(
            ref Calleno.OpenCNC.FILETIME FileTime,
            ref WinApiStruct.SystemTime SystemTime);
        #endregion

        #endregion

        #region All
        /// <summary>
        /// Formats the text, adds a line break and doubles every percent sign, because NKDbgPrintfW
        /// reads its argument as a format string. For example, "load 50%" is sent as "load 50%%".
        /// </summary>
        internal static void UartWriteLine(String strFormat, params object[] objs)
        {
            String str = String.Format(strFormat + "\r\n", objs);
            WinApi.NKDbgPrintfW(str.Replace("%", "%%"));
        }
        #endregion
    }
}
