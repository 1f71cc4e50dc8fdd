using System.Configuration;
using System.IO;
using Xunit;

namespace ObraRo.Tests
{
    public class ConfigServicesTests
    {
        [Fact]
        public void SetAppSettingAndSaveLeaveTheValueInTheFile()
        {
            string path = Path.Combine(TestFolder.Create(), "App.config");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings>" +
                "<add key=\"color\" value=\"red\" /></appSettings></configuration>");

            // SetAppSetting changes only the loaded Configuration. Save writes it out, and a fresh
            // load proves the file holds the new value.
            Configuration config = ConfigServices.GetAppConfigByConfig(path);
            Assert.Equal("red", ConfigServices.GetAppSetting(config, "color"));
            // A missing key gives null.
            Assert.Null(ConfigServices.GetAppSetting(config, "missing"));
            Assert.True(ConfigServices.SetAppSetting(config, "color", "blue"));
            config.Save();

            Assert.Equal("blue", ConfigServices.GetAppSetting(ConfigServices.GetAppConfigByConfig(path), "color"));
        }

        [Fact]
        public void SetAppSettingOfAnExeSavesItsConfig()
        {
            string exe = Path.Combine(TestFolder.Create(), "Planner.exe");
            // An exe's settings live in the file named after it plus ".config", which is the one
            // written here. The exe file itself stays empty.
            File.WriteAllText(exe, "");
            File.WriteAllText(exe + ".config", "<?xml version=\"1.0\"?><configuration><appSettings>" +
                "<add key=\"color\" value=\"red\" /></appSettings></configuration>");

            // The path overload saves on its own, so the next read already sees "blue".
            Assert.True(ConfigServices.SetAppSetting(exe, "color", "blue"));
            Assert.Equal("blue", ConfigServices.GetAppSetting(exe, "color"));
        }
    }
}
