// Stand-in for the maker's OS services library (Velneto.LorsaTix.OS), which cannot be had:
// only the members that the wizard calls, working through .NET and System.IO.
using System;
using System.IO;

namespace Velneto.LorsaTix.OS.Logging
{
    public static class OsLog
    {
        private static readonly object _lock = new object();
        private static string _file = null;
        private static int _level = 0;

        internal static bool Start(string file, int level)
        {
            lock (_lock)
            {
                _file = file;
                _level = level;
            }
            WriteMessage("log started", 0);
            return true;
        }

        internal static void Stop()
        {
            WriteMessage("log stopped", 0);
            lock (_lock)
            {
                _file = null;
            }
        }

        public static void WriteMessage(string message, int level = 0)
        {
            Write("MSG", message);
        }

        /// <summary>
        /// Written only where the level is not above the log level that the services started with.
        /// </summary>
        public static void WriteDebugMessage(string message, int level = 1)
        {
            if (level <= _level)
                Write("DBG", message);
        }

        /// <summary>
        /// Written at any log level, and to standard output, so that a user at a terminal sees it.
        /// </summary>
        public static void WriteDebugMessageAlways(string message, int level = 0)
        {
            Console.WriteLine(message);
            Write("DBG", message);
        }

        private static void Write(string kind, string message)
        {
            lock (_lock)
            {
                if (_file == null)
                    return;
                try
                {
                    File.AppendAllText(_file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + kind + " " + message + Environment.NewLine);
                }
                catch (IOException)
                {
                    // a log line that cannot be written is dropped
                }
            }
        }
    }
}
