namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// settings that Windows CE 6 reads when it boots
    /// </summary>
    class CEInit
    {
        /// <summary>
        /// make the next boot install this package
        /// </summary>
        internal static bool ReplaceInstallPackage(string szInstallFileName)
        {
            try
            {
                // CreateSubKey also opens Init when it already exists, so this replaces any
                // package name set before.
                OpenNETCF.Win32.RegistryKey rk = OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("Init");
                rk.SetValue("InstallPackage", szInstallFileName);
                rk.Close();
                return true;
            }
            catch
            {
                // Any registry failure comes back as false, not as an exception.
                return false;
            }
        }
    }
}
