using System;
using Calleno.MMICommon;

namespace Calleno.Plugins.Net
{
    /// <summary>
    /// the network place of ConfigInfo.xml
    /// </summary>
    class _SharedFolder
    {
        const int RESOURCETYPE_DISK = 1;

        /// <summary>
        /// connect network place 0, true when connected
        /// </summary>
        internal static unsafe bool Init()
        {
            MMIConfig.ConfigInfo.NetPlace netPlace = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            if (netPlace.szRemoteName.Length == 0)
            {
                return false;
            }

            WinApi.UnmanagedNETRESOURCEA netResource = new WinApi.UnmanagedNETRESOURCEA();
            netResource.nType = RESOURCETYPE_DISK;
            fixed (char* szRemoteName = netPlace.szRemoteName)
            {
                netResource.szlpRemoteName = szRemoteName;
                return WinApi.WNetAddConnection3(IntPtr.Zero, ref netResource, netPlace.szPassword, netPlace.szUserName, 0) == 0;
            }
        }
    }
}
