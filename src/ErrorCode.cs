namespace Calleno.IPlugins
{
    /// <summary>
    /// text of the codes that AutoTest.GetDestDirectory gives
    /// </summary>
    class ErrorCode
    {
        /// <summary>
        /// Maps a result code to display text. Only 0, 100, 101 and 102 have their own text; every
        /// other code gives "Unknown error".
        /// </summary>
        internal static string GetErrorCodeString(int nErr)
        {
            switch (nErr)
            {
                case 0:
                    return "Success";
                case 100:
                    return "No USB disk and no network place";
                case 101:
                    return "Destination folder does not exist";
                case 102:
                    return "No test folder in destination folder";
                default:
                    return "Unknown error";
            }
        }
    }
}
