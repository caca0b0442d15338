/*
 * Builds and queries the mapping table that links data-source columns to the lowest level criteria
 * of the hierarchy. The list constructor first picks the key and display column names.
 * ConvertParametersToMappingTable then turns each mapping-table parameter into a row and counts
 * the key and display flags, and ValidateAgaintHierarchy checks every criterion block for a mapped
 * column while building a lookup from lowercased column name to HBlockID. The table counts as
 * complete only when validation finds no problem and there is exactly one key field and one
 * display field; otherwise Error holds the collected messages. GetEmptyTable builds a blank
 * template, and the lookup methods read single values back by criterion name.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace LanleVio;

/// <summary>
/// Class to represent the Mapping Table.
/// </summary>
public class ClsMappingTable
{
    /// <summary>
    /// If there is more than 1 display field, uses the last one
    /// </summary>
    public string DbFieldDisplay;
    /// <summary>
    /// Name of the key column; it also names the first column of the table built from parameters.
    /// </summary>
    public string DbFieldKey;
    /// <summary>
    /// Becomes true only after a parameter list passes validation with one key field and one
    /// display field.
    /// </summary>
    public bool IsMappingTableComplete;
    public EMDSErrorInfo Error = new();
    #region Tags
    public string TagDatabaseTypes = "DatabaseTypes";

    public string TagDataRequirements = "DataRequirements";

    public string TagDataSourcesFieldNames = "DataSourcesFieldNames";

    public string TagDefaultValue = "DefaultValue";

    /// <summary>
    /// Matches the suffix GetEmptyTable appends to an HBlockID to form a criterion's model field
    /// name, so HBlockID 12 gives 12__.
    /// </summary>
    internal string TagHBlockXSuffix = "__";

    public string TagIsDisplayField = "IsDisplayField";

    public string TagIsKeyField = "IsKeyField";

    public string TagIsNetweaverAlias = "IsNetweaverAlias";

    public string TagMisc = "Misc";

    public string TagModelFieldId = "ModelFieldID";

    public string TagModelFieldName = "ModelFieldName";

    /// <summary>
    /// Name of the row-number column that GetEmptyTable uses as primary key and
    /// GetXDisplayFieldNameDByLcName reads.
    /// </summary>
    public string TagOid = "ogc_fid";

    public string TagSourceTableName = "SourceTableName";

    public string TagWorkflowTaskDetailOid = "WorkflowTaskDetailOID";
    #endregion
    #region Public methods
    /// <summary>
    /// Leaves an empty named table and an empty lookup, with the table marked incomplete.
    /// </summary>
    public ClsMappingTable()
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        MappingTable = new("MappingTable");
        IsMappingTableComplete = false;
        HBlockIdLookUp = new Dictionary<string, int>();
        DbFieldDisplay = "";
        DbFieldKey = "";
    }

    /// <summary>
    /// Constructor
    /// creates the Mapping Table (datatable) from the emds parameter list
    /// </summary>
    /// <param name="emdsValnevikParameters"></param>
    /// <param name="pLChblocks"></param>
    internal ClsMappingTable(List<EMDSParameter_VALNEVIK> emdsValnevikParameters, List<ClsHBlock> pLChblocks)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        int llccount = pLChblocks.Count;
        int keyFieldCount = 0;
        int displayFieldCount = 0;
        string strErrrMsg = "";
        // Neither field has an initializer, so both are still null here and both scans run over
        // all parameters of any type. When several parameters carry a flag, the last one's column
        // name is kept.
        if (DbFieldKey == null)
        {
            foreach (EMDSParameter_VALNEVIK p in emdsValnevikParameters)
            {
                if (p.IsKeyField)
                {
                    DbFieldKey = p.ColumnName;
                }
            }
        }

        if (DbFieldDisplay == null)
        {
            foreach (EMDSParameter_VALNEVIK p in emdsValnevikParameters)
            {
                if (p.IsDisplayField)
                {
                    DbFieldDisplay = p.ColumnName;
                }
            }
        }

        // Both names are passed by ref. The key name first labels the table's first column, and
        // then both names are overwritten by the last flagged mapping-table row, if there is one.
        MappingTable = ConvertParametersToMappingTable(emdsValnevikParameters, ref keyFieldCount, ref displayFieldCount, ref DbFieldKey, ref DbFieldDisplay);
        // If the conversion failed, validation is skipped, HBlockIdLookUp stays null and the table
        // stays incomplete.
        if (Error.ErrorNumber == 0)
        {
            HBlockIdLookUp = ValidateAgaintHierarchy(MappingTable, pLChblocks, ref strErrrMsg);
            // Example: two key fields and one display field give a key count of 2, so the table is
            // incomplete even when every criterion is mapped.
            if (strErrrMsg == "" && keyFieldCount == 1 && displayFieldCount == 1)
            {
                IsMappingTableComplete = true;
            }
            else
            {
                // Messages are joined without separators, and the "incomplete" prefix is added
                // only when validation reported something.
                string sErr = "";
                if (strErrrMsg != "")
                {
                    sErr = "Mapping table is incomplete -- " + strErrrMsg;
                }

                if (keyFieldCount == 0)
                {
                    sErr += "Mapping table has no unique Key field specified.";
                }

                if (keyFieldCount > 1)
                {
                    sErr += "Mapping table has more than one  unique Key field specified.";
                }

                if (displayFieldCount == 0)
                {
                    sErr += "Mapping table has no display field specified.";
                }

                if (displayFieldCount > 1)
                {
                    sErr += "Mapping table has more than one display field specified.";
                }

                // The combined text becomes the detail of a not-ready error that replaces any
                // earlier Error.
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotreadyMappingtableIssueS3, "clsMappingTable constructor", sErr, "resubmit complete mapping table");
                IsMappingTableComplete = false;
            }
        }
    }

    public DataTable MappingTable { get; set; }

    /// <summary>
    /// Property HBlockIDLookUp
    /// the Key value pair of the string and HBlockID
    /// </summary>
    public IDictionary<string, int> HBlockIdLookUp { get; set; }
    #endregion
    #region Protected PRocedures
    /// <summary>
    /// Converts the list of emds parameters to a single data table (mapping table)
    /// </summary>
    /// <param name="emdsValnevikParameters"></param>
    /// <returns></returns>
    internal DataTable ConvertParametersToMappingTable(List<EMDSParameter_VALNEVIK> emdsValnevikParameters, ref int keyFieldCount, ref int displayFieldCount, ref string keyFieldName, ref string displayFieldName)
    {
        // Builds thirteen columns whose order matches the dr[0] to dr[12] indexes below, so
        // inserting or reordering a column shifts every row value.
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        DataTable dtMappingtable = new();
        try
        {
            dtMappingtable.Columns.Add(new DataColumn(keyFieldName, System.Type.GetType("System.Int32")));
            dtMappingtable.Columns.Add(new DataColumn("SourceTableName", System.Type.GetType("System.String")));
            dtMappingtable.Columns.Add(new DataColumn("ModelFieldName", System.Type.GetType("System.String")));
            dtMappingtable.Columns.Add(new DataColumn("ModelFieldID", System.Type.GetType("System.Int32")));
            dtMappingtable.Columns.Add(new DataColumn("Misc", System.Type.GetType("System.String")));
            dtMappingtable.Columns.Add(new DataColumn("IsNetweaverAlias", System.Type.GetType("System.Boolean")));
            dtMappingtable.Columns.Add(new DataColumn("IsKeyField", System.Type.GetType("System.Boolean")));
            dtMappingtable.Columns.Add(new DataColumn("IsDisplayField", System.Type.GetType("System.Boolean")));
            dtMappingtable.Columns.Add(new DataColumn("DefaultValue", System.Type.GetType("System.String")));
            dtMappingtable.Columns.Add(new DataColumn("DatabaseTypes", System.Type.GetType("System.Int32")));
            dtMappingtable.Columns.Add(new DataColumn("DataSourcesFieldNames", System.Type.GetType("System.String")));
            dtMappingtable.Columns.Add(new DataColumn("DataRequirements", System.Type.GetType("System.String")));
            dtMappingtable.Columns.Add(new DataColumn("WorkflowTaskID", System.Type.GetType("System.Int32")));
            // Counts are kept locally and copied to the ref parameters only after the loop, so a
            // failure partway through leaves the caller's counts unchanged.
            int keyFieldsFound = 0;
            int displayFieldsFound = 0;
            foreach (EMDSParameter_VALNEVIK p in emdsValnevikParameters)
            {
                // Only mapping-table parameters become rows; other parameter types are skipped.
                if (p.ParemType == cdpparamtypes.cdppt_mappingtable)
                {
                    DataRow dr = dtMappingtable.NewRow();
                    // HBlockID fills both the key column and ModelFieldID; ValidateAgaintHierarchy
                    // later matches rows on ModelFieldID.
                    dr[0] = p.HBlockID;
                    dr[1] = p.ColumnName;
                    dr[2] = p.modelTopicName;
                    dr[3] = p.HBlockID;
                    dr[4] = string.Empty;
                    dr[5] = false;
                    dr[6] = p.IsKeyField;
                    if (p.IsKeyField)
                    {
                        keyFieldsFound += 1;
                        keyFieldName = p.ColumnName;
                    }

                    dr[7] = p.IsDisplayField;
                    if (p.IsDisplayField)
                    {
                        displayFieldsFound += 1;
                        displayFieldName = p.ColumnName;
                    }

                    dr[8] = string.Empty;
                    // Every row is typed as Varcharmax, whatever the parameter holds.
                    dr[9] = (int)(EmdsDataType.Varcharmax); // DT_Varcharmax
                    // The column name is stored twice, as SourceTableName and as
                    // DataSourcesFieldNames; validation reads DataSourcesFieldNames as the lookup
                    // key.
                    dr[10] = p.ColumnName;
                    dr[11] = string.Empty;
                    dr[12] = p.WorkflowTaskID;
                    dtMappingtable.Rows.Add(dr);
                }
            }

            keyFieldCount = keyFieldsFound;
            displayFieldCount = displayFieldsFound;
        }
        catch (Exception ex)
        {
            // On failure, Error is set and the partly filled table is still returned; the
            // constructor checks Error before validating.
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
        }

        return dtMappingtable;
    }


    /// <summary>
    /// For each criterion block, scans every row and collects the rows whose ModelFieldID matches,
    /// so a block mapped by two different columns gets two lookup entries with the same HBlockID.
    /// Example: block 7 mapped to column Slope gives the key slope with value 7, while block 8 with
    /// no row adds a no-matching-column message. Rows whose ModelFieldID belongs to no block are
    /// never reported. Problems come back through sErrorMsg, which is empty when all blocks match.
    /// </summary>
    internal IDictionary<string, int> ValidateAgaintHierarchy(DataTable dtMt, List<ClsHBlock> hblocks, ref string sErrorMsg)
    {
        IDictionary<string, int> dictIdLookup = new Dictionary<string, int>();
        string sErr = string.Empty;
        foreach (ClsHBlock lc in hblocks)
        {
            bool bFound = false;
            string hbName = lc.Name;
            int hblockid = lc.HbLockId;
            foreach (DataRow dr in dtMt.Rows)
            {
                string sKeyField = dr[TagDataSourcesFieldNames].ToString();
                // A null or non-numeric ModelFieldID fails TryParse, and the row counts as no
                // match.
                if (int.TryParse(dr[TagModelFieldId].ToString(), out int tbid) && hblockid == tbid)
                {
                    bFound = true;
                    // A repeated column name, for example two rows with the same column for one
                    // criterion, or names differing only in case, is reported rather than added.
                    string sLookupKey = sKeyField.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    if (dictIdLookup.ContainsKey(sLookupKey))
                    {
                        sErr = sErr + "Column " + sKeyField + " is mapped more than once.  \n";
                    }
                    else
                    {
                        dictIdLookup.Add(sLookupKey, hblockid);
                    }
                }
            }

            if (!bFound)
            {
                sErr = sErr + "There is no matching column for Lowest criterion " + hbName + " with HBlockID  " + hblockid.ToString() + ".  \n";
            }
        }

        sErrorMsg = sErr;
        return dictIdLookup;
    }

    /// <summary>
    /// Builds an empty mapping table, optionally with rows for the alternative fields and the lowest level criteria.
    /// </summary>
    /// <param name="llcHblocks"></param>
    /// <returns></returns>
    internal DataTable GetEmptyTable(List<ClsHBlock> llcHblocks, bool includeLlCs = true)
    {
        // ClsResult is created only for its tag names, so the alternative rows use the same field
        // names as the result records.
        DataTable ret = new("VALNEVIKMappingTable");
        ClsResult r = new();
        try
        {
            DataColumn[] columns =
            {
                new(TagOid, typeof(int)),
                new(TagSourceTableName, typeof(string)),
                new(TagModelFieldName, typeof(string)),
                new(TagModelFieldId, typeof(int)),
                new(TagMisc, typeof(string)),
                new(TagIsNetweaverAlias, typeof(System.Boolean)),
                new(TagIsKeyField, typeof(bool)),
                new(TagIsDisplayField, typeof(bool)),
                new(TagDefaultValue, typeof(string)),
                new(TagDatabaseTypes, typeof(string)),
                new(TagDataSourcesFieldNames, typeof(string)),
                new(TagDataRequirements, typeof(string)),
                new(TagWorkflowTaskDetailOid, typeof(int))
            };
            ret.Columns.AddRange(columns);
            // The row-number column is the primary key, so the numbers 0, 1 and lli + 2 below must
            // stay distinct.
            ret.PrimaryKey = new DataColumn[] { ret.Columns[0] };
            if (includeLlCs)
            {
                // Row 0 is the alternative name, flagged as the display field. Row 1 is the
                // alternative index, typed Bigint and flagged as the key field.
                ret.Rows.Add(new object[]
                {
                    0, null, r.TagAltName, null, null, null, null, true, null, ((int)EmdsDataType.Varcharmax).ToString(), null, null, null
                });
                ret.Rows.Add(new object[]
                    { 1, null, r.TagAltIndex, null, null, null, true, null, null, ((int)EmdsDataType.Bigint).ToString(), null, null, null });
                // Each criterion follows in list order. Example: blocks with HBlockID 5 and 9
                // become rows 2 and 3, with model field names 5__ and 9__, ModelFieldID 5 and 9,
                // and the trimmed block name in Misc.
                for (int lli = 0; lli < llcHblocks.Count; lli++)
                {
                    ClsHBlock hb = llcHblocks[lli];
                    ret.NewRow();
                    ret.Rows.Add(new object[]
                    {
                        lli + 2, null, hb.HbLockId.ToString() + "__", hb.HbLockId, hb.Name.Trim(), null,
                        null, null, null, ((int)EmdsDataType.Varcharmax).ToString(), null, null, null
                    });
                }
            }

            return ret;
        }
        catch (Exception ex)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
            // On failure, Error is set and a copy of whatever was built so far is returned.
            return ret.Copy();
        }
    }
    #endregion

    #region AltID Functions
    /// <summary>
    /// Returns the data source field name mapped to the given lowest level criterion name.
    /// </summary>
    /// <param name="lcName"></param>
    /// <returns></returns>
    public string GetAltXidFieldNameByLcName(string lcName)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        try
        {
            // Builds a DataTable.Select filter on ModelFieldName, doubling single quotes so a name
            // containing an apostrophe stays one literal. The first match's DataSourcesFieldNames
            // is returned, and no match throws on [0] and lands in the catch.
            return MappingTable.Select(TagModelFieldName + "='" + lcName.Replace("'", "''") + "'")[0][TagDataSourcesFieldNames].ToString();
        }
        catch (Exception ex)
        {
            // Any failure, including no match or a null name, returns an empty string with a
            // not-found Error, so callers test for empty or check Error.
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "clsMappingTable.GetAltXIDByLCName", "LCName=" + lcName, "Returns the OID for an alternative. Specific Error: " + ex.Message);
            return "";
        }
    }
    /// <summary>
    /// Returns the OID value mapped to the given lowest level criterion name.
    /// </summary>
    /// <param name="lcName"></param>
    /// <returns></returns>
    public string GetXDisplayFieldNameDByLcName(string lcName)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        try
        {
            // Uses the same filter but returns the row-number column value from the first match; a
            // table without that column also ends in the catch.
            return MappingTable.Select(TagModelFieldName + "='" + lcName.Replace("'", "''") + "'")[0][TagOid].ToString();
        }
        catch (Exception ex)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "clsMappingTable.GetAltXIDByLCName", "LCName=" + lcName, "Returns the OID for an alternative. Specific Error: " + ex.Message);
            return "";
        }
    }
    #endregion
    /// <summary>
    /// Type codes stored in the DatabaseTypes column, as an int in the parameter-built table and as
    /// text in GetEmptyTable.
    /// </summary>
    internal enum EmdsDataType
    {
        Unknown = 0,
        Varcharmax = 1,
        Bigint = 2,
        Bit = 3,
        Double = 4,
    }
}
