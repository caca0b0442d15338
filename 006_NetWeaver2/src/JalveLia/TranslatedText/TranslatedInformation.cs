/*
 * Holds an original string, a current translated string and a dictionary of translations by
 * language, and copies itself through a binary stream round trip. The stream layout is a version
 * int, the original as a length-prefixed string, a count, then for each entry a language string, a
 * value string and a version int. Values are written with ToString and read back as strings, so
 * CopyFrom yields string values whatever objects the source held.
 */
using System.Collections.Generic;
using System.IO;

using StreamExt = DorroDex.JalveLia.Stream.StreamExtensions;

namespace JalveLia.TranslatedText
{
    public class TranslatedInformation
    {
        #region Private Fields

        private string fDefault;
        private string fTranslated;
        private Dictionary<string, object> fTranslations;
        #endregion Private Fields

        #region Public Properties

        public Dictionary<string, object> Translations
        {
            get
            {
                if (fTranslations == null)
                {
                    fTranslations = new Dictionary<string, object>();
                }
                return fTranslations;
            }
            set
            {
                // Assigns value as given, so null is accepted; the getter then creates a fresh
                // empty dictionary on the next read.
                if (fTranslations == null)
                {
                    fTranslations = new Dictionary<string, object>();
                }
                fTranslations = value;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public string GetOriginal()
        {
            return fDefault;
        }

        public void SetOriginal(string value)
        {
            // Setting the original also resets the translated string to the same value.
            fDefault = value;
            fTranslated = value;
        }

        public string GetTranslated()
        {
            return fTranslated;
        }

        public void SetTranslated(string value)
        {
            fTranslated = value;
        }

        public Dictionary<string, object> GetTranslations()
        {
            return Translations;
        }

        public void AddTranslations(string key, object item)
        {
            if (Translations == null)
            {
                Translations = new Dictionary<string, object>();
            }

            // A duplicate key makes Dictionary.Add throw ArgumentException.
            Translations.Add(key, item);
        }

        public static TranslatedInformation CopyFrom(TranslatedInformation ts)
        {
            // The copy goes through a MemoryStream and so shares no dictionary with the source.
            // Its translated string equals its original, because LoadFromStream sets the original
            // after the translated value.
            System.IO.Stream ms = new MemoryStream();
            SaveToStream(ts, ms);
            ms.Position = 0;

            TranslatedInformation result = LoadFromStream(ms);
            ms.Close();

            return result;
        }

        public static TranslatedInformation LoadFromStream(System.IO.Stream stream)
        {
            TranslatedInformation result = new TranslatedInformation();
            // SetOriginal, two lines below, overwrites this value with the original text.
            result.SetTranslated("en");

            int version = StreamExt.ReadVersion(stream, 0, "TLannenoTranslatedString.LoadFromStream (1)");
            result.SetOriginal(StreamExt.ReadString(stream));

            int n = StreamExt.ReadInt(stream);
            // A count above the bytes left is rejected early with EndOfStreamException, since each
            // entry needs several bytes.
            if (stream.CanSeek && n > stream.Length - stream.Position)
            {
                throw new EndOfStreamException();
            }

            for (int i = 0; i < n; i++)
            {
                string lang = string.Empty;
                string value = string.Empty;
                lang = StreamExt.ReadString(stream);
                value = StreamExt.ReadString(stream);

                result.Translations.Add(lang, value);
                version = StreamExt.ReadVersion(stream, 0, "TLannenoTranslatedString.LoadFromStream (2)");
            }

            return result;
        }

        public static void SaveToStream(TranslatedInformation inputString, System.IO.Stream stream)
        {
            StreamExt.WriteInt(stream, 0);
            StreamExt.WriteString(stream, inputString.GetOriginal() ?? "");

            int count = inputString.GetTranslations() != null ? inputString.GetTranslations().Count : 0;
            StreamExt.WriteInt(stream, count);

            if (count > 0)
            {
                foreach (var session in inputString.GetTranslations())
                {
                    string lang = session.Key;
                    // A null value throws NullReferenceException here.
                    string value = session.Value.ToString();

                    StreamExt.WriteString(stream, lang);
                    StreamExt.WriteString(stream, value);
                    StreamExt.WriteInt(stream, 0);
                }
            }
        }

        #endregion Public Methods
    }
}
