/*
 * Tests that the settings survive a round trip through the registry (Save then a fresh Load) and
 * through an XML file (ExportSettings then ImportSettings), and that the server list keeps names,
 * order and Index through edits. They also test how Load reads the older flat registry layout and
 * how bad values are corrected on load and import. Every SettingsTests test shares the one
 * registry key, so the constructor and Dispose clear it around each test. TwoServers builds the
 * shared input and AssertSameSettings compares a copy against it. The SSDSettingsLoader tests join
 * the "stub" collection, so xUnit starts the shared server fixture before they run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using com.CydaLix.Taskbar.Tools;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The settings library's public calls, through Settings, SettingsLoaderFactory and
    /// RegistrySettingsLoader as the program joins them.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The registry path that Load reads. The tests write raw values here to build the older
        /// flat layout, and read it back after Delete to check it is empty.
        /// </summary>
        private const string KEY = @"Software\CydaLix\PINsafeTaskbar";

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test and Dispose
        /// after it, and each test starts and ends with nothing stored.
        /// </summary>
        public SettingsTests()
        {
            new Settings().DeleteSettings();
        }

        public void Dispose()
        {
            new Settings().DeleteSettings();
        }

        /// <summary>
        /// Every general field is set. "main" keeps the values AddServer gave it, while "backup"
        /// has each server field changed, so one comparison covers both untouched and altered
        /// servers.
        /// </summary>
        internal static Settings TwoServers()
        {
            var settings = new Settings
            {
                Username = "alice", RemoveDomain = false, PermitSelfSigned = false, ShowBorder = false,
                CloseDelay = 30, HelpUrl = "http://help.local/", ResetPinUrl = "http://reset.local/",
                ImageScale = 1.5, ProgramToRun = "/bin/echo", ProgramArguments = "%USER%",
                ProgramWorkingDirectory = "/tmp", ProgramRunType = RunType.OnShow
            };
            settings.AddServer("main");
            ServerSettings backup = settings.AddServer("backup");
            backup.ConnectionType = ServerType.IIS;
            backup.Server = "auth.local";
            backup.Port = "443";
            backup.Path = "iis";
            // SSL stays on because the import test shows a Tls12 value read with SSL off coming
            // back as SystemDefault.
            backup.SslEnabled = true;
            backup.TlsType = SecurityProtocolType.Tls12;
            // The automatic proxy is off so that the explicit Proxy is kept; the import test shows
            // an automatic proxy reading back as null.
            backup.UseAutomaticProxy = false;
            backup.Proxy = "proxy.local:3128";
            return settings;
        }

        /// <summary>
        /// The general fields go in as one array each, so a failure shows every value side by side.
        /// ImageLocationX and ImageLocationY are not compared.
        /// </summary>
        internal static void AssertSameSettings(Settings expected, Settings actual)
        {
            Assert.Equal(
                new object[] { expected.Username, expected.RemoveDomain, expected.PermitSelfSigned, expected.ShowBorder, expected.CloseDelay,
                    expected.HelpUrl, expected.ResetPinUrl, expected.ImageScale, expected.ProgramToRun, expected.ProgramArguments,
                    expected.ProgramWorkingDirectory, expected.ProgramRunType },
                new object[] { actual.Username, actual.RemoveDomain, actual.PermitSelfSigned, actual.ShowBorder, actual.CloseDelay,
                    actual.HelpUrl, actual.ResetPinUrl, actual.ImageScale, actual.ProgramToRun, actual.ProgramArguments,
                    actual.ProgramWorkingDirectory, actual.ProgramRunType });
            // This checks both the names and their order before each server is looked up by name,
            // including its Index.
            Assert.Equal(expected.ServerNames, actual.ServerNames);
            foreach (ServerSettings server in expected)
            {
                ServerSettings other = actual[server.Name];
                Assert.Equal(
                    new object[] { server.ConnectionType, server.Server, server.Port, server.Path, server.SslEnabled, server.TlsType, server.UseAutomaticProxy, server.Proxy, server.Index },
                    new object[] { other.ConnectionType, other.Server, other.Port, other.Path, other.SslEnabled, other.TlsType, other.UseAutomaticProxy, other.Proxy, other.Index });
            }
        }

        /// <summary>
        /// A fresh object that has only what Load reads from the registry, so nothing held in
        /// memory by the caller can make a test pass.
        /// </summary>
        private static Settings Loaded()
        {
            var settings = new Settings();
            settings.Load();
            return settings;
        }

        /// <summary>
        /// The body is wrapped in the PINsafeSettings root element and written into a new temporary
        /// folder, so files from different calls never collide.
        /// </summary>
        private static string WriteXml(string body)
        {
            string file = Path.Combine(Support.NewFolder(), "settings.xml");
            File.WriteAllText(file, "<PINsafeSettings>" + body + "</PINsafeSettings>");
            return file;
        }

        [Fact]
        public void SaveThenLoadGivesBackEverySettingAndServer()
        {
            Settings settings = TwoServers();
            settings.Save();
            AssertSameSettings(settings, Loaded());
        }

        [Fact]
        public void ImageLocationIsStoredAsSoonAsItIsSet()
        {
            // Something is stored first, so the Loaded call on the next line has settings to read.
            TwoServers().Save();
            Settings settings = Loaded();
            // Save is never called after these setters, so the second Load returning 40 and 60
            // shows the setters write to storage straight away.
            settings.ImageLocationX = 40;
            settings.ImageLocationY = 60;
            Settings again = Loaded();
            Assert.Equal(40, again.ImageLocationX);
            Assert.Equal(60, again.ImageLocationY);
        }

        [Fact]
        public void LoadReadsTheOlderFlatLayoutAsOneDefaultServer()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                key.SetValue("Username", "bob");
                key.SetValue("ConnectionType", "IIS");
                key.SetValue("Server", "flat.local");
                key.SetValue("DirectPort", "1");
                key.SetValue("IISPort", "81");
                key.SetValue("IISPath", "iisapp");
                key.SetValue("SSLEnabled", 0);
            }
            Settings settings = Loaded();
            Assert.Equal("bob", settings.Username);
            Assert.Equal(new[] { "default" }, settings.ServerNames);
            ServerSettings server = settings["default"];
            Assert.Equal(ServerType.IIS, server.ConnectionType);
            Assert.Equal("http://flat.local:81/iisapp", server.Url);
        }

        [Fact]
        public void DeleteRemovesTheStoredServersAndDeleteSettingsTheWholeKey()
        {
            TwoServers().Save();
            // Delete removes the stored servers, so a fresh Load is not Configured and has no
            // "main".
            new Settings().Delete();
            Settings afterDelete = Loaded();
            Assert.False(afterDelete.Configured);
            Assert.False(afterDelete.Contains("main"));

            TwoServers().Save();
            // DeleteSettings removes the whole Software\CydaLix key, not just the program's
            // subkey.
            new Settings().DeleteSettings();
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\CydaLix"));
            Assert.Equal(0, Loaded().ServerCount);
            // With nothing stored, loading one server leaves it as it was.
            var server = new ServerSettings("main");
            // SettingsLoaderFactory is reached by reflection: its Instance getter, then GetLoader,
            // then LoadServerSettings on the server. The expected URL is the same one the SSD
            // tests show for an untouched server.
            Type factory = typeof(Settings).Assembly.GetType("com.CydaLix.Taskbar.Tools.SettingsLoaderFactory");
            Support.Call(Support.Call(Support.Call(factory, "get_Instance"), "GetLoader"), "LoadServerSettings", server);
            Assert.Equal("http://localhost:8080/pinsafe", server.Url);

            // The older flat layout has no Servers value.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                key.SetValue("Username", "bob");
                key.SetValue("PermitSelfSigned", 1);
                key.SetValue("Server", "flat.local");
                key.SetValue("DirectPort", "81");
            }
            // Delete on the flat layout clears every value but leaves the key itself, which
            // OpenSubKey below relies on.
            new Settings().Delete();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY))
            {
                Assert.Empty(key.GetValueNames());
            }
        }

        [Fact]
        public void ExportThenImportGivesBackEverySettingAndServer()
        {
            Settings settings = TwoServers();
            string file = Path.Combine(Support.NewFolder(), "export.xml");
            // The file is written from memory without a Save, and the static ImportSettings builds
            // a new Settings from it.
            settings.ExportSettings(file);
            AssertSameSettings(settings, Settings.ImportSettings(file));
        }

        [Fact]
        public void ServerListKeepsNamesAndPositionsThroughMovesRenamesAndRemovals()
        {
            var settings = new Settings();
            Assert.False(settings.Configured);
            // AddServer returns null for an empty name and for a name already in the list;
            // otherwise it returns the new server.
            Assert.Null(settings.AddServer(""));
            ServerSettings a = settings.AddServer("A");
            ServerSettings b = settings.AddServer("B");
            ServerSettings c = settings.AddServer("C");
            Assert.Null(settings.AddServer("A"));

            // Position 1 swaps with position 0, so A,B,C becomes B,A,C. The same objects stay
            // reachable by name and by position, and their Index values follow the swap.
            settings.MoveServerUp(1);
            Assert.Equal(new[] { "B", "A", "C" }, settings.ServerNames);
            Assert.Same(a, settings["A"]);
            Assert.Same(b, settings[0]);
            Assert.Equal(new[] { 0, 1 }, new[] { b.Index, a.Index });

            // Position 1 swaps with position 2, so B,A,C becomes B,C,A, with C at Index 1 and A at
            // Index 2.
            settings.MoveServerDown(1);
            Assert.Equal(new[] { "B", "C", "A" }, settings.ServerNames);
            Assert.Same(a, settings["A"]);
            Assert.Equal(new[] { 1, 2 }, new[] { c.Index, a.Index });

            // A rename succeeds only to an unused, non-empty name and only for an object in the
            // list. The new ServerSettings named "C" is refused although the name matches.
            Assert.True(settings.UpdateServerName(a, "Z"));
            Assert.Same(a, settings["Z"]);
            Assert.False(settings.Contains("A"));
            Assert.False(settings.UpdateServerName(a, "B"));
            Assert.False(settings.UpdateServerName(a, ""));
            Assert.False(settings.UpdateServerName(new ServerSettings("C"), "Y"));

            // Removing B at position 0 shifts each later server down, so C goes to Index 0 and Z
            // to Index 1. Enumeration follows the same order.
            settings.RemoveServer(0);
            Assert.Equal(new[] { "C", "Z" }, settings.ServerNames);
            Assert.Equal(new[] { 0, 1 }, new[] { c.Index, a.Index });
            Assert.Equal(new object[] { c, a }, settings.Cast<object>());
            Assert.True(settings.Configured);
            // Emptying the Server of the first server, C, is enough to make Configured false.
            c.Server = "";
            Assert.False(settings.Configured);
        }

        /// <summary>
        /// SslEnabled picks http or https. Direct adds its own page names to the base URL, IIS adds
        /// image.asp only for the image, ISA drops the path and adds its dll for the image, and
        /// Proxied uses the base URL for all four.
        /// </summary>
        [Theory]
        [InlineData(ServerType.Direct, false, "http://h:1/p", "http://h:1/p/SCImage", "http://h:1/p/DCIndexImage", "http://h:1/p/DCMessage")]
        [InlineData(ServerType.IIS, true, "https://h:1/p", "https://h:1/p/image.asp", "https://h:1/p", "https://h:1/p")]
        [InlineData(ServerType.ISA, false, "http://h:1", "http://h:1/PINsafeISAFilter.dll", "http://h:1", "http://h:1")]
        [InlineData(ServerType.Proxied, true, "https://h:1/p", "https://h:1/p", "https://h:1/p", "https://h:1/p")]
        public void ServerUrlsFollowTheConnectionType(ServerType type, bool ssl, string url, string image, string index, string request)
        {
            var server = new ServerSettings("s") { ConnectionType = type, SslEnabled = ssl, Server = "h", Port = "1", Path = "p" };
            Assert.Equal(new[] { url, image, index, request }, new[] { server.Url, server.ImageUrl, server.IndexUrl, server.StringRequestUrl });
        }

        [Fact]
        public void ImageScaleOutsideItsBoundsFallsBackToFullSize()
        {
            Settings settings = TwoServers();
            // Among these points, 5.0 and 0.1 are kept while 0.05 and 5.01 fall back to 1.0.
            // Import reads a percentage, so 10 gives 0.1 and 501 gives 1.0.
            settings.ImageScale = 5.0;
            settings.Save();
            Assert.Equal(5.0, Loaded().ImageScale);
            settings.ImageScale = 0.05;
            settings.Save();
            Assert.Equal(1.0, Loaded().ImageScale);
            Assert.Equal(0.1, Settings.ImportSettings(WriteXml("<ImageScalePercent>10</ImageScalePercent>")).ImageScale);
            Assert.Equal(1.0, Settings.ImportSettings(WriteXml("<ImageScalePercent>501</ImageScalePercent>")).ImageScale);
        }

        [Fact]
        public void RunTypeNeverOrUnknownClearsTheProgramFields()
        {
            Settings settings = TwoServers();
            // With RunType.Never saved, the program, arguments and working directory all load as
            // empty strings.
            settings.ProgramRunType = RunType.Never;
            settings.Save();
            Settings loaded = Loaded();
            Assert.Equal(new[] { "", "", "" }, new[] { loaded.ProgramToRun, loaded.ProgramArguments, loaded.ProgramWorkingDirectory });

            // An unknown run type name, "Sometimes", imports as Never and clears the program and
            // its arguments.
            Settings imported = Settings.ImportSettings(WriteXml(
                "<ProgramToRun>/bin/echo</ProgramToRun><ProgramArguments>x</ProgramArguments><ProgramRunType>Sometimes</ProgramRunType>"));
            Assert.Equal(RunType.Never, imported.ProgramRunType);
            Assert.Equal(new[] { "", "" }, new[] { imported.ProgramToRun, imported.ProgramArguments });
        }

        [Fact]
        public void ImportNormalisesProxyAndTlsType()
        {
            // The placeholders are the name, SslEnabled, TLSType, UseAutomaticProxy and
            // ProxyServer.
            const string server = "<Server Name=\"{0}\" Order=\"0\"><ConnectionType>Direct</ConnectionType><SslEnabled>{1}</SslEnabled>" +
                                  "<TLSType>{2}</TLSType><UseAutomaticProxy>{3}</UseAutomaticProxy><ProxyServer>{4}</ProxyServer></Server>";
            // "auto" has SSL on, so it keeps Tls12, but its automatic proxy drops p:1 to null.
            // "empty" has SSL off, so it gets SystemDefault, and its empty manual proxy gives
            // NoProxy. "manual" has an unknown TLS name, so it gets SystemDefault, and it keeps
            // p:2.
            Settings settings = Settings.ImportSettings(WriteXml("<Servers>" +
                string.Format(server, "auto", "True", "Tls12", "True", "p:1") +
                string.Format(server, "empty", "False", "Tls12", "False", "") +
                string.Format(server, "manual", "True", "Nonsense", "False", "p:2") + "</Servers>"));
            // All three have Order 0 and come back in the order they were written.
            Assert.Equal(new[] { "auto", "empty", "manual" }, settings.ServerNames);
            Assert.Null(settings["auto"].Proxy);
            Assert.Equal(SecurityProtocolType.Tls12, settings["auto"].TlsType);
            Assert.True(settings["empty"].NoProxy);
            Assert.Equal(SecurityProtocolType.SystemDefault, settings["empty"].TlsType);
            Assert.Equal("p:2", settings["manual"].Proxy);
            Assert.Equal(SecurityProtocolType.SystemDefault, settings["manual"].TlsType);
        }
    }

    /// <summary>
    /// SSDSettingsLoader against the stand-in settings directory service.
    /// </summary>
    [Collection("stub")]
    public class SsdSettingsLoaderTests
    {
        /// <summary>
        /// The loader looks up the id "secure" through the server process started by the collection
        /// fixture and fills the given server, giving https on port 8443 with the path proxy.
        /// </summary>
        [Fact]
        public void LoadServerSettingsFillsTheServerFromTheDirectory()
        {
            var server = new ServerSettings("default");
            Assert.True(new SSDSettingsLoader().LoadServerSettings("secure", server));
            Assert.Equal("https://auth.local:8443/proxy", server.Url);
        }

        [Fact]
        public void LoadServerSettingsRefusesAnEmptyIdNoServerAndAnUnknownId()
        {
            var loader = new SSDSettingsLoader();
            var server = new ServerSettings("default");
            // Each refusal returns false and leaves the server untouched, so its URL stays at the
            // value a new ServerSettings has.
            Assert.False(loader.LoadServerSettings("", server));
            Assert.False(loader.LoadServerSettings("secure", null));
            Assert.False(loader.LoadServerSettings("unknown", server));
            Assert.Equal("http://localhost:8080/pinsafe", server.Url);
        }
    }
}
