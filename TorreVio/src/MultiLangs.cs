/*
 * Provides the application's localized UI text through static properties, each keyed by a string
 * ID. LangRes is the shared table: culture name to a map of ID to text. It must be filled in
 * before any property is read, because every lookup indexes it directly. Each property hands its
 * ID to GetTargetString. That method looks in the current language first, then in "en-US", and
 * returns "" if neither has the ID. The current language comes from CurLang, which resolves the UI
 * culture once through Map2BestLang and keeps that answer for the rest of the process.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace TorreVio
{
    public partial class MultiLangs
    {
        /// <summary>
        /// Outer key is a culture name such as "en-US" or "es-419"; the inner dictionary maps a
        /// string ID to its text. It starts null and is assigned outside this class, so reading any
        /// property first throws a NullReferenceException. The table needs an "en-US" entry,
        /// because GetTargetString indexes it as the fallback. It also needs an entry for every
        /// name Map2BestLang can return ("sr-Latn-RS", "es-419", "en-US"), since that method
        /// returns those names without checking that they exist.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> LangRes = null;
        /// <summary>
        /// The ID sent to GetTargetString is the string literal, not the property name. Renaming a
        /// property leaves its key unchanged, and editing the literal breaks the match with the
        /// resource data unless the data changes too.
        /// </summary>
        public static string IDS_BACK_BTN
        {
            get
            {
                return GetTargetString("IDS_BACK_BTN");
            }
        }

        public static string IDS_BACK_BTN_NAR
        {
            get
            {
                return GetTargetString("IDS_BACK_BTN_NAR");
            }
        }

        public static string IDS_BAND_CONTROL_NAR
        {
            get
            {
                return GetTargetString("IDS_BAND_CONTROL_NAR");
            }
        }

        public static string IDS_CHOOSE_BAND_LABEL
        {
            get
            {
                return GetTargetString("IDS_CHOOSE_BAND_LABEL");
            }
        }

        public static string IDS_CHOOSE_MODEL_LABEL
        {
            get
            {
                return GetTargetString("IDS_CHOOSE_MODEL_LABEL");
            }
        }

        public static string IDS_CLOSE_BTN_NAR
        {
            get
            {
                return GetTargetString("IDS_CLOSE_BTN_NAR");
            }
        }

        public static string IDS_COMPONENTS_CHANGED_MSG
        {
            get
            {
                return GetTargetString("IDS_COMPONENTS_CHANGED_MSG");
            }
        }

        public static string IDS_DIALOG_TIP
        {
            get
            {
                return GetTargetString("IDS_DIALOG_TIP");
            }
        }

        public static string IDS_ENDPOINT_BTN_MULTI
        {
            get
            {
                return GetTargetString("IDS_ENDPOINT_BTN_MULTI");
            }
        }

        public static string IDS_ENDPOINT_BTN_MULTI_CLICK_TIP
        {
            get
            {
                return GetTargetString("IDS_ENDPOINT_BTN_MULTI_CLICK_TIP");
            }
        }

        public static string IDS_ENDPOINT_BTN_MULTI_NAR
        {
            get
            {
                return GetTargetString("IDS_ENDPOINT_BTN_MULTI_NAR");
            }
        }

        public static string IDS_ENDPOINT_BTN_MULTI_TIP
        {
            get
            {
                return GetTargetString("IDS_ENDPOINT_BTN_MULTI_TIP");
            }
        }

        public static string IDS_EQUALIZER_LABEL
        {
            get
            {
                return GetTargetString("IDS_EQUALIZER_LABEL");
            }
        }

        public static string IDS_EQUALIZER_PANEL_NAR
        {
            get
            {
                return GetTargetString("IDS_EQUALIZER_PANEL_NAR");
            }
        }

        public static string IDS_FULLMODE_SWITCH_NAR
        {
            get
            {
                return GetTargetString("IDS_FULLMODE_SWITCH_NAR");
            }
        }

        /// <summary>
        /// Nothing is cached per string. Each read does up to two fresh dictionary lookups, so the
        /// text returned reflects whatever LangRes holds at the moment of the read. The language
        /// used is still the one CurLang fixed on first use.
        /// </summary>
        public static string IDS_MAINWND_TITLE
        {
            get
            {
                return GetTargetString("IDS_MAINWND_TITLE");
            }
        }

        public static string IDS_MARKET_MSG1
        {
            get
            {
                return GetTargetString("IDS_MARKET_MSG1");
            }
        }

        public static string IDS_MARKET_MSG2
        {
            get
            {
                return GetTargetString("IDS_MARKET_MSG2");
            }
        }

        public static string IDS_MENU_LEARN_MORE
        {
            get
            {
                return GetTargetString("IDS_MENU_LEARN_MORE");
            }
        }

        public static string IDS_MENU_OPEN_MAINWND
        {
            get
            {
                return GetTargetString("IDS_MENU_OPEN_MAINWND");
            }
        }

        public static string IDS_MENU_TURN_OFF
        {
            get
            {
                return GetTargetString("IDS_MENU_TURN_OFF");
            }
        }

        public static string IDS_MENU_TURN_ON
        {
            get
            {
                return GetTargetString("IDS_MENU_TURN_ON");
            }
        }

        public static string IDS_MENU_WATCH_DEMO
        {
            get
            {
                return GetTargetString("IDS_MENU_WATCH_DEMO");
            }
        }

        public static string IDS_NO_API_UI_EXIT_MSG
        {
            get
            {
                return GetTargetString("IDS_NO_API_UI_EXIT_MSG");
            }
        }

        public static string IDS_OUTPUTWND_TITLE
        {
            get
            {
                return GetTargetString("IDS_OUTPUTWND_TITLE");
            }
        }

        public static string IDS_PROFILE_DYNAMIC
        {
            get
            {
                return GetTargetString("IDS_PROFILE_DYNAMIC");
            }
        }

        public static string IDS_PROFILE_PERSONALIZE
        {
            get
            {
                return GetTargetString("IDS_PROFILE_PERSONALIZE");
            }
        }

        public static string IDS_PROFILE_SELECTED_NAR
        {
            get
            {
                return GetTargetString("IDS_PROFILE_SELECTED_NAR");
            }
        }

        public static string IDS_RESET_BTN
        {
            get
            {
                return GetTargetString("IDS_RESET_BTN");
            }
        }

        public static string IDS_RESET_BTN_NAR
        {
            get
            {
                return GetTargetString("IDS_RESET_BTN_NAR");
            }
        }

        public static string IDS_SURROUND_TIP
        {
            get
            {
                return GetTargetString("IDS_SURROUND_TIP");
            }
        }

        public static string IDS_TAB_COPYRIGHT_LABEL
        {
            get
            {
                return GetTargetString("IDS_TAB_COPYRIGHT_LABEL");
            }
        }

        public static string IDS_TAB_FENTETIA_OFF_LABEL
        {
            get
            {
                return GetTargetString("IDS_TAB_FENTETIA_OFF_LABEL");
            }
        }

        public static string IDS_TAB_FENTETIA_ON_LABEL
        {
            get
            {
                return GetTargetString("IDS_TAB_FENTETIA_ON_LABEL");
            }
        }

        public static string IDS_TUNED_FOR_LABEL
        {
            get
            {
                return GetTargetString("IDS_TUNED_FOR_LABEL");
            }
        }

        public static string IDS_VIRTUALBASS
        {
            get
            {
                return GetTargetString("IDS_VIRTUALBASS");
            }
        }

        public static string IDS_VIRTUALBASS_TIP
        {
            get
            {
                return GetTargetString("IDS_VIRTUALBASS_TIP");
            }
        }

        public static string IDS_VOLUME_TIP
        {
            get
            {
                return GetTargetString("IDS_VOLUME_TIP");
            }
        }

        public static string IDS_WIDGET_SWITCH_NAR
        {
            get
            {
                return GetTargetString("IDS_WIDGET_SWITCH_NAR");
            }
        }

        public static string IDS_GAME
        {
            get
            {
                return GetTargetString("IDS_GAME");
            }
        }

        public static string IDS_HELP_ENHANCER_TITLE
        {
            get
            {
                return GetTargetString("IDS_HELP_ENHANCER_TITLE");
            }
        }

        public static string IDS_HELP_LEVELER_TITLE
        {
            get
            {
                return GetTargetString("IDS_HELP_LEVELER_TITLE");
            }
        }

        public static string IDS_HELP_VIRTUALIZER_TITLE
        {
            get
            {
                return GetTargetString("IDS_HELP_VIRTUALIZER_TITLE");
            }
        }

        public static string IDS_MOVIE
        {
            get
            {
                return GetTargetString("IDS_MOVIE");
            }
        }

        public static string IDS_MUSIC
        {
            get
            {
                return GetTargetString("IDS_MUSIC");
            }
        }

        public static string IDS_TURN_OFF
        {
            get
            {
                return GetTargetString("IDS_TURN_OFF");
            }
        }

        public static string IDS_TURN_ON
        {
            get
            {
                return GetTargetString("IDS_TURN_ON");
            }
        }

        public static string IDS_VOICE
        {
            get
            {
                return GetTargetString("IDS_VOICE");
            }
        }

        /// <summary>
        /// The literal keeps its mixed case and is passed through unchanged. It matches only an
        /// entry spelled the same way under the comparer of the inner dictionary.
        /// </summary>
        public static string IDS_Apply
        {
            get
            {
                return GetTargetString("IDS_Apply");
            }
        }

        public static string IDS_EXIT
        {
            get
            {
                return GetTargetString("IDS_EXIT");
            }
        }

        public static string IDS_OK
        {
            get
            {
                return GetTargetString("IDS_OK");
            }
        }

        public static string IDS_RICHPROFILE_DYNAMIC
        {
            get
            {
                return GetTargetString("IDS_RICHPROFILE_DYNAMIC");
            }
        }

        public static string IDS_RICHPROFILE_GAME
        {
            get
            {
                return GetTargetString("IDS_RICHPROFILE_GAME");
            }
        }

        public static string IDS_RICHPROFILE_MOVIE
        {
            get
            {
                return GetTargetString("IDS_RICHPROFILE_MOVIE");
            }
        }

        public static string IDS_RICHPROFILE_MUSIC
        {
            get
            {
                return GetTargetString("IDS_RICHPROFILE_MUSIC");
            }
        }

        public static string IDS_RICHPROFILE_VOICE
        {
            get
            {
                return GetTargetString("IDS_RICHPROFILE_VOICE");
            }
        }

        /// <summary>
        /// If no table holds this ID, the read returns "" instead of throwing, so the caller shows
        /// empty text rather than failing.
        /// </summary>
        public static string IDS_ERROR_05
        {
            get
            {
                return GetTargetString("IDS_ERROR_05");
            }
        }

        public static string IDS_DEMO_LOCKED_MSG
        {
            get
            {
                return GetTargetString("IDS_DEMO_LOCKED_MSG");
            }
        }

        public static string IDS_LOWLEVEL_EXCEPTION_MSG
        {
            get
            {
                return GetTargetString("IDS_LOWLEVEL_EXCEPTION_MSG");
            }
        }

        public static string IDS_DEVICE_NOT_SUPPORT_MSG
        {
            get
            {
                return GetTargetString("IDS_DEVICE_NOT_SUPPORT_MSG");
            }
        }

        public static string IDS_ON
        {
            get
            {
                return GetTargetString("IDS_ON");
            }
        }

        public static string IDS_OFF
        {
            get
            {
                return GetTargetString("IDS_OFF");
            }
        }

        public static string IDS_SHARE
        {
            get
            {
                return GetTargetString("IDS_SHARE");
            }
        }

        public static string IDS_SHARE_PROFILE
        {
            get
            {
                return GetTargetString("IDS_SHARE_PROFILE");
            }
        }

        public static string IDS_NEW_POST
        {
            get
            {
                return GetTargetString("IDS_NEW_POST");
            }
        }

        public static string IDS_PROFILE_NAME
        {
            get
            {
                return GetTargetString("IDS_PROFILE_NAME");
            }
        }

        public static string IDS_SB_TUNING
        {
            get
            {
                return GetTargetString("IDS_SB_TUNING");
            }
        }

        public static string IDS_CHECKOUT_GEQ
        {
            get
            {
                return GetTargetString("IDS_CHECKOUT_GEQ");
            }
        }

        public static string IDS_PREVIEW
        {
            get
            {
                return GetTargetString("IDS_PREVIEW");
            }
        }

        public static string IDS_IMPORT_PROMPT_MSG
        {
            get
            {
                return GetTargetString("IDS_IMPORT_PROMPT_MSG");
            }
        }

        public static string IDS_ACCEPT
        {
            get
            {
                return GetTargetString("IDS_ACCEPT");
            }
        }

        public static string IDS_DECLINE
        {
            get
            {
                return GetTargetString("IDS_DECLINE");
            }
        }

        public static string IDS_START_UPON_EXIT
        {
            get
            {
                return GetTargetString("IDS_START_UPON_EXIT");
            }
        }

        public static string IDS_IMPROVE_EXPERIENCE_TITLE
        {
            get
            {
                return GetTargetString("IDS_IMPROVE_EXPERIENCE_TITLE");
            }
        }

        public static string IDS_PRIVACY_POLICY
        {
            get
            {
                return GetTargetString("IDS_PRIVACY_POLICY");
            }
        }

        public static string IDS_PRIVACY_AGREEMENT
        {
            get
            {
                return GetTargetString("IDS_PRIVACY_AGREEMENT");
            }
        }

        public static string IDS_DATA_COLLECTION_DECLARATION
        {
            get
            {
                return GetTargetString("IDS_DATA_COLLECTION_DECLARATION");
            }
        }

        public static string IDS_ACCEPT_BTN_MSG
        {
            get
            {
                return GetTargetString("IDS_ACCEPT_BTN_MSG");
            }
        }

        public static string IDS_TOAST_MSG
        {
            get
            {
                return GetTargetString("IDS_TOAST_MSG");
            }
        }

        public static string IDS_NO_DEFAULT_ENDPOINT_MSG
        {
            get
            {
                return GetTargetString("IDS_NO_DEFAULT_ENDPOINT_MSG");
            }
        }

        public static string IDS_SAVE_PROFILE
        {
            get
            {
                return GetTargetString("IDS_SAVE_PROFILE");
            }
        }

        public static string IDS_SAVE
        {
            get
            {
                return GetTargetString("IDS_SAVE");
            }
        }

        public static string IDS_CANCEL
        {
            get
            {
                return GetTargetString("IDS_CANCEL");
            }
        }


        /// <summary>
        /// Like every property above, this property is read-only with no setter. Changing the text
        /// means changing the entries in LangRes, not this class.
        /// </summary>
        public static string IDS_PLUG_DEVICE_PROMPT
        {
            get
            {
                return GetTargetString("IDS_PLUG_DEVICE_PROMPT");
            }
        }

        public static string IDS_TURNOFF_VSS_TITLE
        {
            get
            {
                return GetTargetString("IDS_TURNOFF_VSS_TITLE");
            }
        }

        public static string IDS_TURNOFF_VSS_MSG
        {
            get
            {
                return GetTargetString("IDS_TURNOFF_VSS_MSG");
            }
        }

        /// <summary>
        /// This is the last string property; the members below resolve the language and perform the
        /// lookup that all of the properties share.
        /// </summary>
        public static string IDS_DISABLED_BY_ATMOS_MSG
        {
            get
            {
                return GetTargetString("IDS_DISABLED_BY_ATMOS_MSG");
            }
        }

        /// <summary>
        /// Null means the language has not been resolved yet. Nothing in this class sets it back to
        /// null, so a UI culture change after the first read is not picked up for the rest of the
        /// process.
        /// </summary>
        private static string _curLang = null;
        public static string CurLang
        {
            get
            {
                // The first read resolves the language. Two threads making that first read at once
                // can both compute it, and the later assignment overwrites the earlier one.
                if (_curLang == null)
                {
                    // Refreshes the cached culture-related information before the name is read, so
                    // the mapping uses current settings rather than stale cached values.
                    CultureInfo.CurrentUICulture.ClearCachedData();
                    // Example: for a UI culture "es-MX" with no "es-MX" table, this stores
                    // "es-419". For "de-DE" with no "de-DE" table, it stores "en-US". This is the
                    // first place LangRes is touched, so it must already be assigned.
                    _curLang = Map2BestLang(CultureInfo.CurrentUICulture.Name);
                }
                return _curLang;
            }
        }

        /// <summary>
        /// Returns the text for id in the resolved language, falling back to the English table and
        /// then to "". Example: an ID present only under "en-US" returns the English text on a
        /// Spanish system; an ID present in neither table returns "". Unlike the missing-ID case, a
        /// missing language table is not tolerated.
        /// </summary>
        public static string GetTargetString(string id)
        {
            // LangRes[CurLang] uses the indexer, which throws KeyNotFoundException when the
            // language key is absent. The table for the resolved language must therefore exist
            // even if it holds no IDs.
            if (LangRes[CurLang].ContainsKey(id))
            {
                return LangRes[CurLang][id];
            }
            else if (LangRes["en-US"].ContainsKey(id))
            {
                // Reached only when the current language lacks the ID. When the current language
                // is itself "en-US", this repeats the same lookup, and the call falls through to
                // "" if it misses.
                return LangRes["en-US"][id];
            }
            return "";
        }


        /// <summary>
        /// Maps a culture name to a key for LangRes. An exact table match wins first; otherwise a
        /// fixed list is checked, and any other name becomes "en-US". Matching uses exact string
        /// equality with no parent-culture step. Example: "fr-CA" with only an "fr-FR" table
        /// returns "en-US", and a neutral "es" returns "en-US" as well. Only the exact-match branch
        /// checks LangRes, so the other three results must be present as keys.
        /// </summary>
        private static string Map2BestLang(string srcLang)
        {
            // This check runs before the special cases. If LangRes later gains a table such as
            // "es-MX", that table is used directly and the "es-419" mapping below no longer
            // applies to it. Example: "sr-Latn-CS" maps to "sr-Latn-RS" only when no "sr-Latn-CS"
            // table exists. The listed Spanish regional names share "es-419"; Spanish names not in
            // the list, such as "es-ES", fall through to "en-US" unless a table exists for them.
            if (LangRes.ContainsKey(srcLang))
                return srcLang;
            else if (srcLang == "sr-Latn-CS")
                return "sr-Latn-RS";
            else if (
                srcLang == "es-AR" || 
                srcLang == "es-BO" ||
                srcLang == "es-CL" ||
                srcLang == "es-CO" ||
                srcLang == "es-CR" ||
                srcLang == "es-DO" ||
                srcLang == "es-EC" ||
                srcLang == "es-SV" ||
                srcLang == "es-GT" ||
                srcLang == "es-HN" ||
                srcLang == "es-MX" ||
                srcLang == "es-NI" ||
                srcLang == "es-PA" ||
                srcLang == "es-PY" ||
                srcLang == "es-PE" ||
                srcLang == "es-PR" ||
                srcLang == "es-UY" ||
                srcLang == "es-VE"
                )
                return "es-419";
            else
                return "en-US";
        }
    }
}
