/*
 * Defines a typed node list, an engine exception, the DBossNode base class for named nodes in a
 * knowledge-base network, and its DSimpleVarNode subclass. A DBossNode keeps a single parent in
 * fParent until a second parent arrives, then moves all parents into fParents. It also keeps a
 * proxy list, ignore, require and forced flags, and creation and modified dates. Walks go down
 * through fChildren to collect antecedents and up through proxies and parents to collect
 * dependents; from these it ranks antecedents that still lack data by their impact on this node
 * and picks the next question. Setters notify through Changed, which re-stamps the modified date
 * for every change type except changed_data. State is saved and loaded both as a versioned binary
 * layout and as a legacy chunked text format.
 */
using ICSharpCode.SharpZipLib.BZip2;
using DorroDex;
using DorroDex.JalveLia.Stream;
using JalveLia.Lists;
using JalveLia.TranslatedText;
using JalveLia.Math;
using JalveLia.Time;
using JalveLia.DotNetHelpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// Typed list of DNode, used here to hold a node's parents once there are two or more, and as
    /// the output of FlattenNetwork.
    /// </summary>
    public class DNodeList : TLannenoObjectList<DNode>
    {
        public DNodeList(int capacity) 
            : base(capacity) 
        {
        }

        public DNodeList(IEnumerable<DNode> collection) 
            : base(collection) 
        {
        }

        public DNodeList() 
            : base()
        {
        }
    }

    /// <summary>
    /// Engine-level exception with the usual constructor set, including the serialization
    /// constructor that rebuilds it from SerializationInfo.
    /// </summary>
    class NetWeaverEngineException : Exception 
    {
        public NetWeaverEngineException(string message, Exception innerException) 
            : base(message, innerException) 
        {
        }

        public NetWeaverEngineException(string message) 
            : base(message) 
        {
        }

        public NetWeaverEngineException(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context) 
            : base(info, context) 
        {
        }

        public NetWeaverEngineException() 
            : base() 
        {
        }
    }

    /// <summary>
    /// Named network node that owns parent and proxy links, ignore and require flags, a forced
    /// value, translated hint, display name and units, and dates, along with the collection, rating
    /// and serialization logic built on them.
    /// </summary>
    public class DBossNode : DNode
    {
        /// <summary>
        /// Conditional ignore flag, set by SetConditionalIgnore and reported through
        /// ConditionalIgnore; Required masks it to false, and the base GetIgnore here does not read
        /// it.
        /// </summary>
        protected bool cIgnore ;
        /// <summary>
        /// Stamped from TLannenoTime.LannenoNowUnix at construction and overwritten when read from
        /// either stream format.
        /// </summary>
        public uint fCreationDate;
        public TDbLinkInfo fDbLink;
        public TranslatedInformation fDisplayName;
        public Object fExtras ;
        /// <summary>
        /// Set by ForceValue and cleared by Reset; together with fIgnore it makes HasRawData true.
        /// </summary>
        protected bool fForced ;
        public TranslatedInformation fHint;
        /// <summary>
        /// Zero means no ID has been assigned yet; GetID then draws the next one from the knowledge
        /// base.
        /// </summary>
        protected int fID ;
        /// <summary>
        /// Direct ignore flag, changed through SetIgnore; unlike pIgnore and cIgnore it also counts
        /// as raw data in HasRawData.
        /// </summary>
        protected bool fIgnore ;
        protected DKnowledgeBase fKnowledgeBase ;
        /// <summary>
        /// Re-stamped by Changed for every change type except changed_data, and compared by
        /// ChangedSince.
        /// </summary>
        public uint fModifiedDate;
        public string fName ;
        /// <summary>
        /// Null while the node has zero or one parent, which then lives in fParent; holds every
        /// parent once there are two or more, and fParent is null at that point.
        /// </summary>
        public DNodeList fParents ;
        /// <summary>
        /// Proxies that stand for this node elsewhere in the network; dependent walks, impact sums
        /// and Findable all go through them.
        /// </summary>
        protected DProxyNodeList fProxies ;
        public string fRepositoryID ;
        /// <summary>
        /// When true, Required overrides every ignore flag, so GetIgnore, GetConditionalIgnore and
        /// GetPersistentIgnore all report false.
        /// </summary>
        protected bool fRequire ;
        public bool fSkipped ;
        public TranslatedInformation fUnits;
        /// <summary>
        /// Persistent ignore flag, written to both stream formats and masked by Required.
        /// </summary>
        protected bool pIgnore ;

        /**  
         *  Creation / destruction
         */  

        public DBossNode(DKnowledgeBase aKB, string aName) 
            : base(null)
        {
            // WARNING: no argument checking on purpose, the node is in an inconsistent state this way!
            
            fKnowledgeBase = aKB;
            fName = aName;
            fHint = new TranslatedInformation();
            fUnits = new TranslatedInformation();
            fDisplayName = new TranslatedInformation();
            fProxies = new DProxyNodeList();
            // The link info receives this node as its owner; NearestDbLink returns it.
            fDbLink = new TDbLinkInfo(this);
            fExtras = null;
            fParents = null;
            // Zero defers numbering to the first GetID call.
            fID = 0 ;
            fRepositoryID = "";
            fCreationDate = TLannenoTime.LannenoNowUnix();
            // Starting equal to the creation date means ChangedSince(CreationDate) is false until
            // a later change re-stamps it.
            fModifiedDate = CreationDate ;
            cIgnore = false ;
            pIgnore = false ;
            fIgnore = false ;
            fRequire = false ;
            fForced = false ;
          }


        /**  
        *  Properties
        */  
        public bool ConditionalIgnore
        {
            // Reports the flag as false whenever the node is required, whatever cIgnore holds.
            get
            {
                return GetConditionalIgnore();
            }

            set
            {
                SetConditionalIgnore(value);
            }
        }

        public uint CreationDate
        {
            get
            {
                return fCreationDate;
            }
        }

        public TDbLinkInfo DbLink
        {
            get
            {
                return fDbLink; 
            }
        }

        public TranslatedInformation DisplayName
        {
            get
            {
                return fDisplayName;
            }
        }

        /// <summary>
        /// Recomputed on every read by walking the children recursively; nothing is cached.
        /// </summary>
        public int HierarchyLevel
        {
            get
            {
                return GetHierarchyLevel();
            }
        }

        public TranslatedInformation Hint
        {
            get
            {
                return fHint;
            }
        }

        public int ID
        {
            get
            {
                // Reading the ID assigns one lazily, so the first read can advance the knowledge
                // base's counter.
                return GetID();
            }

            set
            {
                // Writes the field directly; writing 0 makes the next read draw a fresh ID.
                fID = value;
            }
        }

        public uint ModifiedDate
        {
            get
            {
                return fModifiedDate;
            }
        }

        public bool PersistentIgnore
        {
            get
            {
                return GetPersistentIgnore();
            }

            set
            {
                SetPersistentIgnore(value);
            }
        }

        public bool Required
        {
            get
            {
                return fRequire;
            }

            set
            {
                // Goes through SetRequired, which notifies only when the value really changes.
                SetRequired(value);
            }
        }

        public bool Skipped
        {
            get
            {
                return fSkipped;
            }

            set
            {
                fSkipped = value;
            }
        }

        public TranslatedInformation Units
        {
            get
            {
                return fUnits;
            }
        }

        /// <summary>
        /// Stores 1000 in u when dirty and 0 otherwise; GetDirty reports any non-zero u as dirty,
        /// and the result is always true.
        /// </summary>
        public bool SetDirty(bool IsDirty)
        {
            if (IsDirty)
                u = 1000U;
            else
                u = 0U;
            return true;
        }

        public bool GetDirty()
        {
            return u != 0U;
        }

        /**  
         *  Miscellaneous operations
         */  
        public override void AddParent(DNode aParent)
        {
            // A duplicate parent is ignored, so adding the same node twice leaves the links
            // unchanged.
            if (IsParent(aParent))
                return;

            // With no parent yet, the first one goes into fParent and no list is created.
            if (ParentCount() <= 0)
            {
                fParent = aParent;
            }
            else
            {
                // On the second parent, the existing single parent moves into a new list first.
                // For example, adding A then B gives fParent = A, then fParents = [A, B] with
                // fParent null; a third parent C is simply appended.
                if (fParent != null)
                {
                    //we already have 1 parent, need to move to parents list
                    fParents = new DNodeList();
                    fParents.Add(fParent);
                    fParent = null;
                }

                fParents.Add(aParent);
            }
        }

        public void AddProxy(DProxyNode aProxy)
        {
            fProxies.Add(aProxy);
        }

        public override void Changed(NW_ChangeType changeType)
        {
            // A changed_data change is passed on but leaves the modified date as it is.
            if (changeType != NW_ChangeType.changed_data)
                fModifiedDate = TLannenoTime.LannenoNowUnix();
            
            base.Changed(changeType);
        }

        /// <summary>
        /// The comparison is strict: with aDate = 100 and a modified date of 100 the result is
        /// false; only 101 or later gives true.
        /// </summary>
        public virtual bool ChangedSince(uint aDate)
        {
            return aDate < fModifiedDate;
        }

        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__BOSS;
        }

        /// <summary>
        /// Clearing Ignore first can fire its own changed_data notice; Reset then drops the forced
        /// flag after the change has been announced.
        /// </summary>
        public virtual void ClearValue()
        {
            Ignore = false;
            Changed(NW_ChangeType.changed_data);
            Reset();
        }

        /// <summary>
        /// The base node produces no clone and returns null.
        /// </summary>
        public virtual DArgNode CloneArg(DArgNode anArg)
        {
            return null;
        }

        /// <summary>
        /// Fills theSorted with this node's antecedents that still lack data, ordered from highest
        /// to lowest impact on this node. It first records whether the session already held
        /// changed_data changes, so that the changes raised by its own propagation are cleared at
        /// the end only when none were pending before.
        /// </summary>
        public virtual void CollectAntecedentImpact(DBossNodeList theSorted)
        {
            bool retainFiredChanges = DSession.HasChanges(NW_ChangeType.changed_data); // 6.41
            
            // The output list is cleared up front, so callers always get just this run's result.
            theSorted.Clear();

            TLannenoPairList<DBossNode> contributors = new TLannenoPairList<DBossNode>();
            try
            {
                DBossNodeList antecedents = new DBossNodeList();
                try
                {
                    CollectAntecedents(antecedents);
                    // The node itself is removed so it never ranks itself as a contributor.
                    antecedents.Remove(this);

                    //propagate change into the rules first to prepare the full network
                    foreach (DBossNode rbn in antecedents)
                        rbn.PropagateChange(NW_ChangeType.changed_data);

                    Evaluate(); // will arm "fired" rules only

                    foreach (DBossNode rbn in antecedents)
                    {
                        double impact;
                        // Antecedents that already have data are not questions to ask, so they are
                        // skipped before rating.
                        if (rbn.HasData())
                            continue;

                        //rate each unarmed antecedent
                        impact = rbn.GetImpact(this); // 6.41
                        // Only positive impacts are kept; zero or negative ratings drop the node
                        // from the result.
                        if (impact <= 0.0)
                            continue;

                        contributors.Add(TPair<DBossNode, double>.Create(rbn, impact)); // 6.41

                    }
                }
                finally
                {
                    // Freed in finally so the temporary list is released even if propagation or
                    // evaluation throws.
                    antecedents.Free();
                }

                // A descending sort puts the strongest contributor first; theSorted then receives
                // the nodes in that order.
                contributors.SortOnValueDescending();  // 6.41

                foreach (var bownode in contributors)
                    theSorted.Add(bownode.Key);
            }
            finally 
            {
                contributors.Free();

                // Session changes are cleared only if none existed on entry, which keeps
                // changed_data changes a caller already had pending.
                if (!retainFiredChanges)
                    DSession.ClearChanges(NW_ChangeType.changed_data); // 6.41   
            }
        }

        /// <summary>
        /// Depth-first collection of this node and everything reachable through fChildren. The
        /// Includes check prevents duplicates and stops the walk on cycles, and the node is added
        /// before its children, so it is always first in the list it starts.
        /// </summary>
        public override void CollectAntecedents(DBossNodeList aList)
        {
            {
                if (aList.Includes(this))
                    return;
                aList.Add(this);
            }

            if (fChildren != null)
                foreach (DNode child in fChildren)
            {
                child.CollectAntecedents(aList);
            }
        }

        /// <summary>
        /// Depth-limited variant: anOrder 1 adds only this node, 2 adds it and its direct children,
        /// and each level passes anOrder - 1. A value of 0 or below never reaches 1, so the walk is
        /// then not depth-limited. An ignored node is left out along with its subtree unless
        /// includeIgnored is set.
        /// </summary>
        public override void CollectAntecedents(DBossNodeList aList, int anOrder, bool includeIgnored)
        {
            if (!includeIgnored && Ignore)
                return;

            if (aList.Includes(this))
                return;
            aList.Add(this);

            if (fChildren == null)
                return;

            if (anOrder != 1)
                if (fChildren != null)
                    {
                        foreach (var link in fChildren)
                        {
                            link.CollectAntecedents(aList, anOrder - 1, includeIgnored);
                        }
                    }
        }

        /// <summary>
        /// Upward counterpart of CollectAntecedents. It adds this node, then walks every proxy,
        /// then every parent, and uses the same Includes check to avoid duplicates and loops.
        /// </summary>
        public override void CollectDependents(DBossNodeList aList)
        {
            {
                if (aList.Includes(this))
                    return;
                aList.Add(this);

                for (int i = 0; i <= ProxyCount() - 1; ++i)
                {
                    GetProxy(i).CollectDependents(aList);
                }
            }
            
            for (int i = 0; i <= ParentCount() - 1; ++i)
            {
                (GetParent(i) as DNode).CollectDependents(aList);
            }
        }

        /// <summary>
        /// Depth-limited upward walk with the same anOrder and includeIgnored rules as the
        /// antecedent variant; proxies are visited before parents at each level.
        /// </summary>
        public override void CollectDependents(DBossNodeList aList, int anOrder, bool includeIgnored)
        {
            if (!includeIgnored && Ignore)
                return;

            if (aList.Includes(this))
                return;
            aList.Add(this);

            if (anOrder != 1)
            {
                {
                    for (int i = 0; i <= ProxyCount() - 1; ++i)
                    {
                        GetProxy(i).CollectDependents(aList, anOrder - 1, includeIgnored);
                    }
                }
                
                for (int i = 0; i <= ParentCount() - 1; ++i)
                {
                    (GetParent(i) as DNode).CollectDependents(aList, anOrder - 1, includeIgnored);
                }
            }
        }

        /// <summary>
        /// Collects only nodes where u is zero and fValue is non-zero. A node that fails the test
        /// is not added and its children are not visited, so the walk stops at the first unfired
        /// node on each branch.
        /// </summary>
        public override void CollectFiredAntecedents(DBossNodeList aList)
        {
            if (u == 0 && fValue != 0.0)
            {
                if (!aList.Includes(this))
                {
                    aList.Add(this);

                    if (fChildren != null)
                        foreach (var child in fChildren)
                    {
                        child.CollectFiredAntecedents(aList);
                    }
                }
            }
        }

        /// <summary>
        /// Entry point with a default argument; the work is done in the virtual
        /// CollectRequiredMissingData_.
        /// </summary>
        public virtual void CollectRequiredMissingData(DBossNodeList aList, bool sortByImpact = false)
        {
            CollectRequiredMissingData_(aList, sortByImpact);
        }

        public virtual void CollectRequiredMissingData_(DBossNodeList aList, bool sortByImpact)
        {
            // 6.42 we need to find things that needs these so the order will depend on task
            CollectAntecedentImpact(aList);

            // Walking from the end keeps the remaining indices valid while non-required nodes are
            // removed. What remains is the required missing inputs, still in descending impact
            // order.
            for (int i = aList.Count - 1; i >= 0; --i)
            {
                DBossNode BN; //6.42
                BN = aList[i];
                if (!BN.Required)
                {
                    aList.Remove(BN);
                }
            }
        }

        /// <summary>
        /// A forced node reports -1, so it counts as satisfied however the base class would rate
        /// it.
        /// </summary>
        public override double DataDissatisfaction()
        {
            double val;
            if (Forced(out val))
                return -1.0;
            else
                return base.DataDissatisfaction();
        }

        /// <summary>
        /// A node can be found only through its proxies, so it needs at least one.
        /// </summary>
        public virtual bool Findable()
        {
            return ProxyCount() > 0;
        }

        public override DBossNode FindFirstDependent()
        {
            return this;
        }

        /// <summary>
        /// Finds the first child whose IsTopNode is true and lists it with all of its descendants
        /// in breadth-first order. For example, root R with children A and B, where A has child C,
        /// gives [R, A, B, C]. If no child is a top node, the list is left empty.
        /// </summary>
        public void FlattenNetwork(DNodeList childrenList)
        {
            childrenList.Clear();

            DNode towerRoot = null;

            if (fChildren != null)
            {
                foreach (var child in fChildren)
                {
                    if (child.IsTopNode())
                    {
                        towerRoot = child;
                        break;
                    }
                }
            }

            if (towerRoot == null)
                return;

            int i = 0;
            childrenList.Add(towerRoot);
            // Children are appended while the index moves forward, so the loop ends once every
            // appended node has been expanded.
            while (i < childrenList.Count) // could grow with the loop, that is the idea
            {
                towerRoot = childrenList[i];
                for (int j = 0; j <= towerRoot.ChildrenCount() - 1; ++j)
                {
                    childrenList.Add(towerRoot.GetChild(j));
                }
                ++i;
            }
        }

        /// <summary>
        /// Always returns the current fValue through aValue, even when the node is not forced; only
        /// the return value says whether it is forced.
        /// </summary>
        virtual public bool Forced(out double aValue)
        {
            aValue = fValue;
            return fForced;
        }

        /// <summary>
        /// Raising the flag and the changed_data notice comes before u is zeroed and the base
        /// stores the value; changed_data leaves the modified date as it is.
        /// </summary>
        public override void ForceValue(double aValue)
        {
            fForced = true;
            Changed(NW_ChangeType.changed_data);
            u = 0;
            base.ForceValue(aValue);
        }

        public override void ForceValue(string s)
        {
            base.ForceValue(s);
        }

        protected bool GetConditionalIgnore()
        {
            return Required ? false : cIgnore;
        }

        /// <summary>
        /// Falls back to the raw node name when the translation is null or empty.
        /// </summary>
        public override String GetDisplayName()
        {
            string result = fDisplayName.GetTranslated();
            if (((result == null) ? 0 : result.Length) == 0)
                result = fName;
            return result;
        }

        /// <summary>
        /// Appends every proxy to aFindList without clearing it first, so repeated calls accumulate
        /// entries.
        /// </summary>
        public virtual void GetFindList(DProxyNodeList aFindList)
        {
            for (int i = 0; i <= ProxyCount() - 1; i++)
            {
                aFindList.Add(GetProxy(i));
            }
        }

        /// <summary>
        /// Takes the children only (anOrder 2, ignored ones included) and returns one more than the
        /// highest child level. A node with no children is level 0; children at levels 0 and 2 give
        /// level 3.
        /// </summary>
        protected int GetHierarchyLevel()
        {
            int result;

            DBossNodeList StuffAbove = new DBossNodeList();
            try
            {
                CollectAntecedents(StuffAbove, 2, true);
                StuffAbove.Remove(this);

                result = 0;
                foreach (var d in StuffAbove)
                {
                    int i = d.HierarchyLevel + 1;
                    if (i <= result)
                        continue;
                    result = i;
                }
            }
            finally 
            {
                StuffAbove.Free();	
            }

            return result;
        }

        public override string GetHint()
        {
            return fHint.GetTranslated();
        }

        /// <summary>
        /// Assigns the ID on first use and keeps it, so later calls return the same number.
        /// </summary>
        public int GetID()
        {
            if (fID == 0)
                fID = fKnowledgeBase.GetNextNodeID();
            return fID;
        }

        /// <summary>
        /// Required always wins. Otherwise the node is ignored if fIgnore, pIgnore or the base rule
        /// says so; cIgnore is added only by DSimpleVarNode.
        /// </summary>
        protected override bool GetIgnore()
        {
            if (Required)
                return false;

            return fIgnore || pIgnore || base.GetIgnore();
        }

        /// <summary>
        /// Impact is zero when u is non-zero or the node already has raw data. The top node itself
        /// or a required node scores 1. Otherwise each parent's impact times Topology(parent) is
        /// summed with every proxy's impact, and the total is scaled by Influencability. Example:
        /// parents with impacts 1.0 and 0.5, topologies 0.4 and 1.0, no proxies and Influencability
        /// 0.5 give (0.4 + 0.5) × 0.5 = 0.45.
        /// </summary>
        public override double GetImpact(DNode aTopNode)
        {
            double result = 0.0;
            if ((u == 0) && !HasRawData())
            {
                if (this == aTopNode || Required)
                {
                    result = 1.0;
                }
                else if (Influencability() > 0.0)
                {
                    DNode aParent;

                    for (int i = 0; i <= ParentCount() - 1; ++i)
                    {
                        aParent = GetParent(i) as DNode;
                        result += aParent.GetImpact(aTopNode) * Topology(aParent);
                    }

                    for (int i = 0; i <= ProxyCount() - 1; ++i)
                    {
                        result += GetProxy(i).GetImpact(aTopNode);
                    }

                    result *= Influencability();
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the knowledge base lazily from the stream being read, but only while
        /// DSession.GReading is set; otherwise a missing one stays null.
        /// </summary>
        protected override DKnowledgeBase GetItsKnowledgeBase()
        {
            if (fKnowledgeBase != null)
            {
                return fKnowledgeBase;
            }

            if (DSession.GReading)
                fKnowledgeBase = DLegacyStream.currKnowledgeBase;

            return fKnowledgeBase;
        }

        public override string GetName()
        {
            return fName;
        }

        /// <summary>
        /// With at most one parent, fParent is returned whatever index is passed.
        /// </summary>
        public override DHierarchicalObject GetParent(int i = 0)
        {
            DHierarchicalObject result = fParents == null ? fParent : fParents[i];
            return result;
        }

        protected bool GetPersistentIgnore()
        {
            return Required ? false : pIgnore;
        }

        public DProxyNode GetProxy(int index)
        {
            return fProxies[index];
        }

        public string GetUnits()
        {
            return fUnits.GetTranslated();
        }

        override public bool HasBooleanOutput()
        {
            return false;
        }

        /// <summary>
        /// Defaults to raw data only; subclasses may count more as data.
        /// </summary>
        virtual public bool HasData()
        {
            return HasRawData();
        }

        public override bool HasHint()
        {
            string result = fHint.GetTranslated();
            return (result == null ? 0 : result.Length) > 0;
        }

        /// <summary>
        /// Only forced values and the direct fIgnore flag count; pIgnore and cIgnore do not make a
        /// node hold raw data.
        /// </summary>
        virtual public bool HasRawData()
        {
            return fForced || fIgnore;
        }

        public override bool IsParent(DNode aParent)
        {
            return fParent != null && fParent == aParent || fParents != null && fParents.Includes(aParent);
        }

        protected override TDbLinkInfo NearestDbLink()
        {
            return DbLink;
        }

        public virtual DBossNode NextQuestion(DBossNodeList passOnThese = null, bool simpleOnly = true)
        {
            return NextQuestion_(passOnThese, simpleOnly);
        }

        /// <summary>
        /// Prepares the network in the same way as CollectAntecedentImpact, then returns the single
        /// unanswered antecedent with the highest positive impact, skipping any listed in
        /// passOnThese. It returns null when no candidate scores above zero. Unlike
        /// CollectAntecedentImpact, it leaves session changes as they are.
        /// </summary>
        public virtual DBossNode NextQuestion_(DBossNodeList passOnThese, bool simpleOnly)
        {
            DBossNode result = null;
            double score = 0.0;

            DBossNodeList antecedents = new DBossNodeList();
            try
            {
                CollectAntecedents(antecedents);
                antecedents.Remove(this);

                if (passOnThese != null)
                {
                    antecedents.RemoveThese(passOnThese);
                }

                //propagate change into the rules first to prepare the full network
                foreach (DBossNode rbn in antecedents)
                    rbn.PropagateChange(NW_ChangeType.changed_data);

                Evaluate(); // will arm "fired" rules only

                foreach (DBossNode rbn in antecedents)
                {
                    double impact;
                    // With simpleOnly only DSimpleVarNode candidates are rated; otherwise any
                    // DVarNode is.
                    if (simpleOnly && !(rbn is DSimpleVarNode) || !simpleOnly && !(rbn is DVarNode))
                        continue;

                    if (rbn.HasData())
                        continue;

                    //rate each unarmed antecedent
                    impact = rbn.GetImpact(this);
                    // The strict comparison keeps the first candidate on a tie, and because score
                    // starts at 0 an impact must be positive to be chosen.
                    if (impact <= score)
                    {
                        continue;
                    }

                    score = impact;
                    result = rbn;
                }
            }
            finally 
            {
                antecedents.Free();
            }

            return result;
        }

        /// <summary>
        /// Passes Orphan on to every proxy; the node's own links are left in place.
        /// </summary>
        virtual public void Orphan()
        {
            if (fProxies != null)
            foreach (var proxy in fProxies)
            {
                proxy.Orphan();
            }
        }

        /// <summary>
        /// Reports 1 while the single parent is held in fParent, otherwise the size of the list, or
        /// 0 when neither is set.
        /// </summary>
        override public int ParentCount()
        {
            if (fParent != null)
                return 1;
            else if (fParents != null)
                return fParents.Count;
            else
                return 0;
        }

        /// <summary>
        /// The base propagation runs first, then each proxy, and finally the knowledge base is
        /// told; fKnowledgeBase must be set by then.
        /// </summary>
        override public void PropagateChange(NW_ChangeType changeType)
        {
            base.PropagateChange(changeType);

            if (fProxies != null)
            foreach (var proxy in fProxies)
            {
                proxy.PropagateChange(changeType);
            }

            fKnowledgeBase.ObjectChanged(this, changeType);
        }

        public int ProxyCount()
        {
            return fProxies.Count;
        }

        /// <summary>
        /// For a node without raw data, marks its data as changed, evaluates aNode and sums the
        /// impact of every proxy on it. A null aNode or a node with raw data rates 0.
        /// </summary>
        virtual public double RateMissingData(DBossNode aNode)
        {
            double result = 0.0;

            if (!HasRawData() && aNode != null)
            {
                PropagateChange(NW_ChangeType.changed_data);
                aNode.Evaluate();

                for (int i = 0; i <= ProxyCount() - 1; ++i)
                {
                    result += GetProxy(i).GetImpact(aNode);
                }
            }

            return result;
        }

        /// <summary>
        /// Sums the single-node rating over every node in aList; a null list or raw data gives 0.
        /// </summary>
        virtual public double RateMissingData(DBossNodeList aList)
        {
            double result = 0.0;
            if (!HasRawData() && aList != null)
            foreach (DBossNode node in aList)
            {
                result += RateMissingData(node);
            }

            return result;
        }

        /// <summary>
        /// Reads fields in exactly the order WriteBin writes them; any change to one side must be
        /// mirrored on the other.
        /// </summary>
        public override void ReadBin(System.IO.Stream stream)
        {
            base.ReadBin(stream);

            // WriteBin writes an empty string here, so only streams carrying a non-empty plain
            // hint set it.
            string localHint = StreamExtensions.ReadString(stream);  // 6.41
            if ((localHint?.Length ?? 0) > 0)
                fHint.SetOriginal(localHint);

            fRepositoryID = StreamExtensions.ReadString(stream);
            fCreationDate = StreamExtensions.ReadUInt(stream);
            fModifiedDate = StreamExtensions.ReadUInt(stream);
            pIgnore = StreamExtensions.ReadBool(stream);
            cIgnore = StreamExtensions.ReadBool(stream);
            fRequire = StreamExtensions.ReadBool(stream);

            var versionAsInt = StreamExtensions.ReadVersion(stream, 2, $"DBossNode.ReadBin (1) (\"{GetName()}\")");

            // Version 1 adds the translated hint and display name, and version 2 also adds units;
            // version 0 streams keep the defaults.
            if (versionAsInt > 0)
            {
                // The translated hint, display name and units, in the order WriteBin writes them.
                fHint = TranslatedInformation.LoadFromStream(stream);
                fDisplayName = TranslatedInformation.LoadFromStream(stream);
                if (versionAsInt > 1)
                    fUnits = TranslatedInformation.LoadFromStream(stream);
                StreamExtensions.ReadVersion(stream, 0, $"DBossNode.ReadBin (2) (\"{GetName()}\")");
            }
        }

        /// <summary>
        /// Children of this class are not read through the binary children path, so reaching it
        /// throws.
        /// </summary>
        public override void ReadChildrenBin(System.IO.Stream stream)
        {
            throw new NetWeaverStreamReadException($"{GetName()} DBossNode::ReadChildrenBin called in error");
        }

        /// <summary>
        /// Applies one legacy text chunk to the node and returns true; chunk types it does not
        /// handle go to the base class.
        /// </summary>
        public override bool ReadChunk(DLegacyStream stream, NW_LegacyCodes chunkType)
        {
            double d = 0.0;
            bool result = true;

            switch (chunkType)
            {
                case NW_LegacyCodes._CREATED:
                    // Files newer than version 4 hold dates as tight time strings; older ones hold
                    // the number directly.
                    if (stream.FileVersion > 4)
                        fCreationDate = TLannenoTime.TightStrToTime(stream.ReadBuffer);
                    else
                        fCreationDate = (uint)Convert.ToInt64(stream.ReadBuffer);
                    break;

                case NW_LegacyCodes._MODIFIED:
                    if (stream.FileVersion > 4)
                        fModifiedDate = TLannenoTime.TightStrToTime(stream.ReadBuffer);
                    else
                        fModifiedDate = (uint)Convert.ToInt64(stream.ReadBuffer);
                    break;

                case NW_LegacyCodes._FORCED:
                    // A forced value is applied only when the buffer parses as a number; otherwise
                    // the chunk is ignored.
                    if (TLannenoMathUtils.LannenoVal(stream.ReadBuffer, ref d))
                        ForceValue(d);
                    break;

                case NW_LegacyCodes._CIGNORE:
                    // Flag chunks carry no value, so their presence alone sets the flag to true.
                    ConditionalIgnore = true;
                    break;

                case NW_LegacyCodes._IGNORE:
                    PersistentIgnore = true;
                    break;

                case NW_LegacyCodes._REQUIRE:
                    Required = true;
                    break;

                case NW_LegacyCodes._CITATION:
                    SetDoc("citation", "citation", stream.ReadBuffer, "", null);
                    break;

                case NW_LegacyCodes._DOMAINSRC:
                    SetDoc("domain source", "domain source", stream.ReadBuffer, "", null);
                    break;

                case NW_LegacyCodes._ASSUMPTIONS:
                    SetDoc("assumptions", "assumptions", stream.ReadBuffer, "", null);
                    break;

                case NW_LegacyCodes._NAME:
                    // The chunk names an antecedent, which reads the data that follows; if no
                    // antecedent has that name, nothing more is read.
                    DNode aNode = FindAntecedent(stream.ReadBuffer);
                    if (aNode != null)
                        aNode.Read(stream);
                    break;

                default:
                    return base.ReadChunk(stream, chunkType);
            }
            return result;
        }

        /// <summary>
        /// Reads the ID and then the next integer and a version marker, consuming them so the
        /// stream stays aligned.
        /// </summary>
        public virtual void ReadIdBin(System.IO.Stream stream)
        {
            fID = StreamExtensions.ReadInt(stream);
            int j = StreamExtensions.ReadInt(stream);
            int v = StreamExtensions.ReadVersion(stream, 0, $"DBossNode.ReadIDBin (\"{GetName()}\")");
            return;
        }

        /// <summary>
        /// Removable only once no proxy and no parent refers to the node.
        /// </summary>
        virtual public bool Removable()
        {
            return ProxyCount() == 0 && ParentCount() == 0;
        }

        /// <summary>
        /// Undoes AddParent. When the list drops to one entry it collapses back into fParent, so
        /// [A, B] minus B leaves fParent = A and fParents null; from three entries it stays a list.
        /// </summary>
        public override void RemoveParent(DNode aParent)
        {
            if (fParent == aParent)
            {
                fParent = null;
            }
            else if (fParents != null)
            {
                fParents.Remove(aParent);

                if (fParents.Count == 1)
                {
                    fParent = fParents[0];
                    fParents.Free();
                    fParents = null;
                }
            }
        }

        public void RemoveProxy(DProxyNode aProxy)
        {
            fProxies.Remove(aProxy);
        }

        /// <summary>
        /// The forced flag is cleared before the base reset runs.
        /// </summary>
        public override void Reset()
        {
            fForced = false;
            base.Reset();
        }

        /// <summary>
        /// Notifies only on a real change; changed_create also re-stamps the modified date, unlike
        /// changed_data.
        /// </summary>
        protected void SetConditionalIgnore(bool anIgnorance)
        {
            if (cIgnore != anIgnorance)
            {
                cIgnore = anIgnorance;
                Changed(NW_ChangeType.changed_create);
            }
        }

        /// <summary>
        /// Replaces the whole translation set with a fresh one holding only the new original text.
        /// </summary>
        public void SetHint(string aHint)
        {
            fHint = new TranslatedInformation();
            fHint.SetOriginal(aHint);
            Changed(NW_ChangeType.changed_docs);
        }

        /// <summary>
        /// Uses changed_data, so toggling direct ignore does not move the modified date.
        /// </summary>
        protected override void SetIgnore(bool anIgnorance)
        {
            if (fIgnore != anIgnorance)
            {
                fIgnore = anIgnorance;
                Changed(NW_ChangeType.changed_data);
            }
        }

        public void SetKnowledgeBase(DKnowledgeBase aKB)
        {
            fKnowledgeBase = aKB;
            Changed(NW_ChangeType.changed_create);
        }

        public override void SetName(string aName)
        {
            fName = aName;
            Changed(NW_ChangeType.changed_name);
        }

        protected void SetPersistentIgnore(bool anIgnorance)
        {
            if (pIgnore != anIgnorance)
            {
                pIgnore = anIgnorance;
                Changed(NW_ChangeType.changed_create);
            }
        }

        protected void SetRequired(bool aRequirement)
        {
            if (fRequire != aRequirement)
            {
                fRequire = aRequirement;
                Changed(NW_ChangeType.changed_create);
            }
        }

        /// <summary>
        /// Units count as both naming and documentation, so both notices are sent.
        /// </summary>
        public void SetUnits(string aUnits)
        {
            fUnits = new TranslatedInformation();
            fUnits.SetOriginal(aUnits);
            Changed(NW_ChangeType.changed_name);
            Changed(NW_ChangeType.changed_docs);
        }

        /// <summary>
        /// Unbonds every parent whose first dependent belongs to aKB. Counting down from the last
        /// index keeps the positions of the parents not yet visited if one is dropped during the
        /// loop.
        /// </summary>
        public void SeverKnowledgeBaseTies(DKnowledgeBase aKB)
        {
            for (int i = ParentCount() - 1; i >= 0; --i)
            {
                var aParent = GetParent(i) as DNode;
                DBossNode firstDependent = aParent.FindFirstDependent(); // 6.41 What if get Parents[i] = nil?
                if (firstDependent != null && firstDependent.ItsKnowledgeBase == aKB)
                    UnBond(aParent);
            }
            
            Changed(NW_ChangeType.changed_create);
        }

        public override void WriteBin(ref System.IO.Stream stream)
        {
            base.WriteBin(ref stream);

            // An empty plain-hint slot is kept for layout; the real hint goes in the translated
            // block below.
            StreamExtensions.WriteString(stream, ""); 
            StreamExtensions.WriteString(stream, fRepositoryID);
            StreamExtensions.WriteUInt(stream, fCreationDate);
            StreamExtensions.WriteUInt(stream, fModifiedDate);
            StreamExtensions.WriteBool(stream, pIgnore);
            StreamExtensions.WriteBool(stream, cIgnore);
            StreamExtensions.WriteBool(stream, fRequire);
            // Version 2 tells ReadBin that hint, display name and units all follow.
            StreamExtensions.WriteInt(stream, 2); // version

            TranslatedInformation.SaveToStream(fHint, stream);
            TranslatedInformation.SaveToStream(fDisplayName, stream);
            TranslatedInformation.SaveToStream(fUnits, stream);

            StreamExtensions.WriteInt(stream, 0); // version
        }

        public override void WriteChildrenBin(System.IO.Stream stream)
        {
            // Children are not written this way for this class, so reaching it throws.
            throw new NetWeaverStreamWriteException($"{GetName()} DBossNode::WriteChildrenBin called in error");
        }

        /// <summary>
        /// Newer files (version above 4) get tight time strings plus the cignore and ignore flags;
        /// older files get the raw numbers and no flags.
        /// </summary>
        protected override void WriteDates(DLegacyStream stream)
        {
            if (stream.FileVersion > 4)
            {
                string aTimeStr = TLannenoTime.TimeToTightStr(CreationDate);
                stream.WriteEOL();
                stream.WriteString("  (created \"");
                stream.WriteString(aTimeStr);
                stream.WriteString("\")");
                    

                aTimeStr = TLannenoTime.TimeToTightStr(ModifiedDate);
                stream.WriteEOL();
                stream.WriteString("  (modified \"");
                stream.WriteString(aTimeStr);
                stream.WriteString("\")");

                if (cIgnore)
                {
                    stream.WriteEOL();
                    stream.WriteString("  (cignore)");
                }

                if (pIgnore)
                {
                    stream.WriteEOL();
                    stream.WriteString("  (ignore)");
                }
            }
            else
            {
                stream.WriteEOL();
                stream.WriteString($"  (created \"{CreationDate}\")");
                stream.WriteEOL();
                stream.WriteString($"  (modified \"{ModifiedDate}\")");
            }
        }

        protected override void WriteDocs(DLegacyStream stream)
        {
            string Doc;
            // The original, untranslated hint is written as a comment entry, and only when it is
            // non-empty.
            string hint = fHint.GetOriginal();
            if ((hint == null ? 0 : hint.Length) != 0)
            {
                Doc = hint;
                stream.WriteEOL();
                stream.WriteString("  (comment \"");
                stream.WriteString(Doc);
                stream.WriteString("\")");
            }

            if (HasDoc("citation"))
            {
                Doc = GetTextOnlyDoc("citation");
                stream.WriteEOL();
                stream.WriteString("  (citation \"");
                stream.WriteString(Doc);
                stream.WriteString("\")");
            }

            if (HasDoc("domain source"))
            {
                Doc = GetTextOnlyDoc("domain source");
                stream.WriteEOL();
                stream.WriteString("  (domain_src \"");
                stream.WriteString(Doc);
                stream.WriteString("\")");
            }

            if (HasDoc("assumptions"))
            {
                Doc = GetTextOnlyDoc("assumptions");
                stream.WriteEOL();
                stream.WriteString("  (assumptions \"");
                stream.WriteString(Doc);
                stream.WriteString("\")");
            }
        }

        /// <summary>
        /// Writes the class code, name, ID (assigning one if needed), proxy count and a zero
        /// version marker.
        /// </summary>
        public virtual void WriteIdBin(System.IO.Stream stream)
        {
            StreamExtensions.WriteInt(stream, (int)ClassID());
            StreamExtensions.WriteString(stream, fName);
            StreamExtensions.WriteInt(stream, GetID());
            StreamExtensions.WriteInt(stream, ProxyCount());
            StreamExtensions.WriteInt(stream, 0); // version
        }
    }

    /// <summary>
    /// Variable node that holds one choice item as its value and can be forced by number or by
    /// text.
    /// </summary>
    public class DSimpleVarNode : DVarNode
    {
        public DSimpleVarNode(DKnowledgeBase aKB, string aName) 
        : base(aKB, aName)
        {
        }

        /// <summary>
        /// True when some operand is not flagged numeric and its float value lies within 2e-05 of
        /// double.MaxValue; the scan stops at the first such operand.
        /// </summary>
        public static bool ArgNotAlwaysNumeric(DCrispArgNode arg)
        {
            bool result = false;

            for (int i = 0; i < arg.OpCount(); ++i)
            {
                var item = arg.GetOp(i);
                if ((item.Use != NW_UseFlags.use_numeric) && (Math.Abs(item.AsFloat() - double.MaxValue) < 2e-05))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Arguments are checked in order: a fuzzy argument returns true at once, and a crisp
        /// argument with a non-numeric operand returns false, so whichever comes first decides. If
        /// neither occurs, the result is true only when some proxy compares directly.
        /// </summary>
        public override bool AlwaysNumeric()
        {
            bool result;

            for (int i = 0; i < ArgCount(); ++i)
            {
                DArgNode arg = GetArg(i); // 6.41

                // some fuzzy statement must be true for numeric comparison from that argument..
                if (arg is DFuzzyArgNode)
                    return true;
                
                // and if all crisp statements will use comparison to true numbers..
                if (arg is DCrispArgNode && ArgNotAlwaysNumeric(arg as DCrispArgNode))
                    return false;
            }

            if (fProxies != null)
            foreach (DProxyNode proxy in fProxies)
            {
                if (!proxy.CompareDirectly)
                    continue;
                result = true;
                return result;
            }

            result = false;
            return result;
        }

        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__SVAR;
        }

        /// <summary>
        /// Returns -1 when ignored or forced, 0 when a value item holds a value, and 1 when the
        /// value is still missing.
        /// </summary>
        public override double DataDissatisfaction()
        {
            if (Ignore)
                return -1.0;

            double val;
            if (Forced(out val))
                return -1.0;

            if (fValueItem != null && fValueItem.HasValue())
                return 0.0;

            return 1.0;
        }

        public override void ForceValue(double x)
        {
            // ClearValue runs first and clears ignore and forced, so the new value starts from a
            // clean state before fForced is set again.
            ClearValue();
            fValueItem = new DChoiceItem(x, "", "", NW_ArgumentOperators.EQ);
            u = 0;
            fValue = x;
            fForced = true;
            // Every argument is compared against the new number so it reflects the forced value.
            for (int i = 0; i <= ArgCount() - 1; ++i)
                GetArg(i).CompareToVar(x);
        }

        public override void ForceValue(string s)
        {
            // Unlike the numeric version, fValue is left alone and no argument comparison runs.
            ClearValue();
            u = 0;
            fValueItem = new DChoiceItem(s, "", "", false, NW_ArgumentOperators.EQ, false);
            fForced = true;
        }

        protected override bool GetIgnore()
        {
            // Adds the conditional ignore, but only while no value item exists; Required still
            // overrides everything.
            return Required ? false : (base.GetIgnore() || cIgnore && fValueItem == null);
        }

        protected override void ReadHeader(DLegacyStream stream)
        {
            // The leading number is parsed and then discarded; two further tokens are read and
            // keywords are skipped up to _END.
            SysUtils.StrToInt(stream.ReadBuffer);
            stream.ReadMore();
            stream.ReadMore();
            while (stream.FindKeyWord() != NW_LegacyCodes._END)
            { }
        }

        protected override void WriteHeader(DLegacyStream stream)
        {
            // Writes a fixed def entry, so no variable-specific settings go into the legacy
            // header.
            WriteName(stream);
            stream.WriteEOL();
            stream.WriteString("  (def ");
            stream.WriteString("0");
            stream.WriteString(
                " 0 1 "
                + "\"\""
                + " "
                + "\"\""
                + " "
                + "\"\")");
        }

        protected override void WriteType(DLegacyStream stream)
        {
            stream.WriteString("VAR ");
        }
    }
}
