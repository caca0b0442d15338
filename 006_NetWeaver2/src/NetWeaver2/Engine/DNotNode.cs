namespace NetWeaver2.Engine
{
    /// <summary>
    /// Node class implement ~ sign negation method. Does not hold usale values.
    /// </summary>
    internal class DNotNode : DNode
    {
        public DNotNode(DNode aParent)
            : base(aParent)
        {
            
        }

        /// <summary>
        /// Numeric definition of number of supported children.
        /// </summary>
        /// Return: Contant = 1
        protected override int ChildLimit()
        {
            // Evaluate reads only fChildren[0].
            return 1; // always 1 child
        }

        /// <summary>
	    /// Node code of the negation node.
	    /// </summary>
        /// <returns>Pre-defined type code of the ~ node NW_NodeCodes</returns>
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__NOT;
        }

        /// <summary>
        /// Negates the value of the single child when the node
        /// needs evaluating; an error value is passed on.
        /// </summary>
        /// <returns>Result of the evaluation.</returns>
        public override double Evaluate()
        {
            // Recomputes only when the node is dirty. Otherwise the cached value is returned.
            if (u != 0)
            {
                u = 0;
                // If there are no children, or the child is ignored, the result is 0 with data
                // quality 1.
                fValue = 0;
                fDataQuality = 1;
                if (fChildren != null)
                {
                    DNode child = fChildren[0];
                    if (!child.Ignore)
                    {
                        double s = child.Evaluate();
                        // The error flag is passed on as it is, because negating it would give
                        // -MaxValue, which is not the flag.
                        if (s != TNW_Constants.ERROR_FLAG)
                        {
                            fValue = -s;
                            fDataQuality = child.DataQuality;
                        }
                        else
                            fValue = TNW_Constants.ERROR_FLAG;
                    }
                }
            }

            return fValue;
        }
    }
}
