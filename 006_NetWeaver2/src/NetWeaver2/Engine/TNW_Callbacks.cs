/*
 * Global optional hooks for busy and progress notices. Both start as null, and each notifier calls
 * its hook only when one is set.
 */
#nullable disable

namespace NetWeaver2.Engine;

internal class TNW_Callbacks
{
    public static NW_ProgressCallback gProgressCallback;

    public static NW_BusyCallback gBusyCallBack;

    static TNW_Callbacks()
    {
        gProgressCallback = null;
        gBusyCallBack = null;
    }


    public static void Busy()
    {
        if (gBusyCallBack != null) gBusyCallBack();
    }


    public static void UpdateStatus(double aRatio)
    {
        if (gProgressCallback != null) gProgressCallback(aRatio);
    }
}
