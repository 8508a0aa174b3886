using Serilog;
using System;
using System.IO;
using System.Linq;

namespace Zaldetec
{
    /// <summary>
    /// The plug-ins' shared logger: one rolling log file per plug-in in the user's log folder.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Folder of the log files.
        /// </summary>
        public static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zaldetec", "logs");

        /// <summary>
        /// The logger; null until SetupLogger runs.
        /// </summary>
        public static ILogger Log { get; private set; }

        /// <summary>
        /// Creates the logger writing to a daily file named after fileName (e.g. "logs.RH.txt" gives "logs.RH20240101.txt").
        /// </summary>
        public static void SetupLogger(string fileName)
        {
            Log = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(Path.Combine(LogFolder, fileName), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 10)
                .CreateLogger();
        }

        /// <summary>
        /// Path of the most recently written log file, or null when there is none.
        /// </summary>
        public static string GetTheLatestLog()
        {
            if (!Directory.Exists(LogFolder))
                return null;
            return new DirectoryInfo(LogFolder).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName;
        }
    }
}
