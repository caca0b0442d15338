/*
 * Colour scheme choices; nwcs_Legacy is zero and so is the default.
 */
namespace NetWeaver2.Engine
{
    public enum NW_ColorSchemes
    {
        nwcs_Legacy,
        nwcs_StopLightClasses,
        nwcs_StopLightRamp,
        nwcs_FromLegend,
        nwcs_FromLegendWDD,
        nwcs_BW
    }
}
