using Microsoft.Win32;

namespace Updater
{
    internal static class RegistryOperations
    {
        /// <summary>
        /// The value under keyName in the hive given, or with no hive in the local-machine hive and
        /// then the current-user hive. Null when the key or the value is missing.
        /// </summary>
        internal static object RetrieveValue(string keyName, string valueName, RegistryHive? hive)
        {
            foreach (RegistryHive searched in hive.HasValue ? new[] { hive.Value } : new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(searched, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(keyName))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }
            return null;
        }
    }
}
