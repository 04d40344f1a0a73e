namespace Calleno.MMICommon
{
    /// <summary>
    /// folders of the MMI on the controller's disks
    /// </summary>
    class Paths
    {
        internal class Res
        {
            internal class Maker
            {
                internal const string Root = @"\DiskC\Res\Maker";
            }
        }
        internal class Dir
        {
            internal const string PtrScr = @"\DiskC\PrtScr";
        }
    }
}
