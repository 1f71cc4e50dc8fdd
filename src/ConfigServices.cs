/*
 * Reads and writes appSettings entries of .NET configuration files, opened either from an explicit
 * config file path or from an executable's path. The overloads chain inward: the exePath form
 * opens a Configuration, the Configuration form takes its AppSettingsSection, and the section form
 * does the actual lookup or assignment. Reads yield null when the configuration, the section or
 * the key is missing, and the bool setters report whether a section was there to write to.
 */
using System.Configuration;

namespace ObraRo
{
    /// <summary>
    /// Helpers for reading and writing appSettings. Writes to a given Configuration change only
    /// that copy in memory, so the caller must save it for a change to persist; the overload that
    /// takes exePath saves the copy it opens itself.
    /// </summary>
    public static class ConfigServices
    {
        public static Configuration GetAppConfigByConfig(string configPath)
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = configPath;
            // ExeConfigurationFileMap points the loader at configPath itself, and
            // ConfigurationUserLevel.None opens it without merging roaming or local user-level
            // files.
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        public static Configuration GetAppConfigByExe(string exePath)
        {
            // OpenExeConfiguration resolves the .config file that belongs to the executable at
            // exePath.
            return ConfigurationManager.OpenExeConfiguration(exePath);
        }

        public static AppSettingsSection GetAppSettings(Configuration config)
        {
            return config.AppSettings;
        }

        public static string GetAppSetting(string exePath, string settingName)
        {
            string result = null;
            Configuration config = GetAppConfigByExe(exePath);
            if (config != null)
            {
                result = GetAppSetting(config, settingName);
            }
            return result;
        }

        public static string GetAppSetting(Configuration config, string settingName)
        {
            string result = null;
            AppSettingsSection appSettings = GetAppSettings(config);
            if (appSettings != null)
            {
                result = GetAppSetting(appSettings, settingName);
            }
            return result;
        }

        public static string GetAppSetting(AppSettingsSection appSettings, string settingName)
        {
            KeyValueConfigurationElement setting = appSettings.Settings[settingName];
            // The collection indexer yields null for an absent key, so a missing setting reads as
            // null rather than throwing.
            return setting != null ? setting.Value : null;
        }

        public static bool SetAppSetting(string exePath, string settingName, string value)
        {
            Configuration config = GetAppConfigByExe(exePath);
            if (config != null && SetAppSetting(config, settingName, value))
            {
                // The file is written only when the section existed and took the value; otherwise
                // nothing is saved and false is returned.
                config.Save();
                return true;
            }
            return false;
        }

        public static bool SetAppSetting(Configuration config, string settingName, string value)
        {
            AppSettingsSection appSettings = GetAppSettings(config);
            if (appSettings != null)
            {
                SetAppSetting(appSettings, settingName, value);
                return true;
            }
            return false;
        }

        public static void SetAppSetting(AppSettingsSection appSettings, string settingName, string value)
        {
            // Precondition: settingName must already exist in the section, because the indexer
            // gives null for an absent key and Value is then set on that result.
            appSettings.Settings[settingName].Value = value;
        }
    }
}
