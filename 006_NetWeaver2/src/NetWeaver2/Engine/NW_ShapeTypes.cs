/*
 * Shape choices for drawing; NW_NO_SHAPE is zero, so an unset value means no shape.
 */
namespace NetWeaver2.Engine
{
    public enum NW_ShapeTypes
    {
        NW_NO_SHAPE,
        NW_DEFAULT_SHAPE,
        NW_SOR,
        NW_VALUE_ROUND_RECT,
        NW_GOAL_OVAL,
        NW_FUZZY_CURVE,
        NW_SWITCH_RECT,
        NW_COMPARE_RECT,
        nws_arrow_right,
        nws_diamond
    }
}
