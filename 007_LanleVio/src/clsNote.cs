/*
 * Represents one note made of a question, an XID and note text, plus an integer handle. A note is
 * built empty, from plain strings, or from an XML node; when built from XML, failures are recorded
 * in error rather than thrown. NoteXML joins the three text parts back into tokenized XML strings.
 */
using System;
using System.Xml;

namespace LanleVio
{
    public class clsNote
    {
        #region Fields

        public EMDSErrorInfo error = new EMDSErrorInfo();

        public string xmltag_Note = "Note";
        /// <summary>
        /// The handle is read from the NoteCounter element, not from an element named NoteHandle.
        /// </summary>
        public string xmltag_NoteHandle = "NoteCounter";
        public string xmltag_Question = "Question";
        public string xmltag_XID = "XID";

        #endregion Fields

        #region Constructors

        public clsNote()
        {
            Question = "";
            XID = "";
            Note = "";
        }

        public clsNote(XmlNode xmlNoteNode)
        {
            string ModuleName = this.GetType().FullName;
            try
            {
                this.NoteHandle = XMLFunctions.xmlGet_IntbyToken(xmlNoteNode, xmltag_NoteHandle);
                this.Question = XMLFunctions.xmlGet_StringbyToken(xmlNoteNode, xmltag_Question);
                this.XID = XMLFunctions.xmlGet_StringbyToken(xmlNoteNode, xmltag_XID);

                // When the direct XID reads as empty, the XID under Nodebag is tried instead.
                if (XID == "")
                {
                    this.XID = XMLFunctions.xmlGet_StringbyToken(xmlNoteNode, "Nodebag/XID");
                }

                this.Note = XMLFunctions.xmlGet_StringbyToken(xmlNoteNode, xmltag_Note);
            }
            catch (Exception ex)
            {
                // A failure keeps whatever fields were read before it.
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadNoteError2P, ModuleName, ex.Message);
            }
        }

        /// <summary>
        /// The string constructors leave NoteHandle at its default of zero.
        /// </summary>
        public clsNote(string sNote)
        {
            this.Question = "";
            this.XID = "";
            this.Note = sNote;
        }

        public clsNote(string sQuestion, string sXID, string sNote)
        {
            this.Question = sQuestion;
            this.XID = sXID;
            this.Note = sNote;
        }

        #endregion Constructors

        #region Properties

        public int NoteHandle { get; set; }

        public string Question { get; set; }

        public string XID { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Rebuilt on each read from the current Question, XID and Note values, in that order.
        /// </summary>
        public string NoteXML
        {
            get
            {
                return (
                    XMLFunctions.XmlTokenizedType(xmltag_Question, this.Question) + "/n" +
                    XMLFunctions.XmlTokenizedType(xmltag_XID, this.XID) +
                    "/n" +
                    XMLFunctions.XmlTokenizedType(xmltag_Note, this.Note)
                    );
            }
        }

        #endregion Properties
    }
}
