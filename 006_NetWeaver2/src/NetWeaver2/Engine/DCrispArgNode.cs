using System;
using System.IO;
using System.Linq;
using JalveLia.DotNetHelpers;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// Argument node holding a list of crisp comparison operations.
    /// </summary>
    public class DCrispArgNode : DArgNode
    {
        /// <summary>
        /// Holds the comparison operations in order. Name and file output list them in this order.
        /// </summary>
        private readonly DChoiceItemList fArgItems;
        public DCrispArgNode(DNode aParent)
            : base(aParent)
        {
            fArgItems = new DChoiceItemList();
        }

        /// <summary>
        ///   Semantics: Use this constructor to give the node a name; the name
        ///              is parsed into one or two operations joined by " AND ".
        /// </summary>
        /// <param name="aName"></param>
        public DCrispArgNode(DNode aParent, String aName)
            : base(aParent)
        {
            string arg1 = null;
            string arg2 = null;

            fArgItems = new DChoiceItemList();

            // parse string 'aName'
            NW_ArgumentOperators op = NW_ArgumentOperators._NULL_;
            NW_ArgumentOperators aggregateOp = NW_ArgumentOperators._NULL_;
            string s = aName;
            string arg2s = "";
            int j;
            // The check j > 0 means a name that starts with " AND " is not split.
            j = s.IndexOf(" AND ");
            if (j > 0)
            {
                // Skips the five characters of " AND " from its start. For "<5 AND >2", the
                // second part begins at ">".
                arg2s = s.Substring(j + 5).Trim();
                s = s.Substring(0, j).Trim();
            }
            if ( string.IsNullOrEmpty(s) == false )
                arg1 = ParseName(s, ref op);
            if (string.IsNullOrEmpty(arg2s) == false)
                arg2 = ParseName(arg2s, ref aggregateOp);
            // The first operation must parse, or construction fails. The second part is checked
            // only when it is present.
            if (string.IsNullOrEmpty(arg1))
                throw new NetWeaverLegacyParseException($"Failed to parse \"{s}\".");
            AddOp(new DChoiceItem( arg1, "", "", false, op, false));
            if (string.IsNullOrEmpty(arg2s) == false)
            {
                if ( string.IsNullOrEmpty( arg2) )
                    throw new NetWeaverLegacyParseException($"Failed to parse \"{arg2s}\".");
                AddOp(new DChoiceItem(arg2, "", "", false, aggregateOp, false));
            }

            MakeName();
        }

        /// <summary>
        /// Add Operation with undetermined operators.
        /// Establish Name for the node depend on operation added.
        /// Generate No data change, simple create notification.
        /// </summary>
        /// <param name="anOp">Operation to add</param>
        public void AddOp(DChoiceItem anOp)
        {
            // Each add rebuilds the name and posts a create notice, so reading n items posts n
            // notices.
            fArgItems.Add(anOp);
            MakeName();
            Changed(NW_ChangeType.changed_create);
        }

        /// <summary>
        /// Definition of node code associated with this node instance.
        /// </summary>
        /// <returns>Node unic code.</returns>
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__CARG;
        }

        /// <summary>
        ///  Clear collection of operations used for that node.
        ///  Regenerate node diagnostic name.
        ///  Generate No data change, simple create notification. 
        /// </summary>
        public void Clear()
        {
            fArgItems.Clear();
            MakeName();
            Changed(NW_ChangeType.changed_create);
        }


        /// <summary>
        /// Compares the operations to a numeric variable value.
        /// </summary>
        /// <param name="varValue"></param>
        public override void CompareToVar(double varValue)
        {
            // 0 means no operation was compared. Otherwise the value is 1 when every operation
            // matches, and -1 at the first one that fails.
            fValue = 0;
            if (fArgItems != null)
            {
                foreach (DChoiceItem item in fArgItems)
                {
                    bool success = item.Compare(varValue);
                    if (!success)
                        fValue = -1; // fail
                    else
                        fValue = 1; // yea!
                    //ok we've commited to this line - exit
                    if (success) continue;
                    return;
                }
            }
        }

        /// <summary>
        /// Diagnostic compatison to a symbolical variable value.
        /// </summary>
        /// <param name="varValueItem">String value of argument.</param>
        public override void CompareToVar(DChoiceItem varValueItem)
        {
            // Stops at the first mismatch with -1. It gives 1 only when every item matches, and 0
            // when the list is empty.
            fValue = 0;
            if (fArgItems != null)
            {
                foreach (DChoiceItem item in fArgItems)
                {
                    bool success = item.Compare(varValueItem);
                    if (!success)
                    {
                        fValue = -1; // could mean no
                        break;
                    }
                    
                    fValue = 1; // could mean yes
                }
            }
        }

        /// <summary>
        /// Retrieve one argument from the collection.
        /// Result returns unasserted reference.
        /// </summary>
        /// <param name="i">Index of the argument</param>
        public DChoiceItem GetOp(int i)
        {
          return fArgItems[i];
        }

        /// <summary>
        /// Standard diagnostic compose method.
        ///   Returns string value stating name - style from VARNode
        /// </summary>
        private void MakeName()
        {
            // Example: two operations give a name like "< 5 AND > 2". An empty list gives "Null".
            string s = "";
            int n = OpCount();
            if (n > 0)
            {
                int last = n - 1;
                int i = 0;
                if (i <= last)
                {
                    last = last + 1;
                    do
                    {
                        DChoiceItem o = fArgItems[i];
                        if (i > 0)
                            s += " AND ";
                        s += TCrispArgOps.opStr[(int)o.Op]
                            + " " + o.AsString();
                        i = i + 1;
                    } while (i != last);
                }
            }
            else
            {
                s = "Null";
            }
            fName = s;
        }

        /// <summary>
        /// Number of operations held by the node.
        /// </summary>
        /// <returns>Number of operations</returns>
        public int OpCount()
        {
            return fArgItems.Count;
        }

        /// <summary>
        /// Parse local highlited portion of the argument's operation description aName.
        /// Collect the operator code.
        /// Retreive the remaining substring.
        /// </summary>
        /// <param name="aName">Original description of the operation in sign,value form</param>
        /// <param name="op">Requested operation code</param>
        /// <returns></returns>
        private string ParseName(string aName, ref NW_ArgumentOperators op)
        {
            // Tries each of the 12 entries in opParseStr in order, and the first prefix that
            // matches wins. List longer operators such as "<=" before "<" in that table.
            string result = "";

            op = NW_ArgumentOperators._NULL_;
            int i, c;
            i = 0;
            c = 11;

            if (i <= c)
            {
                c = c + 1;
                while (!aName.StartsWith(TCrispArgOps.opParseStr[i]))
                {
                    i = i + 1;
                    // If no prefix matches, op stays _NULL_ and the result is an empty string,
                    // which the constructor reports as a parse failure.
                    if (i == c)
                        return result; // not found - could be text or no arg
                }
                op = (NW_ArgumentOperators)i;
                result = aName.Substring(TCrispArgOps.opParseStr[i].Length);
            }
            return result;
        }

        #region naive Reader/Writer
        public override void  ReadBin(Stream stream)
        {
 	        base.ReadBin(stream);
            // Layout: the operation count, then each item, then a zero int that must be present or
            // the stream is treated as out of sync.
            int i = StreamExtensions.ReadInt(stream);
            for (int n = 0; n < i; n++)
                    AddOp(new DChoiceItem(stream, this));
            // placeholders
            i = StreamExtensions.ReadInt(stream); 
            if (i != 0)
                throw new NetWeaverStreamReadException ( string.Format ( "{0} is out of sync at DCrispArgNode::ReadBin place holder.", GetName() ) );
        }

        protected override void ReadHeader(DLegacyStream stream)
        {
            NW_ArgumentOperators op1;
            string arg1;
            // Legacy header layout: the count, then an op code and a value for each of at most two
            // operations. Any remaining tokens are skipped up to _END.
            var oc = SysUtils.StrToInt ( stream.ReadBuffer );
            if (oc != 0)
            {
                stream.ReadMore();
                op1 = (NW_ArgumentOperators)SysUtils.StrToInt(stream.ReadBuffer);
                stream.ReadMore();
                arg1 = stream.ReadBuffer;
                AddOp(new DChoiceItem(arg1, "", "", false, op1, false));
            }
            if (oc > 1)
            {
                stream.ReadMore();
                op1 = (NW_ArgumentOperators)SysUtils.StrToInt(stream.ReadBuffer);
                stream.ReadMore();
                arg1 = stream.ReadBuffer;
                AddOp(new DChoiceItem(arg1, "", "", false, op1, false));
            }
            while (stream.FindKeyWord() != NW_LegacyCodes._END);
        }

        public override void  WriteBin(ref Stream stream)
        {
 	        base.WriteBin(ref stream);
            int c = OpCount();
            // Must match ReadBin: the count, then the items, then a trailing zero.
            StreamExtensions.WriteInt(stream, c);   
            int last = c - 1;	
            int i = 0;
            if (i <= last)
            {
                last = last + 1;
                do
                {
                    GetOp ( i ).WriteBin(stream);
                    i = i + 1;
                } while (i != last);
            }
            StreamExtensions.WriteInt(stream, 0); //place holders;
        }

        protected override void WriteHeader(DLegacyStream stream)
        {
            stream.WriteEOL();
            stream.WriteTab();
            stream.WriteString("  (def ");
            DChoiceItem item;
            // NOTE: We only write 2 strings out - if there is a third one then
            // it is not being saved 
            var oc = fArgItems.Count;
            // The count written can be above 2, yet only two pairs follow. ReadHeader reads at
            // most two pairs.
            var strout = $"{oc} ";
            stream.WriteString(strout);
            if (fArgItems.Count > 0)
            {
                item = fArgItems[0];
                oc = (int)item.Op;
                strout = $"{oc} \"{item.AsString()}\" ";
                stream.WriteString(strout);
            }
            if (fArgItems.Count > 1)
            {
                item = fArgItems[1];
                oc = (int)item.Op;
                strout = $"{oc} \"{item.AsString()}\" ";
                stream.WriteString(strout);
            }
            stream.WriteString(")");
        }
        protected override void WriteType(DLegacyStream stream)
        {
            stream.WriteString("ARG ");
        }
        #endregion
    }
}
