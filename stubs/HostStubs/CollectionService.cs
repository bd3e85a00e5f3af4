// Stand-in for the analytics collection service, a server this machine can't reach. Each event it
// receives is appended as one line to the file named by PRITAVO_ANALYTICS_LOG; unset, it is dropped.
using System;
using System.IO;
using PritaVo.Analytics;

namespace PritaVo.Core.Analytics
{
    public static class CollectionService
    {
        private static readonly object FileLock = new object();

        public static void Receive(Event analyticsEvent)
        {
            var path = Environment.GetEnvironmentVariable("PRITAVO_ANALYTICS_LOG");
            if (string.IsNullOrEmpty(path))
                return;
            lock (FileLock)
                File.AppendAllText(path, analyticsEvent + Environment.NewLine);
        }
    }
}
