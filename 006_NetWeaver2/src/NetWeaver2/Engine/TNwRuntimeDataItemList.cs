/*
 * Typed list of data items that can be created empty, with a capacity, or from a sequence.
 */
using System.Collections.Generic;
using JalveLia.Lists;

namespace NetWeaver2.Engine;

public class TNwRuntimeDataItemList: TLannenoObjectList<TNwRuntimeDataItem>
{
  public TNwRuntimeDataItemList(IEnumerable<TNwRuntimeDataItem> collection) : base(collection) {}
  public TNwRuntimeDataItemList(int capacity) : base(capacity) {}
  public TNwRuntimeDataItemList() : base(){}
}
