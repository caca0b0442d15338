/*
 * Typed list of boss objects that can be created empty, with a capacity, or from a sequence.
 */
using System.Collections.Generic;
using JalveLia.Lists;

namespace NetWeaver2.Engine;

public class TNwRuntimeBossObjectList : TLannenoObjectList<TNwRuntimeBossObject>
{
  public TNwRuntimeBossObjectList(IEnumerable<TNwRuntimeBossObject> collection) : base(collection) {}
  public TNwRuntimeBossObjectList(int capacity) : base(capacity) {}
  public TNwRuntimeBossObjectList() : base(){}
}
