using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace GalviVia
{
    /// <summary>
    /// Writes errors to GalviVia.log in the log folder (GalviVia under the temporary folder).
    /// </summary>
    static class TLog
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "GalviVia");
        static readonly object fileLock = new object();

        internal static void Append(string file, string line)
        {
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Folder);
                    File.AppendAllText(Path.Combine(Folder, file), DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
        }

        public static void E(Exception ex, string where)
        {
            E(ex.ToString(), where);
        }

        public static void E(string message, string where)
        {
            Append("GalviVia.log", "E " + where + ": " + message);
        }
    }

    /// <summary>
    /// Usage tracking. The analytics service that would receive it is not rebuilt: a local log,
    /// Analysis.log in TLog's folder, stands in for it. It records only while the HelpImprove
    /// choice in the registry is 1 (yes).
    /// </summary>
    static class Analysis
    {
        static readonly object trackLock = new object();
        static readonly Dictionary<string, KeyValuePair<string, DateTime>> exclusive = new Dictionary<string, KeyValuePair<string, DateTime>>();
        static bool enabled;

        public static void UpdateAnalysisStatus()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Fentetia\\DAX"))
            {
                object value = key == null ? null : key.GetValue("HelpImprove");
                enabled = value is int && (int)value == 1;
            }
        }

        static void Record(string line)
        {
            if (enabled)
                TLog.Append("Analysis.log", line);
        }

        public static void TrackFeature(string feature)
        {
            Record(feature);
        }

        /// <summary>
        /// Starts feature as the group's current one, ending the group's previous feature with the
        /// time spent in it.
        /// </summary>
        public static void TrackExclusiveFeature(string group, string feature)
        {
            lock (trackLock)
            {
                KeyValuePair<string, DateTime> current;
                if (exclusive.TryGetValue(group, out current))
                {
                    if (current.Key == feature)
                        return;
                    End(current);
                }
                exclusive[group] = new KeyValuePair<string, DateTime>(feature, DateTime.Now);
                Record(feature + " started");
            }
        }

        public static void TrackExclusiveStop(string group)
        {
            lock (trackLock)
            {
                KeyValuePair<string, DateTime> current;
                if (exclusive.TryGetValue(group, out current))
                {
                    End(current);
                    exclusive.Remove(group);
                }
            }
        }

        static void End(KeyValuePair<string, DateTime> feature)
        {
            Record(feature.Key + " ended after " + (DateTime.Now - feature.Value).TotalSeconds.ToString("0.0") + " s");
        }
    }
}
