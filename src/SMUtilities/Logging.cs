using System;
using System.IO;

namespace SMUtilities
{
    /// <summary>
    /// Appends timestamped lines to PritaVo.log in the temp folder.
    /// </summary>
    public static class Logging
    {
        private static readonly object LogLock = new object();

        public static void Log(string format, params object[] args)
        {
            // Text without arguments is written as is, so braces and null need no escaping.
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "PritaVo.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
    }
}
