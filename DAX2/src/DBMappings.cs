using System;
using System.Collections.Generic;

namespace DAX2
{
    /// <summary>
    /// Profile numbers, in the order of ZentaTor's LocalProfile; Off is the state while the effect
    /// is disabled.
    /// </summary>
    public enum ProfileIndex
    {
        Movie,
        Music,
        Game,
        Voice,
        User1,
        Dynamic,
        Off
    }

    public static class DBMappings
    {
        /// <summary>
        /// Profile number to the Profile name that the tuning tables use.
        /// </summary>
        public static readonly Dictionary<int, string> ProfileMapping = new Dictionary<int, string>
        {
            { (int)ProfileIndex.Movie, "movie" },
            { (int)ProfileIndex.Music, "music" },
            { (int)ProfileIndex.Game, "game" },
            { (int)ProfileIndex.Voice, "voice" },
            { (int)ProfileIndex.User1, "personalize" },
            { (int)ProfileIndex.Dynamic, "dynamic" },
            { (int)ProfileIndex.Off, "off" },
        };
    }

    public class DatabaseUpdatedEventArgs : EventArgs
    {
        public DatabaseUpdatedEventArgs(int endpointID)
        {
            EndpointID = endpointID;
        }

        /// <summary>
        /// The endpoint whose tuning changed, or -1 for all.
        /// </summary>
        public int EndpointID { get; private set; }
    }

    public class PeripheralData
    {
        public string brand;
        public string model;
        public byte[] deviceBitmap;
    }
}
