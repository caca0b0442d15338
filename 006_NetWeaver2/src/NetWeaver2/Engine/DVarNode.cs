/*
 * Abstract base for variable nodes in the knowledge base. Each one holds an optional list of
 * choices, an optional selected value item, and argument children that start at child index
 * fFirstArg. Evaluate recomputes only when u is nonzero. It takes the value either from the
 * selected item or from Equation(), then passes the result to every argument through CompareToVar.
 * Two serialized forms are supported: legacy keyword chunks (ReadChunk, ReadChoices,
 * WriteChildren) and a binary form whose read and write methods are paired and must keep the same
 * field order. A small holder class for a double, defaulting to double.MaxValue, follows the node
 * class.
 */
using JalveLia.DotNetHelpers;
using DorroDex.JalveLia.Stream;
using System;
using System.IO;

namespace NetWeaver2.Engine
{
    //-----------------------------------------------------------
    //
    //                          VAR NODE
    //
    //-----------------------------------------------------------
    public abstract class DVarNode : DBossNode
    {
        /// <summary>
        /// Created lazily by MakeChoices. It is set back to null whenever it is cleared or emptied,
        /// so null means "no choices" everywhere.
        /// </summary>
        protected DChoiceItemList? fChoices;
        /// <summary>
        /// Children at indices below this offset are not arguments. With the constructor's 0, every
        /// child is an argument.
        /// </summary>
        protected int fFirstArg;
        /// <summary>
        /// True only after SetValue stores its own copy of an item. It is false after
        /// SetPersistentValue stores the caller's item as given.
        /// </summary>
        protected bool fOwnsValue;
        protected DChoiceItem? fValueItem;
        //---------------
        public abstract bool AlwaysNumeric();

