using System;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

// The tests write the registry under RegMonitor.RegistryLock, as the service does.
[assembly: InternalsVisibleTo("Tests")]

namespace GalviVia
{
    /// <summary>
    /// Raises RegKeyChanged when a value under the watched key changes. It polls, which works on
    /// Windows and on Mono's file registry alike; its timer keeps no program alive.
    /// </summary>
    class RegMonitor : IDisposable
    {
        const int PollMilliseconds = 500;

        /// <summary>
        /// Held while a poll reads the key and its handler runs. Mono's file registry loses writes
        /// made while another thread has the same key open, so the service writes the registry
        /// under this lock too.
        /// </summary>
        internal static readonly object RegistryLock = new object();

        public event EventHandler RegKeyChanged;

        RegistryKey root;
        string path;
        string snapshot;
        Timer timer;
        int polling;

        public void SpawnRegMonitor(RegistryKey root, string path)
        {
            this.root = root;
            this.path = path;
            snapshot = ReadValues();
            timer = new Timer(Poll, null, PollMilliseconds, PollMilliseconds);
        }

        string ReadValues()
        {
            using (RegistryKey key = root.OpenSubKey(path))
            {
                if (key == null)
                    return null;
                return string.Join("\n", key.GetValueNames().OrderBy(n => n).Select(n => n + "=" + key.GetValue(n)));
            }
        }

        void Poll(object state)
        {
            if (Interlocked.Exchange(ref polling, 1) == 1)
                return;
            try
            {
                lock (RegistryLock)
                {
                    string values = ReadValues();
                    if (values != snapshot)
                    {
                        snapshot = values;
                        var handler = RegKeyChanged;
                        if (handler != null)
                            handler(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                TLog.E(ex, "RegMonitor");
            }
            finally
            {
                Interlocked.Exchange(ref polling, 0);
            }
        }

        public void Dispose()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }
    }
}
