/*
 * Callback signature that receives progress as a double ratio.
 */
namespace NetWeaver2.Engine
{
    public delegate void NW_ProgressCallback(double ratio);
}
