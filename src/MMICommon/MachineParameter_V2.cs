/*
 * Machine.Axis.Num holds a fixed axis count of 18.
 */
namespace Calleno.MMICommon
{
    public class Machine
    {
        #region Machine.Axis
        internal class Axis
        {
            internal const int Num = 18;
        }
        #endregion
    }
}
