/*
 * Provides auto-test hooks that do nothing: every method has an empty body, and the refresh-count
 * flag is fixed at false.
 */
namespace Calleno.MMICommon.Tools
{
    internal sealed class AutoTest
    {
        //-------------------------Auto Test ---------------------

        internal AutoTest()
        {
        }

        internal static void Init()
        {
        }
        
        #region CalFPSSetting

        /// <summary>
        /// This getter is constant, so it always reports false.
        /// </summary>
        internal static bool RefreshCountEnabled { get { return false; } }
        #endregion
        #region Auto Test
        internal static void LogBootTime()
        {
        }
        internal static void SetFrmBackgndFreqUpdate()
        {
        }
    #endregion
    }
}
