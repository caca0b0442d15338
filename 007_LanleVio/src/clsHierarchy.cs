using System;
using System.Xml;

namespace LanleVio
{
    /// <summary> Defines a hierarchy object loaded from XML. </summary>
    internal class clsHierarchy
    {
        #region Fields

#pragma warning disable CA1707 //ignore long underscored names

        public int GoalHBlockID;
        public int GoalLevelIndex;

        public EMDSErrorInfo error = new EMDSErrorInfo();

        /// <summary>
        /// The stored Technique value packs two enums into one number as preference times 16 plus
        /// normalization. For example 33 unpacks to normalization 1 and preference 2.
        /// </summary>
        private int HIERARCHYTECHNIQUE_MULTIPLIER = 16;

        private string xmltag_AlternativeCount = "AlternativeCount";

        private string xmltag_DateUpdated = "DateUpdated";

        private string xmltag_HBlockCount = "HBlockCount";
        /// <summary>
        /// The element holds an integer, and any nonzero value reads as true.
        /// </summary>
        private string xmltag_IsModelFullyConnected = "IsModelFullyConnectedB"; //XML has B for boolean
        private string xmltag_LastUsedBlockID = "LastUsedBlockID";
        private string xmltag_LevelCount = "LevelCount";
        private string xmltag_LinkCount = "LinkCount";
        private string xmltag_LLCriteriaCount = "LLCriteriaCount";
        private string xmltag_Name = "Name";
        private string xmltag_NoteHandle = "NoteHandle";

        private string xmltag_NumericScaleCount = "NumericScaleCount";

        private string xmltag_PairwiseScaleCount = "PairwiseScaleCount";
        private string xmltag_RulesCount = "RulesCount";
        private string xmltag_Technique = "Technique";
        private string xmltag_UncertaintyCount = "UncertaintyCount";
        private string xmltag_VerbalScaleCount = "VerbalScaleCount";

        private enum PrefTechnique
        {
            HIERARCHYTECHNIQUE_WEIGHTS = 0,
            HIERARCHYTECHNIQUE_TRADEOFF = 1

        };

        #endregion Fields

        #region Constructors

        /// <summary> Initializes a new instance of the <see cref="clsHierarchy"/> class. </summary>
        public clsHierarchy()
        {
            // Only the parameterless constructor sets the error explicitly to the no-error code;
            // the XML constructor relies on the field initializer unless loading fails.
            this.error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }

        /// <summary> Initializes a new instance of the <see cref="clsHierarchy"/> class. </summary>
        /// <param name="xmlNodeHierarchy"> The XML node Hierarchy. </param>
        public clsHierarchy(XmlNode xmlNodeHierarchy)
        {
            hrc_bLoadfromXMLNode(xmlNodeHierarchy);
        }

        #endregion Constructors


    #region Methods
    /// <summary> Loads the specified XML hierarchy node. </summary>
    /// <param name="xmlHRC"> The XML HRC node. </param>
    /// <returns> <c>true</c> if successful</returns>
    public bool hrc_bLoadfromXMLNode(XmlNode xmlHRC)
        {
            string ModuleName = this.GetType().FullName;
            try
            {
                Name = XMLFunctions.xmlGet_StringbyToken(xmlHRC, xmltag_Name);
                NoteHandle = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_NoteHandle);
                DateUpdated = XMLFunctions.xmlGet_DateTimebyToken(xmlHRC, xmltag_DateUpdated);
                IsModelFullyConnected = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_IsModelFullyConnected) == 0 ? false : true;
                LLCriteriaCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_LLCriteriaCount);
                AlternativeCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_AlternativeCount);
                HBlockCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_HBlockCount);
                UncertaintyCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_UncertaintyCount);
                LevelCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_LevelCount);
                NumericScaleCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_NumericScaleCount);
                PairwiseScaleCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_PairwiseScaleCount);
                VerbalScaleCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_VerbalScaleCount);
                RulesCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_RulesCount);
                LinkCount = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_LinkCount);
                LastUsedBlockID = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_LastUsedBlockID);

                int iTechnique = XMLFunctions.xmlGet_IntbyToken(xmlHRC, xmltag_Technique);
                // The remainder is the low part, so this assumes normalization codes stay below
                // 16.
                int iLCNormTechnique = iTechnique % HIERARCHYTECHNIQUE_MULTIPLIER;
                this.LCNormTechnique = (enLCTechnique)iLCNormTechnique;
                // Subtracting the remainder first makes the division exact; integer division alone
                // would give the same result for non-negative values.
                this.PreferenceTechnique = (enPreferenceTechnique)((iTechnique - iLCNormTechnique) / HIERARCHYTECHNIQUE_MULTIPLIER);

                return true;
            }
            catch (Exception ex)
            {
                // TargetSite can be null, and a null here would throw from inside the catch block.
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadHierarchyError2P, ex.TargetSite.ToString(), ex.Message);
                return false;
            }
        }
    #endregion Methods

    #region Properties

    /// <summary> Gets or sets the name. </summary>
    public string Name { get; set; }

        /// <summary> Gets or sets the note handle. </summary>
        public int NoteHandle { get; set; }

        /// <summary> Gets or sets the model note. </summary>
        public int ModelNote { get; set; }

        /// <summary> Gets or sets the date updated. </summary>
        public DateTime DateUpdated { get; set; }

        /// <summary> Gets or sets a value indicating whether this instance is model fully connected. </summary>
        public bool IsModelFullyConnected { get; set; }

        /// <summary> Gets or sets the ll criteria count. </summary>
        public int LLCriteriaCount { get; set; }

        /// <summary> Gets or sets the alternative count. </summary>
        public int AlternativeCount { get; set; }

        /// <summary> Gets or sets the h block count. </summary>
        public int HBlockCount { get; set; }

        /// <summary> Gets or sets the uncertainty count. </summary>
        public int UncertaintyCount { get; set; }

        /// <summary> Gets or sets the level count. </summary>
        public int LevelCount { get; set; }

        /// <summary> Gets or sets the numeric scale count. </summary>
        public int NumericScaleCount { get; set; }

        /// <summary> Gets or sets the pairwise scale count. </summary>
        public int PairwiseScaleCount { get; set; }

        /// <summary> Gets or sets the verbal scale count. </summary>
        public int VerbalScaleCount { get; set; }

        /// <summary> Gets or sets the rules count. </summary>
        public int RulesCount { get; set; }

        /// <summary> Gets or sets the link count. </summary>
        public int LinkCount { get; set; }

        /// <summary> Gets or sets the last used block ID. </summary>
        public int LastUsedBlockID { get; set; }

        /// <summary> Gets or sets the LC norm technique. </summary>
        public enLCTechnique LCNormTechnique { get; set; }

        /// <summary> Gets or sets the preference technique. </summary>
        public enPreferenceTechnique PreferenceTechnique { get; set; }
    #endregion Properties
    }
}
