/*
 * Origin kinds with explicit values 0 to 3; org_unknown is zero.
 */
namespace NetWeaver2.Engine
{
    public enum NW_OriginFlags
    {
        org_unknown = 0,
        org_string = 1,
        org_float = 2,
        org_logical = 3
    }
}
