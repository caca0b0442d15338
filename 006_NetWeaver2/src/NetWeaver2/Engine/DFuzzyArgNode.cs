/*
 * Fuzzy argument node that turns a numeric variable value into a rank by piecewise-linear
 * interpolation over (x, y) points. Each point is held twice: as text in ws_x/ws_y, which may name
 * knowledge-base constants instead of numbers, and as parsed doubles in x/y. PreparePoints
 * rebuilds the doubles from the text, drops pairs that do not resolve and sorts the rest by x.
 * GetPoints, ValidPointCount and WriteBin always call it, and CompareToVar calls it when needed.
 * ReadBin and ReadHeader load points from the binary and legacy text formats, and WriteBin and
 * WriteHeader save them.
 */
#nullable disable

using System.IO;
using JalveLia.DotNetHelpers;
using JalveLia.Math;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine;

public class DFuzzyArgNode : DArgNode
{
    /// <summary>
    /// Constants list from the knowledge base. It is attached only once some point text is not a
    /// plain number, and while it is set, all point text is looked up by constant name rather than
    /// parsed.
    /// </summary>
    private DConstantList fConstants;

    /// <summary>
    /// Number of leading entries in x and y that hold resolved, sorted points; it is lower than
    /// PointCount when some text fails to resolve.
    /// </summary>
    private int fNumValidPoints;
    /// <summary>
    /// Point text, one entry per point up to PointCount; PreparePoints rebuilds x and y from these
    /// arrays.
    /// </summary>
    private string[] ws_x;
    private string[] ws_y;
    /// <summary>
    /// After PreparePoints only the first fNumValidPoints entries are meaningful, and they are in
    /// ascending x order.
    /// </summary>
    private double[] x;
    private double[] y;

    public DFuzzyArgNode(DNode aParent)
        : base(aParent)
    {
        PointCount = 0;
        fNumValidPoints = 0;
        x = null;
        y = null;
        ws_x = null;
        ws_y = null;
        fConstants = null;
    }

