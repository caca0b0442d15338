/*
 * Names a TLannenoObjectList of TDbLinkInfo items. The constructors only forward a capacity or
 * initial items.
 */
using JalveLia.Lists;

namespace NetWeaver2.Engine
{
	internal class TDbLinkInfoList : TLannenoObjectList<TDbLinkInfo>
	{
		public TDbLinkInfoList(int capacity)
			: base(capacity)
		{
		}

		public TDbLinkInfoList(IEnumerable<TDbLinkInfo> collection)
			: base(collection)
		{
		}

		public TDbLinkInfoList()
			: base()
		{
		}
	}
}
