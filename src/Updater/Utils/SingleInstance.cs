using System.IO;
namespace ZenneVio.RenmeVex.Utils
{
    /// <summary>
    /// Keeps a second Updater out by locking a file in the temp folder; the lock holds across processes.
    /// </summary>
    public static class SingleInstance
    {
        private static FileStream m_lockFile;

        public static bool CreateMutex()
        {
            // FileShare.ReadWrite lets a second instance open the file, so the failing Lock, not
            // the open, decides.
            FileStream fs = new FileStream(Path.Combine(Path.GetTempPath(), "ZenneVio.RenmeVex.Updater.lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                // One locked byte is enough.
                fs.Lock(0, 1);
            }
            catch (IOException)
            {
                fs.Close();
                return false;
            }
            // The stream is held in a static field because closing it, or the process ending,
            // releases the lock.
            m_lockFile = fs;
            return true;
        }

        public static void ReleaseMutex()
        {
            if (m_lockFile != null)
            {
                m_lockFile.Close();
                m_lockFile = null;
            }
        }
    }
}
