/*
 * Pairs one verbal scale item's text with its integer order position.
 */
namespace LanleVio
{
    internal class clsScaleOrdinal
    {
        public clsScaleOrdinal(int iOrder, string strItem)
        {
            Order = iOrder;
            Item = strItem;
        }
        public int Order { get; set; }
        public string Item { get; set; }

    }
}
