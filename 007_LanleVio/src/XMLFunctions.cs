/*
 * Helpers to write a single XML text element and to read typed values from child nodes selected by
 * an XPath token. Each getter converts the node's inner text with the invariant culture. On a
 * missing node or a parse failure a getter falls back to a default (empty string, 0,
 * gCONST.DEFAULT_DBL or gCONST.DEFAULT_DateTime) instead of throwing. ihXML_UTIL_dtFromNode
 * combines the getters to turn every matching node into a typed DataTable row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace LanleVio
{
    public static class XMLFunctions
    {
        /// <summary>
        /// Both parts are trimmed; for example (" Id ", " 5 ") gives "&lt;Id&gt;5&lt;/Id&gt;", and
        /// a blank token becomes "missingTOKEN".
        /// </summary>
        public static string XmlTokenizedType(string sToken, string sValue)
        {
            if (sToken.Trim().Length == 0)
                sToken = "missingTOKEN";

            return string.Format("<{0}>{1}</{0}>", sToken.Trim(), sValue.Trim());
        }

        public static string xmlGet_StringbyToken(XmlNode MyXMLNode, string sToken)
        {
            try
            {
                // The catch turns a null node or an invalid XPath expression into "".
                return (MyXMLNode.SelectSingleNode(sToken) == null) ? "" : MyXMLNode.SelectSingleNode(sToken).InnerText;
            }
            catch
            {
                return "";
            }
        }

        public static int xmlGet_IntbyToken(XmlNode MyXMLNode, string sToken)
        {
            int iResult = 0;

            try
            {
                // A missing node makes SelectSingleNode return null, so InnerText throws into the
                // outer catch, while unparsable text hits the inner one. Both give 0, so a real
                // zero cannot be told apart from a failure: "12" gives 12, and "1.5" gives 0.
                string _sValue = MyXMLNode.SelectSingleNode(sToken).InnerText;
                try
                {
                    iResult = Convert.ToInt32(_sValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    iResult = 0;
                }

                return iResult;
            }
            catch
            {
                iResult = 0;
                return iResult;
            }

        }

        public static double xmlGet_DblbyToken(XmlNode MyXMLNode, string sToken)
        {
            double iResult = gCONST.DEFAULT_DBL;

            try
            {
                string _sValue = MyXMLNode.SelectSingleNode(sToken).InnerText;
                try
                {
                    // The invariant culture makes "2.5" read as 2.5 on any machine culture.
                    iResult = Convert.ToDouble(_sValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    iResult = gCONST.DEFAULT_DBL;
                }

                return iResult;
            }
            catch
            {
                iResult = gCONST.DEFAULT_DBL;
                return iResult;
            }
        }

        public static DateTime xmlGet_DateTimebyToken(XmlNode MyXMLNode, string sToken)
        {
            DateTime retDate = gCONST.DEFAULT_DateTime;
            try
            {
                string _sValue = MyXMLNode.SelectSingleNode(sToken).InnerText;
                try
                {
                    // Follows the same missing-node and parse-failure fallback as the numeric
                    // getters, returning gCONST.DEFAULT_DateTime.
                    retDate = Convert.ToDateTime(_sValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    retDate = gCONST.DEFAULT_DateTime;
                }

                return retDate;
            }
            catch
            {

                return retDate;
            }
        }

        /// <summary>
        /// The table is named sTag plus "s", so "Alt" gives "Alts". Any exception, including a
        /// duplicate name in lstTags that makes Columns.Add throw, returns null, so callers must
        /// check for null.
        /// </summary>
        public static DataTable ihXML_UTIL_dtFromNode(XmlNode pxmlChildren, string sTag, List<string> lstTags)
        {
            try
            {
                XmlNodeList nl = pxmlChildren.SelectNodes(sTag);

                DataTable dt = new DataTable(sTag + "s");
                int fldCnt = lstTags.Count;

                for (int i = 0; i < fldCnt; ++i)
                {
                    string tagn = lstTags[i];

                    if (tagn == "RawWeights" || tagn == "PVector")
                        dt.Columns.Add(tagn, typeof(double));
                    else if (tagn == "AltName")
                        dt.Columns.Add(tagn, typeof(string));
                    else
                        dt.Columns.Add(lstTags[i], typeof(int));
                }

                // Zero matching nodes give an empty table that still has all its columns. A child
                // tag missing from a node is stored as its getter's default, not DBNull.
                foreach (XmlNode xN in nl)
                {
                    DataRow row = dt.NewRow();

                    for (int z = 0; z < fldCnt; ++z)
                    {
                        string tagn = lstTags[z];

                        if (tagn == "RawWeights" || tagn == "PVector")
                            row[tagn] = xmlGet_DblbyToken(xN, tagn);
                        else if (tagn == "AltName")
                            row[tagn] = xmlGet_StringbyToken(xN, tagn);
                        else
                            row[tagn] = xmlGet_IntbyToken(xN, tagn);
                    }

                    dt.Rows.Add(row);
                }

                return dt;
            }
            catch
            {
                return null;
            }
        }
    }
}
