/*
 * Callback signature that receives one debug message string.
 */
namespace NetWeaver2.Engine
{
    public delegate void NW_DebugMessageCallback(string msg);
}
