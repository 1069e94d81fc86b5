using System;
using System.IO;
using VeldaRel.Common.Const;

namespace VeldaRel.Log
{
    /// <summary>
    /// Writes one line per call to a file per day under SitePathConst.LogPath. Logging never throws.
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// Serializes writers so concurrent calls from background tasks don't interleave lines or
        /// collide on the same daily file.
        /// </summary>
        private static readonly object _lock = new object();

        public static void Write(string message)
        {
            // Any failure, such as a locked file or a missing right, is swallowed, so logging
            // never breaks the caller.
            try
            {
                lock (_lock)
                {
                    var dir = SitePathConst.LogPath;
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // One file per local day, named in yyyy-MM-dd form.
                    var file = Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                    File.AppendAllText(file, DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        public static void Write(Exception ex)
        {
            WriteException(ex);
        }

        public static void WriteException(Exception ex)
        {
            // A null exception still produces a log line.
            Write(ex == null ? "null exception" : ex.ToString());
        }

        public static void WriteException(Exception ex, string message)
        {
            Write(message + " " + (ex == null ? "null exception" : ex.ToString()));
        }
    }
}
