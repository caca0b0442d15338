/*
 * Base for objects with one parent link: the knowledge base is found by walking up the parents,
 * and a change notification stamps each object on the way up with the session's dirt counter so
 * evaluation knows to recompute.
 */
using System;

namespace NetWeaver2.Engine
{
  public abstract class DHierarchicalObject
  {
    /// <summary>
    /// Dirty stamp: PropagateChange raises it to DSession.gLastDirt, and evaluating nodes reset it
    /// to 0 after recomputing.
    /// </summary>
    protected uint u;
    protected DNode fParent;

    public DHierarchicalObject()
    {
      fParent = null;
    }

    public DKnowledgeBase ItsKnowledgeBase
    {
      get { return GetItsKnowledgeBase(); }
    }

    public virtual void AddParent(DNode aParent)
    {
      fParent = aParent;
    }

    public virtual void Changed(NW_ChangeType changeType)
    {
      // Notifications are dropped while DSession.GReading is set; only data changes advance the
      // global counter, structural ones reuse its current value.
      if (!DSession.GReading)
      {
        if (changeType == NW_ChangeType.changed_data)
          DSession.gLastDirt++;

        PropagateChange(changeType);
      }
    }

    public virtual NW_NodeCodes ClassID()
    {
      return NW_NodeCodes.__HIEROBJ;
    }

    public abstract String GetDisplayName();

    protected virtual DKnowledgeBase GetItsKnowledgeBase()
    {
      DKnowledgeBase __result;
      if (fParent == null)
        __result = null;
      else
        __result = fParent.ItsKnowledgeBase;
      return __result;
    }

    public abstract String GetName();

    public virtual DHierarchicalObject GetParent(Int32 i = 0)
    {
      return fParent;
    }

    public virtual Boolean IsParent(DNode aParent)
    {
      return fParent != null && fParent == aParent;
    }

    public virtual Int32 ParentCount()
    {
      return fParent == null ? 0 : 1;
    }

    public virtual void PropagateChange(NW_ChangeType changeType)
    {
      if ((changeType == NW_ChangeType.changed_data || changeType == NW_ChangeType.changed_struct) && u < DSession.gLastDirt)
        u = DSession.gLastDirt;

      // Without a parent the walk goes through GetParent for each index below ParentCount, which
      // is 0 here, so it stops unless an override reports other parents.
      if (fParent == null)
      {
        Int32 _to = ParentCount() - 1;
        Int32 k = 0;
        if (k <= _to)
        {
          _to = _to + 1;
          do
          {
            GetParent(k).PropagateChange(changeType);
            k++;
          } while (!(k == _to));
        }
      }
      else
        fParent.PropagateChange(changeType);
    }

    public virtual void RemoveParent(DNode aParent)
    {
      if (fParent == aParent)
        fParent = null;
    }
  }

}
