using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.CydaLix.Taskbar.Tools;
using Xunit;

// The tests share the registry under the test process's HOME and one stand-in server.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the stand-in server from stubs/ for the tests that need it and keeps its output.
    /// </summary>
    public sealed class StubServerFixture : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public StubServerFixture()
        {
            process = Process.Start(new ProcessStartInfo("mono", Quote(Path.Combine(Support.Folder, "StubServer.exe")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (sender, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
            process.BeginOutputReadLine();
            Assert.True(WaitForLine("listening", 20000), "the stand-in server did not start");
        }

        public bool WaitForLine(string text, int milliseconds = 10000)
        {
            return Support.WaitUntil(() => { lock (lines) { return lines.Any(l => l.Contains(text)); } }, milliseconds);
        }

        public bool HasLine(string text)
        {
            return Count(text) > 0;
        }

        public int Count(string text)
        {
            lock (lines)
            {
                return lines.Count(l => l.Contains(text));
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        internal static string Quote(string path)
        {
            return "\"" + path + "\"";
        }
    }

    [CollectionDefinition("stub")]
    public class StubCollection : ICollectionFixture<StubServerFixture>
    {
    }

    internal static class Support
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "swivel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Pumps the message loop until the condition holds or the time is up.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Runs the built program with its own HOME (so its own registry) and waits for it to end.
        /// </summary>
        public static int RunProgram(string home, string folder, params string[] args)
        {
            Process process = StartProgram(home, folder, args);
            Assert.True(process.WaitForExit(60000), "the program did not end: " + string.Join(" ", args));
            return process.ExitCode;
        }

        public static Process StartProgram(string home, string folder, params string[] args)
        {
            var info = new ProcessStartInfo("mono", StubServerFixture.Quote(Path.Combine(folder ?? Folder, "SwivelTaskbar.exe")) + " " + string.Join(" ", args.Select(StubServerFixture.Quote)))
            {
                UseShellExecute = false
            };
            info.EnvironmentVariables["HOME"] = home;
            return Process.Start(info);
        }

        /// <summary>
        /// The stored settings of a program run's HOME, read back through the program's -e.
        /// </summary>
        public static Settings StoredSettings(string home)
        {
            string file = Path.Combine(home, "stored.xml");
            Assert.Equal(0, RunProgram(home, null, "-e", file));
            return Settings.ImportSettings(file);
        }

        /// <summary>
        /// Settings with the user alice and a Direct server "main" on the stand-in.
        /// </summary>
        public static Settings StandInSettings()
        {
            var settings = new Settings { Username = "alice", CloseDelay = 1, ShowBorder = true };
            settings.AddServer("main");
            return settings;
        }

        /// <summary>
        /// Runs start, which runs a message loop (or a modal one), calling step every 100 ms from it.
        /// </summary>
        public static void RunWithTimer(Action start, Action step)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                var watch = Stopwatch.StartNew();
                timer.Tick += (sender, e) =>
                {
                    step();
                    if (watch.ElapsedMilliseconds > 30000)
                    {
                        timer.Stop();
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            form.Close();
                        }
                    }
                };
                timer.Start();
                start();
            }
        }

        /// <summary>
        /// A script that writes its arguments to the file "ran" beside it, for the program to run.
        /// </summary>
        public static string MarkerScript()
        {
            string script = Path.Combine(NewFolder(), "marker.sh");
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/ran\"\n");
            Process.Start("chmod", "+x " + StubServerFixture.Quote(script)).WaitForExit();
            return script;
        }

        public static bool Ran(string script, int milliseconds)
        {
            return WaitUntil(() => File.Exists(Path.Combine(Path.GetDirectoryName(script), "ran")), milliseconds);
        }

        public static T OpenForm<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo info = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == method && m.GetParameters().Length == args.Length);
            try
            {
                return info.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Field<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)
                .GetValue(target is Type ? null : target);
        }
    }
}
