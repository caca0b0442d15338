/*
 * Base for values that have a default and per-language translations, kept in a lazily created
 * SortedDictionary keyed by language code. Lookups lower-case the requested code and return the
 * default object when there is no match. The static CurrentLangCode is shared by every instance
 * and is set back to "en" after each lookup, so a language chosen through it applies only to the
 * next translated lookup.
 */
using System;
using System.Collections.Generic;

namespace JalveLia.TranslatedText
{
    public class TLannenoTranslatedText
    {
        protected object fDefault = null;
        protected SortedDictionary<string, object> fTranslations = null;
        /// <summary>
        /// Records whether the most recent lookup found a translation. Because it is static, it
        /// reflects the last lookup made on any instance.
        /// </summary>
        private static bool fLastRequestWasTranslated;

        static TLannenoTranslatedText()
        {
            CurrentLangCode = "";
        }

        public TLannenoTranslatedText()
        {
            fDefault = null;
            fTranslations = null;
        }

        public static string CurrentLangCode { get; set; }

        public int TranslationCount
        {
            get { return GetTranslationCount(); }
        }

        public SortedDictionary<string, object> Translations
        {
            get
            {
                if (fTranslations == null)
                {
                    fTranslations = new SortedDictionary<string, object>();
                }
                return GetTranslations();
            }
        }

        public virtual void Clear()
        {
            fTranslations?.Clear();
            fTranslations = null;
        }

        protected object GetTranslated_()
        {
            if (string.IsNullOrEmpty(CurrentLangCode))
            {
                CurrentLangCode = "en";
            }

            return GetTranslation_(CurrentLangCode);
        }

        protected object GetTranslation_(string lang)
        {
            if (fTranslations == null)
            {
                fTranslations = new SortedDictionary<string, object>();
            }
            object result;

            bool idx = ResolveLanguageIndex(lang);
            // For example, lang "FR" finds a key "fr", while lang "de" with no "de" entry returns
            // fDefault.
            result = idx ? fTranslations[lang.ToLower()] : fDefault;

            fLastRequestWasTranslated = idx;
            CurrentLangCode = "en";
            return result;
        }

        private int GetTranslationCount()
        {
            return fTranslations != null ? fTranslations.Count : 0;
        }

        private SortedDictionary<string, object> GetTranslations()
        {
            if (fTranslations == null)
            {
                fTranslations = new SortedDictionary<string, object>();
            }

            return fTranslations;
        }

        private bool ResolveLanguageIndex(string lang)
        {
            return !string.IsNullOrEmpty(lang) && fTranslations != null && fTranslations.ContainsKey(lang.ToLower());
        }

        /// <summary>
        /// Replaces an existing lower-cased key or adds a new one. A null lang reaches
        /// lang.ToLower() in the add branch and throws NullReferenceException.
        /// </summary>
        protected void SetTranslation_(string lang, object value)
        {
            bool idx = ResolveLanguageIndex(lang);

            if (idx)
            {
                fTranslations[lang.ToLower()] = value;
            }
            else
            {
                GetTranslations().Add(lang.ToLower(), value);
            }
        }
    }
}
