/*
 * Stands in for a boss node and is registered with it through AddProxy and RemoveProxy. In direct
 * mode its value is the boss's value; in argument mode the boss is evaluated and the value is the
 * highest of the selected argument nodes. Name, hint, ignore state, required flag and database
 * link come from the boss when one is set, and the local name is used only while orphaned. Binary
 * persistence stores the boss by ID and arguments by name, while legacy files yield temporary
 * arguments that Reconcile swaps for the boss's real ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorroDex.JalveLia.Stream;
using JalveLia.Types;

namespace NetWeaver2.Engine
{
  public abstract class DProxyNode: DNode
  {
    /// <summary>
    /// Null whenever there are no arguments: created by the first AddArg and freed once RemoveArg
    /// empties it.
    /// </summary>
    protected DArgNodeList fArgs;
    protected DBossNode fBoss;
    /// <summary>
    /// True passes the boss's value through; false uses the best argument value. A legacy ARG chunk
    /// switches it off.
    /// </summary>
    protected Boolean fCompareDirectly;
    /// <summary>
    /// Only used with no boss; SetItsBoss clears it when a boss is attached.
    /// </summary>
    private String fName;
    protected Boolean fRequire;
    /// <summary>
    /// When set, a Double.MaxValue from the boss becomes 0 in direct mode.
    /// </summary>
    protected Boolean fZeroIfBogusBoss;

    public DProxyNode(DBossNode aBoss, DNode aParent)
      : base(aParent)
    {
      // Fields are set before SetItsBoss, which reads fBoss and may release arguments.
      fName = "";
      fBoss = null;
      fArgs = null;
      fCompareDirectly = true;
      fZeroIfBogusBoss = false;
      fRequire = false;
      SetItsBoss(aBoss);
    }
    
    // Properties
    public Boolean CompareDirectly
    {
      get { return fCompareDirectly; }
      set { SetCompareDirectly(value); }
    }

    public Boolean Required
    {
      get { return GetRequired(); }
      set { SetRequired(value); }
    }

    public Boolean ZeroIfBogusBoss
    {
      get
      {
        return fZeroIfBogusBoss;
      }
      set
      {
        SetZeroIfBogusBoss(value);
      }
    }

    public void AddArg(DArgNode anArg)
    {
      if (fArgs == null)
        fArgs = new DArgNodeList();

      // Duplicates are ignored and raise no change notification.
      if (!fArgs.Includes(anArg))
      {
        fArgs.Add(anArg);
        Changed(NW_ChangeType.changed_struct);
      }
    }

    public Int32 ArgCount()
    {
      Int32 __result = fArgs == null ? 0 : fArgs.Count;
      return __result;
    }

    public override NW_NodeCodes ClassID()
    {
      return NW_NodeCodes.__PROXY;
    }

    public override void CollectAntecedents(DBossNodeList aList)
    {
      // The boss's antecedents are collected after this node's own; dependents below take the boss
      // first.
      base.CollectAntecedents(aList);
      if (fBoss != null)
        fBoss.CollectAntecedents(aList);
    }

    public override void CollectAntecedents(DBossNodeList aList, Int32 anOrder, Boolean includeIgnored)
    {
      if ((!(includeIgnored)) && Ignore)
        return;

      base.CollectAntecedents(aList, anOrder, includeIgnored);
      if (fBoss != null)
        fBoss.CollectAntecedents(aList, anOrder, includeIgnored);
    }

    public override void CollectDependents(DBossNodeList aList)
    {
      if (fBoss != null)
        fBoss.CollectDependents(aList);
      base.CollectDependents(aList);
    }

    public override void CollectDependents(DBossNodeList aList, Int32 anOrder, Boolean includeIgnored)
    {
      if ((!(includeIgnored)) && Ignore)
        return;

      if (fBoss != null)
        fBoss.CollectDependents(aList, anOrder, includeIgnored);
      base.CollectDependents(aList, anOrder, includeIgnored);
    }

    public override void CollectFiredAntecedents(DBossNodeList aList)
    {
      base.CollectFiredAntecedents(aList);
      Boolean __t0;
      // The boss's fired antecedents count only when this node has been evaluated since its last
      // change and either compares directly or produced a nonzero value.
      if (u == 0 && fBoss != null)
        __t0 = (CompareDirectly || fValue != 0);
      else
        __t0 = false;
      if (__t0)
        fBoss.CollectFiredAntecedents(aList);
    }

    public override Double DataDissatisfaction()
    {
      // An ignored proxy gives -1. A boss value of 1 or more is kept; otherwise the larger of it
      // and the base value wins, e.g. boss 0.3 and base 0.6 give 0.6.
      Double __result = -1.0;
      if (Ignore)
        return __result;

      if (fBoss != null)
        __result = fBoss.DataDissatisfaction();
      if (__result < 1)
      {
        Double myResult = base.DataDissatisfaction();
        if (myResult > __result)
          __result = myResult;
      }
      return __result;
    }

    public override Double Evaluate()
    {
      if (u != 0)
      {
        u = 0;
        // Argument mode: the boss is evaluated before the arguments, and the highest argument
        // value wins together with that argument's data quality; args 0.2, 0.7 and -1 give 0.7.
        // With no arguments the value stays 0.
        if (!CompareDirectly)
        {
          fValue = 0;
          fDataQuality = 1;
          fBoss.Evaluate();
          if (ArgCount() > 0)
          {
            Double tempValue = Double.MinValue;
            if (fArgs != null)
            {
              foreach (DArgNode arg in fArgs)
              {
                  Double value = arg.Evaluate();
                  if (value > tempValue)
                  {
                    fDataQuality = arg.DataQuality;
                    tempValue = value;
                  }
              }
            }
            fValue = tempValue;
          }
        }
        else
        {
          // Direct mode copies the boss's value and quality after clearing its DisplayAsNull flag.
          fBoss.DisplayAsNull = false;
          fValue = fBoss.Evaluate();
          if ((fZeroIfBogusBoss) && (fValue == Double.MaxValue))
            fValue = 0;
          fDataQuality = fBoss.DataQuality;
        }
      }
      return fValue;
    }

    public DArgNode GetArg(Int32 index)
    {
      DArgNode __result;
      // No list means no arguments; otherwise the index goes straight to the list.
      if(fArgs==null)
        __result=null;
      else
        __result=fArgs[index];
      return __result;
    }

    /// <summary>
    /// Returns the index of the highest-valued argument and that value, or -1 and 0 when there are
    /// none; ties keep the earlier argument because the test is strictly greater.
    /// </summary>
    public virtual Int32 GetBestArg(out Double argValue)
    {
      Int32 val;
      val = -1;
      argValue = 0.0;
      Int32 count = ArgCount();
      if (count > 0)
      {
        // A variable boss is marked dirty before it is evaluated here.
        if (fBoss is DVarNode)
          (fBoss as DVarNode).SetDirty(2);
        fBoss.Evaluate();
        Double tempValue = Double.MinValue;
        Int32 _to = count - 1;
        Int32 k = 0;
        if (k <= _to)
        {
          _to = _to + 1;
          do
          {

            Double value = fArgs[k].Evaluate();
              if (value > tempValue)
              {
                val = k;
                tempValue = value;
                argValue = value;
              }
            k++;
          } while (!(k == _to));
        }
      }
      Int32 _result = val;
      return _result;
    }

    public virtual Int32 GetBestArg()
    {
      Int32 __result;
      // While this node is still dirty no best argument is reported.
      if (u != 0)
        __result = -1;
      else
      {
        Double v;
        __result = GetBestArg(out v);
      }
      return __result;
    }

    public override String GetDisplayName()
    {
      String __result;
      if (fBoss == null)
      {
        Int32 __t1;
        String __t2 = fName;
        if (__t2 == null)
          __t1 = 0;
        else
          __t1 = __t2.Length;
        // An empty or null local name reads as "_orphan_".
        if (__t1 <= 0)
          __result = "_orphan_";
        else
          __result = fName;
      }
      else
        __result = fBoss.GetDisplayName();
      return __result;
    }

    public override String GetHint()
    {
      String __result;
      if (fBoss == null)
        __result = "";
      else
        __result = fBoss.GetHint();
      return __result;
    }

    protected override Boolean GetIgnore()
    {
      // With no boss the proxy is always ignored; SetIgnore stores nothing, so this is the only
      // source of the flag.
      Boolean __result = (fBoss == null || fBoss.Ignore);
      return __result;
    }

    public override String GetName()
    {
      String __result;
      if (fBoss == null)
      {
        Int32 __t1;
        String __t2 = fName;
        if (__t2 == null)
          __t1 = 0;
        else
          __t1 = __t2.Length;
        if (__t1 <= 0)
          __result = "_orphan_";
        else
          __result = fName;
      }
      else
        __result = fBoss.GetName();
      return __result;
    }

    protected virtual Boolean GetRequired()
    {
      Boolean __result;
      // Required if set locally or if the boss is required.
      if (!(fRequire))
      {
        DBossNode __t1 = fBoss;
        __result = (__t1 != null && __t1.Required);
      }
      else
        __result = true;
      return __result;
    }

    public override Boolean HasBooleanOutput()
    {
      Boolean __result;
      // Argument mode always reports boolean output; direct mode follows the boss, and no boss
      // gives false.
      if (fCompareDirectly)
        __result = (fBoss != null && fBoss.HasBooleanOutput());
      else
        __result = true;
      return __result;
    }

    public override Boolean HasHint()
    {
      Boolean __result = (fBoss != null && fBoss.HasHint());
      return __result;
    }

    protected override Double Influencability()
    {
      Int32 __result;
      if (Ignore)
        __result = 0;
      else
        __result = 1;
      return __result;
    }

    public Boolean IsArg(DArgNode anArg)
    {
      return fArgs != null && fArgs.Includes(anArg);
    }

    public DBossNode ItsBoss()
    {
      // Callers get the boss already marked dirty.
      fBoss.SetDirty(true);
      return fBoss;
    }

    protected override TDbLinkInfo NearestDbLink()
    {
      TDbLinkInfo __result;
      if (fBoss == null)
        __result = base.NearestDbLink();
      else
        __result = fBoss.DbLink;
      return __result;
    }

    public void Orphan()
    {
      // Releasing children, detaching the boss and clearing the name leaves GetName returning
      // "_orphan_".
      ReleaseChildren();
      SetItsBoss(null);
      SetName("");
    }

    public override void ReadBin(Stream stream)
    {
      // Field order must match WriteBin: name, compare mode, require flag, boss ID, version,
      // ZeroIfBogusBoss when the version is above 0, then argument count and names.
      base.ReadBin(stream);
      fName = stream.ReadString();
      fCompareDirectly = stream.ReadBool();
      fRequire = stream.ReadBool();
      Int32 aBossID = stream.ReadInt();
      if (aBossID != 0)
      {
        // The boss is attached directly rather than through SetItsBoss, so the name just read and
        // any arguments are kept; an ID of 0 means no boss.
        fBoss = ItsKnowledgeBase.GetNodeFromID(aBossID);
        if (fBoss != null)
          fBoss.AddProxy(this);
      }
      if (stream.ReadVersion(1, "DProxyNode.ReadBin") > 0)
        fZeroIfBogusBoss = stream.ReadBool();
      Int32 _to = stream.ReadInt() - 1;
      Int32 k = 0;
      if (k <= _to)
      {
        _to = _to + 1;
        do
        {

          String argName = stream.ReadString();
          DArgNode theArg;
          // Argument names are resolved only against a variable boss; names it does not know are
          // dropped.
          if(fBoss is DVarNode)
            theArg=(fBoss as DVarNode).GetArg(argName);
          else
            theArg=null;
          if (theArg != null)
            AddArg(theArg);
          k++;
        } while (!(k == _to));
      }
    }

    /// <summary>
    /// Read <see cref="DLegacyStream"/> for a chunk assumed to be of the current node's type.
    /// </summary>
    /// <param name="stream">Legacy data stream to read from</param>
    /// <param name="chunkType">Should be one of the chunk types this class knows about</param>
    public override Boolean ReadChunk(DLegacyStream stream, NW_LegacyCodes chunkType)
    {
      Boolean __result = true;
      switch (chunkType)
      {
        case NW_LegacyCodes._FARG: 
        case NW_LegacyCodes._ARG:
          // Any ARG or FARG chunk switches to argument mode; for file versions 2 to 5 the trimmed
          // buffer becomes a temporary argument resolved later by Reconcile, and the chunk is
          // skipped up to its END keyword.
          fCompareDirectly = false;
          stream.ReadMore();
          if (stream.ReadBuffer?.Length > 0)
          {
            Int32 _ver = stream.FileVersion;
            if ((_ver >= 2) && (_ver <= 5))
            {
              DTempArgNode tempArg = new DTempArgNode();
              tempArg.SetName(stream.ReadBuffer.Trim());
              AddArg(tempArg);
            }
          }
          while (stream.FindKeyWord() != NW_LegacyCodes._END)
            ;
          break;
        case NW_LegacyCodes._REQUIRE:
          Required = true;
          break;
        default:
          __result = base.ReadChunk(stream, chunkType);
          break;
      }
      return __result;
    }

    /// <summary>
    /// Converts a string of hex value to its ASCII value.
    /// </summary>
    /// <param name="hex">The hex string.</param>
    /// <returns>A string of its ASCII value.</returns>
    public static String HEX2ASCII(String hex)
    {
      // Each pair of hex digits becomes one character, so "41" gives 'A'; the input is read two
      // characters at a time and needs an even length.
      String __result = String.Empty;

      // note: after getting the number convert it to a character
      // and append that to the result string
      for (int i = 0; i < hex.Length; i += 2)
      {
        String digit = hex.Substring(i, 2);
        int num = Convert.ToInt32(digit, 16);
        char chDigit = ((char)(num));
        __result += chDigit;
      }
      return __result;
    }

    public void Reconcile(DLegacyStream stream, DKnowledgeBase theKB)
    {
      DArgNode anArg;
      String argName;
      DArgNode temp;

      // The boss is looked up by this proxy's own name as read from the legacy file; if it is
      // missing the children are released before the parse error is thrown.
      DBossNode aProvBossNode = theKB.GetNamedObject(GetName());
            if (aProvBossNode == null)
            {
                ReleaseChildren();
                throw new NetWeaverLegacyParseException(String.Format("Cannot find boss-> {0}!", GetName()));
            }
      // Temporary arguments survive this call only while DSession.GReading is set, since otherwise
      // SetItsBoss releases all arguments first.
      SetItsBoss(aProvBossNode);
      if (fBoss != null)
      {
        Int32 _step;
        _step = stream.FileVersion;
        Int32 _to;
        Int32 k;
        int __v = _step;

        if (__v == 2 || __v == 3)
        {
          // The count is fixed up front; each pass takes the first argument, looks up the boss's
          // argument of that name, appends it and removes the head, so [a, b] becomes [b, A] then
          // [A, B]. Two names resolving to one argument leave a single entry, since AddArg skips
          // duplicates.
          _to = ArgCount() - 1;
          k = 0;
          if (k <= _to)
          {
            _to = _to + 1;
            do
            {
              temp = GetArg(0);
              argName = temp.GetName();
              anArg = (fBoss as DVarNode).GetArg(argName);
              if (anArg == null)
                throw new NetWeaverLegacyParseException(String.Format("{0} could not reconcile argument-> {1}!", GetName(), argName));
              AddArg(anArg);
              RemoveArg(0);
              k++;
            } while (!(k == _to));
          }
        }
        else
          if (__v == 4 || __v == 5)
          {
            _to = ArgCount() - 1;
            k = 0;
            if (k <= _to)
            {
              _to = _to + 1;
              do
              {
                temp = GetArg(0);
                argName = temp.GetName();
                // Versions 4 and 5 rewrite a leading "!= " as "<>", so "!= 3" is looked up as "<>
                // 3".
                if (argName.StartsWith("!= "))
                  argName = "<>" + argName.Substring(2);
                anArg = (fBoss as DVarNode).GetArg(argName);
                if (anArg == null)
                throw new NetWeaverLegacyParseException(String.Format("{0} could not reconcile argument-> {1}!", GetName(), argName));
                AddArg(anArg);
                RemoveArg(0);
                k++;
              } while (!(k == _to));
            }
          }
        
      }
    }

    public void ReleaseArgs()
    {
      if (fArgs != null)
      {
        fArgs.Free();
        fArgs = null;
      }
    }

    public void RemoveArg(DArgNode anArg)
    {
      if (fArgs != null)
      {
        fArgs.Remove(anArg);
        // Keeps the rule that an empty argument list is held as null.
        if (fArgs.Count == 0)
        {
          fArgs.Free();
          fArgs = null;
        }
        Changed(NW_ChangeType.changed_create);
      }
    }

    public void RemoveArg(Int32 i)
    {
      if (fArgs != null)
      {
        fArgs.Delete(i);
        if (fArgs.Count == 0)
        {
          fArgs.Free();
          fArgs = null;
        }
        Changed(NW_ChangeType.changed_create);
      }
    }

    protected virtual void SetCompareDirectly(Boolean aCompareMode)
    {
      if (!(fCompareDirectly == aCompareMode))
      {
        fCompareDirectly = aCompareMode;
        Changed(NW_ChangeType.changed_create);
      }
    }

    protected override void SetIgnore(Boolean anIgnorance)
    {

    }

    public void SetItsBoss(DBossNode aBossNode)
    {
      // While reading, arguments already attached are kept.
      if (!(DSession.GReading))
        ReleaseArgs();
      if (fBoss != null)
        fBoss.RemoveProxy(this);

      fBoss = aBossNode;
      if (fBoss != null)
      {
        fBoss.AddProxy(this);
        // A node with a boss takes its name from the boss, so the local name is cleared.
        SetName("");
      }
    }

    public override void SetName(String aName)
    {
      fName = aName;
    }

    protected virtual void SetRequired(Boolean aRequirement)
    {
      if (!(fRequire == aRequirement))
      {
        fRequire = aRequirement;
        Changed(NW_ChangeType.changed_create);
      }
    }

    protected virtual void SetZeroIfBogusBoss(Boolean value)
    {
      if (fZeroIfBogusBoss != value)
      {
        fZeroIfBogusBoss = value;
        Changed(NW_ChangeType.changed_create);
      }
    }
    
    public override NW_ShapeTypes ShapeCode()
    {
      NW_ShapeTypes __result;
      // Argument mode draws as a right arrow, direct mode as a diamond.
      if (!(fCompareDirectly))
        __result = NW_ShapeTypes.nws_arrow_right;
      else
        __result = NW_ShapeTypes.nws_diamond;
      return __result;
    }

    public override Boolean WantsBooleanChildren()
    {
      return false;
    }

    public override void WriteBin(ref Stream stream)
    {
      base.WriteBin(ref stream);
      stream.WriteString(fName);
      stream.WriteBool(fCompareDirectly);
      stream.WriteBool(fRequire);
      Int32 IDToWrite = 0;
      if (fBoss != null)
        IDToWrite = fBoss.ID;
      stream.WriteInt(IDToWrite);
      // Version 1 tells ReadBin that the ZeroIfBogusBoss flag follows.
      stream.WriteInt(1);
      stream.WriteBool(fZeroIfBogusBoss);
      Int32 _to = ArgCount();
      stream.WriteInt(_to);
      _to = _to - 1;
      Int32 k = 0;
      if (k <= _to)
      {
        _to = _to + 1;
        do
        {
          stream.WriteString(fArgs[k].GetName());
          k++;
        } while (!(k == _to));
      }
    }

    protected override void WriteChildren(DLegacyStream stream)
    {
      if (fRequire)
      {
        stream.WriteEOL();
        stream.WriteString("  (require)");
      }
      // Arguments are written only in argument mode: version 2 writes one ARG line each, versions
      // 3 to 5 write an empty ARG line when there are none and a leading space inside the quotes
      // for crisp arguments, and other versions write none.
      if (!(fCompareDirectly))
      {
        Int32 _to;
        Int32 k;
        Int32 _step = stream.FileVersion;
        if (_step == 2)
        {
          _to = ArgCount() - 1;
          k = 0;
          if (k <= _to)
          {
            _to = _to + 1;
            do
            {
              stream.WriteEOL();
              stream.WriteTab();
              stream.WriteString("    (ARG \"");
              stream.WriteString(GetArg(k).GetName());
              stream.WriteString("\")");
              k++;
            } while (!(k == _to));
          }
        }
        else
        {
          if (_step >= 3 && _step <= 5)
          {
            if (!(ArgCount() > 0))
            {
              stream.WriteEOL();
              stream.WriteTab();
              stream.WriteString("    (ARG \"\")");
            }
            else
            {
              _to = ArgCount() - 1;
              k = 0;
              if (k <= _to)
              {
                _to = _to + 1;
                do
                {
                  DArgNode myArg = GetArg(k);
                  stream.WriteEOL();
                  stream.WriteTab();
                  stream.WriteString("    (ARG \"");
                  if (myArg is DCrispArgNode)
                    stream.WriteString(" ");

                  stream.WriteString(GetArg(k).GetName());
                  stream.WriteString("\")");
                  k++;
                } while (!(k == _to));
              }
            }
          }
        }
      }
      base.WriteChildren(stream);
    }

    protected override void WriteHeader(DLegacyStream stream)
    {
      // A proxy without a boss cannot be written: an empty quoted name is emitted and
      // NetWeaverLegacyWriteException is thrown.
      if (fBoss == null)
      {
        stream.WriteString("\"\"");
        throw new NetWeaverLegacyWriteException(String.Format("Boss Lost: {0}", GetName()));
      }
      else
      {
        stream.WriteEOL();
        stream.WriteTab();
        stream.WriteString("  (name \"");
        stream.WriteString(fBoss.GetName());
        stream.WriteString("\")");
      }
    }
  }
}
