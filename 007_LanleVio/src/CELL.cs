/*
 * Holds a cell's integer level and vertical position. They are either zeroed or parsed with
 * invariant culture from the Level and VerticalPos children of an XML node, and parse failures are
 * recorded in error instead of being thrown.
 */
using System;
using System.Globalization;
using System.Xml;

namespace LanleVio
{
    internal class CELL
    {
        #region Fields

        public EMDSErrorInfo error = new EMDSErrorInfo();
        public string xmltag_CELL_Level = "Level";

        public string xmltag_CELL_VPos = "VerticalPos";
        #endregion Fields

        #region Constructors

        internal CELL()
        {
            Level = 0;
            VerticalPosition = 0;
        }

        internal CELL(XmlNode xmlCELLnode)
        {
            // A missing child makes SelectSingleNode return null, so reading InnerText throws; the
            // catch keeps any value already parsed and leaves the rest at zero.
            try
            {
                Level = Convert.ToInt32(xmlCELLnode.SelectSingleNode(xmltag_CELL_Level).InnerText, CultureInfo.InvariantCulture);
                VerticalPosition = Convert.ToInt32(xmlCELLnode.SelectSingleNode(xmltag_CELL_VPos).InnerText, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S, ex, "CELL");
            }
        }

        #endregion Constructors

        #region Properties

        public int Level { get; set; }

        public int VerticalPosition { get; set; }

        #endregion Properties
    }
}
