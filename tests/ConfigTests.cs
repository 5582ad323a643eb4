/*
 * Checks that loading the shipped Config.ini twice works and yields the expected settings. The
 * shared "Config" collection keeps xUnit from running it in parallel with tests that change the
 * static settings.
 */
using LanleTra.Utility;
using Xunit;

namespace LanleTra.Tests
{
    [Collection("Config")]
    public class ConfigTests
    {
        [Fact]
        public void LoadReadsShippedSettingsTwice()
        {
            Config.Load();
            // A second Load must not throw on keys already present.
            Config.Load();

            Assert.Equal("http://localhost:8000/", Config.Settings["PatchDirectory"]);
            Assert.Equal("PatchInfo.txt", Config.Settings["PatchInfo"]);
            Assert.Equal("Updater.exe", Config.Settings["Updater"]);
            Assert.Equal("Version.dat", Config.Settings["Version"]);
            Assert.Equal(@"\Game.exe", Config.Settings["Game"]);
            Assert.Equal("127.0.0.1", Config.Settings["IP"]);
        }
    }
}
