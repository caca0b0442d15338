/*
 * Holds four integer rectangle edges. They are zeroed by default or parsed with invariant culture
 * from the left, top, right and bottom children of an XML node, and parse failures land in error
 * rather than propagating.
 */
using System;
using System.Globalization;
using System.Xml;

namespace LanleVio
{
    internal class RECT
    {
        #region Fields

        public EMDSErrorInfo error = new EMDSErrorInfo();

        #endregion Fields

        #region Constructors

        internal RECT()
        {
            left = 0;
            top = 0;
            right = 0;
            bottom = 0;
        }

        internal RECT(XmlNode xmlRectnode)
        {
            try
            {
                // Edges are read in order, so if one fails the earlier edges keep their parsed
                // values and the later ones stay at zero; an absent child throws on the null node.
                left = Convert.ToInt32(xmlRectnode.SelectSingleNode("left").InnerText, CultureInfo.InvariantCulture);
                top = Convert.ToInt32(xmlRectnode.SelectSingleNode("top").InnerText, CultureInfo.InvariantCulture);
                right = Convert.ToInt32(xmlRectnode.SelectSingleNode("right").InnerText, CultureInfo.InvariantCulture);
                bottom = Convert.ToInt32(xmlRectnode.SelectSingleNode("bottom").InnerText, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S, ex, "RECT");
            }
        }

        #endregion Constructors

        #region Properties

        public int left { get; set; }

        public int top { get; set; }

        public int right { get; set; }

        public int bottom { get; set; }

        #endregion Properties
    }
}
