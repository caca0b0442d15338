/*
 * Roles a document is used in: viewer and editor first, then batch, database and list roles.
 * duViewer is zero, so it is the default.
 */
namespace NetWeaver2.Engine
{
    public enum TNwDocUseType
    {
        duViewer,
        duEditor,
        duTempGroup,
        duBatchCreate,
        duBatchIgnorePersist,
        duBatchIgnoreCond,
        duBatchPrint,
        duBatchRename,
        duDatabaseSetup,
        duDatabaseSelector,
        duDatalist,
        duGoallist,
        duDbMonitor,
        duOverview,
        duFind,
        duModal,
        duDocList,
        duOther,
        duRuntimeEditor
    }
}
