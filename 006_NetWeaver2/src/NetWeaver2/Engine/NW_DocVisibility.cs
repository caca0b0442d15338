/*
 * Three documentation visibility levels; public is zero and so is the default.
 */
namespace NetWeaver2.Engine
{
    public enum NW_DocVisibility
    {
        doc_visibility_public,
        doc_visibility_development,
        doc_visibility_private
    };
}
