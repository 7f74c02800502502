using System.Diagnostics;
using System.IO;
using com.CydaLix.Taskbar.Tools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The command-line options that export, import and clear the settings, each run as the built
    /// program with a HOME of its own.
    /// </summary>
    [Collection("stub")]
    public class CommandLineTests
    {
        /// <summary>
        /// Writes the settings to in.xml in a folder of its own and gives back that path for the -i
        /// option.
        /// </summary>
        private static string Exported(Settings settings)
        {
            string file = Path.Combine(Support.NewFolder(), "in.xml");
            settings.ExportSettings(file);
            return file;
        }

        [Fact]
        public void ImportThenExportGivesBackTheSameSettings()
        {
            string home = Support.NewFolder();
            string file = Exported(SettingsTests.TwoServers());
            // The run must exit with 0, and the settings it stored must equal those read back from
            // the same file.
            Assert.Equal(0, Support.RunProgram(home, null, "-i", file));
            SettingsTests.AssertSameSettings(Settings.ImportSettings(file), Support.StoredSettings(home));
        }

        [Fact]
        public void ImportSidStoresTheDirectoryServerAndAnUnknownIdNothing()
        {
            string home = Support.NewFolder();
            Assert.Equal(0, Support.RunProgram(home, null, "-i", "sid=demo"));
            Settings stored = Support.StoredSettings(home);
            Assert.Equal(new[] { "default" }, stored.ServerNames);
            Assert.Equal("http://localhost:8080/pinsafe", stored["default"].Url);

            string other = Support.NewFolder();
            Assert.Equal(0, Support.RunProgram(other, null, "-i", "sid=unknown"));
            Assert.Equal(0, Support.StoredSettings(other).ServerCount);
        }

        [Fact]
        public void ClearRemovesTheStoredSettingsAndMayRunAgain()
        {
            string home = Support.NewFolder();
            Assert.Equal(0, Support.RunProgram(home, null, "-i", "sid=demo"));
            Assert.Equal(0, Support.RunProgram(home, null, "-c"));
            // A second clear finds nothing stored and must still end with 0.
            Assert.Equal(0, Support.RunProgram(home, null, "-c"));
            Assert.Equal(0, Support.StoredSettings(home).ServerCount);
        }

        /// <summary>
        /// Directory.GetFiles is not recursive, so only the top-level files of the build are
        /// copied.
        /// </summary>
        private static string CopyOfTheProgram()
        {
            string folder = Support.NewFolder();
            foreach (string file in Directory.GetFiles(Support.Folder))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            return folder;
        }

        [Fact]
        public void ImportSidWithNoAnswerFromTheDirectoryStoresNothing()
        {
            string folder = CopyOfTheProgram();
            string config = Path.Combine(folder, "SwivelTaskbar.exe.config");
            // Points the directory service address in the copied config at port 1, where nothing
            // is expected to answer, so the sid lookup fails.
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8080", "127.0.0.1:1"));
            string home = Support.NewFolder();
            Assert.Equal(0, Support.RunProgram(home, folder, "-i", "sid=demo"));
            Assert.Equal(0, Support.StoredSettings(home).ServerCount);
        }

        [Fact]
        public void SettingsFileBesideTheProgramIsStoredOnAPlainStartOnly()
        {
            string folder = CopyOfTheProgram();
            SettingsTests.TwoServers().ExportSettings(Path.Combine(folder, "SwivelSettings.xml"));

            string home = Support.NewFolder();
            Process plain = Support.StartProgram(home, folder);
            string stored = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "cydalix", "pinsafetaskbar", "main");
            // A plain start keeps running in the tray, so the test waits up to 30 s for the main
            // server's key in Mono's registry folder under the new home, and then kills the
            // process.
            Assert.True(Support.WaitUntil(() => Directory.Exists(stored), 30000));
            plain.Kill();
            Assert.Equal(new[] { "main", "backup" }, Support.StoredSettings(home).ServerNames);

            string other = Support.NewFolder();
            Process noRegistry = Support.StartProgram(other, folder, "-n");
            // With -n the program is still running after 5 s, yet nothing was written under the
            // cydalix key and main was not stored.
            Assert.False(noRegistry.WaitForExit(5000));
            noRegistry.Kill();
            Assert.False(Directory.Exists(Path.Combine(other, ".mono", "registry", "CurrentUser", "software", "cydalix")));
            Assert.False(Support.StoredSettings(other).Contains("main"));
        }
    }
}
