/*
 * Stores straight-line curves keyed by an external id and intersects them by formula.
 * ColCurves.Add keeps AllCurvesType as the one type shared by every stored curve, or Undefined
 * once types mix. IntersectManyLines works only when that shared type is Linear. Each ClsCurve
 * keeps its points sorted by x, and the intersection code reads each line as y = m·x + c through
 * Slope and Intercept, which use only the first two points. Failures are caught and written to the
 * public Error field rather than thrown, so callers check Error after each call.
 */
using System;
using System.Collections.Generic;

namespace LanleVio
{
    class ColCurves
    {
        /// <summary>
        /// The constructor and Add overwrite this. The two intersect methods write it only when
        /// they catch an exception, so a value from an earlier call can stay.
        /// </summary>
        public EMDSErrorInfo Error = new EMDSErrorInfo();
        public ColCurves()
        {
            Error =  ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            AllCurvesType = CurveTypes.Undefined;
            Curves = new Dictionary<int, ClsCurve>();
        }
        public CurveTypes AllCurvesType { get; set; }
        public Dictionary<int, ClsCurve> Curves { get; set; } // indexed by a fkid as opposed to curve ids

        // trap errors in add
        public void Add(int fkid, ClsCurve newcurve)
        {
            // Reset first so that Error describes only this Add call.
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                // Dictionary.Add throws on a duplicate fkid before the type bookkeeping runs, so a
                // rejected curve leaves both Curves and AllCurvesType unchanged.
                Curves.Add(fkid, newcurve);
                // The first curve sets the shared type, and any later curve of another type drops
                // it to Undefined. Example: adding Linear, then Linear gives Linear; a third curve
                // of another type gives Undefined; a Linear curve added after that still leaves it
                // Undefined.
                if (Curves.Count == 1)
                {
                    AllCurvesType = newcurve.CurveType;
                }
                else if (AllCurvesType != newcurve.CurveType)
                {
                    AllCurvesType = CurveTypes.Undefined;
                }
            }
            // typical exception - duplicate key
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCurveConstructS2, "colCurves.Add", ex.Message);
            }
        }

        /// <summary>
        /// Assuming that we have two linear curves, return the point of intersection of the two lines
        /// </summary>
        /// <param name="id1"></param>
        /// <param name="id2"></param>
        /// <returns></returns>
        public List<PointD> Intersect2Curves (int id1, int id2)
        {
            // Returns an empty list for parallel lines, for non-linear curves, or when either id
            // is missing (that KeyNotFoundException lands in Error). Otherwise the list holds one
            // point.
            List<PointD> lst = new List<PointD>();
            try
            {
                ClsCurve curve1 = Curves[id1];
                ClsCurve curve2 = Curves[id2];

                if ((curve1.CurveType == CurveTypes.Linear) && (curve2.CurveType == CurveTypes.Linear))
                {
                    double m1 = curve1.Slope();
                    double c1 = curve1.Intercept();
                    double m2 = curve2.Slope();
                    double c2 = curve2.Intercept();
                    // Equal slopes have no single crossing point, and skipping them also avoids
                    // dividing by zero below.
                    if (m1 != m2)
                    {
                        // Solves m1·x + c1 = m2·x + c2. Example: y = x and y = −x + 2 give x = (2
                        // − 0)/(1 + 1) = 1 and y = (1·2 − (−1)·0)/2 = 1, so the point is (1, 1).
                        double xintercept = (c2 - c1) / (m1 - m2);
                        double yintercept = ((m1 * c2) - (m2 * c1)) / (m1 - m2);
                        lst.Add(new PointD(xintercept, yintercept));
                    }
                }
                else
                {
                    // This path only writes a console message and leaves Error unchanged.
                    Console.Write("Can only handle intercepts of two straight lines.  For now.");
                }
                
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCurveConstructS2, "colCurves.Intersect2Curves", ex.Message);
            }
            return lst;
        }


        /// <summary>
        ///  Intersects the focus line with every line; parallel lines get a point flagged as parallel or coincident.
        ///  Returns an empty dictionary unless all curves are linear.
        /// </summary>
        /// <param name="focusid"></param>
        /// <returns></returns>
        public Dictionary<int, PointD> IntersectManyLines(int focusid)
                
        {
            Dictionary<int, PointD> dct = new Dictionary<int, PointD>();
            // Add drops the shared type on any mix, so this one check covers every curve. An empty
            // collection is also Undefined and returns nothing.
            if (AllCurvesType != CurveTypes.Linear)
            {
                return dct; // IF there is more than one type or it is not linear we should return  
            }

            try
            {
                // A missing focus id throws before the loop, and the result stays empty.
                ClsCurve focusCurve = Curves[focusid];
                // The focus curve is visited too. Its slope and intercept equal its own, so it
                // gets a coincident-flagged entry under its own key.
                foreach ( var item in Curves)
                {
                    int id = item.Key;
                    ClsCurve curve2 = item.Value;

                    if ((focusCurve.CurveType == CurveTypes.Linear) && (curve2.CurveType == CurveTypes.Linear))
                    {
                        double m1 = focusCurve.Slope();
                        double c1 = focusCurve.Intercept();
                        double m2 = curve2.Slope();
                        double c2 = curve2.Intercept();
                        if (m1 != m2)
                        {
                            double xintercept = (c2 - c1) / (m1 - m2);
                            double yintercept = ((m1 * c2) - (m2 * c1)) / (m1 - m2);
                            dct.Add(id, new PointD(xintercept, yintercept));
                        }
                        else if (dct != null)
                        {
                            // When c1 equals c2 the lines coincide and the third flag is set.
                            // Otherwise they are separate parallel lines and the second flag is
                            // set.
                            dct.Add(id, (c1 == c2) ? new PointD(false, false, true) :  new PointD(false, true, false));
                        }
                    }
                }
                return dct;
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCurveConstructS2, "colCurves.Intersect2Curves", ex.Message);
            }
            return dct;
        }


    }
    /// <summary>
    /// curves belong with a  hierarchylocknode or (inferiorLocks) and contain a list of point
    /// </summary>
    class ClsCurve
    {
        /// <summary>
        /// With no points, Slope and Intercept return the PV_DEFAULT_DBL sentinel until points are
        /// added.
        /// </summary>
        public ClsCurve()
        {
            CurveType = CurveTypes.Undefined;
            OrderedPoints = new List<PointD>();
            Fkid = gCONST.NOT_SET_YET;
            Tag = "";
        }
        public ClsCurve (int fkid, double x1, double y1, double x2, double y2)
        {
            CurveType = CurveTypes.Linear; // we will enforce that we can only construct a striaght line here
            OrderedPoints = new List<PointD>();
            // Points are stored in ascending x, so OrderedPoints[0] is the left end. When both x
            // values are equal, no point is stored and the curve reports Linear with an empty
            // list.
            if (x1 < x2)
            {
                OrderedPoints.Add(new PointD(x1, y1));
                OrderedPoints.Add(new PointD(x2, y2));
            }
                else if (x1 > x2)
            {
                OrderedPoints.Add(new PointD(x2, y2));
                OrderedPoints.Add(new PointD(x1, y1));
            }
            else
            {
                Console.WriteLine($"GHTY Trying to add two points with same x value = {x1} when constructing a line.");
            }
            Fkid = fkid;
            Tag = "";

        }
        public CurveTypes CurveType { get; set; }
        public List<PointD> OrderedPoints { get; set; }

        public int Fkid { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Rise over run between the first two points. Example: (0, 1) and (2, 5) give (5 − 1)/(2 −
        /// 0) = 2. With fewer than two points the sentinel is returned.
        /// </summary>
        public double Slope(double x = 0)
        {
            if (OrderedPoints.Count > 1)
            {

            
                PointD p1 = OrderedPoints[0];
                double x1 = p1.X;
                double y1 = p1.Y;
                PointD p2 = OrderedPoints[1];
                double x2 = p2.X;
                double y2 = p2.Y;
                return ((y2 - y1) / (x2 - x1));
            }
            return gCONST.PV_DEFAULT_DBL;
        }

        /// <summary>
        /// Solves y = m·x + c for c at the first point; for the points above, 1 − 2·0 = 1. Whenever
        /// Slope returned the sentinel, Intercept returns it too.
        /// </summary>
        public double Intercept ()
        {
            double dSlope = Slope();
            if ((OrderedPoints.Count > 0) && (dSlope != gCONST.PV_DEFAULT_DBL))
            {
                PointD p1 = OrderedPoints[0];
                double x_val = p1.X;
                double y_val = p1.Y;
                return y_val - (dSlope * x_val);
            }

            return gCONST.PV_DEFAULT_DBL;
        }

    }
}