    public int PointCount { get; private set; }


    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__FARG;
    }


    public override void CompareToVar(double varValue)
    {
        // Zero is the result for an unknown input (double.MaxValue) and for a node with no usable
        // points.
        fValue = 0;

        if (varValue == double.MaxValue) return;

        // Constant values can change between calls, so points are resolved again on every call
        // while constants are in use; otherwise prepared points are reused once any exist.
        if (fConstants != null || fNumValidPoints == 0) PreparePoints();
        if (fNumValidPoints == 0) return;

        // Inputs at or beyond either end clamp to that end's y, so a single point gives a constant
        // result.
        if (varValue <= x[0])
        {
            fValue = y[0];
            return;
        }

        if (varValue >= x[fNumValidPoints - 1])
        {
            fValue = y[fNumValidPoints - 1];
            return;
        }

        int stop = fNumValidPoints - 1;

        for (int i = 1; i <= stop; i++)
            if (varValue < x[i])
            {
                // For points (0, -1) and (10, 1), an input of 5 gives -1 + 2 * 5 / 10 = 0. The
                // clamps above ensure x[i-1] <= varValue < x[i], so equal x values never cause a
                // division by zero.
                fValue = y[i - 1] + (y[i] - y[i - 1]) * (varValue - x[i - 1]) / (x[i] - x[i - 1]);
                return;
            }
    }


    public override void CompareToVar(DChoiceItem varValueItem)
    {
        CompareToVar(varValueItem.AsFloat());
    }


    /// <summary>
    /// Sizes all four arrays to PointCount and blanks every entry, ready for a loader to fill.
    /// </summary>
    private void CreatePoints()
    {
        Array.Resize(ref x, PointCount);
        Array.Resize(ref y, PointCount);
        Array.Resize(ref ws_x, PointCount);
        Array.Resize(ref ws_y, PointCount);

        int stop = PointCount - 1;

        for (int i = 0; i <= stop; i++)
        {
            x[i] = 0;
            y[i] = 0;
            ws_x[i] = "";
            ws_y[i] = "";
        }
    }


    private void DeletePoints()
    {
        PointCount = 0;
        fNumValidPoints = 0;
        x = null;
        y = null;
        ws_x = null;
        ws_y = null;
    }


    /// <summary>
    /// The caller's arrays must already hold at least ValidPointCount entries; only that many are
    /// written.
    /// </summary>
    public void GetPoints(ref double[] xs, ref double[] ys)
    {
        PreparePoints();
        int stop = fNumValidPoints - 1;

        for (int i = 0; i <= stop; i++)
        {
            xs[i] = x[i];
            ys[i] = y[i];
        }
    }


    public bool HasConstants()
    {
        return fConstants != null;
    }


    /// <summary>
    /// Attaches the shared constants list on first need and registers this node as a user; later
    /// calls do nothing.
    /// </summary>
    private void InitConstants()
    {
        if (fConstants == null)
        {
            fConstants = ItsKnowledgeBase.ItsConstants;
            fConstants.AddUser(this);
        }
    }

    /// <summary>
    /// Keeps only pairs whose x and y both resolve, packed at the front of x and y in input order,
    /// then sorts them by x.
    /// </summary>
    private void PreparePoints()
    {
        fNumValidPoints = 0;
        if (PointCount < 1) return;

        double tempX = 0;
        double tempY = 0;

        // Without constants the text is parsed as numbers; with constants each side is looked up
        // by name, and a double.MaxValue result drops the pair.
        if (fConstants == null)
        {
            int stopX = PointCount - 1;

            for (int iX = 0; iX <= stopX; iX++)
            {
                if (TLannenoMathUtils.LannenoVal(ws_x[iX], ref tempX) && TLannenoMathUtils.LannenoVal(ws_y[iX], ref tempY))
                {
                    x[fNumValidPoints] = tempX;
                    y[fNumValidPoints] = tempY;
                    fNumValidPoints++;
                }
            }
        }
        else
        {
            int stopConstant = PointCount - 1;

            for (int iX = 0; iX <= stopConstant; iX++)
            {
                tempX = fConstants.Value(ws_x[iX]);
                tempY = fConstants.Value(ws_y[iX]);

                if (tempX != double.MaxValue && tempY != double.MaxValue)
                {
                    x[fNumValidPoints] = tempX;
                    y[fNumValidPoints] = tempY;
                    fNumValidPoints++;
                }
            }
        }
        // Bubble sort
        int stopX2 = fNumValidPoints - 2;

        // Exchange sort on x that moves y along with it. For x values 3, 1, 2, the first pass
        // swaps 3 and 1 and the second swaps 3 and 2, giving 1, 2, 3.
        for (int iX = 0; iX <= stopX2; iX++)
        {
            int stopY = fNumValidPoints - 1;
            int iY = iX + 1;
            for (; iY <= stopY; iY++)
                if (x[iX] > x[iY])
                {
                    tempX = x[iX];
                    tempY = y[iX];
                    x[iX] = x[iY];
                    y[iX] = y[iY];
                    x[iY] = tempX;
                    y[iY] = tempY;
                }
        }
    }


    /// <summary>
    /// After the base data the layout is a point count, that many (x, y) double pairs, and then a
    /// flag of 0 or 1. A flag of 1 is followed by a 0, one text pair per point and a closing 0.
    /// </summary>
    public override void ReadBin(Stream stream)
    {
        base.ReadBin(stream);
        DeletePoints();
        int count = stream.ReadInt();
        // Each point takes two doubles, so on a seekable stream a count larger than the remaining
        // bytes divided by 16 is rejected before anything is allocated.
        if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / (2 * sizeof(double))))
            throw new
                NetWeaverStreamReadException($"{GetName()} has an invalid point count at DFuzzyArgNode::ReadBin.");
        PointCount = count;
        CreatePoints();
        int stop = PointCount - 1;

        for (int i = 0; i <= stop; i++)
        {
            x[i] = stream.ReadDouble();
            y[i] = stream.ReadDouble();
            // The text defaults to the formatted doubles, so data without the text section still
            // gives PreparePoints something to resolve.
            ws_x[i] = SysUtils.FloatToStr(x[i]);
            ws_y[i] = SysUtils.FloatToStr(y[i]);
        }

        int iPlaceHolder = stream.ReadInt();
        if (iPlaceHolder is < 0 or > 1)
            throw new
                NetWeaverStreamReadException($"{GetName()} is out of sync at DFuzzyArgNode::ReadBin place holder 1.");

        if (iPlaceHolder > 0)
        {
            iPlaceHolder = stream.ReadInt();
            if (iPlaceHolder != 0)
                throw new
                    NetWeaverStreamReadException($"{GetName()} is out of sync at DFuzzyArgNode::ReadBin place holder 2.");

            stop = PointCount - 1;

            for (int i = 0; i <= stop; i++)
            {
                string tempWs;
                tempWs = stream.ReadString();
                ws_x[i] = tempWs;

                // Text that is not a valid number is registered as a constant name, which also
                // switches the node to constant lookup.
                if (!TLannenoMathUtils.IsValidDouble(tempWs))
                {
                    InitConstants();
                    fConstants.AddConstant(tempWs);
                }

                tempWs = stream.ReadString();
                ws_y[i] = tempWs;

                if (!TLannenoMathUtils.IsValidDouble(tempWs))
                {
                    InitConstants();
                    fConstants.AddConstant(tempWs);
                }
            }

            // Resolves the text just read, so x and y come from the text section rather than from
            // the doubles read earlier.
            PreparePoints();
            iPlaceHolder = stream.ReadInt();
            if (iPlaceHolder != 0)
                throw new
                    NetWeaverStreamReadException($"{GetName()} is out of sync at DFuzzyArgNode::ReadBin place holder 3.");
        }
    }


    /// <summary>
    /// Legacy text header: a point count, then a truth letter and an x value for each point. F or f
    /// gives y = -1, t or T gives 1, and anything else gives 0.
    /// </summary>
    protected override void ReadHeader(DLegacyStream stream)
    {
        DeletePoints();
        int count = SysUtils.StrToInt(stream.ReadBuffer);
        if (count < 0 || count > stream.Size - stream.Position)
            throw new
                NetWeaverStreamReadException($"{GetName()} has an invalid point count at DFuzzyArgNode::ReadHeader.");
        PointCount = count;
        CreatePoints();
        int stop = PointCount - 1;

        for (int i = 0; i <= stop; i++)
        {
            stream.ReadMore();

            switch (stream.ReadBuffer[0])
            {
                case 'F':
                case 'f':
                    y[i] = -1;
                    break;
                case 't':
                    y[i] = 1;
                    break;
                case 'T':
                    y[i] = 1;
                    break;
                default:
                    y[i] = 0;
                    break;
            }

            stream.ReadMore();
            x[i] = TLannenoMathUtils.StrToFloat(stream.ReadBuffer);
            ws_x[i] = SysUtils.FloatToStr(x[i]);
            ws_y[i] = SysUtils.FloatToStr(y[i]);
        }

        // Consumes the rest of the form until FindKeyWord reports the end code.
        while (stream.FindKeyWord() != NW_LegacyCodes._END)
        {
        }
    }


    private void RemoveConstants()
    {
        if (fConstants != null)
        {
            fConstants.RemoveUser(this);
            fConstants = null;
        }
    }


    public int ValidPointCount()
    {
        PreparePoints();
        return fNumValidPoints;
    }


    /// <summary>
    /// Writes the same layout that ReadBin reads, always including the text section.
    /// </summary>
    public override void WriteBin(ref Stream stream)
    {
        base.WriteBin(ref stream);
        try
        {
            int stop = PointCount - 1;

            for (int i = 0; i <= stop; i++)
            {
                x[i] = 0;
                y[i] = 0;
            }

            stream.WriteInt(PointCount);
            stop = PointCount - 1;

            for (int i = 0; i <= stop; i++)
            {
                stream.WriteDouble(x[i]);
                stream.WriteDouble(y[i]);
            }


            stream.WriteInt(1);
            stream.WriteInt(0);

            stop = PointCount - 1;

            for (int i = 0; i <= stop; i++)
            {
                stream.WriteString(ws_x[i]);
                stream.WriteString(ws_y[i]);
            }

            stream.WriteInt(0);
        }
        finally
        {
            // Runs even if writing throws, and rebuilds x and y from the text after the loop above
            // set them to zero.
            PreparePoints();
        }
    }


    /// <summary>
    /// The legacy form writes at most four points, each as a truth letter and an x value, in the
    /// layout ReadHeader reads.
    /// </summary>
    protected override void WriteHeader(DLegacyStream stream)
    {
        int tempPointCount = PointCount;
        // Only write the 1st 4 points to stream
        if (tempPointCount > 4) tempPointCount = 4;
        WriteName(stream);
        stream.WriteEOL();
        stream.WriteTab();
        stream.WriteString("  (def ");
        stream.WriteString(SysUtils.IntToStr(tempPointCount) + " ");

        int stop = tempPointCount - 1;

        for (int i = 0; i <= stop; i++)
        {
            // y is rounded to an integer, so only values that round to -1 or 1 become F or T. A y
            // of 0.4 is written as U and reads back as 0.
            int j = Convert.ToInt32(y[i]);

            if (j == -1)
                stream.WriteString("F ");
            else if (j == 1)
                stream.WriteString("T ");
            else
                stream.WriteString("U ");

            stream.WriteString(SysUtils.FloatToStr(x[i]) + " ");
        }

        stream.WriteString(")");
    }

    protected override void WriteType(DLegacyStream stream)
    {
        stream.WriteString("FARG ");
    }
}

internal class NetWeaverDbException : Exception
{
    public NetWeaverDbException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public NetWeaverDbException(string message)
        : base(message)
    {
    }

    public NetWeaverDbException(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }

    public NetWeaverDbException()
    {
    }
}
