using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using ZenneVio.RenmeVex.Controls;
using ZenneVio.RenmeVex.Updater.Properties;

// the tests share the update server's port and the user's update folder
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneVio.RenmeVex.Updater.Tests
{
    /// <summary>
    /// Answers each FrmDialog that opens, in turn, and keeps the texts they showed.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        public readonly List<string> Shown = new List<string>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread through the message loop, which ShowDialog's
        /// modal loop keeps pumping. That is how dialogs get answered while a test waits.
        /// </summary>
        private readonly Timer m_timer = new Timer();

        public Dialogs(params DialogResult[] answers)
        {
            m_timer.Interval = 100;
            m_timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.OfType<FrmDialog>().ToList())
                {
                    // The None check answers each form once, and Visible skips forms not yet
                    // shown. Dialogs beyond the given answers stay open.
                    if (form.Visible && form.DialogResult == DialogResult.None && Shown.Count < answers.Length)
                    {
                        // FrmDialog has one Label; its buttons are not labels.
                        Shown.Add(form.Controls.OfType<Label>().Single().Text);
                        // Setting DialogResult on a modal form closes it.
                        form.DialogResult = answers[Shown.Count - 1];
                    }
                }
            };
            m_timer.Start();
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }

    internal static class Releases
    {
        public const string Prefix = "http://localhost:8765/";

        /// <summary>
        /// Starts the update server's stand-in on the releases folder and points the program at it.
        /// </summary>
        public static HttpListener Serve(string releases)
        {
            // The indexer overrides the application-scoped value in memory for this process. It
            // must happen before any update check.
            Settings.Default["UpdateServerUrl"] = Prefix + "update";
            return UpdateServer.Start(releases, Prefix);
        }

        public static string NewFolder()
        {
            // A new GUID folder keeps each test's files apart. The folders are not removed
            // afterwards.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Puts a release file into the server's folder and returns its path.
        /// </summary>
        public static string Add(string releases, string type, string version, string name, byte[] content)
        {
            // The layout releases/type/version/name is what the server serves under
            // /files/type/version/name.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(releases, type, version)).FullName, name);
            File.WriteAllBytes(file, content);
            return file;
        }
    }
}
