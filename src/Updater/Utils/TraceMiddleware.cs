/*
 * Serializes log writes through a single lock. Each line gets a timestamp and an INFO or ERROR
 * tag, then is appended to Updater.log. The file is opened and closed on every call.
 */
using System;
using System.IO;
namespace ZenneVio.RenmeVex.Utils
{
    /// <summary>
    /// Appends timestamped lines to Updater.log in the update folder.
    /// </summary>
    public static class TraceMiddleware
    {
        private static readonly object m_lock = new object();

        public static void Information(string message)
        {
            Write("INFO  " + message);
        }

        public static void Error(string message)
        {
            Write("ERROR " + message);
        }

        public static void Error(string message, Exception e)
        {
            // The exception's ToString adds its type, message and stack trace to the line.
            Write("ERROR " + message + ": " + e);
        }

        private static void Write(string line)
        {
            lock (m_lock)
            {
                File.AppendAllText(Path.Combine(Folder.GetUpdateFolder(), "Updater.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
            }
        }
    }
}
