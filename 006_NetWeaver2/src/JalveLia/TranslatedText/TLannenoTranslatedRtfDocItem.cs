/*
 * A translatable document. The untranslated TLannenoRtfDocItem sits in the base class's default
 * slot, and translated items sit in its language-keyed dictionary. Key is mapped to the original
 * item's Title. Lookups go through the base class, so the shared CurrentLangCode and its reset to
 * "en" after each lookup apply here too. LoadFromStream accepts two layouts, told apart by whether
 * the first string is empty, while SaveToStream always writes the second.
 */
using System;
using System.IO;

using StreamExt = DorroDex.JalveLia.Stream.StreamExtensions;

namespace JalveLia.TranslatedText
{
    public class TLannenoTranslatedRtfDocItem : TLannenoTranslatedText
    {
        public TLannenoTranslatedRtfDocItem()
        {
            fDefault = new TLannenoRtfDocItem();
        }

        public int Flags { get; set; }

        public string Key
        {
            get { return GetKey(); }
            set { SetKey(value); }
        }

        public TLannenoRtfDocItem Original
        {
            get { return GetDefault(); }
        }

        public TLannenoRtfDocItem Translated
        {
            get { return GetTranslated(); }
        }

        public TLannenoRtfDocItem this[string lang]
        {
            get { return GetTranslation(lang); }
        }

        public override void Clear()
        {
            base.Clear();
            // Replaces the default item after the base clears the translations; Flags is not reset
            // here.
            fDefault = new TLannenoRtfDocItem();
        }

        private TLannenoRtfDocItem GetDefault()
        {
            return fDefault as TLannenoRtfDocItem;
        }

        private string GetKey()
        {
            return Original.Title;
        }

        private TLannenoRtfDocItem GetTranslated()
        {
            return GetTranslated_() as TLannenoRtfDocItem;
        }

        private TLannenoRtfDocItem GetTranslation(string lang)
        {
            return GetTranslation_(lang) as TLannenoRtfDocItem;
        }

        public TLannenoRtfDocItem GetTranslationDocItem(string lang = "")
        {
            return GetTranslationDocItem_(lang);
        }

        private TLannenoRtfDocItem GetTranslationDocItem_(string lang)
        {
            // GetTranslation returns the default item when no translation exists. An identity
            // match with fDefault therefore means a new empty item is created and stored under the
            // lower-cased language. An empty or null lang simply returns the original.
            TLannenoRtfDocItem result = GetTranslation(lang);

            int l = lang?.Length ?? 0;

            if (l > 0 && fDefault == result)
            {
                result = new TLannenoRtfDocItem();
                Translations.Add(lang.ToLowerInvariant(), result);
            }

            return result;
        }

        public void LoadFromStream(System.IO.Stream stream)
        {
            Clear();
            TLannenoRtfDocItem? tempItem;
            int l;

            string Title = StreamExt.ReadString(stream);
            // A non-empty first string marks the first layout: the title itself, Text, the RTF
            // byte length, Flags, then the RTF bytes. This layout carries no translations.
            if ((Title?.Length ?? 0) != 0)
            {
                tempItem = Original;
                tempItem.Title = Title;
                tempItem.Text = StreamExt.ReadString(stream);
                l = StreamExt.ReadInt(stream);
                Flags = StreamExt.ReadInt(stream);
                tempItem.LoadRtfFromStream(stream, l);
            }
            else
            {
                // The second layout matches SaveToStream: Flags, a version int, the original item,
                // a translation count, then for each translation a language string, an item and a
                // version int, and finally one more version int.
                Flags = StreamExt.ReadInt(stream);
                int version = StreamExt.ReadVersion(stream, 0, "TLannenoTranslatedRtfDocItem.LoadFromStream (1)");
                Original.LoadFromStream(stream);
                l = StreamExt.ReadInt(stream);

                if (l > 0)
                {
                    // A count larger than the bytes left cannot be valid, because each entry takes
                    // several bytes, so it is rejected before the loop.
                    if (stream.CanSeek && l > stream.Length - stream.Position)
                    {
                        throw new EndOfStreamException();
                    }

                    var i = Translations;

                    int Count = l - 1;
                    for (int j = 0; j <= Count; j++)
                    {
                        tempItem = new TLannenoRtfDocItem();
                        string lang = StreamExt.ReadString(stream);
                        tempItem.LoadFromStream(stream);
                        // Language keys are stored as read, and a repeated key makes
                        // SortedDictionary.Add throw ArgumentException.
                        i.Add(lang, tempItem);

                        version = StreamExt.ReadVersion(stream, 0, "TLannenoTranslatedRtfDocItem.LoadFromStream (2)");
                    }
                }

                version = StreamExt.ReadVersion(stream, 0, "TLannenoTranslatedRtfDocItem.LoadFromStream (3)");
            }
        }

        public void SaveToStream(System.IO.Stream stream)
        {
            // The empty string tells LoadFromStream to take the second layout, and the zero ints
            // fill the version slots.
            StreamExt.WriteString(stream, "");
            StreamExt.WriteInt(stream, Flags);
            StreamExt.WriteInt(stream, 0);
            Original.SaveToStream(stream);

            int count = TranslationCount;
            StreamExt.WriteInt(stream, count);

            if (count > 0)
            {
                var i = Translations;
                foreach (var session in i)
                {
                    string lang = session.Key;
                    TLannenoRtfDocItem tempItem = session.Value as TLannenoRtfDocItem;

                    StreamExt.WriteString(stream, lang);
                    tempItem.SaveToStream(stream);
                    StreamExt.WriteInt(stream, 0);
                }
            }

            StreamExt.WriteInt(stream, 0);
        }

        private void SetKey(string aKey)
        {
            Original.Title = aKey;
        }
    }
}
