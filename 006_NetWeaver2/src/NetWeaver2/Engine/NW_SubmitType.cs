/*
 * Submit outcomes; submit_NotFound is zero, so it is the default value.
 */
namespace NetWeaver2.Engine
{
    public enum NW_SubmitType
    {
        submit_NotFound,
        submit_Cancel,
        submit_Apply,
        submit_OK,
        submit_Clear,
        submit_Skip,
        submit_Ignore,
        submit_Login
    }
}
