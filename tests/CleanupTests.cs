/*
 * Runs the built Cleanup program as a child mono process against a throwaway folder tree and
 * checks what each argument changes. The constructor builds an install folder, a start-menu
 * folder, a task folder holding the watchdog's task and an unrelated one, an uninstaller script
 * and a running watchdog process. Dispose kills that process if it is still alive and deletes the
 * tree. RunCleanup passes the registry path and the task folder to the child through environment
 * variables, and the registry path is fixed before any registry access.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // Starts the built Cleanup.exe under mono, as the product's setup does; one class, since it kills processes by name.
    public class CleanupTests : IDisposable
    {
        // Mono reads MONO_REGISTRY_PATH once a process: this one and Cleanup share it.
        private static readonly string registry = SetRegistryPath();
        private static readonly string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cleanup.exe");

        /// <summary>
        /// A fresh GUID per instance keeps each test's tree apart; xUnit builds a new instance for
        /// every test, so the constructor and Dispose run around each one.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "LFFF-cleanup-" + Guid.NewGuid());
        private readonly string install;
        private readonly string startMenu;
        private readonly string mark;
        private readonly Process watchdog;

        public CleanupTests()
        {
            install = Path.Combine(root, "Install");
            // On Unix the backslashes are ordinary name characters, so this is one directory entry
            // inside work, which RunCleanup makes Cleanup's working directory.
            startMenu = Path.Combine(root, "work", "\\Programs\\Large Files and Folders Finder");
            mark = Path.Combine(root, "mark");
            foreach (string dir in new[] { "data/sub", "cleanup" })
            {
                Directory.CreateDirectory(Path.Combine(install, dir));
            }
            Directory.CreateDirectory(startMenu);
            Directory.CreateDirectory(Path.Combine(root, "Other"));
            Directory.CreateDirectory(Path.Combine(root, "tasks"));
            foreach (string file in new[] { "Install/readme.txt", "Install/data/sub/a.txt", "Install/cleanup/keep.txt", "work/\\Programs\\Large Files and Folders Finder/LFFF.lnk", "tasks/LFFF_DisksWatchdog", "tasks/Other", "Other/app.txt" })
            {
                File.WriteAllText(Path.Combine(root, file), "x");
            }
            string script = Path.Combine(install, "unins000.sh");
            // The script writes the arguments it receives into mark, so a test can see whether the
            // uninstaller ran and with which switch; chmod makes it runnable.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > '" + mark + "'\n");
            Process.Start("chmod", "+x '" + script + "'").WaitForExit();
            SetUninstallString(script);

            string watchdogPath = Path.Combine(install, "LFFF_DisksWatchdog");
            // A copy of sleep under the watchdog's name gives a process that lives 300 seconds
            // unless Cleanup stops it.
            File.Copy("/bin/sleep", watchdogPath);
            watchdog = Process.Start(new ProcessStartInfo(watchdogPath, "300") { UseShellExecute = false });
        }

        public void Dispose()
        {
            if (!watchdog.HasExited)
            {
                watchdog.Kill();
            }
            Directory.Delete(root, true);
        }

        [Fact]
        public void UpgradeStopsTheWatchdogAndRemovesEarlierInstallations()
        {
            string output = RunCleanup("/upgrade");

            // Allows five seconds for the watchdog to exit after Cleanup returns.
            Assert.True(watchdog.WaitForExit(5000));
            // Only the watchdog's task file is removed; the unrelated task stays.
            Assert.Equal(new[] { "Other" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(root, "tasks")), Path.GetFileName));
            Assert.Equal("/SILENT", File.ReadAllText(mark).Trim());
            // Upgrade leaves only the cleanup folder in the install folder, removing the script,
            // the watchdog copy, the readme and the data tree, while the sibling Other folder is
            // untouched.
            Assert.Equal(new[] { Path.Combine(install, "cleanup") }, Directory.GetFileSystemEntries(install));
            Assert.True(File.Exists(Path.Combine(root, "Other", "app.txt")));
            Assert.False(Directory.Exists(startMenu));
            Assert.EndsWith("Done.", output.Trim());
        }

        [Fact]
        public void UninstallOnlyStopsTheWatchdog()
        {
            // Without the slash, the argument stops and unregisters the watchdog but runs no
            // uninstaller and deletes no files.
            string output = RunCleanup("uninstall");

            Assert.True(watchdog.WaitForExit(5000));
            Assert.False(File.Exists(Path.Combine(root, "tasks", "LFFF_DisksWatchdog")));
            Assert.False(File.Exists(mark));
            Assert.True(File.Exists(Path.Combine(install, "readme.txt")));
            Assert.True(Directory.Exists(startMenu));
            Assert.EndsWith("Done.", output.Trim());
        }

        [Fact]
        public void NoArgumentDoesNothing()
        {
            // An empty argument prints nothing and leaves both the process and its task alone.
            Assert.Equal("", RunCleanup(""));
            Assert.False(watchdog.HasExited);
            Assert.True(File.Exists(Path.Combine(root, "tasks", "LFFF_DisksWatchdog")));
        }

        [Fact]
        public void MissingUninstallerIsLoggedAndTheRunGoesOn()
        {
            // Points UninstallString at a script under a folder that does not exist, so starting
            // it fails.
            string missing = Path.Combine(root, "gone", "unins000.sh");
            SetUninstallString(missing);

            // The same backslash rule as startMenu applies; the file is deleted first so the
            // assertion sees only this run's entries.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "\\LFFF_Cleanuplog.txt");
            File.Delete(log);

            RunCleanup("/upgrade");

            // The failure is logged with a stack trace through RunInnoUninstall, and the removals
            // after it still happen.
            Assert.Contains("at Cleanup.Program.RunInnoUninstall", File.ReadAllText(log));
            Assert.Equal(new[] { Path.Combine(install, "cleanup") }, Directory.GetFileSystemEntries(install));
            Assert.False(Directory.Exists(startMenu));
        }

        /// <summary>
        /// As a static field initializer this runs before any constructor, so the variable is set
        /// before SetUninstallString first touches Registry.
        /// </summary>
        private static string SetRegistryPath()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", path);
            return path;
        }

        private static void SetUninstallString(string path)
        {
            // CreateSubKey opens the key if it already exists, so a second call overwrites
            // UninstallString.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Large Files and Folders Finder_is1"))
            {
                key.SetValue("DisplayName", "Large Files and Folders Finder 7.5");
                key.SetValue("UninstallString", path);
            }
        }

        private string RunCleanup(string arg)
        {
            // The program path is quoted in case the base folder holds spaces; arg is appended as
            // is, so an empty one adds only a trailing space.
            var info = new ProcessStartInfo("mono", "\"" + program + "\" " + arg)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.Combine(root, "work"),
            };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            info.EnvironmentVariables["TASKSCHEDULER_DIR"] = Path.Combine(root, "tasks");
            using (Process cleanup = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = cleanup.StandardOutput.ReadToEnd();
                cleanup.WaitForExit();
                return output;
            }
        }
    }
}
