using System;
using System.IO;
using LargeFilesAndFoldersFinder;

namespace Example
{
    // Prints the UNC name of each drive letter given, as CSV, then a usage bar for each ready drive.
    class Program
    {
        static void Main(string[] args)
        {
            foreach (string letter in args)
            {
                Console.WriteLine(GlobalStatics.MakeValueCsvFriendly(letter) + "," + GlobalStatics.MakeValueCsvFriendly(GlobalStatics.TranslateToUNC(letter)));
            }
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // TotalSize throws on a drive that is not ready, so IsReady is checked first.
                if (drive.IsReady && drive.TotalSize > 0)
                {
                    // The second argument is the used bytes.
                    Console.WriteLine(drive.Name + GlobalStatics.GetDiskUsageChars(drive.TotalSize, drive.TotalSize - drive.TotalFreeSpace));
                }
            }
        }
    }
}
