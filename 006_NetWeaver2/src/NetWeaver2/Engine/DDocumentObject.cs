/*
 * Gives a hierarchical engine node a hyperlink string and an optional list of keyed, translated
 * RTF documents. The list is created by SetDoc or ReadBin and set back to null when emptied, so
 * each reader checks for null and treats it as zero documents. Name lookups go through
 * GetDoc(string), which matches keys with SameText; HasDoc, GetTextOnlyDoc, DeleteDoc and SetDoc
 * all build on it. WriteBin and ReadBin must stay in step: link, document count, each document,
 * then a trailing integer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine {
    public class DDocumentObject : DHierarchicalObject {
        public DDocumentObject()
            : base() {
            fLink = "";
            fDocs = null;
        }

        public override NW_NodeCodes ClassID() {
            return NW_NodeCodes.__DOCOBJ;
        }

        /// <summary>
        /// An entry already in aList for a key is kept, not replaced, and nothing happens when this
        /// object has no documents.
        /// </summary>
        public virtual void CollectDocNames(SortedDictionary<String, object> aList) {
            if (fDocs != null) {
                foreach (JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem aDocItem in fDocs) {
                    if (aList.ContainsKey(aDocItem.Key)) {
                        // Do nothing
                    } else
                        aList.Add(aDocItem.Key, aDocItem);
                }
            }
        }

        public void DeleteDoc(string aName) {
            if (fDocs != null) {
                // GetDoc returns null when no key matches, so Remove is then passed null; Changed
                // is raised whether or not a match was found.
                fDocs.Remove(this.GetDoc(aName));

                // Returning an emptied list to null keeps the rule that null means no documents,
                // which DocCount and WriteBin rely on.
                if (fDocs.Count == 0)
                    fDocs = null;

                Changed(NW_ChangeType.changed_docs);
            }
        }

        /// <summary>
        /// Unlike DeleteDoc, this raises no Changed notification; ReadBin uses it to clear old
        /// documents before loading.
        /// </summary>
        public void DeleteDocs() {
            if (fDocs != null) {
                fDocs = null;
            }
        }

        public int DocCount() {
            int result;

            result = (fDocs != null) ? fDocs.Count : 0;
            return result;
        }

        public override string GetDisplayName() {
            return "";
        }

        public JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem GetDoc(int i) {
            JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem result = null;

            if (fDocs != null) {
                result = fDocs[i];
            }

            return result;
        }

        public JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem GetDoc(string aName) {
            JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem result = null;

            if (fDocs != null) {
                foreach (JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem aDoc in fDocs) {
                    if (JalveLia.DotNetHelpers.SysUtils.SameText(aDoc.Key, aName)) {
                        result = aDoc;
                        break;
                    }
                }
            }

            return result;
        }

        public string GetDocName(int i) {
            string result = (fDocs == null) ? "" : fDocs[i].Key;
            return result;
        }

        public string GetHyperLink() {
            return fLink;
        }

        public override string GetName() {
            return "";
        }

        public string GetTextOnlyDoc(string aName) {
            JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem aDoc;
            string aResult;

            aDoc = GetDoc(aName);
            aResult = (aDoc == null) ? "" : aDoc.Translated.Text;

            return aResult;
        }

        public bool HasDoc(string aName) {
            return (GetDoc(aName) != null);
        }

        public bool HasHyperLink() {
            // A null link and an empty link both count as having no hyperlink.
            return (fLink?.Length ?? 0) > 0;
        }

        public virtual void ReadBin(Stream stream) {
            int count, aVersion;

            fLink = stream.ReadString();

            this.DeleteDocs();

            count = stream.ReadInt();
            if (count > 0) {
                fDocs = new JalveLia.Lists.TLannenoObjectList<JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem>();

                fDocs.Capacity = count; // Pre-expand the vector to avoid incremental thrashing of memory

                // Runs count times; a count of zero or less leaves fDocs null after DeleteDocs.
                for (int x = 0; x <= (count - 1); x++) {
                    JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem aDocItem = new JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem();

                    aDocItem.LoadFromStream(stream);

                    fDocs.Add(aDocItem);
                }
            }

            // Reads the trailing integer WriteBin writes after the documents, so the stream ends
            // up past this object's data.
            aVersion = stream.ReadVersion(0, "DDocumentObject.ReadBin");
        }

        public JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem SetDoc(
            string key,
            string title = "",
            string text = "",
            string lang = "",
            MemoryStream rtfStream = null
        ) {
            // Changed is raised before the list or any document is touched.
            Changed(NW_ChangeType.changed_docs);

            if (fDocs == null)
                fDocs = new JalveLia.Lists.TLannenoObjectList<JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem>();

            // An existing document with a matching key is reused, so a second SetDoc for the same
            // key updates it instead of adding a duplicate.
            var tranDoc = GetDoc(key);
            if (tranDoc == null) {
                tranDoc = new JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem() { Key = key };
                fDocs.Add(tranDoc);
            }

            var tranItem = tranDoc.GetTranslationDocItem(lang);
            // A missing or empty title falls back to the key, so SetDoc("Intro") gives the item
            // the title "Intro" and empty text.
            if (title?.Length > 0)
                tranItem.Title = title;
            else
                tranItem.Title = key;
            tranItem.Text = text;
            // The RTF stream is loaded after Text is assigned.
            if (rtfStream != null) 
                tranItem.LoadRtfFromStream(rtfStream, -1);

            return tranDoc;
        }

        public void SetHyperlink(string aLink) {
            fLink = aLink;
            Changed(NW_ChangeType.changed_docs);
        }

        public virtual void SetName(string aName) {
            // Our name doesn't mean anything at the level.
            // So far it is used by Web:Alts
            ;
        }

        public virtual void WriteBin(ref Stream stream) {
            int x, max;

            stream.WriteString(fLink);

            max = this.DocCount();
            stream.WriteInt(max);
            for (x = 0; x < max; x++) {
                // GetDoc(x) is not null here because DocCount is nonzero only when the list
                // exists.
                this.GetDoc(x).SaveToStream(stream);
            }

            // This zero is the trailing value ReadBin reads back as a version.
            max = 0;
            stream.WriteInt(max);
        }

        private JalveLia.Lists.TLannenoObjectList<JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem> fDocs;
        private string fLink;
    }
}
