using System;
using System.Xml;

namespace LanleVio
{
    /// <summary>
    /// One level of the hierarchy with its layout rectangle and vertical position range.
    /// </summary>
    internal class clsLevel
    {
        #region Fields

        public EMDSErrorInfo error = new EMDSErrorInfo();
        public RECT LevelRect = new RECT();

        #endregion Fields

        #region Constructors

        public clsLevel()
        {
            LevelID = 0;
            Name = "";
            NoteHandle = 0;
            IsSelected = false;
            MinVerticalPos = 0;
            // A blank level spans vertical positions 0 to 1.
            MaxVerticalPos = 1;
            BlockCount = 0;
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }

        public clsLevel(XmlNode xmlNodeLevel)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            // The return value is ignored; callers detect failure only through error.
            hrc_bLoadfromXMLNode(xmlNodeLevel); //sets error as appropriate
        }

        #endregion Constructors

        #region Properties

        /// <summary> Gets or sets the level ID. </summary>
        public int LevelID { get; set; }

        /// <summary> Gets or sets the name. </summary>
        public string Name { get; set; }

        /// <summary> Gets or sets the note handle. </summary>
        public int NoteHandle { get; set; }

        /// <summary> Gets or sets a value indicating whether this instance is selected. </summary>
        public bool IsSelected { get; set; }

        /// <summary> Gets or sets the minimum vertical position. </summary>
        public int MinVerticalPos { get; set; }

        /// <summary> Gets or sets the maximum vertical position. </summary>
        public int MaxVerticalPos { get; set; }

        /// <summary> Gets or sets the block count. </summary>
        public int BlockCount { get; set; }
        #endregion Properties

        private bool hrc_bLoadfromXMLNode(XmlNode xmlLevel)
        {
            string ModuleName = this.GetType().FullName;
            try
            {
            // set it's properties
                this.LevelID = XMLFunctions.xmlGet_IntbyToken(xmlLevel, "HLevelsCounter");
                // A rectangle that fails to load records its own error, which is not copied here,
                // so the level still reports success.
                RECT aLvlRect = new RECT(xmlLevel.SelectSingleNode("valnevikRECT"));
                LevelRect = aLvlRect;
                // Name is read directly, so a missing Name element throws and fails the whole
                // level, unlike the token reads around it.
                Name = xmlLevel.SelectSingleNode("Name").InnerText;
                NoteHandle = XMLFunctions.xmlGet_IntbyToken(xmlLevel, "NoteHandle"); //see if note then available in colNotes by NoteHandle

                // The question, XID and note values are read but not stored on the level.
                string sNote = (XMLFunctions.xmlGet_StringbyToken(xmlLevel, "Question"));
                string sXID;
                // An XID directly on the node wins; otherwise the one under Nodebag is used.
                if ((XMLFunctions.xmlGet_StringbyToken(xmlLevel, "XID")) == "")
                {
                    sXID = (XMLFunctions.xmlGet_StringbyToken(xmlLevel, "Nodebag/XID"));
                }
                else
                {
                    sXID = (XMLFunctions.xmlGet_StringbyToken(xmlLevel, "XID"));
                }
                string sNd = (XMLFunctions.xmlGet_StringbyToken(xmlLevel, "Note"));

                int iSelected = XMLFunctions.xmlGet_IntbyToken(xmlLevel, "SelectB");
                IsSelected = (iSelected == 0) ? false : true;
                int iMinVert = XMLFunctions.xmlGet_IntbyToken(xmlLevel, "MinVerticalPos");
                MinVerticalPos = iMinVert;
                int iMaxVert = XMLFunctions.xmlGet_IntbyToken(xmlLevel, "MaxVerticalPos");
                MaxVerticalPos = iMaxVert;
                int iBlockCount = XMLFunctions.xmlGet_IntbyToken(xmlLevel, "BlockCount");
                BlockCount = iBlockCount;

                return true;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadLevelError2P, ModuleName, ex.Message);
                return false;
            }
        }
    }
}
