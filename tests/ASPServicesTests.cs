using System;
using System.IO;
using System.Web.Hosting;
using Xunit;

namespace ObraRo.Tests
{
    /// <summary>
    /// Each test hosts a fresh site in its own folder with an empty web.config. Each checks both
    /// the values read back through ASPServices and the text on disk.
    /// </summary>
    public class ASPServicesTests
    {
        /// <summary>
        /// The site path that is the first argument of every ASPServices call here.
        /// </summary>
        const string WebSite = "/LM/W3SVC/1";

        /// <summary>
        /// Runs inside the ASP.NET host, where the site's web.config is the configuration that
        /// ASPServices opens.
        /// </summary>
        public class Site : MarshalByRefObject
        {
            /// <summary>
            /// The found flag and both ref values come back in one array, so a test compares the
            /// whole result in one assertion.
            /// </summary>
            public string[] GetConnectionString(string virtualDirectory, string name)
            {
                // The "unchanged" seeds show whether a call that finds nothing leaves the ref
                // arguments as they were.
                string connectionString = "unchanged", provider = "unchanged";
                bool found = ASPServices.GetConnectionString(WebSite, virtualDirectory, name, ref connectionString, ref provider);
                return new[] { found.ToString(), connectionString, provider };
            }

            public bool AddConnectionString(string virtualDirectory, string name, string connectionString, string provider)
            {
                return ASPServices.AddConnectionString(WebSite, virtualDirectory, name, connectionString, provider);
            }

            public bool ClearConnectionString(string name)
            {
                // Clearing always targets the "app" virtual directory.
                return ASPServices.ClearConnectionString(WebSite, "app", name);
            }

            public string GetAppSetting(string virtualDirectory, string key)
            {
                string value = "unchanged";
                return ASPServices.GetAppSetting(WebSite, virtualDirectory, key, ref value) ? value : null;
            }

            public bool AddAppSetting(string virtualDirectory, string key, string value)
            {
                return ASPServices.AddAppSetting(WebSite, virtualDirectory, key, value, false);
            }

            public bool ClearAppSetting(string key)
            {
                return ASPServices.ClearAppSetting(WebSite, "app", key);
            }
        }

        static Site CreateSite(string virtualPath, out string webConfig)
        {
            string folder = TestFolder.Create();
            // CreateApplicationHost loads Site from the site's bin folder. The test assembly and
            // the ASPServices assembly are therefore copied there first.
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            foreach (string assembly in new[] { typeof(Site).Assembly.Location, typeof(ASPServices).Assembly.Location })
            {
                File.Copy(assembly, Path.Combine(folder, "bin", Path.GetFileName(assembly)));
            }
            webConfig = Path.Combine(folder, "web.config");
            // Both sections start empty, so every entry a test reads was written by the test
            // itself.
            File.WriteAllText(webConfig, "<?xml version=\"1.0\"?><configuration><appSettings /><connectionStrings /></configuration>");
            return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), virtualPath, folder);
        }

        [Fact]
        public void ConnectionStrings()
        {
            string webConfig;
            Site site = CreateSite("/app", out webConfig);

            Assert.True(site.AddConnectionString("app", "main", "Data Source=one", "System.Data.SqlClient"));
            Assert.Equal(new[] { "True", "Data Source=one", "System.Data.SqlClient" }, site.GetConnectionString("app", "main"));
            Assert.Contains("Data Source=one", File.ReadAllText(webConfig));

            // Adding an existing name replaces the connection string but keeps the first provider,
            // as the next assertion shows.
            Assert.True(site.AddConnectionString("app", "main", "Data Source=two", "Other.Provider"));
            Assert.Equal(new[] { "True", "Data Source=two", "System.Data.SqlClient" }, site.GetConnectionString("app", "main"));

            // Clearing keeps the entry with empty values. A cleared name is still found, unlike a
            // name that was never added.
            Assert.True(site.ClearConnectionString("main"));
            Assert.Equal(new[] { "True", "", "" }, site.GetConnectionString("app", "main"));
            Assert.Equal(new[] { "False", "unchanged", "unchanged" }, site.GetConnectionString("app", "missing"));
        }

        [Fact]
        public void AppSettings()
        {
            string webConfig;
            Site site = CreateSite("/app", out webConfig);

            Assert.True(site.AddAppSetting("app", "color", "red"));
            Assert.Equal("red", site.GetAppSetting("app", "color"));
            Assert.True(site.AddAppSetting("app", "color", "blue"));
            Assert.Equal("blue", site.GetAppSetting("app", "color"));
            Assert.Contains("blue", File.ReadAllText(webConfig));

            // A cleared setting reads back as "", while a key that was never added gives null.
            Assert.True(site.ClearAppSetting("color"));
            Assert.Equal("", site.GetAppSetting("app", "color"));
            Assert.Null(site.GetAppSetting("app", "missing"));
        }

        [Fact]
        public void NullVirtualDirectoryUsesTheSiteRoot()
        {
            string webConfig;
            // At the site root, a null virtual directory writes to the root web.config.
            Site site = CreateSite("/", out webConfig);

            Assert.True(site.AddAppSetting(null, "color", "green"));
            Assert.Equal("green", site.GetAppSetting(null, "color"));
            Assert.Contains("green", File.ReadAllText(webConfig));
        }

        [Fact]
        public void RegIisRefusesBatchSpecialCharacters()
        {
            // The argument holds "&", a command separator in a batch file. The check is that no
            // aspnet_regiis.bat is left beside the executable.
            string batch = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "aspnet_regiis.bat");
            ASPServices.RunASPnetRegIIS2("-s W3SVC/1/ROOT/app & del *");
            Assert.False(File.Exists(batch));
        }
    }
}
