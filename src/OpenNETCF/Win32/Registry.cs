using System;
using System.Data;
using System.Xml;
using System.ComponentModel.Design.Serialization;

namespace OpenNETCF.Win32
{
    //收集Windwos內的Registry
    class Registry
    {
        /// <summary>
        /// Dumps each listed key under HKEY_LOCAL_MACHINE with its whole subtree into the given
        /// node and returns that same node. Keys that fail to open are skipped, because DumpKey
        /// returns on null.
        /// </summary>
        public static System.Xml.XmlElement DumpWindowsLocalMachneRegistry(
                System.Xml.XmlDocument TargetXML,
                System.Xml.XmlElement WindowsRegistry_Node,
                System.Collections.Generic.List<string> KeysList)
        {
            for (int index = 0; index < KeysList.Count; index++)
            {
                //依照每一個 Key 存取並且讀取該 Key 的記錄值，然後加入 XML 中
                string KeyPath = KeysList[index];

                //Open 目標 RegKey
                RegistryKey CurrentKey = Registry.LocalMachine.OpenSubKey(KeyPath, true);

                //將Registry加入到XML中
                DumpKey(CurrentKey, TargetXML, WindowsRegistry_Node);
            }

            return WindowsRegistry_Node;
        }
        /// <summary>
        /// The returned element is created by TargetXML but not inserted anywhere, so the caller
        /// must append it.
        /// </summary>
        public static System.Xml.XmlElement DumpPrdMMIResRegistry(
            System.Xml.XmlDocument TargetXML,
            string szPrdMMIResKeyPath)
        {
            XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");
            //開啟本機的 PrdPadResKey( 本地的Registry )
            RegistryKey PrdPadResKey = Registry.LocalMachine.OpenSubKey(szPrdMMIResKeyPath, true);

            // A missing key gives an empty element, never null.
            if( PrdPadResKey == null )
            {
                return WindowsRegistry_Node;
            }

            DumpKey(PrdPadResKey, TargetXML, WindowsRegistry_Node);

            return WindowsRegistry_Node;
        }
        public static System.Xml.XmlElement DumpWindowsClassesRootRegistry(
            System.Xml.XmlDocument TargetXML,
            System.Xml.XmlElement WindowsRegistry_Node,
            System.Collections.Generic.List<string> KeysList)
        {
            for (int index = 0; index < KeysList.Count; index++)
            {
                //依照每一個 Key 存取並且讀取該 Key 的記錄值，然後加入 XML 中
                string KeyPath = KeysList[index];
                //Open 目標 RegKey
                RegistryKey CurrentKey = Registry.ClassesRoot.OpenSubKey(KeyPath, true);
                //將Registry加入到XML中
                DumpClassesRootKey(CurrentKey, TargetXML, WindowsRegistry_Node);
            }

            return WindowsRegistry_Node;
        }
        public static System.Xml.XmlElement DumpWindowsCurrentUserRegistry(
            System.Xml.XmlDocument TargetXML,
            System.Xml.XmlElement WindowsRegistry_Node,
            System.Collections.Generic.List<string> KeysList)
        {
            for (int index = 0; index < KeysList.Count; index++)
            {
                //依照每一個 Key 存取並且讀取該 Key 的記錄值，然後加入 XML 中
                string KeyPath = KeysList[index];
                //Open 目標 RegKey
                RegistryKey CurrentKey = Registry.CurrentUser.OpenSubKey(KeyPath, true);
                //將Registry加入到XML中
                DumpCurrentUserKey(CurrentKey, TargetXML, WindowsRegistry_Node);
            }

            return WindowsRegistry_Node;
        }
        //遞回搜尋函式，將 KEY 的記錄值加入 XML 中
        private static void DumpKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
            {
                return;
            }

            // Key names carry the root prefix. For example, "\HKEY_LOCAL_MACHINE\Software\Foo"
            // becomes "Software\Foo", while the root key itself, which lacks the trailing
            // backslash, is left unchanged.
            string SubKeyName = Key.Name.Replace("\\HKEY_LOCAL_MACHINE\\", "");

