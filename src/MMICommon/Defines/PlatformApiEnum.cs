namespace Calleno.MMICommon.PlatformApiEnum
{
    #region Status
    /// <summary> result of a PAP1: driver call
    /// </summary>
    enum PAPI_STATUS : int
    {
        PAPI_SUCCESS = 0,
        E_FAIL = unchecked((int)0x80004005),
        ERROR,
        PAPI_EINVALID,
        PAPI_ELASTERROR,
    }
    #endregion

    #region LCD Resolution
    enum PAPI_LcdResResult
    {
        OK,
        NG,
        BootCFG_CorruptionErr,
        PAPI_LcdRes_INVALID,
        PAPI_LcdRes_SUCCESS = OK,
    }
    #endregion

    #region Device
    enum PAPI_Device
    {
    }
    #endregion
}
