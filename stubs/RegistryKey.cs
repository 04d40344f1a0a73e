// Stand-in for OpenNETCF.Win32.RegistryKey (the Windows CE registry): it hands on to Mono's
// Microsoft.Win32 registry, which keeps its keys under $MONO_REGISTRY_PATH.
using System;

namespace OpenNETCF.Win32
{
    public class RegistryKey
    {
        Microsoft.Win32.RegistryKey m_Key;
        string m_szName;

        public RegistryKey(uint nRoot, string szName, bool bWritable, bool bIsRoot)
        {
            switch (nRoot)
            {
                case 0x80000000:
                    m_Key = Microsoft.Win32.Registry.ClassesRoot;
                    break;
                case 0x80000001:
                    m_Key = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case 0x80000003:
                    m_Key = Microsoft.Win32.Registry.Users;
                    break;
                default:
                    m_Key = Microsoft.Win32.Registry.LocalMachine;
                    break;
            }
            m_szName = szName;
        }

        RegistryKey(Microsoft.Win32.RegistryKey key, string szName)
        {
            m_Key = key;
            m_szName = szName;
        }

        public string Name { get { return m_szName; } }
        public int ValueCount { get { return m_Key.ValueCount; } }
        public int SubKeyCount { get { return m_Key.SubKeyCount; } }

        public RegistryKey OpenSubKey(string szName)
        {
            return OpenSubKey(szName, false);
        }

        public RegistryKey OpenSubKey(string szName, bool bWritable)
        {
            Microsoft.Win32.RegistryKey key = m_Key.OpenSubKey(szName, bWritable);
            return key == null ? null : new RegistryKey(key, m_szName + "\\" + szName);
        }

        public RegistryKey CreateSubKey(string szName)
        {
            return new RegistryKey(m_Key.CreateSubKey(szName), m_szName + "\\" + szName);
        }

        public object GetValue(string szName)
        {
            return m_Key.GetValue(szName);
        }

        /// <summary> the value is written through at once, as the CE registry does </summary>
        public void SetValue(string szName, object value)
        {
            m_Key.SetValue(szName, value);
            m_Key.Flush();
        }

        public void Close()
        {
            m_Key.Close();
        }

        public string[] GetValueNames()
        {
            return m_Key.GetValueNames();
        }

        public string[] GetSubKeyNames()
        {
            return m_Key.GetSubKeyNames();
        }

        /// <summary> the kind of a value </summary>
        public string GetType(string szName)
        {
            return m_Key.GetValueKind(szName).ToString();
        }
    }
}
