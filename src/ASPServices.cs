/*
 * Changes the ASP.NET setup of IIS sites. It maps a site or virtual directory to the 2.0 framework
 * by running aspnet_regiis from a generated batch file. It also reads and edits connection strings
 * and app settings in that site's web.config through WebConfigurationManager. Each configuration
 * method first strips the IIS metabase prefix from the site path, then opens the configuration for
 * "/" plus the virtual directory on that site. Read methods return values through ref parameters
 * and report success as a bool; write methods change the opened Configuration and then Save it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Web.Configuration;
using System.IO;

namespace ObraRo
{
    public static class ASPServices
    {
        /// <summary>
        /// Stripped only by UpdateWebsiteToASP2, which keeps the "W3SVC/..." part for the -s
        /// argument.
        /// </summary>
        private const string websitePrefixShort = "/LM/";
        /// <summary>
        /// Stripped by the configuration methods, so "/LM/W3SVC/1" becomes the site identifier "1"
        /// passed to OpenWebConfiguration.
        /// </summary>
        private const string websitePrefixLong = "/LM/W3SVC/";
        private const string root = "/ROOT/";

        /// <summary>
        /// These are characters that cmd treats specially inside a batch line, and CR or LF would
        /// start a new command line. If the arguments contain any of them, RunASPnetRegIIS2 refuses
        /// to run.
        /// </summary>
        private static readonly char[] batchSpecialChars = { '&', '|', '<', '>', '^', '%', '"', '\r', '\n' };

        /// <summary>
        /// %windir% stays unexpanded here; cmd expands it when the generated batch file runs.
        /// </summary>
        public const string aspnet_regiis = @"%windir%\Microsoft.NET\Framework\v2.0.50727\aspnet_regiis";

        /// <summary>
        /// Builds the metabase path for aspnet_regiis -s. For example, "/LM/W3SVC/1" with "app"
        /// becomes "W3SVC/1", then "W3SVC/1/ROOT/app", giving "-s W3SVC/1/ROOT/app". A null virtual
        /// directory, or a site path that already contains "/ROOT/", leaves the path as given.
        /// </summary>
        public static void UpdateWebsiteToASP2(string webSite, string virtualDirectory)
        {
            if (webSite.StartsWith(websitePrefixShort))
            {
                webSite = webSite.Substring(websitePrefixShort.Length);
            }
            if (virtualDirectory != null)
            {
                if (!webSite.Contains(root))
                {
                    webSite = webSite + ASPServices.root + virtualDirectory;
                }
            }
            string args = @"-s " + webSite;
            RunASPnetRegIIS2(args);
        }

        public static void RunASPnetRegIIS2(string args)
        {
            // Arguments holding a batch metacharacter are logged and dropped. Nothing runs, and
            // the caller is not told.
            if (args != null && args.IndexOfAny(batchSpecialChars) != -1)
            {
                KSLLogging.Log("Refused to run aspnet_regiis with unsafe arguments.");
                return;
            }
            string path = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            string fullPath = System.IO.Path.Combine(path, "aspnet_regiis.bat");
            List<string> lines = new List<string>();
            lines.Add(@"@echo off");
            lines.Add(aspnet_regiis + " " + args);
            IOServices.RunCmdsInBatchFile(fullPath, lines, 60000);
        }

        /// <summary>
        /// Looks up one named connection string. On success both ref parameters are overwritten and
        /// true is returned. If the entry is missing or the configuration is null, they keep their
        /// incoming values and false comes back. OpenWebConfiguration is called directly here, so
        /// its exceptions reach the caller, unlike in methods that go through GetWebConfiguration.
        /// </summary>
        public static bool GetConnectionString(string webSite, string virtualDirectory, string connectionName, ref string connectionString, ref string provider)
        {
            if (webSite.StartsWith(websitePrefixLong))
            {
                webSite = webSite.Substring(websitePrefixLong.Length);
            }

            // The path becomes "/" plus the virtual directory, so a null virtual directory opens
            // the site root "/".
            Configuration conf = WebConfigurationManager.OpenWebConfiguration("/" + virtualDirectory, webSite);

            if (conf != null)
            {
                ConnectionStringSettings connectSettings = conf.ConnectionStrings.ConnectionStrings[connectionName];
                if (connectSettings != null)
                {
                    connectionString = connectSettings.ConnectionString;
                    provider = connectSettings.ProviderName;
                    return true;
                }
            }
            else
            {
                // Only a null configuration shows this box; a missing entry returns false
                // silently.
                MessageBox.Show("Web.Config not found!\n" + webSite + ", " + virtualDirectory, "Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }

        /// <summary>
        /// Same lookup as GetConnectionString, but for an appSettings key, and it writes only value
        /// on success. A null configuration returns false without a message box.
        /// </summary>
        public static bool GetAppSetting(string webSite, string virtualDirectory, string setting, ref string value)
        {
            if (webSite.StartsWith(websitePrefixLong))
            {
                webSite = webSite.Substring(websitePrefixLong.Length);
            }

            Configuration conf = WebConfigurationManager.OpenWebConfiguration("/" + virtualDirectory, webSite);

            if (conf != null)
            {
                KeyValueConfigurationElement keyValueSetting = conf.AppSettings.Settings[setting];
                if (keyValueSetting != null)
                {
                    value = keyValueSetting.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the named connection string or updates an existing one. An existing entry only gets
        /// the new connection string; the provider argument is applied only when a new entry is
        /// created. Returns true once the configuration has been saved.
        /// </summary>
        public static bool AddConnectionString(string webSite, string virtualDirectory, string connectionName, string connectionString, string provider)
        {
            if (webSite.StartsWith(websitePrefixLong))
            {
                webSite = webSite.Substring(websitePrefixLong.Length);
            }

            Configuration conf = WebConfigurationManager.OpenWebConfiguration("/" + virtualDirectory, webSite);

            if (conf != null)
            {
                ConnectionStringSettings connectSettings = new ConnectionStringSettings();
                connectSettings.Name = connectionName;
                connectSettings.ProviderName = provider;

                // For an existing name, the freshly built object is discarded and the stored entry
                // is edited in place, so Save writes the change.
                if (conf.ConnectionStrings.ConnectionStrings[connectionName] != null)
                {
                    connectSettings = conf.ConnectionStrings.ConnectionStrings[connectionName];
                    connectSettings.ConnectionString = connectionString;
                }
                else
                {
                    connectSettings.ConnectionString = connectionString;
                    conf.ConnectionStrings.ConnectionStrings.Add(connectSettings);
                }

                // Minimal writes only settings that differ from inherited configuration.
                conf.Save(ConfigurationSaveMode.Minimal);

                return true;
            }
            else
            {
                MessageBox.Show("Web.Config not found!\n" + webSite + ", " + virtualDirectory, "Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return false;
        }

        /// <summary>
        /// Blanks the entry's string and provider but leaves the named entry in web.config. The
        /// file is saved and true returned even when no such entry exists.
        /// </summary>
        public static bool ClearConnectionString(string webSite, string virtualDirectory, string connectionName)
        {
            if (webSite.StartsWith(websitePrefixLong))
            {
                webSite = webSite.Substring(websitePrefixLong.Length);
            }

            Configuration conf = WebConfigurationManager.OpenWebConfiguration("/" + virtualDirectory, webSite);

            if (conf != null)
            {
                ConnectionStringSettings connectSettings = conf.ConnectionStrings.ConnectionStrings[connectionName];
                if (connectSettings != null)
                {
                    connectSettings.ConnectionString = string.Empty;
                    connectSettings.ProviderName = string.Empty;
                }
                conf.Save(ConfigurationSaveMode.Minimal);

                return true;
            }
            else
            {
                MessageBox.Show("Web.Config not found!\n" + webSite + ", " + virtualDirectory, "Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }

        /// <summary>
        /// Encrypts the connectionStrings section with the provider registered as
        /// DataProtectionConfigurationProvider, which uses Windows DPAPI. Returns false, with no
        /// message, when the configuration cannot be opened or the section is missing.
        /// </summary>
        public static bool EncryptConnectionStrings(string webSite, string virtualDirectory)
        {            
            Configuration conf = GetWebConfiguration(webSite, virtualDirectory);

            if (conf != null)
            {
                ConnectionStringsSection connectionStringsSection =
                       (ConnectionStringsSection)conf.GetSection("connectionStrings");

                if (connectionStringsSection == null)
                {
                    return false;
                }
                connectionStringsSection.SectionInformation.ProtectSection(
                  "DataProtectionConfigurationProvider");
                conf.Save(ConfigurationSaveMode.Minimal);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reverses EncryptConnectionStrings and saves the section in plain form. It returns false
        /// in the same cases.
        /// </summary>
        public static bool DecryptConnectionStrings(string webSite, string virtualDirectory)
        {
            Configuration conf = GetWebConfiguration(webSite, virtualDirectory);

            if (conf != null)
            {
                ConnectionStringsSection connectionStringsSection =
                       (ConnectionStringsSection)conf.GetSection("connectionStrings");

                if (connectionStringsSection == null)
                {
                    return false;
                }
                connectionStringsSection.SectionInformation.UnprotectSection();
                conf.Save(ConfigurationSaveMode.Minimal);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds or overwrites one appSettings key. Protection covers the whole appSettings section,
        /// so the encrypt flag decides whether every key in it is stored encrypted or plain after
        /// this save.
        /// </summary>
        public static bool AddAppSetting(string webSite, string virtualDirectory, string key, string value, bool encrypt)
        {
            Configuration conf = GetWebConfiguration(webSite, virtualDirectory);

            if (conf != null)
            {
                KeyValueConfigurationElement appkey = conf.AppSettings.Settings[key];
                if (appkey == null)
                {
                    conf.AppSettings.Settings.Add(key, value);
                }
                else
                {
                    appkey.Value = value;
                }

                if (encrypt)
                {
                    conf.AppSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                }
                else
                {
                    conf.AppSettings.SectionInformation.UnprotectSection();
                }

                conf.Save(ConfigurationSaveMode.Minimal);
            }
            else
            {
                MessageBox.Show("Web configuration not found.\n" + webSite + " " + virtualDirectory);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blanks the key's value but keeps the key. It saves and returns true even when the key is
        /// absent.
        /// </summary>
        public static bool ClearAppSetting(string webSite, string virtualDirectory, string key)
        {
            Configuration conf = GetWebConfiguration(webSite, virtualDirectory);

            if (conf != null)
            {
                KeyValueConfigurationElement appkey = conf.AppSettings.Settings[key];
                if (appkey != null)
                {
                    appkey.Value = string.Empty;
                }

                conf.Save(ConfigurationSaveMode.Minimal);
            }
            else
            {
                MessageBox.Show("Web configuration not found.\n" + webSite + " " + virtualDirectory);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the site's configuration like the methods above, but logs any exception and
        /// returns null instead. Callers therefore only need a null check.
        /// </summary>
        public static Configuration GetWebConfiguration(string webSite, string virtualDirectory)
        {
            if (webSite.StartsWith(websitePrefixLong))
            {
                webSite = webSite.Substring(websitePrefixLong.Length);
            }

            Configuration conf = null;
            try
            {
                conf = WebConfigurationManager.OpenWebConfiguration("/" + virtualDirectory, webSite);
            }
            catch (Exception ex)
            {
                KSLLogging.Log(ex);
            }
            return conf;
        }

    }
}