        //---------------
        public DVarNode(DKnowledgeBase? aKB, string aName) : base(aKB, aName)
        {
            fValueItem = null;
            fChoices = null;
            fFirstArg = 0;
            // double.MaxValue is the value held when no item or equation has supplied one;
            // Evaluate and Reset also fall back to it.
            this.fValue = double.MaxValue;
            fOwnsValue = false;
        }
        //---------------
        public virtual void AddArg(DArgNode anArg)
        {
            base.AddChild(anArg);
        }
        //---------------
        public void AddChoice(DChoiceItem aChoice)
        {
            if (this.fChoices is null)
                this.MakeChoices();
            // Raises changed_docs. ClearChoices raises changed_dblink instead.
            this.fChoices!.Add(aChoice);
            Changed(NW_ChangeType.changed_docs);
        }
        //---------------
        public virtual int ArgCount()
        {
            // Example: 5 children with fFirstArg 1 give 4 arguments, and GetArg(0) is child 1.
            return base.ChildrenCount() - fFirstArg;
        }
        //---------------
        public virtual bool ArgRemovable(DArgNode anArg)
        {
            // An argument is removable unless some proxy reports it through IsArg. With no
            // proxies, the method always returns true.
            if (this.fProxies is not null)
            {
                DProxyNode node;
                List<DProxyNode>.Enumerator en = this.fProxies.GetEnumerator();
                while (en.MoveNext())
                {
                    node = en.Current;
                    if (node.IsArg(anArg))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        //---------------
        public int ChoicesCount()
        {
            return (this.fChoices is null) ? 0 : this.fChoices.Count;
        }
        //---------------
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__VAR;
        }
        //---------------
        public void ClearChoices()
        {
            if (this.fChoices is not null)
            {
                // Nulling the list after freeing it keeps ChoicesCount at 0 and lets AddChoice
                // rebuild it later.
                this.fChoices.Free();
                this.fChoices = null;
                Changed(NW_ChangeType.changed_dblink);
            }
        }
        //---------------
        public override void ClearValue()
        {
            // Clears the selected item and the data quality before the base reset, so the next
            // Evaluate cannot reuse either.
            fValueItem = null;
            base.fDataQuality = 0.0d;
            base.ClearValue();
        }
        //---------------
        public override DArgNode CloneArg(DArgNode anArg)
        {
            DArgNode? retVal = null;
            int i;
            bool isEquiv;
            Stream
                L,
                R;
            // An argument that is already a child is returned unchanged.
            if (IsChild(anArg))
            {
                return anArg;
            }
            // Each candidate argument is serialized with WriteBin and compared byte-wise with the
            // serialized form of anArg. The first equivalent argument is returned instead of a new
            // copy.
            L = new MemoryStream();
            try
            {
                anArg.WriteBin(ref L);
                isEquiv = false;
                for (i = 0/*base 0*/; i < ArgCount(); i++)
                {
                    DArgNode arg;
                    arg = GetArg(i);
                    R = new MemoryStream();
                    try
                    {
                        arg.WriteBin(ref R);
                        isEquiv = L.IsEquivalentMemoryStream(R);
                    }
                    finally
                    {
                        R.Close();
                    }
                    if (!isEquiv)
                    {
                        continue;
                    }
                    retVal = arg;
                    break;
                }
                // This branch is also reached when there are no arguments, because isEquiv stays
                // false.
                if (!isEquiv)
                {
                    // The serialized data is read back from the start. Its leading int is taken as
                    // the node class code, so WriteBin output is expected to begin with that code.
                    // The rest is then read by the newly created node.
                    StreamExtensions.Rewind(L);
                    NW_NodeCodes aClassID;
                    DArgNode retValDArgNode;
                    aClassID = (NW_NodeCodes)StreamExtensions.ReadInt(L);
                    retVal = TCreateNode.CreateNode(aClassID, this, null) as DArgNode;
                    retValDArgNode = retVal!;
                    retValDArgNode.ReadBin(L);
                    this.AddArg(retValDArgNode);
                }
            }
            finally
            {
                L.Close();
            }
            return retVal!;
        }
        //---------------
        public override void CollectAntecedents(DBossNodeList aList)
        {// Obtains antecedents by working down to leaf and then up to root.
            DNode? proofNode;
            // The Includes check stops the walk at nodes that are already listed. Each node is
            // therefore added once, and a loop back through equations ends.
            if (!aList.Includes(this))
            {
                aList.Add(this);
                proofNode = Equation();
                if (proofNode is null)
                {
                    return;
                }
                proofNode.CollectAntecedents(aList);
            }
        }
        //---------------
        public override void CollectAntecedents(DBossNodeList aList, int anOrder, bool includeIgnored)
        {
            DNode? proofNode;
            // Ignored nodes are skipped before being added, so their equations are not walked
            // either.
            if (!includeIgnored && Ignore)
            {
                return;
            }
            if (!aList.Includes(this))
            {
                aList.Add(this);
                // When anOrder is 1, only this node is added. Larger orders pass anOrder - 1 to
                // the equation.
                if (anOrder != 1)
                {
                    proofNode = Equation();
                    if (proofNode is null)
                    {
                        return;
                    }
                    proofNode.CollectAntecedents(aList, anOrder - 1, includeIgnored);
                }
            }
        }
        //---------------
        public override void CollectFiredAntecedents(DBossNodeList aList)
        { // Obtains antecedents by working down to leaf and then up to root.
            DNode? proofNode;
            // While u is nonzero, the node and its equation are left out of the list.
            if (u != 0U)
            {
                return;
            }
            proofNode = Equation();
            // A node with neither an equation nor a selected item is not added.
            if ((proofNode is null) && (fValueItem is null))
            {
                return;
            }
            if (aList.Includes(this))
            {
                return;
            }
            aList.Add(this);
            if (proofNode is null)
            {
                return;
            }
            proofNode.CollectFiredAntecedents(aList);
        }
        //---------------
        DArgNode? CreateArg(string aName)
        {
            DArgNode? retVal = null;
            // Only names beginning with a space create a new crisp argument. Any other name gives
            // null, which is also what GetArg(string) returns for an unknown name.
            if (aName.StartsWith(" "))
                retVal = new DCrispArgNode(this, aName);
            return retVal;
        }
        //---------------
        public void SetDirty(uint Value)
        {
            // Any nonzero value makes the next Evaluate recompute. Evaluate sets u back to 0 when
            // it does so.
            u = Value;
        }
        //---------------
        public virtual DNode? Equation()
        {
            // The base node has no equation. Callers treat null as "value comes only from a
            // selected item".
            return null;
        }
        //---------------
        public override double Evaluate()
        {
            DChoiceItem? selection = null;
            // When u is 0, the cached fValue is returned without any work.
            if (u != 0U)
            {
                u = 0U;
                this.fValue = double.MaxValue;
                // A selected item takes priority over the equation. Its numeric form and data
                // quality become the node's, and each argument is compared against the item itself
                // rather than the number.
                if (fValueItem is not null)
                {
                    this.fValue = fValueItem.AsFloat();
                    try
                    {
                        // Exceptions from reading DataQuality are swallowed, leaving the previous
                        // quality in place.
                        this.fDataQuality = fValueItem.DataQuality;
                    }
                    catch (Exception)
                    {
                    }
                    selection = fValueItem;
                    for (int t = 0; t < this.ArgCount(); t++)
                        this.GetArg(t).CompareToVar(selection);
                }
                else
                {
                    if (this.Equation() is not null)
                    {
                        this.fValue = this.Equation()!.Evaluate();
                        try
                        {
                            this.fDataQuality = this.Equation()!.DataQuality;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // With no item and no equation, fValue stays double.MaxValue and quality
                        // becomes 0. The arguments are still compared against that value.
                        try
                        {
                            this.fDataQuality = 0.0d;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    for (int t = 0; t < this.ArgCount(); t++)
                        this.GetArg(t).CompareToVar(this.fValue);
                }
            }
            return fValue;
        }
        //---------------
        public virtual DArgNode GetArg(int index)
        { // zero-based
            // The index is shifted by fFirstArg. The as cast yields null for a child that is not a
            // DArgNode.
            return this.fChildren![index + fFirstArg] as DArgNode;
        }
        //---------------
        public virtual DArgNode? GetArg(string aName)
        {
            int i;
            for (i = 0/*base 0*/; i < ArgCount(); i++)
            {
                DArgNode? arg = GetArg(i);
                // Returns the first argument whose name compares equal. If none matches, the call
                // falls through to CreateArg.
                if (SysUtils.CompareStr(aName, arg.GetName()) == 0)
                {
                    return arg;
                }
            }
            return CreateArg(aName);
        }
        //---------------
        public DChoiceItem GetChoice(int index)
        { // zero-based
            return this.fChoices![index];
        }
        //---------------
        public DChoiceItem? GetChoice(string index)
        {
            DChoiceItem? retVal = null;
            DChoiceItem item;
            if (this.fChoices is null)
            {
                return retVal;
            }
            if (this.fChoices is not null)
            {
                foreach (var thisitem in this.fChoices)
                {
                    item = thisitem;
                    // Matching is against item.Choice.GetOriginal() using ordinal string
                    // inequality. The first match wins.
                    if (index != item.Choice.GetOriginal())
                    {
                        continue;
                    }
                    retVal = item;
                    break;
                }
            }
            return retVal;
        }
        //---------------
        public DChoiceItem? GetValue()
        {
            return fValueItem;
        }
        //---------------
        public override bool HasRawData()
        {
            return fValueItem is not null || base.HasRawData();
        }
        //---------------
        void MakeChoices()
        {
            // Does nothing if the list already exists, so it can be called repeatedly.
            if (this.fChoices is null)
                this.fChoices = new DChoiceItemList();
        }
        //---------------
        public void PersistentValueChanged()
        {
            Changed(NW_ChangeType.changed_data);
        }
        //---------------
        public override void PropagateChange(NW_ChangeType changeType)
        {
            base.PropagateChange(changeType);
        }
        //---------------
        public override void ReadBin(Stream stream)
        {
            int i;
            base.ReadBin(stream);

            // A choice count follows the base data. Capacity is grown for the incoming items
            // before they are added.
            i = StreamExtensions.ReadInt(stream);
            if (i > 0)
            {
                this.MakeChoices();
                this.fChoices!.Capacity = this.fChoices.Count + i;
            }
            for (int t = 0; t < i; t++)
                this.AddChoice(new DChoiceItem(stream, null));
            // Choices 0 to i-1 have their operator set to EQ after reading.
            for (int t = 0; t < i; t++)
                this.GetChoice(t).Op = NW_ArgumentOperators.EQ;

            // WriteBin writes 0 in this trailing position.
            StreamExtensions.ReadVersion(stream, 0/*gChunkVersion*/, "DVarNode.ReadBin (\"" + GetName() + "\")");
        }
        //---------------
        public override void ReadChildrenBin(Stream stream)
        {
            // This mirrors WriteChildrenBin. The leading int is read and discarded before the
            // equation reads itself, as in CloneArg. Reader and writer must agree on whether an
            // equation exists, otherwise the stream goes out of step.
            if (Equation() != null)
            {
                StreamExtensions.ReadInt(stream);
                Equation()!.ReadBin(stream);
            }
            StreamExtensions.ReadVersion(stream, 0/*gChunkVersion*/, "DVarNode.ReadChildrenBin (\"" + GetName() + "\")");
        }
        //---------------
        protected void ReadChoices(DLegacyStream stream)
        {
            string label;
            string hint;
            do
            {
                // Each line is one choice. Text between "<<" and ">>" goes into the third
                // DChoiceItem argument and is removed from the label. For example, "High<<3>>"
                // gives label = "High" and hint = "3".
                int bufferLength;
                string line;
                // Because this is a do-while, the first line is read from the buffer already
                // loaded when the method is called. An empty buffer skips straight to FindKeyWord.
                bufferLength = stream.ReadBuffer?.Length ?? 0;
                if (bufferLength <= 0)
                {
                    continue;
                }
                line = stream.ReadBuffer!;
                if (!line.Contains("<<") || !line.Contains(">>"))
                {
                    label = line;
                    hint = "";
                }
                else
                {
                    // Only the first "<<" and the first ">>" are located. Replace then removes
                    // every "<<hint>>" occurrence from the label.
                    var k = line.IndexOf("<<") + 2;
                    hint = line.Substring(k, line.IndexOf(">>") - k);
                    label = line.Replace("<<" + hint + ">>", "");
                }
                this.AddChoice(new DChoiceItem(label, "", hint, false, NW_ArgumentOperators.EQ, false));
            } while (stream.FindKeyWord() != NW_LegacyCodes._END);
        }
        //-------
        public override bool ReadChunk(DLegacyStream stream, NW_LegacyCodes chunkType)
        {
            bool retVal = true;
            switch (chunkType)
            {
                case NW_LegacyCodes._ARG:
                    // Argument chunks create a node with this variable as parent and let it read
                    // its own chunk.
                    new DCrispArgNode(this).Read(stream);
                    break;
                case NW_LegacyCodes._FARG:
                    new DFuzzyArgNode(this).Read(stream);
                    break;
                case NW_LegacyCodes._CHOICES:
                    this.ReadChoices(stream);
                    break;
                case NW_LegacyCodes._DEFAULTS:
                    // Keywords are skipped up to _END, so a DEFAULTS chunk is consumed without
                    // being kept.
                    while (stream.FindKeyWord() != NW_LegacyCodes._END)
                    {
                    }
                    break;
                default:
                    retVal = base.ReadChunk(stream, chunkType);
                    break;
            }
            return retVal;
        }
        //---------------
        public override void ReadIdBin(Stream stream)
        {
            base.ReadIdBin(stream);
            // Reads the word that WriteIdBin writes as 0. Then comes the argument count, then each
            // argument as a class code followed by its own data, then a trailing int.
            StreamExtensions.ReadWord(stream); // not used
            int i, aClassID;
            i = StreamExtensions.ReadInt(stream);
            for (int t = 0; t < i; t++)
            {
                aClassID = StreamExtensions.ReadInt(stream);
                DArgNode argNode = (DArgNode)TCreateNode.CreateNode((NW_NodeCodes)aClassID, this, null)!;
                argNode.ReadBin(stream);
                this.AddArg(argNode);
            }
            StreamExtensions.ReadVersion(stream, 0/*gChunkVersion*/, "DVarNode.ReadBin(\"" + GetName() + "\")");
        }
        //---------------
        public void ReconcileArgs()
        {// remove duplicate args, leaving only your own
            DArgNodeList removedArgs;
            DArgNode curArg;
            DArgNode arg;
            removedArgs = new DArgNodeList();
            try
            {
                // Both bounds are refreshed after each unbond because ArgCount can drop once an
                // argument is unbonded.
                int last = this.ArgCount() - 1;
                for (int t = 0; t < last; t++)
                {
                    curArg = this.GetArg(t);
                    int count = this.ArgCount();
                    for (int t2 = t + 1; t2 < count; t2++)
                    {
                        arg = this.GetArg(t2);
                        if (curArg.GetName() == arg.GetName())
                        {
                            removedArgs.Add(arg);
                            // The argument is detached from its first parent and then from every
                            // remaining parent. Only later duplicates are removed; the first
                            // occurrence of each name stays.
                            arg.UnBond(arg.GetParent(0) as DNode);
                            while (arg.ParentCount() > 0)
                            {
                                arg.UnBond(null);
                            }
                            int newCount = this.ArgCount();
                            if (newCount < count)
                            {
                                // Stepping t2 back makes the argument that shifted into the freed
                                // slot get checked. Example with names A, B, A, A: removing index
                                // 2 moves the last A to index 2, and it is then removed as well.
                                t2--;
                                count = newCount;
                                last = count - 1;
                            }
                        }
                    }
                }
            }
            finally
            {
                removedArgs.Free();
            }
        }
        //---------------
        public void RemoveChoice(DChoiceItem aChoice)
        {
            if (this.fChoices != null)
            {
                // Changed is raised even if aChoice was not in the list.
                this.fChoices.Remove(aChoice);
                // An emptied list is freed and nulled so that ChoicesCount and ClearChoices see a
                // consistent state.
                if (this.fChoices.Count == 0)
                {
                    this.fChoices.Free();
                    this.fChoices = null;
                }
                Changed(NW_ChangeType.changed_docs);
            }
        }
        //---------------
        public override void Reset()
        { // VarNode.Reset
            base.Reset();
            // Sets fValue back to double.MaxValue after the base reset.
            fValue = double.MaxValue;
        }
        //---------------
        public void SetPersistentValue(DChoiceItem aValueItem)
        { // variables don't own their value
            fOwnsValue = false;
            fValueItem = aValueItem;
            Changed(NW_ChangeType.changed_data);
        }
        //---------------
        public void SetValue(DChoiceItem? aValueItem)
        {
            // Stores a copy of the item, not the caller's object. A null argument clears the
            // value.
            fOwnsValue = true;
            if (aValueItem is null)
                fValueItem = null;
            else
                fValueItem = new DChoiceItem(aValueItem, null);
            Changed(NW_ChangeType.changed_data);
        }
        //---------------
        public void SortArgs()
        { // sort the arguments by name
            DArgNode curArg, arg;
            for (int t = 0; t < this.ArgCount() - 1; t++)
            {
                curArg = this.GetArg(t);
                for (int t2 = t + 1; t2 < this.ArgCount(); t2++)
                {
                    arg = this.GetArg(t2);
                    // This is an exchange sort that uses culture-sensitive string.Compare.
                    // SwapChildren takes absolute child indices, so fFirstArg is added to both
                    // positions.
                    if (string.Compare(curArg.GetName(), arg.GetName()) > 0)
                    {
                        this.SwapChildren(t + this.fFirstArg, t2 + this.fFirstArg);
                        curArg = arg;
                    }
                }
            }
        }
        //---------------
        public override void WriteBin(ref Stream stream)
        {
            int i;
            base.WriteBin(ref stream);

            i = this.ChoicesCount();
            // Writes the choice count and then each choice, the same layout that ReadBin reads
            // back.
            StreamExtensions.WriteInt(stream, i);
            for (int t = 0; t < i; t++)
                this.GetChoice(t).WriteBin(stream);

            StreamExtensions.WriteInt(stream, 0);
        }
        //---------------
        //---------------
        protected override void WriteChildren(DLegacyStream stream)
        {
            if (Required)
            {
                stream.WriteEOL();
                stream.WriteString("  (require)");
            }
            // Example: choices High and Low are written as (choices "High" "Low"). Choices whose
            // string is empty are left out.
            if (ChoicesCount() > 0)
            {
                stream.WriteEOL();
                stream.WriteString("  (choices");
                string S;
                for (int t = 0; t < ChoicesCount(); t++)
                {
                    S = GetChoice(t).AsString();
                    if (!string.IsNullOrEmpty(S))
                    {
                        stream.WriteString(" \"");
                        stream.WriteString(S);
                        stream.WriteString("\"");
                    }
                }
                stream.WriteString(")");
            }
            base.WriteChildren(stream);
        }
        //---------------
        public override void WriteChildrenBin(Stream stream)
        {
            // With no equation, only the trailing 0 is written.
            Equation()?.WriteBin(ref stream);

            StreamExtensions.WriteInt(stream, 0);
        }
        //---------------
        public override void WriteIdBin(Stream stream)
        {
            int i;
            base.WriteIdBin(stream);
            // Writes a placeholder word that ReadIdBin reads and ignores.
            StreamExtensions.WriteWord(stream, 0);
            i = this.ArgCount();
            StreamExtensions.WriteInt(stream, i);
            for (int t = 0; t < i; t++)
                this.GetArg(t).WriteBin(ref stream);
            StreamExtensions.WriteInt(stream, 0);
        }
        //
    } /* DVarNode */
    //---------------
    internal class DConstantValue
    {
        public double value;
        //---------------
        public DConstantValue()
        {
            // double.MaxValue here matches the value a variable holds when it has no value of its
            // own.
            value = double.MaxValue;
        }
    }
} /* NetWeaver */
