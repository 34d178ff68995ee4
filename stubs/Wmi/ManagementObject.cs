// Stand-in of WMI (System.Management), for where the OS isn't Windows.
// Holds only what GlobalStatics calls. The instances of a class are read from a text file named after
// the class (Win32_LogicalDisk.txt) in the folder named by WMI_DIR (else the program's folder):
// one instance a line, its key first, then Name=Value pairs, tab-separated.
using System;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            // ClassName='Key'
            int i = path.IndexOf('=');
            ClassName = path.Substring(0, i);
            Key = path.Substring(i + 1).Trim('\'', '"');
        }

        internal string ClassName { get; }

        internal string Key { get; }
    }

    public class ManagementObject
    {
        public ManagementPath Path { get; set; }

        public object this[string propertyName]
        {
            get
            {
                string file = IO.Path.Combine(Environment.GetEnvironmentVariable("WMI_DIR") ?? AppDomain.CurrentDomain.BaseDirectory, Path.ClassName + ".txt");
                string[] instance = File.ReadAllLines(file).Select(l => l.Split('\t'))
                    .FirstOrDefault(f => string.Equals(f[0], Path.Key, StringComparison.OrdinalIgnoreCase));
                if (instance == null)
                {
                    throw new Exception("Not found");
                }
                // An absent property gives null here, unlike WMI, which throws a
                // ManagementException.
                return instance.Skip(1).Where(p => p.StartsWith(propertyName + "=", StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Substring(propertyName.Length + 1)).FirstOrDefault();
            }
        }
    }
}