            string[] ValueNames = Key.GetValueNames();
            // ValueCount is used as the bound for ValueNames, so both must describe the same set
            // of values.
            for (int index = 0; index < Key.ValueCount; index++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object value = Key.GetValue(ValueNames[index]);
                string type = Key.GetType(ValueNames[index]);

                RegValue_Node.SetAttribute("name", ValueNames[index]);
                RegValue_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                RegValue_Node.SetAttribute("subkey", SubKeyName);
                RegValue_Node.SetAttribute("type", type);
                RegValue_Node.SetAttribute("value", ValueText(value));
                RegValue_Node.SetAttribute("action", "SetValue");

                // Values are emitted before recursing, so each key's values come before those of
                // its subkeys, depth-first.
                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            for (int index = 0; index < Key.SubKeyCount; index++)
            {
                // Subkeys are opened without the writable flag, unlike the top-level keys. Each
                // one is closed by its own recursive call.
                RegistryKey CurrentKey = Key.OpenSubKey(SubKeyNames[index]);

                DumpKey(CurrentKey, TargetXML, WindowsRegistry_Node);
            }
            // This also closes the key passed in by the caller, so it must not be used after the
            // dump.
            Key.Close();
        }
        private static void DumpClassesRootKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
            {
                return;
            }

            // Same prefix stripping as DumpKey, for HKEY_CLASSES_ROOT.
            string SubKeyName = Key.Name.Replace("\\HKEY_CLASSES_ROOT\\", "");

            string[] ValueNames = Key.GetValueNames();
            for (int index = 0; index < Key.ValueCount; index++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object value = Key.GetValue(ValueNames[index]);
                string type = Key.GetType(ValueNames[index]);

                RegValue_Node.SetAttribute("name", ValueNames[index]);
                RegValue_Node.SetAttribute("key", "HKEY_CLASSES_ROOT");
                RegValue_Node.SetAttribute("subkey", SubKeyName);
                RegValue_Node.SetAttribute("type", type);
                RegValue_Node.SetAttribute("value", ValueText(value));
                RegValue_Node.SetAttribute("action", "SetValue");

                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            for (int index = 0; index < Key.SubKeyCount; index++)
            {
                RegistryKey CurrentKey = Key.OpenSubKey(SubKeyNames[index]);

                DumpClassesRootKey(CurrentKey, TargetXML, WindowsRegistry_Node);
            }
            Key.Close();
        }
        private static void DumpCurrentUserKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
            {
                return;
            }

            // Same prefix stripping as DumpKey, for HKEY_CURRENT_USER.
            string SubKeyName = Key.Name.Replace("\\HKEY_CURRENT_USER\\", "");

            string[] ValueNames = Key.GetValueNames();
            for (int index = 0; index < Key.ValueCount; index++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object value = Key.GetValue(ValueNames[index]);
                string type = Key.GetType(ValueNames[index]);

                RegValue_Node.SetAttribute("name", ValueNames[index]);
                RegValue_Node.SetAttribute("key", "HKEY_CURRENT_USER");
                RegValue_Node.SetAttribute("subkey", SubKeyName);
                RegValue_Node.SetAttribute("type", type);
                RegValue_Node.SetAttribute("value", ValueText(value));
                RegValue_Node.SetAttribute("action", "SetValue");

                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            for (int index = 0; index < Key.SubKeyCount; index++)
            {
                RegistryKey CurrentKey = Key.OpenSubKey(SubKeyNames[index]);

                DumpCurrentUserKey(CurrentKey, TargetXML, WindowsRegistry_Node);
            }
            Key.Close();
        }
        // the value as text: binary values as hex bytes, multi-strings one a line
        private static string ValueText(object value)
        {
            if (value is byte[])
            {
                // For example, bytes 0x01, 0xAB become "01-AB".
                return BitConverter.ToString((byte[])value);
            }
            if (value is string[])
            {
                return String.Join("\n", (string[])value);
            }
            return value.ToString();
        }

        // add in root keys
        public readonly static RegistryKey LocalMachine = new RegistryKey((uint)RootKeys.LocalMachine, @"\HKEY_LOCAL_MACHINE", true, true);
        /// <summary>
        /// Each root name starts with the backslash prefix that the dump methods strip from key
        /// names.
        /// </summary>
        public readonly static RegistryKey CurrentUser = new RegistryKey((uint)RootKeys.CurrentUser, @"\HKEY_CURRENT_USER", true, true);
        public readonly static RegistryKey ClassesRoot = new RegistryKey((uint)RootKeys.ClassesRoot, @"\HKEY_CLASSES_ROOT", true, true);
        public readonly static RegistryKey Users = new RegistryKey((uint)RootKeys.Users, @"\HKEY_USERS", true, true);

        /// <summary>
        /// These are the Win32 predefined root key handle values.
        /// </summary>
        private enum RootKeys : uint
        {
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003
        }
    }
}
