/*
 * Two orders for runtime data; smMostInfluential is zero, so it is the default.
 */
namespace NetWeaver2.Engine
{
    public enum TNwRuntimeDataSortMethod
    {
        smMostInfluential,
        smAsCollected
    }
}
