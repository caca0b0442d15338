/*
 * Database back ends as an enum. The values are numbered by position from dbtDBase at zero, so
 * inserting one shifts every later number.
 */
namespace JalveLia.Types
{
    /// <summary>
    /// All possible Database types supported
    /// </summary>
    public enum TDbType
    {
        dbtDBase,
        dbtParadox,
        dbtAccess,
        dbtSql,
        dbtXml,
        dbtExcel,
        dbtDokuWiki,
        dbtXHTML,
        dbtInMemory,
        dbtMSSql,
        dbtPostgres,
        dbtSqlite,
        dbtFireBird,
        dbtInterbase,
        dbtMySql,
        dbtOther3,
        dbtNotAssigned,
        dbtUnknown
    };
}
