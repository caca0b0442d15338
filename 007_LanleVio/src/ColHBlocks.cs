using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace LanleVio
{
    internal class PointD
    {
        public PointD()
        {
            X = 0;
            Y = 0;
            // The parameterless point is marked empty, with coordinates 0,0 that carry no meaning.
            IsEmpty = true;
            IsAtInfinity = false;
            IsEverywhere = false;
        }
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
            IsEmpty = false;
            IsAtInfinity = false;
            IsEverywhere = false;
        }
        public PointD(bool isempty, bool isatinfinity, bool iseverywhere)
        {
            X = 0;
            Y = 0;
            IsEmpty = isempty;
            IsAtInfinity = isatinfinity;
            IsEverywhere = iseverywhere;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public bool IsEmpty { get; set; }
        public bool IsAtInfinity { get; set; }
        public bool IsEverywhere { get; set; }

    }

    public static class gCONST
    {
        public static int NOT_FOUND_INT = -99;
        public static int NOT_SET_YET = -99;
        public static int NOT_APPLICABLE = -299;
        public static double DEFAULT_DBL = -1010101.0;
        public static DateTime DEFAULT_DateTime = new DateTime(1960, 01, 01);

        /// <summary>
        /// The same sentinel is used for DEFAULT_DBL, so an unrated weight cannot be told apart
        /// from a default double by its value.
        /// </summary>
        public static double WEIGHT_DBL_UNRATED = -1010101.0;           // any new weight, ratee or "miniweight" is initialized to this value
        public static string WEIGHT_VERBAL_UNRATED = "UnRated";
        public static double PV_DEFAULT_DBL = -1.0;
        public static double PV_MAX = 1.0 ;
        public static double PV_MIN = 0;
        public static double PV_AVG = 0.5;

    }

    internal class ColHBlocks
    {
        private List<ClsHBlock> _prvListHBlocks = new List<ClsHBlock>();
        public EMDSErrorInfo Error = new EMDSErrorInfo();

        // XML Node tags
        public string XmltagColHBlocksHBlocksCount = "HBlockCount";
        public string XmltagColHBlocksHBlocksTag = "//HBlock";

        public ColHBlocks()
        {
        }

        /// <summary>
        /// Constructor. Loads collection from the xmlcode
        /// </summary>
        /// <param name="allscales">All of the scales as loaded from the JDM</param>     
        public ColHBlocks(enPreferenceTechnique preftechnique, colScales allscales, XmlNode xmlHBlocksNode)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            int i = 0;
            try
            {
                // SelectSingleNode returns null when the count node is absent. Reading InnerText
                // then throws into the catch below, and no blocks are loaded. The count is only
                // reported; the loop below reads every HBlock node whatever the count says.
                string strxmlCount = xmlHBlocksNode.SelectSingleNode(XmltagColHBlocksHBlocksCount).InnerText;
                if (strxmlCount != null)
                {
                    var HbCount = int.Parse(strxmlCount);
                    Console.Write($"There are {HbCount} notes in the model file.");
                }

                // The XPath starts with "//", so it matches HBlock elements anywhere in the owning
                // document, not only the children of this node.
                foreach (XmlNode hblockNode in xmlHBlocksNode.SelectNodes(XmltagColHBlocksHBlocksTag))
                {
                    ClsHBlock aCriterion = new ClsHBlock(hblockNode);
                    // The first block that fails to parse or to calculate its priority vectors
                    // stops the load. Blocks read before it stay in the list, and Error holds that
                    // block's error.
                    if (aCriterion.Error.ErrorNumber != 0)
                    {
                        Error = aCriterion.Error;
                        break;
                    }
                    else
                    {
                        bool ok = aCriterion.CalculatePVs(preftechnique, allscales);
                        if (!ok)
                        {
                            Error = aCriterion.Error;
                            break;
                        }
                        // i counts the blocks added so far. If an exception is thrown, the error
                        // message reports it, which points to the block that failed.
                        i = i + 1;
                        _prvListHBlocks.Add(aCriterion);
                    }
                }
                // Renumbering runs only after every block is in the list, because it compares the
                // IDs of all of them.
                NormalizeHBlockIdsIfNeeded();
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadHBlockErrorExS1, ex, i.ToString());
                return;
            }
        }
        /// <summary>
        /// Ensures HeliRating uses zero-based HBlock IDs when the loaded file reports the same ID for every block.
        /// Some EMDS exports occasionally emit every criterion with the same HBlock ID, which causes later lookups
        /// (e.g. alternatives.xml indices) to miss because both the parent and child nodes think they
        /// are the same ID.
        /// </summary>
        private void NormalizeHBlockIdsIfNeeded()
        {
            // An empty or single-block list cannot hold a repeated ID, so there is nothing to
            // renumber.
            if (_prvListHBlocks.Count <= 1)
            {
                return;
            }

            // Renumbering happens only when every block shares a single ID. With at least two
            // distinct IDs the file's numbering is kept as it is, even if some IDs repeat.
            var distinct = _prvListHBlocks.Select(x => x.HbLockId).Distinct().ToList();
            if (distinct.Count != 1)
            {
                return;
            }

            // The new IDs are list positions, so they follow the order of the HBlock nodes in the
            // XML file. The first block gets 0.
            for (int i = 0; i < _prvListHBlocks.Count; i++)
            {
                _prvListHBlocks[i].HbLockId = i;
            }
        }

        /// <summary>
        /// Returns a pointer to the criterion with the identified id
        /// </summary>
        /// <param name="hBlockId"> HBlock ID of requested criterion</param>
        /// <returns></returns>
        public ClsHBlock GetCriterion(int hBlockId)
        {
            // Assume that the collection has been loaded!
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            // The method starts with an empty placeholder block, but a failed Find replaces it
            // with null. It therefore returns null when neither the ID nor the position matches.
            ClsHBlock requestedCriterion = new ClsHBlock();
            try
            {
                // An ID match always wins. The list position is a fallback for when no block has
                // the requested ID. The bounds check keeps a negative or too-large ID from
                // throwing here.
                requestedCriterion = _prvListHBlocks.Find(x => x.HbLockId == hBlockId);
                if (requestedCriterion == null && hBlockId >= 0 && hBlockId < _prvListHBlocks.Count)
                {
                    requestedCriterion = _prvListHBlocks[hBlockId];
                }
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, ex.Source, "HBlock=" + hBlockId, "colHBlocks");
                }
            }
            return requestedCriterion;
        }
        /// <summary>
        /// Fallback lookup that prefers exact HBlock matches but will also locate alternatives nested deeper
        /// in the hierarchy when the alternative sits on a lower level (common for HeliRating objective scales).
        /// </summary>
        public ClsHBlock GetAlternativeCriterion(int altIndex, int preferredHBlockId)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                // NOT_FOUND_INT (-99) means the caller has no preferred ID, so the method goes
                // straight to the alternative-index search.
                if (preferredHBlockId != gCONST.NOT_FOUND_INT)
                {
                    var byId = _prvListHBlocks.Find(x => x.HbLockId == preferredHBlockId);
                    if (byId != null)
                    {
                        return byId;
                    }
                }

                var byAlt = _prvListHBlocks.Find(x => x.AltIndex == altIndex);
                if (byAlt != null)
                {
                    return byAlt;
                }
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, ex.Source, "AltIndex=" + altIndex, "colHBlocks");
                }
            }
            // Null means that neither the preferred ID nor the alternative index matched any
            // block.
            return null;
        }

        /// <summary>
        /// Returns a pointer to the sub-criterion, identified by childCounter, of the identified HBlock ID (hBlockId).
        /// </summary>
        /// <param name="hBlockId">HBlock ID of the parent</param>
        /// <param name="childCounter">chld index of the child criterion (hBlock)</param>
        /// <returns></returns>
        public ClsHBlock GetSubCriterionByChildCounter(int hBlockId, int childCounter)
        {
            // Assume that the collection has been loaded!
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            ClsHBlock requestedCriterion = new ClsHBlock();
            ClsHBlock parent;
            try
            {
                parent = _prvListHBlocks.Find(x => x.HbLockId == hBlockId);
                if (parent == null && hBlockId >= 0 && hBlockId < _prvListHBlocks.Count)
                {
                    parent = _prvListHBlocks[hBlockId];
                }

                if (parent == null) return null;
                // Find returns null when no priority has this child counter. Reading ChildHbIndex
                // then throws, the catch records the error, and the caller gets the empty
                // placeholder block rather than null.
                int childHBlockId = parent.WPriorities.WeightsPriorities.Find(y => y.ChildCounter == childCounter).ChildHbIndex;

                // Matching by ID comes first. The list position is used only when no block carries
                // the child's ID, which is the case after a load where every block shared one ID.
                requestedCriterion = _prvListHBlocks.Find(x => x.HbLockId == childHBlockId);
                if (requestedCriterion == null && childHBlockId >= 0 && childHBlockId < _prvListHBlocks.Count)
                {
                    requestedCriterion = _prvListHBlocks[childHBlockId];
                    // A block found by list position that still carries ID 0 is given its position
                    // as its ID, so later lookups by that ID match it directly. Blocks whose
                    // position is 0 are left alone.
                    if (requestedCriterion.HbLockId == 0 && childHBlockId != 0)
                    {
                        requestedCriterion.HbLockId = childHBlockId;
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, ex.Source, "HBlock=" + hBlockId, "colHBlocks");
            }
            return requestedCriterion;

        }
        /// <summary>
        /// Returns a pointer to the HBlock on the lowest level connected to a non-phantom alternative or to an alternative itself
        /// </summary>
        /// <returns></returns>
        public List<ClsHBlock> GetList_LowestCriteria()
        {

            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            // Sorting by level and then by vertical position gives a top-to-bottom, left-to-right
            // reading order.
            List<ClsHBlock> levelcriteria = _prvListHBlocks.Where(x => x.IsLowestCriterion == true).ToList();
            List<ClsHBlock> sortedlevelcriteria = new List<ClsHBlock>();
            sortedlevelcriteria.AddRange(levelcriteria.OrderBy(x => x.HbLockCell.Level).ThenBy(x => x.HbLockCell.VerticalPosition));

            return sortedlevelcriteria;


        }
        /// <summary>
        /// Returns a list of all the criteria at a particular scale level
        /// </summary>
        /// <param name="levelIndex">levelIndex of the criteria</param>
        /// <returns></returns>
        public List<ClsHBlock> GetList_BlocksInLevel(clsHierarchy hierarchy, int levelIndex, bool replacePhantomWithAncestorName, bool butNoCarets = false)
        {

            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            List<ClsHBlock> sortedlevelcriteria = new List<ClsHBlock>();
            try
            {
                List<ClsHBlock> levelcriteria = _prvListHBlocks.Where(x => x.HbLockCell.Level == levelIndex).ToList();
                sortedlevelcriteria.AddRange(levelcriteria.OrderBy(x => x.HbLockCell.VerticalPosition));
                if (replacePhantomWithAncestorName)
                {
                    foreach (ClsHBlock cl in sortedlevelcriteria)
                    {
                        if (cl.IsPhantom)
                        {
                            ClsHBlock AncestralBlock = Walk_GetNonPhantomAncestor(cl.HbLockId, hierarchy);
                            // The phantom block's own Name is overwritten in the collection, not
                            // only in the returned list. Later callers see the ancestor name, with
                            // angle brackets unless butNoCarets is true.
                            cl.Name = butNoCarets == false ? "<" + AncestralBlock.Name.Trim() + ">" : AncestralBlock.Name.Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, ex.Source, "LevelIndex=" + levelIndex, "GetList_BlocksInLevel");
            }
            return sortedlevelcriteria;

        }
        /// <summary>
        /// Returns a list in Level by VerticalPosition order. Returns all 
        /// alternatives or ALL criteria.
        /// </summary>
        /// <param name="levelIndex">level index</param>
        /// <param name="suppressPhantoms">True keeps phantoms off list</param>
        /// <returns>List of HBlocks</returns>
        public List<ClsHBlock> GetList_AllCriteria(int levelIndex, clsHierarchy hierarchy, bool suppressPhantoms = true)
        {
            string classname = this.GetType().FullName;
            if (classname != null)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
                List<ClsHBlock> sortedlevelcriteria = new List<ClsHBlock>();
                List<ClsHBlock> levelcriteria;
                // A valid level returns every block on that level, phantoms included, because
                // suppressPhantoms is applied only to the whole-list case. Example: with
                // LevelCount 4, levels 0 through 3 are accepted.
                if (levelIndex > -1 && levelIndex < hierarchy.LevelCount)
                {
                    levelcriteria = _prvListHBlocks.Where(x => x.HbLockCell.Level == levelIndex).ToList(); // get required level
                    sortedlevelcriteria.AddRange(levelcriteria.OrderBy(x => x.HbLockCell.VerticalPosition, null)); // sort by vert pos
                    return sortedlevelcriteria;
                }
                else if (levelIndex == -1)
                {
                    levelcriteria = _prvListHBlocks.Where(x => suppressPhantoms == false || x.IsPhantom == false).ToList(); // get required level
                    sortedlevelcriteria.AddRange(
                        levelcriteria
                            .OrderBy(x => x.HbLockCell.Level)
                            .ThenBy(x => x.HbLockCell.VerticalPosition)); // sort by level then vert pos
                    return sortedlevelcriteria;
                }
                else
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercScaleLevelNotFoundS2, classname, levelIndex.ToString());
                    // Any other level returns null and sets Error, so callers must check for null.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Walk down the hierarchy recalculating Accumulated Weights
        /// Used for global or local Helicopter Rating
        /// </summary>
        /// <param name="useMiniAWs">VERY IMPORTANT to set useMiniAWs properly, depending on whether the Goal is local or global!!</param>
        /// <param name="rootHBlockId">HBlockId whose global or local weight is assigned 100%</param>
        public bool RecalculateAccumulatedWeights(clsHierarchy hierarchy, bool useMiniAWs, int rootHBlockId)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            enPreferenceTechnique preftech = hierarchy.PreferenceTechnique;
            try
            {
                // Only the set of weights being recalculated is cleared. The other set (global or
                // mini) keeps its values, and the walk adds to the set that was cleared.
                foreach (ClsHBlock cl in _prvListHBlocks)
                {
                    if (useMiniAWs == false)
                    {
                        // global AWS are in the H blocks
                        cl.AccumulatedWeight = 0.0;
                    }
                    else if (useMiniAWs == true)
                    {
                        // local AWs are in the MiniAWs
                        cl.MiniAccWeight = 0.0;
                    }
                }
                return Walk_Hierarchy_Down_Set_AWs(rootHBlockId, hierarchy, preftech, useMiniAWs, rootHBlockId, gCONST.PV_MAX);
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercWalkFailedS3, "RecalculateAccumulatedWeights", ex.Message, "Attempting to set Accumulated weights.");
                return false;

            }
        }
        private bool Walk_Hierarchy_Down_Set_AWs(int hbLockId, clsHierarchy hierarchy, enPreferenceTechnique preftech, bool useMiniAWs, int rootHBlockId, double share)
        {
            ClsHBlock currentcrit = GetCriterion(hbLockId);
            // The root is set to PV_MAX (1.0) and never receives a share from a parent. Each child
            // then gets the share that reached its parent on this path × local PV. Example: a root
            // of 1.0, a child with PV 0.4 and a grandchild with PV 0.5 give the grandchild 0.2.
            if (hbLockId == rootHBlockId)
            {
                // JUST IN CASE WE HAVE A MULTI-LINK HIERARCHY, WE NEED TO SET THE AW OF THE ROOT SO THAT IT PROPAGATES DOWN THE HIERARCHY
                if (useMiniAWs == true)
                {
                    currentcrit.MiniAccWeight = gCONST.PV_MAX;
                }
                else
                {
                    currentcrit.AccumulatedWeight = gCONST.PV_MAX;
                }
            }
            // Blocks on the level just above the alternatives are not pushed further, so the
            // alternatives receive no accumulated weight.
            if (currentcrit.HbLockCell.Level == hierarchy.LevelCount - 2)   // no point pushing down to level of Alternatives
            {
                return true;
            }
            else
            {
                // The local priority vectors are recalculated before the children read their PVs,
                // so each child's share uses the current judgements.
                currentcrit.CalculatePVsOnly(preftech);
                for (int i = 0; i < currentcrit.ChildCount; i++)
                {
                    ClsHBlock crit = this.GetSubCriterionByChildCounter(currentcrit.HbLockId, i);
                    if (useMiniAWs == false)
                    {
                        // The share is added rather than assigned. A child reached from more than
                        // one parent therefore sums the contributions from all of them, which is
                        // why every weight is reset to zero first.
                        crit.AccumulatedWeight = crit.AccumulatedWeight + (share * currentcrit.WPriorities.GetSubCriterionPriority(crit.HbLockId).Pv);
                    }
                    else
                    {
                        crit.MiniAccWeight = crit.MiniAccWeight + (share * currentcrit.WPriorities.GetSubCriterionPriority(crit.HbLockId).Pv);
                    }
                    // Only the share that arrived along this path is passed on, so a block reached
                    // from several parents passes each contribution down once. The recursive
                    // result is ignored, and the method always returns true unless an exception
                    // is thrown, which RecalculateAccumulatedWeights catches.
                    Walk_Hierarchy_Down_Set_AWs(crit.HbLockId, hierarchy, preftech, useMiniAWs, rootHBlockId, share * currentcrit.WPriorities.GetSubCriterionPriority(crit.HbLockId).Pv);
                }
            }
            return true;
        }

        public ClsHBlock Walk_GetNonPhantomDescendant(int hbLockId, clsHierarchy hierarchy)
        {
            ClsHBlock currentcrit = GetCriterion(hbLockId);
            // The descent always follows the first child and stops at the first real block. It
            // also stops at the level above the alternatives, even if that block is a phantom.
            if ((currentcrit.IsPhantom == false) || (currentcrit.HbLockCell.Level == hierarchy.LevelCount - 2))  // no point pushing down to level of Alternatives
            {
                return currentcrit;
            }
            else
            {
                int child = currentcrit.GetFirstChild_HBLockID();
                return (Walk_GetNonPhantomDescendant(child, hierarchy));
            }
        }
        public ClsHBlock Walk_GetNonPhantomAncestor(int hbLockId, clsHierarchy hierarchy)
        {
            ClsHBlock currentcrit = GetCriterion(hbLockId);
            // The climb stops at the first real block or at the goal level. A phantom on the goal
            // level is returned as it is, so its name is used.
            if ((currentcrit.IsPhantom == false) || (currentcrit.HbLockCell.Level == hierarchy.GoalLevelIndex))  // no point climbing above the Goal
            {
                return currentcrit;
            }
            else
            {
                // The climb always follows the first parent, so in a hierarchy with several links
                // only one path is taken.
                int parentId = currentcrit.GetFirstParent_HBLockID();
                return (Walk_GetNonPhantomAncestor(parentId, hierarchy));
            }
        }
    }
}
