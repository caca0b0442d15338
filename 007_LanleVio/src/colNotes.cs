using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace LanleVio
{
    /// <summary>
    /// Keeps a list of clsNote objects, loaded from VALNEVIKNote elements or added one at a time.
    /// The AddNote overloads treat a handle as a list position: they either overwrite the note
    /// there or append a new one and return its index. They return 0 and change nothing when the
    /// text is blank or, for the handle overloads, when the handle is negative. GetNote instead
    /// matches on each note's NoteHandle property.
    /// </summary>
    internal class colNotes
    {
        #region Fields

        public EMDSErrorInfo error = new EMDSErrorInfo();

        private List<clsNote> MyListOfNotes = new List<clsNote>();

        #endregion Fields

        #region Constructors

        public colNotes()
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }

        public colNotes(XmlNode xmlNotesNode)
        {
            try
            {
                // A missing VALNEVIKNoteCount element makes SelectSingleNode return null, which
                // throws before any note is loaded; the catch records this in error.
                int iNoteCount = int.Parse(xmlNotesNode.SelectSingleNode("VALNEVIKNoteCount").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                Console.Write("XX1236 There are " + iNoteCount.ToString(CultureInfo.InvariantCulture) + " notes in the model file."); //DEBUG
                // Searches the whole document for VALNEVIKNote elements, not only children of this
                // node.
                foreach (XmlNode xmlNodeNote in xmlNotesNode.SelectNodes("//VALNEVIKNote"))
                {
                    clsNote aNote = new clsNote(xmlNodeNote);
                    // Loading stops at the first note whose constructor recorded an error; notes
                    // read before it stay in the list.
                    if (aNote.error.ErrorNumber != 0)
                    {
                        error = aNote.error;
                        break;
                    }
                    this.MyListOfNotes.Add(aNote);
                }
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadNoteError2P, ex.TargetSite.ToString(), ex.Message);
            }
        }

        #endregion Constructors

        #region Methods

        public int AddNote(string sNote)
        {
            if (sNote.Trim().Length == 0)
            {
                return 0;
            }
            else
            {
                clsNote aNote = new clsNote(sNote);
                this.MyListOfNotes.Add(aNote);
                // IndexOf finds the note just added, so this is its list position, Count minus
                // one.
                return this.MyListOfNotes.IndexOf(aNote);
            }
        }

        public int AddNote(string sQuestion, string sXID, string sNote)
        {
            // The non-short-circuit & evaluates every Trim; 0 is returned only when all three
            // parts are blank.
            if ((sNote.Trim().Length == 0) & (sQuestion.Trim().Length == 0) & (sXID.Trim().Length == 0))
            {
                return 0;
            }
            else
            {
                clsNote aNote = new clsNote(sQuestion, sXID, sNote);
                this.MyListOfNotes.Add(aNote);
                return this.MyListOfNotes.IndexOf(aNote);
            }
        }

        public int AddNote(string sNote, int iNoteHandle)
        {
            if ((sNote.Trim().Length == 0) | (iNoteHandle < 0))
            {
                return 0;
            }
            else
            {
                // A handle below Count selects the existing note, whose text is replaced. A larger
                // handle appends a new note whose index may differ from the handle. For example,
                // with 3 notes, handle 1 edits the second note and returns 1, while handle 7
                // appends and returns 3.
                clsNote aNote = iNoteHandle < this.MyListOfNotes.Count ? this.MyListOfNotes[iNoteHandle] : null;
                if (aNote != null)
                {
                    aNote.Note = sNote;
                    return iNoteHandle;
                }
            }
            clsNote bNote = new clsNote(sNote);
            this.MyListOfNotes.Add(bNote);
            return this.MyListOfNotes.IndexOf(bNote);
        }

        public clsNote GetNote(int iNoteHandle)
        {
            clsNote aNote = new clsNote();
            // Handle 0 skips the search and returns a blank note; otherwise List.Find returns null
            // when no note carries that handle.
            if (iNoteHandle != 0)
            {
                try
                {
                    aNote = this.MyListOfNotes.Find(x => x.NoteHandle == iNoteHandle);
                }
                catch (Exception ex)
                {
                    error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructListFindFailEx1S, ex, iNoteHandle.ToString(CultureInfo.InvariantCulture));
                }
            }
            return aNote;
        }

        public int AddNote(string sQuestion, string sXID, string sNote, int iNoteHandle)
        {
            // Because & binds tighter than |, this returns 0 when all three texts are blank or the
            // handle is negative.
            if ((sNote.Trim().Length == 0) & (sQuestion.Trim().Length == 0) & (sXID.Trim().Length == 0) | (iNoteHandle < 0))
            {
                return 0;
            }
            else
            {
                // Uses the same index rule as the two-argument overload, but all three text parts
                // are replaced.
                clsNote aNote = iNoteHandle < this.MyListOfNotes.Count ? this.MyListOfNotes[iNoteHandle] : null;
                if (aNote != null)
                {
                    aNote.Note = sNote;
                    aNote.Question = sQuestion;
                    aNote.XID = sXID;
                    return iNoteHandle;
                }
            }
            clsNote bNote = new clsNote(sQuestion, sXID, sNote);
            this.MyListOfNotes.Add(bNote);
            return this.MyListOfNotes.IndexOf(bNote);
        }
        #endregion Methods
    }
}
