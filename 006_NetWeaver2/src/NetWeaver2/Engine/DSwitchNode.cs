/*
 * A proxy node that picks one child from its best argument and takes that child's value, falling
 * back to a default child when no argument wins. Evaluate does the choice and caches fChosenChild,
 * which DataDissatisfaction then reads to decide whose dissatisfaction to report. Dependents are
 * collected through the parent, not the switch.
 */
namespace NetWeaver2.Engine
{
    public class DSwitchNode : DProxyNode
    {
        /// <summary>
        /// fChosenChild stays null until Evaluate makes a choice.
        /// </summary>
        public DSwitchNode(DBossNode aBoss, DNode aParent) : base(aBoss, aParent)
        {
            fCompareDirectly = false;
            fChosenChild = null;
        }

        public override NW_NodeCodes ClassID()
        {
	        return NW_NodeCodes.__SWITCH;
        }

        /// <summary>
        /// The switch adds no dependents itself; the parent's collection stands for it.
        /// </summary>
        public override void CollectDependents(DBossNodeList aList)
        {
            fParent?.CollectDependents(aList);
        }

        public override void CollectDependents(DBossNodeList aList, int anOrder, bool IncludeIngored) 
        {
	        fParent?.CollectDependents(aList, anOrder, IncludeIngored);        
        }

        /// <summary>
        /// Returns -1 when ignored. A boss value of 1 or more is returned as is; otherwise the
        /// larger of the boss and the child value wins.
        /// </summary>
        public override double DataDissatisfaction()
        {
            if (Ignore)
                return -1;
            double childDissatisfaction, dissatisfaction = -1;
            if (ItsBoss() != null)
                dissatisfaction = ItsBoss().DataDissatisfaction();
            if (dissatisfaction < 1)
            {
                if (fChosenChild == null) 
                    childDissatisfaction = base.DataDissatisfaction();
                else
                {
                    // The default child sits just after the argument children: with 3 arguments it
                    // is at index 3, and it counts as no specific choice.
                    int defaultIndex = ArgCount();
                    if (defaultIndex < ChildrenCount() && fChildren[defaultIndex] == fChosenChild) 
                        childDissatisfaction = base.DataDissatisfaction();
                    else 
                        childDissatisfaction = fChosenChild.DataDissatisfaction();
                }
                if (childDissatisfaction > dissatisfaction)
                    dissatisfaction = childDissatisfaction;
            }
            return dissatisfaction;
        }

        public override double Evaluate()
        {
            // Recomputes only when u is nonzero; otherwise the cached fValue is returned.
            if ( u != 0 ) 
            {
                u = 0;
                fChosenChild = null;

                if ( Required || !ItsBoss().HasData() )
                    fValue = double.MaxValue;
                else
                {
                    fValue = 0;

                    if ( fChildren != null ) 
				    {
					    // A bestArgValue below 1 forces c to -1.
					    int c1, c = GetBestArg(out double bestArgValue);

					    // A best argument whose value is below 1 counts as no choice.
					    if (bestArgValue < 1)
						    c = -1;

					    int n = ChildrenCount();
					    int m = ArgCount();
					    // With 2 arguments and 3 children, no choice evaluates fChildren[2], the
					    // default child.
					    if ((c == -1) && (n > m)) 
					    {
						    fValue = fChildren[m].Evaluate();
					    } 
					    else if ((c > -1) && (c < n)) 
					    {
						    fChosenChild = GetChild(c);
						    fValue = fChosenChild.Evaluate();

						    if ( fChosenChild is DUndeterminedNode )
							    DisplayAsNull = true;
					    }
					    // When nothing was chosen or the best value is below 1, the argument
					    // children and the default child are evaluated in order, capped at m+1.
					    // With n=5 and m=2, children 0, 1 and 2 are evaluated.
					    if ((fChosenChild == null) || (bestArgValue < 1)) 
					    {
						    if (n > m + 1)
							    n = m + 1;

						    c1 = n - 1;
						    c = 0;
						    if (c <= c1) 
						    {
							    c1 += 1;
							    do 
							    {
								    fChildren[c].Evaluate();
								    c += 1;
							    } while (c != c1);
						    }
					    }

					    // Quality can never be higher than the boss's; with a chosen child it is
					    // the lower of the two.
					    if (fChosenChild == null)
						    fDataQuality = ItsBoss().DataQuality;
					    else
						    fDataQuality = Math.Min(fChosenChild.DataQuality, ItsBoss().DataQuality);
				    }
			    }
		    }
		    return fValue;
	    }

	    /// <summary>
	    /// Left empty so fCompareDirectly keeps the false set in the constructor.
	    /// </summary>
	    protected override void SetCompareDirectly(bool b)
        {
	        
        }

        public override NW_ShapeTypes ShapeCode() 
        {
	        return NW_ShapeTypes.NW_SWITCH_RECT;
        }

        /// <summary>
        /// Type tag written ahead of the node data.
        /// </summary>
        protected override void WriteType(DLegacyStream stream) 
        {
	        stream.WriteString("SWITCH ");
        }
    }
}
