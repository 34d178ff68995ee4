/*
 * Static helpers for a WinForms app: they turn null or DBNull values into defaults, show message
 * boxes, append entries to two text logs beside the executable, read a mapped drive's network path
 * through WMI, escape CSV values, draw a ten-block disk usage bar and turn icons into bitmaps.
 * TranslateToUNC, MakeValueCsvFriendly and GetDiskUsageChars catch their own exceptions and pass
 * them to ShowErrorMessage(string, Exception), which shows a box and then calls LogErrors, so the
 * caller gets a fallback value instead of an exception. The strTitle field is the only shared
 * state and serves as the caption of every message box shown here.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Management;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace LargeFilesAndFoldersFinder
{
    public static class GlobalStatics
    {
        #region Methods
        /// <summary>
        /// Returns 0 for null or DBNull, and also when conversion throws: "123" gives 123, while
        /// "abc" (format error) or 40000 (overflow past Int16.MaxValue) both give 0.
        /// </summary>
        public static Int16 Int16NoNulls(object Value)
        {
            Int16 Result = 0;
            try
            {
                if (!DBNull.Value.Equals(Value) && Value != null)
                {
                    Result = Convert.ToInt16(Value);
                }
            }
            catch (Exception) { }
            return Result;
        }

        /// <summary>
        /// Same pattern as Int16NoNulls: null, DBNull and any value Convert.ToDecimal rejects all
        /// yield 0.
        /// </summary>
        public static decimal DecimalNoNulls(object Value)
        {
            decimal Result = 0;
            try
            {
                if (!DBNull.Value.Equals(Value) && Value != null)
                {
                    Result = Convert.ToDecimal(Value);
                }
            }
            catch (Exception) { }
            return Result;
        }

        /// <summary>
        /// Returns string.Empty rather than null for null or DBNull, so callers can use the result
        /// without a null check.
        /// </summary>
        public static string StringNoNulls(object Value)
        {
            string Result = string.Empty;
            try
            {
                if (!DBNull.Value.Equals(Value) && Value != null)
                {
                    Result = Convert.ToString(Value);
                }
            }
            catch (Exception) { }
            return Result;
        }

        public static void ShowErrorMessage(IWin32Window owner, string strMessage, MessageBoxIcon icon)
        {
            MessageBox.Show(owner, strMessage, strTitle, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Shows the combined message first, then writes the full exception details to
        /// LargeFilesAndFoldersFinderLog.txt through LogErrors, so every error reported this way is
        /// also logged.
        /// </summary>
        public static void ShowErrorMessage(string strMessage, Exception exp)
        {
            string s = string.Format("Error: {0}\nDescription: {1}", strMessage, exp.Message);
            string strVersion = System.Windows.Forms.Application.ProductVersion;
            MessageBox.Show(s, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            LogErrors(exp, strVersion, strMessage);
        }

        public static void LogErrors(Exception exp, string strVersion, string strMessage)
        {
            StreamWriter logfile = null;
            // TrimEnd drops any trailing backslashes from the startup folder before one is added,
            // so "C:\App\" and "C:\App" both give "C:\App\LargeFilesAndFoldersFinderLog.txt".
            string strFname = System.Windows.Forms.Application.StartupPath.TrimEnd(new char[] { '\\' }) + "\\LargeFilesAndFoldersFinderLog.txt";

            try
            {
                //Large Files and Folders Finder Log File
                if (File.Exists(strFname))
                {
                    logfile = File.AppendText(strFname);
                }
                else
                {
                    // Create a file to write to. 
                    logfile = File.CreateText(strFname);
                }

                // Each entry is a block of labelled lines ended by a dashed separator, so entries
                // from repeated calls stay apart in the shared file.
                logfile.WriteLine("Version       : " + strVersion);
                logfile.WriteLine("Error         : " + strMessage);
                // If Source, TargetSite or StackTrace is null, the property access throws, the
                // catch below shows the failure box, and any lines already written still reach the
                // file when Close flushes them.
                logfile.WriteLine("Source        : " + exp.Source.ToString().Trim());
                logfile.WriteLine("Procedure     : " + exp.TargetSite.Name.ToString());
                logfile.WriteLine("DateTime      : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                logfile.WriteLine("Computer      : " + System.Net.Dns.GetHostName().ToString());
                logfile.WriteLine("Error         : " + exp.Message.ToString().Trim());
                logfile.WriteLine("Stack Trace   : " + exp.StackTrace.ToString().Trim());
                logfile.WriteLine("-------------------------------------------------------------------------");
                // Update the underlying file.
                logfile.Flush();
            }
            catch (Exception)
            {
                // A logging failure is reported only by this box and never rethrown, so error
                // handling cannot itself crash the caller.
                MessageBox.Show("Unable to write to LargeFilesAndFoldersFinderLog.txt", strTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                if (logfile != null)
                {
                    logfile.Close();
                    logfile.Dispose();
                }
            }
            
        }

        /// <summary>
        /// Writes a shorter entry with no exception details and takes the version straight from
        /// ProductVersion; it shares the log file and the append-or-create handling of the overload
        /// above.
        /// </summary>
        public static void LogErrors(string strMessage)
        {
            StreamWriter logfile = null;
            string strFname = System.Windows.Forms.Application.StartupPath.TrimEnd(new char[] { '\\' }) + "\\LargeFilesAndFoldersFinderLog.txt";

            try
            {
                //Large Files and Folders Finder Log File
                if (File.Exists(strFname))
                {
                    logfile = File.AppendText(strFname);
                }
                else
                {
                    // Create a file to write to. 
                    logfile = File.CreateText(strFname);
                }

                logfile.WriteLine("Version       : " + System.Windows.Forms.Application.ProductVersion);
                logfile.WriteLine("Error         : " + strMessage);
                logfile.WriteLine("DateTime      : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                logfile.WriteLine("Computer      : " + System.Net.Dns.GetHostName().ToString());
                logfile.WriteLine("-------------------------------------------------------------------------");
                // Update the underlying file.
                logfile.Flush();
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to write to LargeFilesAndFoldersFinderLog.txt", strTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                if (logfile != null)
                {
                    logfile.Close();
                    logfile.Dispose();
                }
            }

        }

        /// <summary>
        /// Writes to its own AccessDeniedLog.txt, keeping these entries out of the error log;
        /// strMessage is written as given, with no label, between the header lines and the
        /// separator.
        /// </summary>
        public static void LogAccessDenied(string strMessage)
        {
            StreamWriter logfile = null;
            string strVersion = System.Windows.Forms.Application.ProductVersion;
            string strFname = System.Windows.Forms.Application.StartupPath.TrimEnd(new char[] { '\\' }) + "\\AccessDeniedLog.txt";

            try
            {
                //Access Denied Log File
                if (File.Exists(strFname))
                {
                    logfile = File.AppendText(strFname);
                }
                else
                {
                    // Create a file to write to. 
                    logfile = File.CreateText(strFname);
                }

                logfile.WriteLine("Version       : " + strVersion);
                logfile.WriteLine("DateTime      : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                logfile.WriteLine("Computer      : " + System.Net.Dns.GetHostName().ToString());
                logfile.WriteLine(strMessage);
                logfile.WriteLine("-------------------------------------------------------------------------");
                // Update the underlying file.
                logfile.Flush();
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to write to AccessDeniedLog.txt", strTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                if (logfile != null)
                {
                    logfile.Close();
                    logfile.Dispose();
                }
            }
        }

        /// <summary>
        /// Expects a drive name in the form used as the Win32_LogicalDisk key, such as "Z:".
        /// ProviderName holds the network path for a mapped drive; for a local drive it is null,
        /// and Convert.ToString turns that into an empty string.
        /// </summary>
        public static string TranslateToUNC(string driveLetter)
        {
            string strUNCName = string.Empty;
            try
            {
                ManagementObject driveInformation = new ManagementObject();
                // Get drive information
                driveInformation.Path = new ManagementPath(string.Format("Win32_LogicalDisk='{0}'", driveLetter));
                // Reading the indexer is what runs the WMI query, so an unknown drive throws here;
                // the catch shows and logs the error and the method returns an empty string.
                strUNCName = Convert.ToString(driveInformation["ProviderName"]);
            }
            catch (Exception exp)
            {
                ShowErrorMessage("Unexpected error occurred.", exp);
            }
            return strUNCName;
        }

        /// <summary>
        /// Only a comma or a double quote triggers quoting: inner quotes are doubled and the whole
        /// value is wrapped, so He said "hi", becomes "He said ""hi"",".
        /// </summary>
        public static string MakeValueCsvFriendly(object value)
        {
            if (value == null) return "";
            string output = string.Empty;
            try
            {
                output = value.ToString();
                if (output.Contains(",") || output.Contains("\""))
                {
                    output = '"' + output.Replace("\"", "\"\"") + '"';
                }
            }
            catch (Exception exp)
            {
                ShowErrorMessage("Unexpected error occurred.", exp);
            }
            return output;
        }

        /// <summary>
        /// Builds a bar of ten characters after three leading spaces, with full blocks for used
        /// space and shaded blocks for the rest; on Windows NT versions below 6 it returns an empty
        /// string.
        /// </summary>
        public static string GetDiskUsageChars(decimal dcDiskSize, decimal dcDiskUsedSize)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6) 
            {
                //XP does not support
                return string.Empty;
            }
            string strUsageVisuals = "   ";
            decimal dcTemp = 0;
            int iblockCount = 0;

            try
            {
                // dcTemp is the used percentage; a zero dcDiskSize throws DivideByZeroException,
                // and the catch then leaves only the three leading spaces as the result.
                dcTemp = dcDiskUsedSize * 100 / dcDiskSize;
                // One block per started tenth: 45 used of 100 gives 45%, Math.Ceiling(4.5) = 5, so
                // five full and five shaded blocks.
                iblockCount = (int)Math.Ceiling(10 * dcTemp / 100);

                // Keeps a full bar for 100% only: 95% gives Math.Ceiling(9.5) = 10, which is cut
                // to 9 so one shaded block remains.
                if (dcTemp < 100 && iblockCount == 10)
                    iblockCount--;

                for (int j = 0; j < iblockCount; j++)
                    strUsageVisuals = strUsageVisuals + "█";

                // If used size exceeds disk size, iblockCount passes 10, this loop runs zero times
                // and the bar holds more than ten full blocks.
                for (int k = 0; k < (10 - iblockCount); k++)
                    strUsageVisuals = strUsageVisuals + "▓";
            }
            catch (Exception exp)
            {
                ShowErrorMessage("Unexpected error occurred.", exp);
            }

            return strUsageVisuals;
        }


        /// <summary>
        /// The returned Bitmap is new and belongs to the caller to dispose; the Graphics object is
        /// disposed here once drawing ends.
        /// </summary>
        public static Bitmap FromIconToBitmap(Icon icon)
        {
            var bmp = new Bitmap(icon.Width, icon.Height);
            using (Graphics gfx = Graphics.FromImage(bmp))
            {
                // Clearing to Transparent keeps any pixels the icon does not paint see-through
                // instead of leaving them in an undefined state.
                gfx.Clear(System.Drawing.Color.Transparent);
                gfx.DrawIcon(icon, new Rectangle(0, 0, icon.Width, icon.Height));
            }
            return bmp;
        }

        #endregion

        #region GlobalVars
        /// <summary>
        /// Computed once from ProductVersion when the class is first used; every message box in
        /// this class uses it as its caption.
        /// </summary>
        public static string strTitle = string.Format("Large Files and Folders Finder+    Ver. {0}", System.Windows.Forms.Application.ProductVersion);
        
        #endregion
    }
}
