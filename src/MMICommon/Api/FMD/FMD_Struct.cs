/*
 * Sequential-layout structs receive the results of getting and clearing the read and write
 * counters. Every struct starts with an FMD_STATUS result, and the two get structs follow it with
 * an unsigned counter. Sequential layout keeps the fields in declared order for native marshaling.
 */
using System.Runtime.InteropServices;

namespace Calleno.MMICommon.Api.FMD_Struct
{
    /// <summary>
    /// GetReadCounterParams_Out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct FMD_GetReadCounterParams_Out
    {
        /// <summary>
        /// FMD_STATUS is int-backed, so this field takes four bytes before the counter in the
        /// marshaled layout.
        /// </summary>
        public Calleno.MMICommon.Api.FMD_Enum.FMD_STATUS hr;
        public uint nReadCounter;
    };

    /// <summary>
    /// GetWriteCounterParams_Out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] 
    struct FMD_GetWriteCounterParams_Out
    {
	    public Calleno.MMICommon.Api.FMD_Enum.FMD_STATUS hr;
	    public uint nWriteCounter;
    };

    /// <summary>
    /// ClrReadCounterParams_Out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct FMD_ClrReadCounterParams_Out
    {
	    public Calleno.MMICommon.Api.FMD_Enum.FMD_STATUS hr;
    };

    /// <summary>
    /// ClrWriteCounterParams_Out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct FMD_ClrWriteCounterParams_Out
    {
	    public Calleno.MMICommon.Api.FMD_Enum.FMD_STATUS hr;
    };
}
