/*
 * Enumerations for a disk choice and a status code, where S_OK is zero and other outcomes are
 * nonzero.
 */
namespace Calleno.MMICommon.Api.FMD_Enum
{
    /// <summary>
    /// FMD_DISK.
    /// </summary>
    enum FMD_DISK
    {
        DiskC,
        DiskA,
    };

    /// <summary>
    /// FMD_STATUS.
    /// </summary>
    enum FMD_STATUS
    {
        S_NOSUPPORT = -1,
        S_OK = 0,
        S_FALSE = 1,
        S_FAIL = -2147467259,
    }
}
