using Microsoft.Win32;

namespace ServiceContracts
{
    public enum AppSettingKeys
    {
        POKEMOTION_PLAYER_VERSION_VERSIONEXE
    }

    public static class AppSettingsProvider
    {
        /// <summary>
        /// The player's setting of that name: a string value under the product's AppSettings key in
        /// the local-machine hive, or null when it isn't set.
        /// </summary>
        public static string GetSetting(AppSettingKeys key)
        {
            using (RegistryKey settings = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Northwind Signage\AppSettings"))
            {
                return settings == null ? null : settings.GetValue(key.ToString()) as string;
            }
        }
    }
}
