// Stand-in for the logging service client (Logger.LoggerClient): it writes to Trace.
using System.Diagnostics;

namespace Logger
{
    public class LoggerClient
    {
        /// <summary>The shared client.</summary>
        public static readonly LoggerClient Log = new LoggerClient();

        public void LogInformation(string aSource, string[] aLines)
        {
            foreach (string line in aLines)
                Trace.WriteLine(aSource + ": " + line);
        }
    }
}
