/*
 * Builds a small XML-like tree in memory and renders it as text lines. Each node keeps its child
 * elements and comments in one SortedDictionary keyed by name or comment text. Output therefore
 * follows key order rather than insertion order, and a repeated name or comment throws on insert.
 * Rendering is recursive: a node emits its own tags indented by Level times the root's Indent and
 * embeds each child's full AsWideString. Only the root node emits header lines.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace JalveLia.XML
{
    using SysUtils = JalveLia.DotNetHelpers.SysUtils;

    internal class TLannenoXmlNode
    {
        private readonly TLannenoXmlNode fParent;
        /// <summary>
        /// Children map to TLannenoXmlNode objects and comments map to null; FillStringList tells
        /// them apart by that null.
        /// </summary>
        private SortedDictionary<string, object> fElements = null;
        private SortedDictionary<string, object> fHeaders = null;
        /// <summary>
        /// Only the root's value matters, because GetIndent on any child walks up to the root.
        /// </summary>
        private int fIndent = 0;

        public TLannenoXmlNode(TLannenoXmlNode parent)
        {
            Name = "";
            Value = "";
            fHeaders = null;
            fParent = parent;
            fElements = null;
            fIndent = 0;
        }

        public string AsWideString
        {
            get { return GetAsWideString(); }
        }

        public int Indent
        {
            get { return GetIndent(); }
            set { fIndent = value; }
        }

        public int Level
        {
            get { return GetLevel(); }
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public void AddComment(string comment)
        {
            if (fElements == null)
            {
                fElements = new SortedDictionary<string, object>();
            }

            fElements.Add(comment, null);
        }

        public TLannenoXmlNode AddElement(string aName, string aValue)
        {
            if (fElements == null)
            {
                fElements = new SortedDictionary<string, object>();
            }

            TLannenoXmlNode result = new TLannenoXmlNode(this)
            {
                Name = aName,
                Value = aValue
            };

            // A second element with the same name throws ArgumentException.
            fElements.Add(aName, result);
            return result;
        }

        public void AddHeader(string s)
        {
            if (fHeaders == null)
            {
                fHeaders = new SortedDictionary<string, object>();
            }

            fHeaders.Add(s, s);
        }

        private void FillStringList(List<string> xml)
        {
            string s;
            string I = "";
            // For example, with root Indent 2, a grandchild at Level 2 gets 4 spaces.
            int Count = Level * Indent;

            for (int i = 1; i <= Count; i++)
            {
                I = I + " ";
            }

            // A null fParent marks the root. Header lines are written as stored, without escaping
            // or indentation, in sorted order.
            if ((fParent == null) && (fHeaders != null))
            {
                foreach (var session in fHeaders)
                {
                    xml.Add(session.Key);
                }
            }

            if (fElements != null)
            {
                // A nameless node with children writes no tags of its own and contributes only its
                // children.
                if ((Name?.Length ?? 0) > 0)
                {
                    xml.Add(I + "<" + WideEscapeString(Name) + ">" + WideEscapeString(Value));
                }

                foreach (var session in fElements)
                {
                    if (session.Value == null)
                    {
                        s = session.Key;

                        if ((s?.Length ?? 0) != 0)
                        {
                            xml.Add(I + "<!-- " + WideEscapeString(s) + " -->");
                        }
                        else
                        {
                            // An empty comment key produces a blank line.
                            xml.Add("");
                        }
                    }
                    else
                    {
                        // The child's complete rendering, possibly several lines joined by
                        // newlines, goes in as a single entry trimmed of trailing whitespace. An
                        // empty result is dropped.
                        s = (session.Value as TLannenoXmlNode).AsWideString.TrimEnd();
                        if ((s?.Length ?? 0) > 0)
                        {
                            xml.Add(s);
                        }
                    }
                }

                if ((Name?.Length ?? 0) > 0)
                {
                    xml.Add(I + "</" + WideEscapeString(Name) + ">");
                }
            }
            else
            {
                // A leaf with no value becomes a self-closing tag, otherwise an inline element; a
                // nameless leaf produces nothing.
                if ((Name?.Length ?? 0) > 0)
                {
                    if ((Value?.Length ?? 0) <= 0)
                    {
                        xml.Add(I + "<" + WideEscapeString(Name) + " />");
                    }
                    else
                    {
                        xml.Add(I + "<" + WideEscapeString(Name) + ">" + WideEscapeString(Value) + "</" + WideEscapeString(Name) + ">");
                    }
                }
            }
        }

        private string GetAsWideString()
        {
            string result;
            List<string> xml = new List<string>();

            try
            {
                FillStringList(xml);
                result = string.Join(Environment.NewLine, xml);
            }
            finally
            {
                xml.Clear();
            }

            return result;
        }

        private int GetIndent()
        {
            int result = fParent != null ? fParent.Indent : fIndent;
            return result;
        }

        private int GetLevel()
        {
            int result = fParent != null ? fParent.Level + 1 : 0;
            return result;
        }

        public void SaveToFile(string fn)
        {
            List<string> xml = new List<string>();

            try
            {
                FillStringList(xml);
                // Lines are joined with commas here, while AsWideString joins them with newlines.
                System.IO.File.WriteAllText(fn, string.Join(",", xml));
            }
            finally
            {
                xml.Clear();
            }
        }

        public void SaveToStream(System.IO.Stream stream)
        {
            List<string> xml = new List<string>();

            try
            {
                FillStringList(xml);
                string xmlString = string.Join(",", xml);

                // Encoding.ASCII turns any character outside 0-127 into '?'.
                byte[] dzes = Encoding.ASCII.GetBytes(xmlString);
                MemoryStream ms = new MemoryStream(dzes)
                {
                    Position = 0
                };

                ms.CopyTo(stream);
            }
            finally
            {
                xml.Clear();
            }
        }

        private static string WideEscapeString(string AValue)
        {
            string[] a = { "&", "<", ">", "'", "\"" };
            string[] b = { "&amp;", "&lt;", "&gt;", "&apos;", "&quot;" };

            string result = AValue;
            // Count is the last index, so all five pairs are applied. The "&" pair comes first so
            // that the '&' in entities added by later pairs is not escaped again.
            int Count = 4;

            for (int i = 0; i <= Count; i++)
            {
                result = SysUtils.StringReplace(result, a[i], b[i], 1);
            }

            return result;
        }
    }
}
