/*
 * Maps the boss node's value through a piecewise-linear curve whose points come from
 * coordinate-pair children. Each pair with known x, y and dissatisfaction becomes a point. The
 * points are sorted, keys outside their span clamp to the end points, and between two points both
 * the value and the quality are interpolated; the boss's quality then caps the result. The
 * parameterless Evaluate works on a temporary point list, while the overload lets a caller supply
 * the list and force a rebuild. Dependent collection is passed up to the parent.
 */
using System;
using JalveLia.Lists;

namespace NetWeaver2.Engine
{
    class DFuzzyCurveNode : DProxyNode
    {
        public DFuzzyCurveNode(DBossNode aBoss, DNode aParent) : base(aBoss, aParent)
        { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__FCURVE;
        }
        public override void CollectDependents(DBossNodeList aList)
        {
            fParent?.CollectDependents(aList);
        }
        public override void CollectDependents(DBossNodeList aList, int anOrder, bool IncludeIngored)
        {
            fParent?.CollectDependents(aList, anOrder, IncludeIngored);
        }
        public override double Evaluate()
        {
            double result;
            // The temporary list is freed in the finally block, so it is released even when
            // evaluation throws.
            var list = new TLannenoTripletList<DNode>();
            try
            {
                result = Evaluate(list, false);
            }
            finally
            {
                list.Free();
            }
            return result;
        }

        /// <summary>
        /// With mustBuildList true the curve recomputes even when u is 0, and it keeps going past
        /// an empty child set or an unknown key, so the caller's list ends up holding every valid
        /// point.
        /// </summary>
        public double Evaluate(TLannenoTripletList<DNode> list, bool mustBuildList)
        {
            double key = 0.0;
            if ((u != 0) || mustBuildList)
            {
                u = 0;
                // The fallback result depends on the parent: 0.0 when the parent wants boolean
                // children, otherwise the unknown marker double.MaxValue.
                if (fParent.WantsBooleanChildren())
                    fValue = 0.0;
                else
                    fValue = double.MaxValue;
                fDataQuality = 1.0;
                int count = ChildrenCount();
                if (count == 0 && !mustBuildList) return fValue;
                key = ItsBoss().Evaluate();
                // An unknown key leaves the fallback value in place and flags the node to display
                // as null.
                if ((key == double.MaxValue) && !mustBuildList)
                {
                    DisplayAsNull = true;
                    return fValue;
                }
                foreach (DNode item in fChildren)
                {
                    // Only children that have exactly two children of their own are read as
                    // points; every other child is skipped.
                    if (item.ChildrenCount() == 2)
                    {
                        item.Evaluate();
                        DNode xNode = item.GetChild(0);
                        DNode yNode = item.GetChild(1);
                        double x = xNode.Evaluate();
                        double y = yNode.Evaluate();
                        double dissatisfaction = item.DataDissatisfaction();
                        TTriplet<DNode, double, double> point = new TTriplet<DNode, double, double>();
                        // A point is dropped if its dissatisfaction, its x or its y is
                        // double.MaxValue.
                        if (dissatisfaction != double.MaxValue && x != double.MaxValue && !(y == double.MaxValue))
                        {
                            point.Key = xNode;
                            point.X = x;
                            point.Y = y;
                            list.Add(point);
                        }
                    }
                    // This block sits inside the child loop, so it runs again after each child;
                    // the value and quality left when the loop ends come from the full list.
                    count = list.Count;
                    // A single point gives a flat curve: its y and its quality hold for every key.
                    if (count == 1)
                    {
                        fValue = list[0].Y;
                        fDataQuality = list[0].Key.DataQuality;
                    }
                    else if (count > 1)
                    {
                        // After sorting, list[0] and list[count - 1] are read as the lowest and
                        // highest x; e.g. with points at x 0 and 10, a key of -3 takes the y at x
                        // 0.
                        list.SortOnValueAscending();
                        if (key <= list[0].X)
                        {
                            fValue = list[0].Y;
                            fDataQuality = list[0].Key.DataQuality;
                        }
                        else if (key >= list[count - 1].X)
                        {
                            fValue = list[count - 1].Y;
                            fDataQuality = list[count - 1].Key.DataQuality;
                        }
                        else
                        {
                            // Here the key lies strictly above list[0].X, so the first n with key
                            // < list[n].X is at least 1, list[n - 1] is valid, and x1 - x0 is
                            // always greater than zero.
                            for (int n = 0; n < count; n++)
                            {
                                if (key < list[n].X)
                                {
                                    double x0 = list[n - 1].X;
                                    double y0 = list[n - 1].Y;
                                    double x1 = list[n].X;
                                    double y1 = list[n].Y;
                                    // E.g. points (0, -1) and (10, 1) with key 4 give -1 + 2 × 4 /
                                    // 10 = -0.2; point qualities of 1.0 and 0.5 give 0.8 at the
                                    // same place.
                                    fValue = y0 + (y1 - y0) * (key - x0) / (x1 - x0);
                                    fDataQuality = list[n - 1].Key.DataQuality + (list[n].Key.DataQuality - list[n - 1].Key.DataQuality) * (key - x0) / (x1 - x0);
                                    break;
                                }
                            }
                        }
                    }
                }
                // Capping by the boss's quality means the curve never reports better quality than
                // its input.
                fDataQuality = Math.Min(fDataQuality, ItsBoss().DataQuality);
            }
            return fValue;
        }
        public override NW_ShapeTypes ShapeCode()
        {
            return NW_ShapeTypes.NW_FUZZY_CURVE;
        }
        protected override void WriteType(DLegacyStream stream)
        {
            stream.WriteString("CURVE ");
        }
    }
}
