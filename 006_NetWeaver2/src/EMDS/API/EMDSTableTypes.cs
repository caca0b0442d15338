namespace EMDS.API
{
    /// <summary>
    /// Keys of the tables (and rows) handed to an engine in a DataTableDictionary or DataRowDictionary.
    /// </summary>
    public enum EMDSTableTypes
    {
        input = 1101,
        input_dq = 1102,
        constants = 1103,
        missing_data_influences = 1104,
        results_normalized = 1105,
        results_dd = 1106,
        results_dq = 1107,
        input_stats = 1108,
        results_stats = 1109,
        weights = 1110
    }
}
