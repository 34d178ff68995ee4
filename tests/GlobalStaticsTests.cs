/*
 * Checks the GlobalStatics helpers by their results: conversions that fall back to defaults, CSV
 * quoting, the disk usage bar, appending to the two log files, drive-to-UNC lookup and
 * icon-to-bitmap conversion. The UNC test writes a Win32_LogicalDisk.txt file in a temporary
 * folder and points WMI_DIR at it, so the lookup reads drive instances from that file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LargeFilesAndFoldersFinder;
using Xunit;

namespace Tests
{
    public class GlobalStaticsTests
    {
        [Fact]
        public void NoNullsConvertGoodValuesAndGiveZeroOrEmptyOtherwise()
        {
            Assert.Equal(12, GlobalStatics.Int16NoNulls("12"));
            Assert.Equal(1.5m, GlobalStatics.DecimalNoNulls(1.5));
            Assert.Equal("7", GlobalStatics.StringNoNulls(7));
            // DBNull and null both give the type's default instead of throwing.
            foreach (object bad in new object[] { DBNull.Value, null })
            {
                Assert.Equal(0, GlobalStatics.Int16NoNulls(bad));
                Assert.Equal(0m, GlobalStatics.DecimalNoNulls(bad));
                Assert.Equal("", GlobalStatics.StringNoNulls(bad));
            }
            // Text that does not parse also gives zero.
            Assert.Equal(0, GlobalStatics.Int16NoNulls("abc"));
            Assert.Equal(0m, GlobalStatics.DecimalNoNulls("abc"));
        }

        [Fact]
        public void MakeValueCsvFriendlyQuotesCommasAndQuotes()
        {
            Assert.Equal("\"a,b\"", GlobalStatics.MakeValueCsvFriendly("a,b"));
            // Embedded quotes are doubled and the whole value is wrapped in quotes; a value with
            // neither comma nor quote comes back unchanged, and null becomes empty.
            Assert.Equal("\"say \"\"hi\"\"\"", GlobalStatics.MakeValueCsvFriendly("say \"hi\""));
            Assert.Equal("plain", GlobalStatics.MakeValueCsvFriendly("plain"));
            Assert.Equal("", GlobalStatics.MakeValueCsvFriendly(null));
        }

        [Fact]
        public void GetDiskUsageCharsCountsStartedTenthsButNeverTenBelowFull()
        {
            // With 55 of 100 used, the bar starts with three spaces, then has 6 full blocks (5
            // whole tenths plus the started sixth) and 4 shaded ones for the rest.
            Assert.Equal("   ██████▓▓▓▓", GlobalStatics.GetDiskUsageChars(100, 55));
            // 99.5 of 100 has started all ten tenths, yet only nine blocks are full, so a full
            // ten-block bar is kept for a disk that is entirely used.
            Assert.Equal("   █████████▓", GlobalStatics.GetDiskUsageChars(100, 99.5m));
        }

        [Fact]
        public void LogsAppendTheMessageToTheirFiles()
        {
            // Paths are built as folder plus backslash plus file name, the form the log methods
            // are expected to write to.
            string folder = Application.StartupPath.TrimEnd('\\');
            string log = folder + "\\LargeFilesAndFoldersFinderLog.txt";
            string denied = folder + "\\AccessDeniedLog.txt";
            // The GUID marks this run's lines, since the log files may hold earlier entries.
            string id = Guid.NewGuid().ToString();
            try
            {
                // Throwing and catching gives the exception a stack trace, as in real use.
                throw new InvalidOperationException("boom");
            }
            catch (Exception exp)
            {
                GlobalStatics.LogErrors(exp, "1.0", "with exception " + id);
            }
            GlobalStatics.LogErrors("message only " + id);
            GlobalStatics.LogAccessDenied("denied " + id);

            string text = File.ReadAllText(log);
            // Both the caller's message and the exception's own message land on Error lines.
            Assert.Contains("Error         : with exception " + id, text);
            Assert.Contains("Error         : boom", text);
            Assert.Contains("Error         : message only " + id, text);
            Assert.Contains("denied " + id, File.ReadAllText(denied));
            File.Delete(log);
            File.Delete(denied);
        }

        [Fact]
        public void TranslateToUNCGivesTheShareOfAMappedDrive()
        {
            string folder = Path.Combine(Path.GetTempPath(), "LFFF-wmi-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Win32_LogicalDisk.txt"), "C:\tDriveType=3\nZ:\tDriveType=4\tProviderName=\\\\server\\share\n");
            // WMI_DIR stays set for the rest of the process; only the folder is deleted afterward.
            Environment.SetEnvironmentVariable("WMI_DIR", folder);
            try
            {
                // Z: has a ProviderName, which is returned; C: has none and gives an empty string.
                Assert.Equal("\\\\server\\share", GlobalStatics.TranslateToUNC("Z:"));
                Assert.Equal("", GlobalStatics.TranslateToUNC("C:"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FromIconToBitmapKeepsTheIconSize()
        {
            Icon icon = SystemIcons.Information;
            // The bitmap is disposed by using; the icon is a shared system one and is left alone.
            using (Bitmap bmp = GlobalStatics.FromIconToBitmap(icon))
            {
                Assert.Equal(icon.Width, bmp.Width);
                Assert.Equal(icon.Height, bmp.Height);
            }
        }
    }
}
