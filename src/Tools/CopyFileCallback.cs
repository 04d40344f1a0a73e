using System.IO;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// tells the caller how far a copy went
    /// </summary>
    internal delegate int CopyFileCallback(
        FileInfo source,
        FileInfo destination,
        long totalFileSize,
        long bytesTransferred);
}
