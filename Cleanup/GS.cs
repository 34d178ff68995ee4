using System;
using System.IO;
using System.Net;

namespace Cleanup
{
    public static class GS
    {
        /// <summary>
        /// Returns 0 for null or any value Convert cannot turn into an Int16; for example "40000"
        /// overflows and DBNull fails the cast, so both give 0.
        /// </summary>
        public static Int16 Int16NoNulls(object Value)
        {
            Int16 n = 0;

            try
            {
                if (Value != null)
                {
                    n = Convert.ToInt16(Value);
                }
            }
            catch
            {
                // Ignore and return 0
            }

            return n;
        }

        /// <summary>
        /// Returns false for null or unconvertible input; "True" gives true, while "yes" fails to
        /// parse and gives false.
        /// </summary>
        public static Boolean BoolNoNulls(object Value)
        {
            Boolean b = false;

            try
            {
                if (Value != null)
                {
                    b = Convert.ToBoolean(Value);
                }
            }
            catch
            {
                // Ignore and return false
            }

            return b;
        }

        /// <summary>
        /// Returns 0 for null, unparsable or out-of-range input; "12.5" gives 12.5m.
        /// </summary>
        public static Decimal DecimalNoNulls(object Value)
        {
            Decimal d = 0;

            try
            {
                if (Value != null)
                {
                    d = Convert.ToDecimal(Value);
                }
            }
            catch
            {
                // Ignore and return 0
            }

            return d;
        }

        public static void LogErrors(string strMessage, Exception exp)
        {
            StreamWriter writer = null;
            // If the log file does not exists, we will create one
            // else we will reuse the existing one.
            string file = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\LFFF_Cleanuplog.txt";

            try
            {
                if (File.Exists(file))
                {
                    // attaches the logwriter to the particular file
                    writer = File.AppendText(file);
                }
                else
                {
                    // create the file if it's not existing and
                    // attaches a logwriter to it
                    writer = File.CreateText(file);
                }

                // exp must be non-null and carry Source, TargetSite and StackTrace; a missing one
                // throws here, which the catch below ignores.
                writer.WriteLine("Error         : " + strMessage);
                writer.WriteLine("Source        : " + exp.Source.ToString().Trim());
                writer.WriteLine("Procedure     : " + exp.TargetSite.Name.ToString());
                writer.WriteLine("DateTime      : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                writer.WriteLine("Computer      : " + Dns.GetHostName().ToString());
                writer.WriteLine("Error         : " + exp.Message.ToString().Trim());
                writer.WriteLine("Stack Trace   : " + exp.StackTrace.ToString().Trim());
                writer.WriteLine("-------------------------------------------------------------------------");

                writer.Flush();
            }
            catch(Exception)
            {
                // Ignored
            }
            finally
            {
                // writer stays null when opening the file failed, so there is nothing to close.
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
        }

        public static void LogMessage(string strMessage)
        {
            StreamWriter writer = null;

            // If the log file does not exists, we will create one
            // else we will reuse the existing one.
            string file = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\LFFF_Cleanuplog.txt";

            try
            {
                if (File.Exists(file))
                {
                    // attaches the logWriter to the particular file
                    writer = File.AppendText(file);
                }
                else
                {
                    // create the file if it's not existing and
                    // attaches a logWriter to it
                    writer = File.CreateText(file);
                }

                writer.WriteLine("Test message  : " + strMessage);
                writer.WriteLine("DateTime      : " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                writer.WriteLine("Computer      : " + Dns.GetHostName().ToString());
                writer.WriteLine("-------------------------------------------------------------------------");
                
                writer.Flush();
            }
            catch (Exception exp)
            {
                // LogErrors writes to the same file; if that fails too, its own catch swallows the
                // exception, so a failure here never loops or propagates.
                LogErrors("Cannot write to LFFF_Cleanuplog.txt", exp);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }

        }
    }
}
