/*
 * Checks that RTKBaseSetting persists through the executable's configuration file. Values saved by
 * one instance must come back in a new instance, and a source type that is not in the enum must
 * make the constructor write defaults back. The assembly attribute below runs every test in the
 * assembly one at a time, since they all read and write the same file.
 */
using System.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RTKBase.Tests
{
    public class RTKBaseSettingTests
    {
        [Fact]
        public void SavedValuesAreLoadedByANewInstance()
        {
            var setting = new RTKBaseSetting
            {
                SourceType = RTKBaseSourceType.COM,
                BaseSerialPortName = "COM7",
                BaseSerialPortBaudRate = "57600",
                CorsServerAddr = "caster.example",
                CorsServerPort = "2101",
                CorsMountpint = "MP1"
            };
            setting.Save();

            var loaded = new RTKBaseSetting();
            Assert.Equal(RTKBaseSourceType.COM, loaded.SourceType);
            Assert.Equal("COM7", loaded.BaseSerialPortName);
            Assert.Equal("57600", loaded.BaseSerialPortBaudRate);
            Assert.Equal("caster.example", loaded.CorsServerAddr);
            Assert.Equal("2101", loaded.CorsServerPort);
            Assert.Equal("MP1", loaded.CorsMountpint);
        }

        [Fact]
        public void UnknownSourceTypeIsResetToDefaults()
        {
            // Saving a valid state first makes sure the SourceType key exists before it is
            // overwritten with "GPRS".
            new RTKBaseSetting { SourceType = RTKBaseSourceType.WIFI, CorsServerPort = "2101" }.Save();
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["RTKBase:SourceType"].Value = "GPRS";
            config.Save(ConfigurationSaveMode.Modified);
            // RefreshSection drops the cached appSettings, so the next read sees the edited file.
            ConfigurationManager.RefreshSection("appSettings");

            // The constructor alone, with no Save, is expected to rewrite the file: SourceType
            // goes back to "CORS", and the port goes from "2101" to the default "8001".
            new RTKBaseSetting();

            var saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            Assert.Equal("CORS", saved["RTKBase:SourceType"].Value);
            Assert.Equal("8001", saved["RTKBase:CorsServerPort"].Value);
        }
    }
}
