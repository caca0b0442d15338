/*
 * Kinds of change to report, from data and links through to deletion and creation.
 */
namespace NetWeaver2.Engine
{
    public enum NW_ChangeType
    {
        changed_data,
        changed_dblink,
        changed_runtime,
        changed_struct,
        changed_name,
        changed_docs,
        changed_delete,
        changed_create
    };
}
