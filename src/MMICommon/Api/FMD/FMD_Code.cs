/*
 * Builds the driver control codes that FMD passes to DeviceIoControl, one static readonly value
 * per operation, each derived by CODE from a small function number.
 */
using System;

namespace Calleno.MMICommon.Api.FMD_Code
{
    static class FMD_CODE
    {
        /// <summary>
        /// Operator precedence gives ((2016 + Function) &lt;&lt; 2) | 0x70000; for example,
        /// CODE(26) is 2042 &lt;&lt; 2 = 0x1FE8, and ORing 0x70000 gives 0x71FE8.
        /// </summary>
        private static Int32 CODE(Int32 Function)
        {
            return ( FMD_CODE.BASE_FUNC_CODE + Function << 2 | 0x70000 );
        }

        const Int32 BASE_FUNC_CODE = 2016;

        internal static readonly Int32 ReadSector = CODE(16);
        internal static readonly Int32 WriteSector = CODE(17);
        internal static readonly Int32 EraseBlock = CODE(18);
        internal static readonly Int32 SetEccType = CODE(19);
        internal static readonly Int32 GetEccType = CODE(20);
        internal static readonly Int32 GetReadCounter = CODE(26);
        internal static readonly Int32 ClrReadCounter = CODE(27);
        internal static readonly Int32 GetWriteCounter = CODE(28);
        internal static readonly Int32 ClrWriteCounter = CODE(29);
    }
}
