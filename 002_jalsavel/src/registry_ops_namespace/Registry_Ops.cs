using System;
using Microsoft.Win32;

namespace registry_ops_namespace
{
    /// <summary>
    /// Reads and writes one registry value by its full key name, e.g.
    /// "HKEY_CURRENT_USER\Software\SyriRio\SSOAgent". Failures come back as false with the message in
    /// errMsg.
    /// </summary>
    class Registry_Ops
    {
        /// <summary>
        /// valueData is null when the key does not exist, defaultValue when only the value is missing.
        /// </summary>
        public bool GetValue(string keyName, string valueName, object defaultValue, ref object valueData, ref string errMsg)
        {
            bool ret = false;
            try
            {
                valueData = Registry.GetValue(keyName, valueName, defaultValue);
                ret = true;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
            }
            return ret;
        }

        /// <summary>
        /// The key is created when it does not exist, and flushed so that the value is kept even
        /// when the process ends right after.
        /// </summary>
        public bool SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, ref string errMsg)
        {
            bool ret = false;
            try
            {
                int slash = keyName.IndexOf('\\');
                string hive = slash < 0 ? keyName : keyName.Substring(0, slash);
                RegistryKey root = null;
                if (hive == "HKEY_CURRENT_USER")
                {
                    root = Registry.CurrentUser;
                }
                else if (hive == "HKEY_LOCAL_MACHINE")
                {
                    root = Registry.LocalMachine;
                }

                if (root != null && slash > 0)
                {
                    using (RegistryKey key = root.CreateSubKey(keyName.Substring(slash + 1)))
                    {
                        key.SetValue(valueName, value, valueKind);
                        key.Flush();
                    }
                }
                else
                {
                    Registry.SetValue(keyName, valueName, value, valueKind);
                }
                ret = true;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
            }
            return ret;
        }
    }
}
