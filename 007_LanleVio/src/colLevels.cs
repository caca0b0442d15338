using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace LanleVio
{
    /// <summary>
    /// Loads clsLevel objects from an XML levels node and serves them sorted by LevelID or looked
    /// up one at a time. Loading stops at the first level whose own error is set, keeping the
    /// levels read before it.
    /// </summary>
    internal class colLevels
    {
        #region Fields

        public EMDSErrorInfo error = new EMDSErrorInfo();

        private List<clsLevel> lstLevels = new List<clsLevel>();

        #endregion Fields

        #region Constructors

        public colLevels()
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }

        public colLevels(XmlNode xmlLevelsNode)
        {
            try
            {
                // A missing or non-numeric HLevelsCount throws and ends loading before any level
                // is read.
                int iLevelCount = int.Parse(xmlLevelsNode.SelectSingleNode("HLevelsCount").InnerText, CultureInfo.InvariantCulture);
                // The leading // makes the XPath search the whole owning document, not only this
                // node's children.
                foreach (XmlNode xmlNodeLevel in xmlLevelsNode.SelectNodes("//StoreHLevel"))
                {
                    clsLevel aLevel = new clsLevel(xmlNodeLevel);
                    if (aLevel.error.ErrorNumber != 0)
                    {
                        error = aLevel.error;
                        break;
                    }
                    lstLevels.Add(aLevel);
                }
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadLevelError2P, ex.TargetSite.ToString(), ex.Message);
            }
        }

        #endregion Constructors

        #region Methods

        public List<clsLevel> GetList()
        {
            List<clsLevel> lstLevelsSorted = new List<clsLevel>();
            if (this.lstLevels != null)
            {
                // Returns a new list, so callers can reorder it without touching lstLevels;
                // OrderBy keeps load order among equal LevelIDs.
                lstLevelsSorted.AddRange(lstLevels.OrderBy(x => x.LevelID));
            }
            return lstLevelsSorted;
        }

        public clsLevel GetLevel(int LevelID)
        {
            clsLevel lvl = new clsLevel();
            try
            {
                // With no match, indexing the empty list throws, the catch records the miss, and
                // the caller gets a blank clsLevel with LevelID 0. With duplicate IDs, the first
                // in load order wins.
                lvl = lstLevels.Where(l => l.LevelID == LevelID).ToList()[0];
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "colLevels.GetLevel", "LevelID=" + LevelID.ToString(), ex.Message);
            }
            return lvl;
        }
        #endregion Methods
    }
}
