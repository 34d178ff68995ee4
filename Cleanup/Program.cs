/*
 * Removes an earlier installation when started with at least one argument. It stops the watchdog
 * process, removes its autostart entry and, unless an argument contains "uninstall", also runs the
 * registered uninstallers and deletes leftover install folders and a Start menu folder. Main sets
 * the shared bIsUninstall flag before anything else runs, and KillDisksWatchdog and Main both read
 * it to choose which steps to take. Each called method catches its own exceptions and writes them
 * through GS.LogErrors, so failures are logged instead of ending the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace Cleanup
{
    class Program
    {
        static uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Set by Main from the arguments and read later by Main and KillDisksWatchdog; when true,
        /// the uninstaller runs, folder cleanup and Start menu removal are skipped.
        /// </summary>
        private static bool bIsUninstall = false;

        /// <summary>
        /// With no arguments nothing happens at all; any argument, even one that does not contain
        /// "uninstall", starts the cleanup.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // This is a substring match, so "/uninstall" or "-uninstall" both set the
                    // flag.
                    if (args[i].Contains("uninstall"))
                    {
                        bIsUninstall = true;
                    }
                }

                Console.WriteLine("Uninstalling previuos version. Please wait ...");
                // Runs before the Start menu cleanup, and also performs the uninstaller runs and
                // folder deletion when the flag is false.
                KillDisksWatchdog();
                if (!bIsUninstall)
                {
                    CleanStartMenu();
                }
                Console.WriteLine("Done.");
            }
        }

        /// <summary>
        /// The out value comes straight from IsProgramInstalled, so the caller gets the uninstall
        /// command line even if starting the process later throws.
        /// </summary>
        private static void RunInnoUninstall(string appName, out string uninstallPath)
        {
            uninstallPath = string.Empty;
            
            try
            {
                // A program can be found without an UninstallString value; then uninstallPath is
                // empty and nothing is started.
                if (IsProgramInstalled(appName, out uninstallPath) && !string.IsNullOrEmpty(uninstallPath))
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = uninstallPath;
                    info.Arguments = "/SILENT";
                    var proc = Process.Start(info);
                    // Waits at most 300000 ms, that is five minutes, then returns whether or not
                    // the uninstaller has finished.
                    proc.WaitForExit(300000);
                }
                
            }
            catch (Exception exp)
            {
                GS.LogErrors("Cleanup error: " + exp.Message, exp);
            }
        }

        private static void CleanStartMenu() 
        {
            try
            {
                // The folder lives under the all-users Start menu's Programs folder, not the
                // current user's.
                DeleteFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu).TrimEnd('\\') + "\\Programs\\Large Files and Folders Finder");
            }
            catch (Exception exp)
            {
                GS.LogErrors("Cleanup error: " + exp.Message, exp);
            }
        }

        /// <summary>
        /// Only files directly in the folder are deleted; Directory.Delete here is not recursive,
        /// so a remaining subfolder makes it throw and the error is logged.
        /// </summary>
        private static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                DirectoryInfo di = new DirectoryInfo(path);
                try
                {
                    foreach (var file in di.EnumerateFiles("*.*"))
                    {
                        File.Delete(file.FullName);
                    }
                    Directory.Delete(path);
                }
                catch (Exception exp)
                {
                    GS.LogErrors("Cleanup error: " + exp.Message, exp);
                }
            }
        }

        /// <summary>
        /// Any exception here, for example from reading MainModule, jumps to the single catch and
        /// skips every later step of this method.
        /// </summary>
        private static void KillDisksWatchdog()
        {
            string strTaskName = "LFFF_DisksWatchdog";
            string appPath = string.Empty;
            
            try
            {
                // The executable path must be read before the kill, because a process that has
                // exited no longer exposes its main module; with several instances the last one's
                // path is kept.
                foreach (var proc in Process.GetProcessesByName("LFFF_DisksWatchdog"))
                {
                    appPath = proc.MainModule.FileName;
                }

                foreach (var proc in Process.GetProcessesByName("LFFF_DisksWatchdog"))
                {
                    proc.Kill();
                }

                // On NT versions older than 6.0 the watchdog autostarts from the current user's
                // Run key; otherwise it is a scheduled task.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6)
                {
                    // Passing false means a missing value does not throw.
                    Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).DeleteValue("LFFF_DisksWatchDog", false);
                }
                else
                {
                    TaskService ts = new TaskService();
                    // Names are compared after lowercasing, so a task whose name differs only in
                    // case is still found before deletion.
                    if (ts.RootFolder.GetTasks().Where(a => a.Name.ToLower() == strTaskName.ToLower()).FirstOrDefault() != null)
                    {
                        ts.RootFolder.DeleteTask(strTaskName);
                    }

                }

                if (!bIsUninstall)
                {
                    string innoUninstallPath = string.Empty;
                    string innoPlusUninstallPath = string.Empty;
                    // Contains is a substring match, so the first search text also matches a
                    // display name with extra characters after it; the first match in registry
                    // enumeration order wins.
                    RunInnoUninstall("Large Files and Folders Finder", out innoUninstallPath);
                    RunInnoUninstall("Large Files and Folders Finder+", out innoPlusUninstallPath);

                    //clean folders from previous installations if a full cleanup 
                    //was made using custom setups before v7.3
                    CleanInstallationFolder(appPath);
                    // Each path is an uninstall command line or an executable path;
                    // CleanInstallationFolder uses its parent folder, and an empty path is
                    // skipped.
                    CleanInstallationFolder(innoUninstallPath);
                    CleanInstallationFolder(innoPlusUninstallPath);
                }
            }
            catch (Exception exp)
            {
                GS.LogErrors("Cleanup error: " + exp.Message, exp);
            }
        }

        private static void CleanInstallationFolder(string installPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(installPath))
                {
                    string parentDir = Path.GetDirectoryName(installPath.Replace("\"", ""));
                    if (Directory.Exists(parentDir))
                    {
                        WalkDirectoryTreeAndDeleteFilesAndFolders(new DirectoryInfo(parentDir));
                        // The root is removed only when the walk left it empty, such as when a
                        // folder named cleanup survived inside it.
                        if (Directory.GetFileSystemEntries(parentDir).Length == 0)
                        {
                            Directory.Delete(parentDir);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                GS.LogErrors("Cleanup error: " + exp.Message, exp);
            }

        }
        /// <summary>
        /// Deletes bottom-up: files of this folder first, then each subfolder is walked and removed
        /// if it ends up empty. Enumerators are advanced inside try blocks, so one bad entry does
        /// not stop the rest.
        /// </summary>
        private static void WalkDirectoryTreeAndDeleteFilesAndFolders(System.IO.DirectoryInfo root)
        {
             System.Collections.Generic.IEnumerator<System.IO.FileInfo> files = null;
             System.Collections.Generic.IEnumerator<System.IO.DirectoryInfo> dirs = null;

            // First, process all the files directly under this folder 
            try
            {
                // A folder named cleanup in any letter case keeps its contents, so it and its
                // parents stay non-empty and are not deleted.
                if (root.Name.ToLower() != "cleanup")
                {
                    files = root.EnumerateFiles("*.*").GetEnumerator();
                }
            } 
            catch (UnauthorizedAccessException e) 
            {
                // The access error is logged unless the folder is at once a reparse point, hidden
                // and system.
                if (((root.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint) || ((root.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) || ((root.Attributes & FileAttributes.System) != FileAttributes.System))
                {
                    GS.LogErrors("Cleanup error: " + e.Message, e);
                }
                files = null;
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                
                GS.LogErrors("Cleanup error: " + e.Message, e);
                files = null;
            }
            catch (Exception exp)
            {
                GS.LogErrors("Cleanup error: " + exp.Message, exp);
                files = null;
            }

            if (files != null) 
            {
                while(true)
                {
                    try
                    {
                        // MoveNext itself can throw, which is why the advance and the delete share
                        // one try block.
                        if (files.MoveNext())
                        {
                            System.IO.File.Delete(files.Current.FullName);
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        // A file that cannot be deleted is logged and the loop moves on to the
                        // next file.
                        GS.LogErrors("Cleanup error: " + e.Message, e);
                    }
                    catch (PathTooLongException)
                    {
                        // skip PathTooLong
                    }
                    catch (Exception exp)
                    {
                        GS.LogErrors("Cleanup error: " + exp.Message, exp);
                        // Any other error abandons the remaining files in this folder, but the
                        // subfolder pass below still runs.
                        files = null;
                        break;
                    }
                }
            }

            // Now process all the dirs directly under this folder
            try
            {
                if (root.Name.ToLower() != "cleanup")
                {
                    dirs = root.EnumerateDirectories("*").GetEnumerator();
                }
            }
            catch (UnauthorizedAccessException exp) 
            {
                if (((root.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint) || ((root.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) || ((root.Attributes & FileAttributes.System) != FileAttributes.System))
                {
                    GS.LogErrors("Cleanup error: " + exp.Message, exp);
                }
                dirs = null;
            }
            catch (Exception)
            {
                dirs = null;
            }

            if (dirs != null) 
            {
                System.IO.DirectoryInfo dirInfo = null;
                while (true)
                {
                    try
                    {
                        // Unlike the file loop, any error here is logged and the loop goes on to
                        // the next subfolder.
                        if (dirs.MoveNext())
                        {
                            dirInfo = dirs.Current;
                            // Recursion comes first so the emptiness check below sees what the
                            // deeper walk left behind.
                            WalkDirectoryTreeAndDeleteFilesAndFolders(dirInfo);
                            if (Directory.GetFileSystemEntries(dirInfo.FullName).Length == 0) 
                            {
                                Directory.Delete(dirInfo.FullName);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (UnauthorizedAccessException e) 
                    {
                        GS.LogErrors("Cleanup error: " + e.Message, e);
                    }
                    catch (PathTooLongException)
                    {
                        // skip PathTooLong
                    }
                    catch (Exception exp) 
                    {
                        GS.LogErrors("Cleanup error: " +exp.Message, exp);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a program is installed based on part of the program "Display Name", either in a 32bit or 64bit program files directory
        /// </summary>
        /// <param name="programDisplayName">All or part of a program display name. This is a wildchard search.</param>
        /// <returns>true if a version is found and false if not</returns>
        public static bool IsProgramInstalled(string programDisplayName, out string uninstallPath)
        {
            // Left empty when nothing matches, or when a match has no UninstallString value.
            uninstallPath=string.Empty;
            RegistryKey localKey_32reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey localKey_64reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            try
            {
                // The 32-bit registry view is searched fully before the 64-bit view, so a match in
                // the 32-bit view wins; a missing Uninstall key throws, is logged and yields
                // false.
                foreach (var SubKeyName in localKey_32reg.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall").GetSubKeyNames())
                {
                    Object objDisplayName = localKey_32reg.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SubKeyName).GetValue("DisplayName");
                    // Case-sensitive substring test against DisplayName; entries without a
                    // DisplayName are skipped.
                    if (objDisplayName != null && objDisplayName.ToString().Contains(programDisplayName))
                    {
                        Object objUninstallPath = localKey_32reg.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SubKeyName).GetValue("UninstallString");
                        if (objUninstallPath != null)
                        {
                            uninstallPath = objUninstallPath.ToString();
                        }
                        // Returns true on the first match even when no uninstall path was found.
                        return true;
                    }
                }
                foreach (var SubKeyName in localKey_64reg.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall").GetSubKeyNames())
                {
                    Object objDisplayName = localKey_64reg.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SubKeyName).GetValue("DisplayName");
                    if (objDisplayName != null && objDisplayName.ToString().Contains(programDisplayName))
                    {
                        Object objUninstallPath = localKey_64reg.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SubKeyName).GetValue("UninstallString");
                        if (objUninstallPath != null)
                        {
                            uninstallPath = objUninstallPath.ToString();
                        }
                        return true;
                    }
                }
            }
            catch(Exception exp)
            {
                GS.LogErrors("Cleanup error: " + exp.Message, exp);
            }
            return false;
        }

    }



}
