/*
 * Pages of a properties view; pvInfo is zero, so it is the default.
 */
namespace NetWeaver2.Engine
{
    public enum TNwPropertiesPageViewType
    {
        pvInfo,
        pvAntes,
        pvDeps,
        pvInflu,
        pvContrib,
        pvDoc,
        pvProperties
    }
}
