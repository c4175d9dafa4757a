/*
 * Turns a text command, a name followed by one number, into a deferred Action that sets a property
 * on the IGalviViaManager passed to the constructor. Unknown or malformed text yields null, so
 * callers must check before invoking.
 */
using System;
using System.Text.RegularExpressions;
using GalviVia;

namespace ZentaTor
{
    public class CommandParser
    {
        private IGalviViaManager _api;

        public CommandParser(IGalviViaManager api)
        {
            _api = api;
        }

        public Action GetCommand(string text)
        {
            if (string.IsNullOrEmpty(text)) 
            { 
                return null; 
            }
            
            text = text.Trim();
            //SetActiveProfile0
            //SetFentetiaEnable1
            string[] result = Regex.Split(text, @"(\d+)");
            // The capture group keeps the digits in the split, so "SetActiveProfile0" gives
            // "SetActiveProfile", "0", "", while text with no digits or two digit runs gives
            // another count and is rejected.
            if (result.Length != 3) { return null; }

            Action command = null;
            switch (result[0])
            {
                case "SetActiveProfile":
                    int profile = MapMediaProfileToLocal(result[1]);
                    // The profile is mapped now, at parse time; the manager is only touched when
                    // the returned Action runs.
                    command = () => { _api.ActiveProfile = profile; };
                    break;

                case "SetFentetiaEnable":
                    // Only the exact digits "1" enable; "0", "2" or "10" all disable.
                    command = () => { _api.FentetiaEnable = (result[1] == "1"); };
                    break;

                default:
                    break;
            }

            return command;
        }

        private static int MapMediaProfileToLocal(string mediaProfileID)
        {
            LocalProfile localProfile = LocalProfile.Movie;

            // Only single digits match, so "12" falls through to Movie.
            switch (mediaProfileID)
            {
                case ("0"):
                    localProfile = LocalProfile.Movie;
                    break;

                case ("1"):
                    localProfile = LocalProfile.Music;
                    break;

                case ("2"):
                    localProfile = LocalProfile.Game;
                    break;

                case ("3"):
                    localProfile = LocalProfile.Voice;
                    break;

                default:
                    //default to the movie profile for unknown values.
                    break;
            }

            return (int)localProfile;
        }
    }
}
