using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using com.CydaLix.Taskbar;
using com.CydaLix.Taskbar.Image;
using com.CydaLix.Taskbar.Tools;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tray program and its windows through its own classes as Main joins them, against the
    /// stand-in server.
    /// </summary>
    [Collection("stub")]
    public class ProgramTests : IDisposable
    {
        private readonly StubServerFixture stub;

        public ProgramTests(StubServerFixture stub)
        {
            this.stub = stub;
            // xUnit makes a new instance for each test, so each test starts without stored
            // settings.
            new Settings().DeleteSettings();
        }

        public void Dispose()
        {
            // Closes a security-string window that a test left open, when GetInstance hands one
            // back, before the stored settings are removed again.
            SecurityString.GetInstance(null)?.Close();
            new Settings().DeleteSettings();
        }

        private static Settings Servers(string user, params string[] names)
        {
            // Each name becomes a server in order; Servers("x", "down", "main") gives an
            // unreachable server first and a reachable one second.
            var settings = new Settings { Username = user, CloseDelay = 1, ProgramArguments = "" };
            foreach (string name in names)
            {
                ServerSettings server = settings.AddServer(name);
                if (name == "down")
                {
                    // Nothing listens on port 1, so requests to this server fail.
                    server.Port = "1";
                }
                if (name == "iis")
                {
                    server.ConnectionType = ServerType.IIS;
                }
            }
            return settings;
        }

        private static void Exit()
        {
            // The static taskbar field holds the tray that StartTaskbar made. ExitItemClick is
            // skipped once the tray is disposed, so a second Exit does nothing.
            var taskbar = Support.Field<SwivelTaskbar>(typeof(SwivelTaskbar), "taskbar");
            if (!taskbar.IsDisposed)
            {
                Support.Call(taskbar, "ExitItemClick", null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs a tray menu handler that shows form T modally; look sees the form before it is closed.
        /// </summary>
        private static bool ShowsForm<T>(SwivelTaskbar taskbar, string handler, Action<T> look = null) where T : Form
        {
            // shown makes look run, and the form close, only once, though later ticks may still
            // find the form.
            bool shown = false;
            Support.RunWithTimer(() => Support.Call(taskbar, handler, null, EventArgs.Empty), () =>
            {
                T form = Support.OpenForm<T>();
                if (form != null && !shown)
                {
                    shown = true;
                    look?.Invoke(form);
                    // Closing the form ends the modal call, so the handler and RunWithTimer can
                    // return.
                    form.Close();
                }
            });
            return shown;
        }

        /// <summary>
        /// With empty settings, StartTaskbar opens the settings dialog. Cancelling it, and then
        /// choosing Exit once the dialog is gone, ends the tray loop so that RunWithTimer returns.
        /// </summary>
        [Fact]
        public void StartShowsTheTrayAndOpensTheSettingsWhileNothingIsConfigured()
        {
            bool opened = false;
            SwivelTaskbar taskbar = null;
            Support.RunWithTimer(() => Support.Call(typeof(SwivelTaskbar), "StartTaskbar", new Settings()), () =>
            {
                taskbar = Support.Field<SwivelTaskbar>(typeof(SwivelTaskbar), "taskbar");
                var form = Support.OpenForm<SettingsForm>();
                if (form != null)
                {
                    opened = true;
                    form.DialogResult = DialogResult.Cancel;
                }
                else if (opened)
                {
                    Exit();
                }
            });
            Assert.True(opened);
            // The tray menu is expected to hold eleven top-level items; adding or removing one
            // changes this count.
            Assert.Equal(11, Support.Field<ContextMenu>(taskbar, "contextMenu").MenuItems.Count);
            Assert.True(taskbar.IsDisposed);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExitEndsTheTrayProgram(bool imageOpen)
        {
            Settings settings = Servers("exit", "main");
            // CloseDelay 0 keeps the security-string window from closing by itself, so it is still
            // open when Exit is chosen during Get Image.
            settings.CloseDelay = 0;
            bool ended = true;
            int ticksAfterExit = 0;
            Support.RunWithTimer(() => Support.Call(typeof(SwivelTaskbar), "StartTaskbar", settings), () =>
            {
                var tray = Support.Field<SwivelTaskbar>(typeof(SwivelTaskbar), "taskbar");
                if (tray.IsDisposed)
                {
                    // Twenty ticks after the tray is disposed are the deadline for its loop to
                    // end.
                    if (++ticksAfterExit > 20)
                    {
                        // The tray's loop goes on after Exit: end it here, so that the test fails instead of hanging.
                        ended = false;
                        Support.Field<ApplicationContext>(typeof(SwivelTaskbar), "context").ExitThread();
                    }
                }
                else if (!imageOpen)
                {
                    Exit();
                }
                else
                {
                    // Exit is chosen while Get Image shows the security-string window modally.
                    Support.RunWithTimer(() => Support.Call(tray, "NotifyIconDoubleClick", null, EventArgs.Empty), () =>
                    {
                        // The inner timer runs while the double click's window is shown modally.
                        // Exit is chosen there, and if the window is still open 20 ticks after the
                        // tray is gone, it is closed so that the outer handler can return.
                        SecurityString image = Support.OpenForm<SecurityString>();
                        if (!tray.IsDisposed && image != null)
                        {
                            Exit();
                        }
                        else if (image != null && ++ticksAfterExit > 20)
                        {
                            image.Close();
                        }
                    });
                }
            });
            // After the loop has ended, the tray must be disposed and its icon hidden.
            var taskbar = Support.Field<SwivelTaskbar>(typeof(SwivelTaskbar), "taskbar");
            Assert.True(ended);
            Assert.True(taskbar.IsDisposed);
            // Mono finalizes a tray icon that is still visible at shutdown and the process never ends.
            Assert.False(Support.Field<NotifyIcon>(taskbar, "notifyIcon").Visible);
        }

        [Fact]
        public void GetImageFromAnyServerFallsThroughToTheNextServerAndRunsTheProgram()
        {
            Settings settings = Servers("getimage", "down", "main");
            settings.ProgramToRun = Support.MarkerScript();
            // %USER% is expected to reach the program as the username, which the marker script
            // leaves in the file ran beside it.
            settings.ProgramArguments = "%USER%";
            settings.ProgramRunType = RunType.Always;
            using (var taskbar = new SwivelTaskbar(settings))
            {
                // Called without a timer: the CloseDelay of 1 from Servers lets the window close
                // by itself.
                Support.Call(taskbar, "NotifyIconDoubleClick", null, EventArgs.Empty);
            }
            Assert.True(stub.HasLine("/pinsafe/SCImage user=getimage"));
            // Waits up to 5 s for the marker script to run.
            Assert.True(Support.Ran(settings.ProgramToRun, 5000));
            Assert.Equal("getimage", File.ReadAllText(Path.Combine(Path.GetDirectoryName(settings.ProgramToRun), "ran")).Trim());
        }

        [Theory]
        [InlineData(RunType.OnShow, true)]
        [InlineData(RunType.Never, false)]
        public void GetImageRunsTheProgramByItsRunType(RunType type, bool runs)
        {
            // OnShow runs the program when Get Image shows the string, and Never does not; the
            // test waits 1500 ms for a run.
            Settings settings = Servers("runtype", "main");
            settings.ProgramToRun = Support.MarkerScript();
            settings.ProgramRunType = type;
            using (var taskbar = new SwivelTaskbar(settings))
            {
                Support.Call(taskbar, "GetImageItemClick", null, EventArgs.Empty);
            }
            Assert.Equal(runs, Support.Ran(settings.ProgramToRun, 1500));
        }

        [Theory]
        [InlineData("mnuGetIndex", "MnuGetIndexClick", "/pinsafe/DCIndexImage user=index")]
        [InlineData("mnuGetMessage", "MnuGetMessageClick", "/pinsafe/DCMessage user=index")]
        public void GetStringIndexAndRequestSecurityStringAskForTheirImage(string item, string handler, string line)
        {
            using (var taskbar = new SwivelTaskbar(Servers("index", "main")))
            {
                Support.Call(taskbar, handler, Support.Field<MenuItem>(taskbar, item), EventArgs.Empty);
            }
            Assert.True(stub.HasLine(line));
        }

        [Fact]
        public void UpdateMenuFollowsOneSeveralAndFewerServers()
        {
            Settings settings = Servers("menu", "main");
            using (var taskbar = new SwivelTaskbar(settings))
            {
                MenuItem getImage = Support.Field<MenuItem>(taskbar, "getImageItem");
                // With one server, Get Image has no submenu and carries that server's name in its
                // Tag.
                Assert.Empty(getImage.MenuItems);
                Assert.Equal("main", getImage.Tag);

                settings.AddServer("second");
                settings.AddServer("third");
                Support.Call(taskbar, "UpdateMenu");
                // Two fixed items come first, then one From item per server whose Tag is the
                // server name, so three servers give 5 items.
                Assert.Equal(new[] { "From any server", "Select server", "From main", "From second", "From third" },
                    new[] { 0, 1, 2, 3, 4 }.Select(i => getImage.MenuItems[i].Text));
                Assert.Equal("third", getImage.MenuItems[4].Tag);

                settings.RemoveServer(0);
                Support.Call(taskbar, "UpdateMenu");
                // After main is removed, 2 fixed items plus 2 servers leave 4, with second moved
                // to index 2.
                Assert.Equal(4, getImage.MenuItems.Count);
                Assert.Equal("second", getImage.MenuItems[2].Tag);
            }
        }

        [Fact]
        public void SelectServerShowsTheChosenServersImage()
        {
            using (var taskbar = new SwivelTaskbar(Servers("select", "main", "iis")))
            {
                bool picked = false;
                Support.RunWithTimer(() => Support.Call(taskbar, "MnuSelectClick", null, EventArgs.Empty), () =>
                {
                    var list = Support.OpenForm<ServersForm>();
                    if (list != null && !picked)
                    {
                        picked = true;
                        Support.Field<ListBox>(list, "lstServers").SelectedIndex = 1;
                        Support.Call(list, "lstServers_DoubleClick", null, EventArgs.Empty);
                    }
                    else if (list != null && stub.HasLine("/pinsafe/image.asp user=select"))
                    {
                        SecurityString.GetInstance(null).Close();
                        list.Close();
                    }
                });
            }
            Assert.True(stub.HasLine("/pinsafe/image.asp user=select"));
        }

        /// <summary>
        /// Opens Server Settings from the tray menu, lets edit work on the dialog once, and gives
        /// back the number of Get Image submenu items afterwards.
        /// </summary>
        private static int EditServerSettings(Settings settings, Action<SettingsForm> edit)
        {
            // Saved first, so that a Cancel can be checked against settings already stored.
            settings.Save();
            using (var taskbar = new SwivelTaskbar(settings))
            {
                Support.RunWithTimer(() => Support.Call(taskbar, "SettingsItemClick", null, EventArgs.Empty), () =>
                {
                    var form = Support.OpenForm<SettingsForm>();
                    if (form != null)
                    {
                        // A new server entry is added on each tick that finds the form, so edit
                        // must close the dialog.
                        Support.Call(form, "BtnAddClick", null, EventArgs.Empty);
                        edit(form);
                    }
                });
                // One server leaves the submenu empty, so the count is 0; two servers give 2 fixed
                // items plus 2.
                return Support.Field<MenuItem>(taskbar, "getImageItem").MenuItems.Count;
            }
        }

        [Fact]
        public void ServerSettingsOkSavesTheServersAndTheMenuFollows()
        {
            // main plus the added second gives 2 fixed items and 2 server items.
            Assert.Equal(4, EditServerSettings(Servers("settings", "main"), form =>
            {
                Support.Field<TextBox>(form, "txtName").Text = "second";
                Support.Call(form, "BtnOKClick", null, EventArgs.Empty);
            }));
            var stored = new Settings();
            stored.Load();
            Assert.Equal(new[] { "main", "second" }, stored.ServerNames);
        }

        [Fact]
        public void ServerSettingsCancelLeavesTheSettingsAsTheyWere()
        {
            Settings settings = Servers("settings", "main");
            Assert.Equal(0, EditServerSettings(settings, form =>
            {
                // The two removals empty the list of the added entry and main. Cancel must throw
                // both away, so the menu stays at 0 items and both the stored and the in-memory
                // settings keep only main.
                Support.Call(form, "BtnRemoveClick", null, EventArgs.Empty);
                Support.Call(form, "BtnRemoveClick", null, EventArgs.Empty);
                form.DialogResult = DialogResult.Cancel;
            }));
            var stored = new Settings();
            stored.Load();
            Assert.Equal(new[] { "main" }, stored.ServerNames);
            Assert.Equal(new[] { "main" }, settings.ServerNames);
        }

        [Fact]
        public void CommandLineOptionsShowsTheHelp()
        {
            using (var taskbar = new SwivelTaskbar(Servers("help", "main")))
            {
                Assert.True(ShowsForm<HelpForm>(taskbar, "MnuHelpClick"));
            }
        }

        [Fact]
        public void AboutShowsTheProductVersionAndDescription()
        {
            string[] texts = null;
            using (var taskbar = new SwivelTaskbar(Servers("about", "main")))
            {
                Assert.True(ShowsForm<AboutBox>(taskbar, "MnuAboutClick", about => texts = new[]
                {
                    Support.Field<Label>(about, "lblProduct").Text, Support.Field<Label>(about, "lblVersion").Text,
                    Support.Field<Label>(about, "lblDescription").Text
                }));
            }
            // The expected texts come from the program's assembly: the product name, "Version "
            // plus the assembly version, and its description attribute.
            Assembly program = typeof(SwivelTaskbar).Assembly;
            Assert.Equal(new[] { "SwivelTaskbar", "Version " + program.GetName().Version,
                program.GetCustomAttribute<AssemblyDescriptionAttribute>().Description }, texts);
        }

        [Fact]
        public void ImageTypeMenuFetchesTheChosenImage()
        {
            SecurityString window = SecurityString.GetInstance(Servers("imagetype", "main"));
            window.Show();
            Assert.True(stub.WaitForLine("/pinsafe/SCImage user=imagetype"));
            Support.Call(window, "ImgIndexClick", null, EventArgs.Empty);
            Assert.True(stub.WaitForLine("/pinsafe/DCIndexImage user=imagetype"));
            // Laying out the first image fetches no other.
            Assert.Equal(1, stub.Count("/pinsafe/SCImage user=imagetype"));
        }

        [Fact]
        public void ClosingTheWindowStoresItsPosition()
        {
            Settings settings = Servers("position", "main");
            settings.Save();
            SecurityString window = SecurityString.GetInstance(settings);
            window.Show();
            window.Location = new Point(123, 145);
            // Closing must write the window's position into the stored settings, which Load reads
            // back here.
            window.Close();
            var stored = new Settings();
            stored.Load();
            Assert.Equal(new[] { 123, 145 }, new[] { stored.ImageLocationX, stored.ImageLocationY });
        }

        [Fact]
        public void RefreshKeepsAutoCloseOffWhenCloseDelayIsZero()
        {
            Settings settings = Servers("noclose", "main");
            settings.CloseDelay = 0;
            SecurityString window = SecurityString.GetInstance(settings);
            // CloseDelay is set on both the settings and the window, and RefreshImage must then
            // leave the close timer off.
            window.CloseDelay = 0;
            window.RefreshImage();
            Assert.False(Support.Field<Timer>(window, "closeTimer").Enabled);
        }

        [Theory]
        [InlineData(RunType.Always, true)]
        [InlineData(RunType.OnNotFound, true)]
        [InlineData(RunType.OnShow, false)]
        public void RefreshButtonRunsTheProgramByItsRunType(RunType type, bool runs)
        {
            Settings settings = Servers("refresh", "main");
            settings.ProgramToRun = Support.MarkerScript();
            settings.ProgramRunType = type;
            // BtnRefreshClick runs the program for Always and OnNotFound but not for OnShow; the
            // window is never shown here.
            Support.Call(SecurityString.GetInstance(settings), "BtnRefreshClick", null, EventArgs.Empty);
            Assert.Equal(runs, Support.Ran(settings.ProgramToRun, 1500));
        }

        [Fact]
        public void SwivelImageRaisesOneErrorPerFailedRefreshAndChangesOnlyOnANewSize()
        {
            // Only the unreachable server is configured, so each RefreshImage fails with a
            // WebException and raises ImageError once.
            var image = new SwivelImage(Servers("error", "down")) { ServerName = "" };
            var errors = new System.Collections.Generic.List<SwivelErrorEventArgs>();
            image.ImageError += (sender, e) => errors.Add(e);
            image.RefreshImage();
            image.RefreshImage();
            Assert.Equal(2, errors.Count);
            // Each error has its own EventID: SameEvent holds for the error's own ID and fails for
            // the next error's.
            Assert.True(errors[0].SameEvent(errors[0].EventID));
            Assert.False(errors[0].SameEvent(errors[1].EventID));
            Assert.IsType<System.Net.WebException>(errors[0].GetException());

            var shown = new SwivelImage(Servers("changed", "main"));
            int changes = 0;
            shown.ImageChanged += () => changes++;
            shown.RefreshImage();
            shown.RefreshImage();
            Assert.Equal(1, changes);
            Assert.Equal(new[] { 280, 60 }, new[] { shown.OriginalWidth, shown.OriginalHeight });
        }

        [Fact]
        public void ListOptionShowsTheStoredServers()
        {
            // Two servers are stored; Main with -l must list both in the servers form.
            Servers("list", "main", "iis").Save();
            int count = -1;
            Support.RunWithTimer(() => Support.Call(typeof(SwivelTaskbar), "Main", new object[] { new[] { "-l" } }), () =>
            {
                var list = Support.OpenForm<ServersForm>();
                if (list != null)
                {
                    count = Support.Field<ListBox>(list, "lstServers").Items.Count;
                    list.Close();
                }
            });
            Assert.Equal(2, count);
        }

        [Fact]
        public void UnknownOptionShowsTheHelpUntilItsCloseButton()
        {
            bool shown = false, closed = false;
            // An unknown option shows the help form, and its Close button must hide it at once.
            Support.RunWithTimer(() => Support.Call(typeof(SwivelTaskbar), "Main", new object[] { new[] { "-x" } }), () =>
            {
                var help = Support.OpenForm<HelpForm>();
                if (help != null && !shown)
                {
                    shown = true;
                    Support.Field<Button>(help, "btnClose").PerformClick();
                    closed = !help.Visible;
                }
            });
            Assert.True(shown && closed);
        }

        [Fact]
        public void ShowOptionWithNothingConfiguredShowsTheStringFromTheSettingsJustMade()
        {
            bool asked = false;
            // With empty settings, ShowString first asks for a server. Adding one and pressing OK
            // must go on to fetch the string for user unconfigured, after which the window is
            // closed.
            Support.RunWithTimer(() => Support.Call(typeof(SwivelTaskbar), "ShowString", new Settings(), null, "unconfigured"), () =>
            {
                var form = Support.OpenForm<SettingsForm>();
                if (form != null && !asked)
                {
                    asked = true;
                    Support.Call(form, "BtnAddClick", null, EventArgs.Empty);
                    Support.Call(form, "BtnOKClick", null, EventArgs.Empty);
                }
                else if (stub.HasLine("/pinsafe/SCImage user=unconfigured"))
                {
                    SecurityString.GetInstance(null)?.Close();
                }
            });
            Assert.True(asked);
            Assert.True(stub.HasLine("/pinsafe/SCImage user=unconfigured"));
        }

        [Fact]
        public void ShowOptionShowsTheStringForTheUserAndServerAndClosesByItself()
        {
            string home = Support.NewFolder();
            string file = Path.Combine(home, "in.xml");
            Settings settings = Servers("alice", "main", "iis");
            // CloseDelay 2 travels in the exported file, so the -s run closes its window by itself
            // and the process can end with 0.
            settings.CloseDelay = 2;
            settings.ExportSettings(file);
            Assert.Equal(0, Support.RunProgram(home, null, "-i", file));
            Assert.Equal(0, Support.RunProgram(home, null, "-s", "u=cmdline", "s=iis"));
            Assert.True(stub.HasLine("/pinsafe/image.asp user=cmdline"));
        }
    }
}
