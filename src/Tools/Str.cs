using System;

namespace Calleno.MMICommon.Tools
{
    class Str
    {
        /// <summary>
        /// case-blind equality
        /// </summary>
        internal static bool Equ(string szA, string szB)
        {
            return String.Compare(szA, szB, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
