/*
 * Callback signature that takes no arguments and returns nothing.
 */
namespace NetWeaver2.Engine
{
    public delegate void NW_BusyCallback();
}
