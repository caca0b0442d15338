/*
 * Evaluates a NetWeaver knowledgebase once per row of an input DataTable and writes each output
 * topic's value into a results table, plus optional data dissatisfaction, data quality,
 * missing-data influence and summary statistics tables. The order of use is: constructor, then
 * InitializeProcessing, then ProcessAll, then FinalizeProcessing. InitializeProcessing makes one
 * knowledgebase copy per thread and builds parallel lists indexed by thread: node lists, linked
 * table infos and statistics aggregators. ProcessAll hands rows to ThreadCount pool threads
 * through a shared counter, and each thread works only on its own copy and lists.
 * FinalizeProcessing merges every thread's aggregators into thread 0's and writes one statistics
 * row per topic.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using EMDS.API;
using NetWeaver2.Engine;

namespace NetWeaver2.Engine;

/// <summary>
/// Holds the state for one batch run; the tables are shared by all threads, while the per-thread
/// lists are reached by a thread index from 0 to ThreadCount - 1.
/// </summary>
public class EMDSNetWeaverBatchProcessor
{
    private readonly DataTable fConstantsTable;
    private readonly DataTable fDDTable;

    private readonly NetWeaverEngine fEngine;
    private readonly DataTable fInfluencesTable;
    private readonly DataTable fInputDQTable;
    private readonly EMDSParameters fInputParameters;
    private readonly DataTable fInputStatsTable;
    private readonly DataTable fInputTable;
    private readonly DKnowledgeBase fKB;
    private readonly DataTable fOutputDQTable;
    private readonly EMDSParameters fOutputParameters;
    private readonly DataTable fOutputStatsTable;
    private readonly DataTableDictionary fTables;
    private readonly DataTable fWeightsTable;
    private readonly DataTable fXXTable;
    /// <summary>
    /// Column positions in the dissatisfaction, influences, output data quality and normalized
    /// results tables. Entry i belongs to output topic i, or for influences to input parameter i,
    /// and all threads share them because the tables are shared.
    /// </summary>
    private List<int> fDDColumnIndex;
    private List<int> fInfluencesColumnIndex;
    private List<TDbTableInfo> fInputDQTableInfos;
    /// <summary>
    /// Thread 0's aggregator lists; PopulateStatsTables merges the other threads' lists into these
    /// and reads the totals from them.
    /// </summary>
    private NWInputTopicAggregatorList fInputStats;
    private List<NWInputTopicAggregatorList> fInputStatsList;
    private List<TDbTableInfo> fInputTableInfos;
    /// <summary>
    /// One node list per knowledgebase copy. Within each list, entry i is the topic of
    /// fInputParameters[i], so the same index addresses the same topic in every thread.
    /// </summary>
    private List<DBossNodeList> fInputTopicsList;
    /// <summary>
    /// Knowledgebase copies loaded from fKB, one per thread. Evaluation happens only on these
    /// copies, never on fKB itself.
    /// </summary>
    private List<DKnowledgeBase> fKBList;
    private List<int> fOutputDQColumnIndex;
    private NWOutputTopicAggregatorList fOutputStats;

    private List<NWOutputTopicAggregatorList> fOutputStatsList;
    private List<DBossNodeList> fOutputTopicsList;
    private List<int> fXXColumnIndex;

    private int nInputRows; //# input rows in input table

    /// <summary>
    /// Splits the parameters into input and output sets and looks up the tables by their
    /// EMDSTableTypes key. A parameter flagged as both input and output goes into both sets.
    /// </summary>
    public EMDSNetWeaverBatchProcessor(NetWeaverEngine engine, EMDSParameters parameters, DataTableDictionary tables)
    {
        ThreadCount = Environment.ProcessorCount;
        fEngine = engine;
        fKB = engine.KB;
        fTables = tables;
        fInputParameters = new EMDSParameters();
        fOutputParameters = new EMDSParameters();
        // A null parameter collection leaves both sets empty, so the run links and evaluates no
        // topics.
        if (parameters != null)
            foreach (EMDSParameter parameter in parameters)
            {
                if (parameter.IsInput)
                    fInputParameters.Add(parameter);
                if (!parameter.IsOutput)
                {
                }
                else
                {
                    fOutputParameters.Add(parameter);
                }
            }

        if (fTables == null)
            throw new NetWeaverEngineException("DataTables not assigned.");

        // Only the input table and the normalized results table are required. Any other table that
        // is missing leaves its field null, and every later step checks for null before using it.
        if (!fTables.TryGetValue((int)EMDSTableTypes.input, out fInputTable))
            throw new NetWeaverEngineException("Input DataTable not assigned.");
        if (!fTables.TryGetValue((int)EMDSTableTypes.results_normalized, out fXXTable))
            throw new NetWeaverEngineException("Output DataTable not assigned.");
        fTables.TryGetValue((int)EMDSTableTypes.constants, out fConstantsTable);
        fTables.TryGetValue((int)EMDSTableTypes.input_dq, out fInputDQTable);
        fTables.TryGetValue((int)EMDSTableTypes.missing_data_influences, out fInfluencesTable);
        fTables.TryGetValue((int)EMDSTableTypes.results_dd, out fDDTable);
        fTables.TryGetValue((int)EMDSTableTypes.results_dq, out fOutputDQTable);
        fTables.TryGetValue((int)EMDSTableTypes.input_stats, out fInputStatsTable);
        fTables.TryGetValue((int)EMDSTableTypes.results_stats, out fOutputStatsTable);
        fTables.TryGetValue((int)EMDSTableTypes.weights, out fWeightsTable);
    }

    /// <summary>
    /// Defaults to the processor count. It must be set before InitializeProcessing, because
    /// LoadModel and PrepStats create exactly ThreadCount copies and aggregator lists, and
    /// ProcessAll and PopulateStatsTables index those lists up to ThreadCount - 1.
    /// </summary>
    public int ThreadCount { get; set; }

    /// <summary>
    /// Writes statistics only after ProcessAll has finished, since it merges the per-thread
    /// aggregators that ProcessRow filled.
    /// </summary>
    public void FinalizeProcessing()
    {
        if (fInputStatsTable != null || fOutputStatsTable != null)
            PopulateStatsTables();
    }

    /// <summary>
    /// Grows the table with blank rows up to iRow so threads finishing rows out of order can each
    /// write to their own row index. The lock covers the growth and the read of Rows.
    /// </summary>
    private static DataRow GetResultRow(DataTable table, int iRow)
    {
        lock (table)
        {
            while (iRow >= table.Rows.Count)
                table.Rows.Add(table.NewRow());
            return table.Rows[iRow];
        }
    }

    private static DataRow GetRow(DataTable table, int iRow)
    {
        lock (table)
        {
            while (iRow >= table.Rows.Count)
                table.Rows.Add(table.NewRow());
        }

        return table.Rows[iRow];
    }

    /// <summary>
    /// Setting Progress to -1 marks the stage before any row has run. The steps must stay in this
    /// order: the copies must exist before constants are set, and output topics and input links
    /// must exist before PrepStats sizes aggregators from their node lists.
    /// </summary>
    public void InitializeProcessing()
    {
        fEngine.Progress = -1;
        LoadModel();
        if (fKBList != null)
            foreach (var kb in fKBList)
                kb.CloseDbCfg();
        SetConstants();
        SetOutputTopics();
        LinkModelToInputs();
        PrepStats();
    }

    //link tables to the model
    private void LinkModelToInputs()
    {
        // These lists are rebuilt on each call, with one entry added per knowledgebase copy in
        // fKBList order, so entry i matches thread i.
        fInputTableInfos = new List<TDbTableInfo>();
        fInputDQTableInfos = new List<TDbTableInfo>();
        fInputTopicsList = new List<DBossNodeList>();
        if (fInfluencesTable != null) fInfluencesColumnIndex = new List<int>();

        if (fKBList != null)
            foreach (var kb in fKBList)
            {
                // Each copy gets its own in-memory database. The input table is added first and
                // the DQ table second, which is why the linking loop below can fetch them as
                // GetDbTable(0) and GetDbTable(1).
                var memDbInfo = kb.AddDb("%memory%", false);
                var inputTableInfo = kb.AddDbTable(memDbInfo, fInputTable.TableName, fInputTable);
                fInputTableInfos.Add(inputTableInfo);
                if (fInputDQTable != null)
                {
                    var inputDQTableInfo = kb.AddDbTable(memDbInfo, fInputDQTable.TableName, fInputDQTable);
                    fInputDQTableInfos.Add(inputDQTableInfo);
                }

                fInputTopicsList.Add(new DBossNodeList());
            }


        if (fInputParameters != null)
            foreach (var parameter in fInputParameters)
            {
                var topicName = parameter.modelTopicName;
                var columnName = parameter.ColumnName;
                if (fInputTable.Columns.IndexOf(columnName) < 0)
                    throw new NetWeaverEngineException("Could not find column \"" + columnName + "\" for topic \"" +
                                                       topicName + "\" in input table \"" + fInputTable.TableName + "\".");
                if (fInputDQTable != null && fInputDQTable.Columns.IndexOf(columnName) < 0)
                    throw new NetWeaverEngineException("Could not find column \"" + columnName + "\" for topic \"" +
                                                       topicName + "\" in input data quality table \"" + fInputDQTable.TableName + "\".");
                int i;
                if (fInfluencesTable != null)
                {
                    i = fInfluencesTable.Columns.IndexOf(columnName);
                    if (i < 0)
                        throw new NetWeaverEngineException("Could not find column \"" + columnName + "\" for topic \"" +
                                                           topicName + "\" in missing data influences table \"" +
                                                           fInfluencesTable.TableName + "\".");
                    fInfluencesColumnIndex.Add(i);
                }

                // Every copy links the same topic name to the same input column. The copy at index
                // i appends to fInputTopicsList[i], keeping topic order identical across threads.
                for (i = 0; i < fKBList.Count; ++i)
                {
                    var kb = fKBList[i];
                    var node = kb.GetNamedObject(topicName);
                    if (node == null)
                        throw new NetWeaverEngineException("Could not locate output topic \"" + topicName +
                                                           "\" in the knowledgebase.");
                    fInputTopicsList[i].Add(node);
                    var linkInfo = node.DbLink;
                    linkInfo.table = kb.GetDbTable(0);
                    linkInfo.field = fInputTable.Columns[columnName];
                    if (fInputDQTable != null)
                    {
                        linkInfo.dataQualityTable = kb.GetDbTable(1);
                        linkInfo.dataQualityField = fInputDQTable.Columns[columnName];
                    }
                }
            }

        // The tables opened on their first row before the topics were linked; off record, every
        // later move to a row applies it, the first row included.
        foreach (var tableInfo in fInputTableInfos)
            tableInfo.MoveTo(0);
    }

    /// <summary>
    /// Saves fKB once to a memory stream and opens as many copies from those bytes as are needed to
    /// reach ThreadCount. If enough copies already exist from an earlier call, it reuses them and
    /// loads nothing.
    /// </summary>
    private void LoadModel()
    {
        if (fKBList == null || fKBList.Count < ThreadCount)
        {
            if (fKBList == null)
                fKBList = new List<DKnowledgeBase>();
            Stream stream = new MemoryStream();
            try
            {
                fKB.SaveKbToStream(ref stream);
                for (var i = fKBList.Count; i < ThreadCount; ++i)
                {
                    // Every copy reads the saved bytes from a stream of its own, because opening
                    // closes the stream it reads.
                    fKBList.Add(DSession.OpenKnowledgeBaseFromStream(new MemoryStream(((MemoryStream)stream).ToArray())));
                }
            }
            finally
            {
                stream.Close();
            }
        }

        // Guards the invariant that each thread index has a copy to use.
        if (fKBList.Count < ThreadCount)
            throw new NetWeaverEngineException("Failed to load NetWeaver KnowledgeBase.");
    }

    /// <summary>
    /// Returns the named column, adding it when it is absent; typeName is the short name of a
    /// System type, for example "Double" for System.Double.
    /// </summary>
    public static DataColumn GetColumn(DataTable table, string name, string typeName)
    {
        var column = table.Columns[name];
        if (column == null)
            column = table.Columns.Add(name, Type.GetType("System." + typeName));
        if (column == null)
            throw new NetWeaverEngineException("Could not find or add DataColumn " + name + " for table " +
                                               table.TableName + ".");
        // Nullable columns let a statistics row leave a cell empty, such as the dissatisfaction
        // mean when no dissatisfaction table exists.
        column.AllowDBNull = true;
        return column;
    }

    private void PopulateStatsTables()
    {
        if (fInputStatsTable != null && fInputStats != null)
        {
            var columnColumn = GetColumn(fInputStatsTable, "Column Name", "String");
            var topicColumn = GetColumn(fInputStatsTable, "topic", "String");
            var minColumn = GetColumn(fInputStatsTable, "min", "Double");
            var maxColumn = GetColumn(fInputStatsTable, "max", "Double");
            var meanColumn = GetColumn(fInputStatsTable, "mean", "Double");
            var stdDevColumn = GetColumn(fInputStatsTable, "stdDev", "Double");

            for (var iInput = 0; iInput < fInputStats.Count; ++iInput)
            {
                var topicStats = fInputStats[iInput].XX;
                var influenceStats = fInputStats[iInput].Influence;
                // Thread 0's aggregator absorbs threads 1 to ThreadCount - 1. With 4 threads, for
                // example, threads 1, 2 and 3 are assimilated, so the written min, max, mean and
                // deviation cover every row processed.
                for (var iThread = 1; iThread < ThreadCount; ++iThread)
                {
                    topicStats.Assimilate(fInputStatsList[iThread][iInput].XX);
                    influenceStats.Assimilate(fInputStatsList[iThread][iInput].Influence);
                }

                // One statistics row per input parameter, in parameter order, named by the column
                // and by thread 0's topic node.
                var row = fInputStatsTable.NewRow();
                row[columnColumn] = fInputParameters[iInput].ColumnName;
                row[topicColumn] = fInputTopicsList[0][iInput].GetName();
                row[minColumn] = topicStats.Min;
                row[maxColumn] = topicStats.Max;
                row[meanColumn] = topicStats.Average;
                row[stdDevColumn] = topicStats.StdDeviation;
                fInputStatsTable.Rows.Add(row);
            }
        }

        if (fOutputStatsTable != null)
        {
            var columnColumn = GetColumn(fOutputStatsTable, "Column Name", "String");
            var topicColumn = GetColumn(fOutputStatsTable, "Topic Name", "String");
            var minColumn = GetColumn(fOutputStatsTable, "min", "Double");
            var maxColumn = GetColumn(fOutputStatsTable, "max", "Double");
            var meanColumn = GetColumn(fOutputStatsTable, "mean", "Double");
            var stdDevColumn = GetColumn(fOutputStatsTable, "stdDev", "Double");
            var dduColumn = GetColumn(fOutputStatsTable, "data dissatisfaction mean", "Double");
            var dqColumn = GetColumn(fOutputStatsTable, "data quality mean", "Double");

            // Same merge as the input loop. The dissatisfaction and quality means are merged and
            // written only when their results tables exist, so without those tables the matching
            // cells stay DBNull.
            for (var iOutput = 0; iOutput < fOutputStats.Count; ++iOutput)
            {
                var topicStats = fOutputStats[iOutput].XX;
                for (var iThread = 1; iThread < ThreadCount; ++iThread)
                {
                    topicStats.Assimilate(fOutputStatsList[iThread][iOutput].XX);
                }

                var row = fOutputStatsTable.NewRow();
                row[columnColumn] = fOutputParameters[iOutput].ColumnName;
                row[topicColumn] = fOutputTopicsList[0][iOutput].GetName();
                row[minColumn] = topicStats.Min;
                row[maxColumn] = topicStats.Max;
                row[meanColumn] = topicStats.Average;
                row[stdDevColumn] = topicStats.StdDeviation;
                if (fDDTable != null)
                {
                    var dissatisfaction = fOutputStats[iOutput].DD;
                    for (var iThread = 1; iThread < ThreadCount; ++iThread)
                        dissatisfaction.Assimilate(fOutputStatsList[iThread][iOutput].DD);
                    row[dduColumn] = dissatisfaction.Average;
                }

                if (fOutputDQTable != null)
                {
                    var dataQuality = fOutputStats[iOutput].DQ;
                    for (var iThread = 1; iThread < ThreadCount; ++iThread)
                        dataQuality.Assimilate(fOutputStatsList[iThread][iOutput].DQ);
                    row[dqColumn] = dataQuality.Average;
                }

                fOutputStatsTable.Rows.Add(row);
            }
        }
    }

    //initialize value for input and output stats.
    private void PrepStats()
    {
        // Without an influences table the input aggregators are never created, so
        // FinalizeProcessing writes no input statistics rows.
        if (fInputStatsTable != null && fInfluencesTable != null)
        {
            fInputStatsList = new List<NWInputTopicAggregatorList>();
            for (var i = 0; i < ThreadCount; ++i)
            {
                var list = new NWInputTopicAggregatorList();
                // The loop only counts nodes: it adds one fresh aggregator per topic in thread i's
                // list, so aggregator j lines up with topic j.
                for (var j = fInputTopicsList[i].Count - 1; j >= 0; --j)
                    list.Add(new NWInputTopicAggregator());
                fInputStatsList.Add(list);
            }

            fInputStats = fInputStatsList[0];
        }

        if (fOutputStatsTable != null)
        {
            fOutputStatsList = new List<NWOutputTopicAggregatorList>();
            for (var i = 0; i < ThreadCount; ++i)
            {
                var list = new NWOutputTopicAggregatorList();
                for (var j = fOutputTopicsList[i].Count - 1; j >= 0; --j)
                    list.Add(new NWOutputTopicAggregator());
                fOutputStatsList.Add(list);
            }

            fOutputStats = fOutputStatsList[0];
        }
    }

    //perform the evaluations
    public void ProcessAll()
    {
        nInputRows = fInputTable.Rows.Count;
        fEngine.Progress = 0;
        // In the threaded path, each queued work item pulls row numbers from one shared counter
        // until it passes the last row. The calling thread then blocks until the last work item
        // signals that it has finished.
        if (ThreadCount != 1)
        {
            var nThreadsRunning = ThreadCount;
            var nextRowToProcess = 0;
            var nextThreadNum = 0;
            using (var exitEvent = new ManualResetEvent(false))
            {
                var inputRows = nInputRows; // Capture for lambda
                var exitEventLocal = exitEvent;
                for (var iThread = ThreadCount - 1; iThread >= 0; --iThread)
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        // Each work item claims a distinct thread number from 0 to ThreadCount -
                        // 1, which picks its knowledgebase copy, node lists, table infos and
                        // aggregators. No two threads ever evaluate the same copy.
                        var threadToProcess = Interlocked.Increment(ref nextThreadNum) - 1;
                        while (true)
                        {
                            // Interlocked.Increment returns the new value, so subtracting 1 gives
                            // each caller a unique row. With 3 rows, callers receive 0, 1 and 2,
                            // and the fourth gets 3 and stops.
                            var rowToProcess = Interlocked.Increment(ref nextRowToProcess) - 1;
                            if (rowToProcess >= inputRows)
                                break;
                            ProcessRow(threadToProcess, rowToProcess);
                            // Progress is a percentage from the row just finished; for example,
                            // row 124 of 250 gives 125 * 100 / 250 = 50.
                            fEngine.Progress = (rowToProcess + 1) * 100 / inputRows;
                        }

                        // The work item that brings the running count to zero sets the event,
                        // releasing WaitOne below.
                        if (Interlocked.Decrement(ref nThreadsRunning) == 0) exitEventLocal.Set();
                    });

                exitEvent.WaitOne();
            }
        }
        else
        {
            // The single-thread path uses copy 0 and processes rows in order. With no input rows
            // the loop never runs, so no division by zero occurs.
            for (var i = 0; i < nInputRows; ++i)
            {
                ProcessRow(0, i);
                fEngine.Progress = 100 * (i + 1) / nInputRows;
            }
        }
    }

    //perform the evaluations for a given input row.
    private void ProcessRow(int iThread, int iRow)
    {
        double v, dd = 0;
        if (fInputDQTableInfos != null && fInputDQTable != null)
            fInputDQTableInfos[iThread].MoveTo(iRow + 1);
        fInputTableInfos[iThread].MoveTo(iRow + 1);
        var weight = 1.0;
        // Each row's weight is read from column 0 of the weights table at the same row index. If
        // the text does not parse, double.TryParse sets weight to 0, so that row adds nothing to
        // the weighted statistics.
        if (fWeightsTable != null)
            double.TryParse(fWeightsTable.Rows[iRow][0].ToString(), out weight);

        var inputNodes = fInputTopicsList[iThread];
        var outputNodes = fOutputTopicsList[iThread];
        NWOutputTopicAggregatorList outputStats = null;
        NWInputTopicAggregatorList inputStats = null;
        if (fOutputStatsTable != null)
            outputStats = fOutputStatsList[iThread];
        if (fInputStatsList != null)
            inputStats = fInputStatsList[iThread];

        // Result rows are created on demand because threads may finish rows out of order. For
        // example, row 7 can be written before row 5, which leaves row 5 blank until its thread
        // arrives.
        var xxRow = GetResultRow(fXXTable, iRow);
        DataRow ddRow = null, dqRow = null, influenceRow = null;
        if (fDDTable != null) ddRow = GetResultRow(fDDTable, iRow);
        if (fOutputDQTable != null) dqRow = GetResultRow(fOutputDQTable, iRow);
        if (fInfluencesTable != null) influenceRow = GetResultRow(fInfluencesTable, iRow);
        for (var i = 0; i < outputNodes.Count; ++i)
        {
            var outputNode = outputNodes[i];
            v = outputNode.Evaluate();
            // Each cell write locks the same table object that GetResultRow locks, so writes from
            // different threads into one DataTable never overlap.
            lock (fXXTable)
            {
                xxRow[fXXColumnIndex[i]] = v;
            }

            if (fOutputStatsTable != null)
                outputStats[i].XX.Accumulate(v, weight);
            if (ddRow != null)
            {
                dd = outputNode.DataDissatisfaction();
                // Negative dissatisfaction values are clamped to 0 before they are stored and
                // accumulated.
                if (dd < 0)
                    dd = 0;
                lock (fDDTable)
                {
                    ddRow[fDDColumnIndex[i]] = dd;
                }

                if (fOutputStatsTable != null)
                    outputStats[i].DD.Accumulate(dd, weight);
            }

            if (dqRow != null)
            {
                var dq = outputNode.DataQuality;
                lock (fOutputDQTable)
                {
                    dqRow[fOutputDQColumnIndex[i]] = dq;
                }

                if (fOutputStatsTable != null)
                    outputStats[i].DQ.Accumulate(dq, weight);
            }
        }

        for (var i = 0; i < inputNodes.Count; ++i)
        {
            v = 0;
            if (fInfluencesTable != null)
            {
                // An input topic's influence is the sum of GetImpact over all of this thread's
                // output nodes. With no output topics it stays 0.
                if (outputNodes != null)
                    foreach (var node in outputNodes)
                        v += inputNodes[i].GetImpact(node);
                lock (fInfluencesTable)
                {
                    influenceRow[fInfluencesColumnIndex[i]] = v;
                }
            }


            if (inputStats != null)
            {
                // The input stats exist only when both the input stats and influences tables are
                // present.
                inputStats[i].XX.Accumulate(inputNodes[i].Evaluate(), weight);
                inputStats[i].Influence.Accumulate(v, weight);
            }
        }
    }

    //set forced values for input nodes
    private void SetConstants()
    {
        if (fConstantsTable == null)
            return;
        // Accepts two layouts. A single row means each column is a topic name and its cell holds
        // the value, so a one-row table always takes this branch even when it has two columns.
        if (fConstantsTable.Rows.Count == 1)
        {
            var row = fConstantsTable.Rows[0];
            var columns = fConstantsTable.Columns;
            if (columns != null)
                foreach (DataColumn column in columns)
                {
                    // Cells whose text does not parse as a number are skipped, leaving that topic
                    // without a constant.
                    var c = double.TryParse(row[column].ToString(), out var value);
                    if (!c) continue;
                    var name = column.ColumnName;
                    if (fKBList != null)
                        foreach (var kb in fKBList)
                            kb.SetConstant(name, value);
                }
        }
        else if (fConstantsTable.Columns.Count == 2)
        {
            // Otherwise, in a two-column table each row is a name and value pair. Rows whose value
            // is null or DBNull are skipped, and any other layout sets no constants.
            var rows = fConstantsTable.Rows;
            if (rows != null)
                foreach (DataRow row in rows)
                {
                    if (row[1] == null || row[1] is DBNull) continue;
                    var value = Convert.ToDouble(row[1]);
                    var name = row[0].ToString();
                    if (fKBList != null)
                        foreach (var kb in fKBList)
                            kb.SetConstant(name, value);
                }
        }
    }

    //find output nodes in the model
    private void SetOutputTopics()
    {
        fOutputTopicsList = new List<DBossNodeList>();
        // Topic names are resolved and column indices are validated against copy 0 only, and the
        // other copies reuse that result below.
        var kb = fKBList[0];
        var outputNodes = new DBossNodeList();
        fOutputTopicsList.Add(outputNodes);

        if (fXXTable != null) fXXColumnIndex = new List<int>();
        if (fDDTable != null) fDDColumnIndex = new List<int>();
        if (fOutputDQTable != null) fOutputDQColumnIndex = new List<int>();
        if (fOutputParameters != null)
            foreach (var parameter in fOutputParameters)
            {
                var topicName = parameter.modelTopicName;
                var node = kb.GetNamedObject(topicName);
                if (node == null)
                    throw new NetWeaverEngineException("Could not locate output topic \"" + topicName +
                                                       "\" in the knowledgebase.");
                outputNodes.Add(node);
                var columnName = parameter.ColumnName;
                // An empty column name falls back to the topic name, so a parameter with no column
                // writes to the column named after its topic.
                if (columnName.Length == 0)
                    columnName = topicName;

                int i;
                if (fXXTable != null)
                {
                    i = fXXTable.Columns.IndexOf(columnName);
                    if (i < 0)
                        throw new NetWeaverEngineException("Could not find column \"" + columnName + "\" for topic \"" +
                                                           topicName + "\" in output table \"" + fXXTable.TableName +
                                                           "\".");
                    fXXColumnIndex.Add(i);
                }

                if (fDDTable != null)
                {
                    i = fDDTable.Columns.IndexOf(columnName);
                    if (i < 0)
                        throw new NetWeaverEngineException("Could not find column \"" + columnName + "\" for topic \"" +
                                                           topicName + "\" in data dissatisfaction table \"" +
                                                           fDDTable.TableName + "\".");
                    fDDColumnIndex.Add(i);
                }

                if (fOutputDQTable != null)
                {
                    i = fOutputDQTable.Columns.IndexOf(columnName);
                    if (i < 0)
                        throw new NetWeaverEngineException("Could not find column \"" + columnName + "\" for topic \"" +
                                                           topicName + "\" in output data quality table \"" +
                                                           fOutputDQTable.TableName + "\".");
                    fOutputDQColumnIndex.Add(i);
                }
            }

        // Builds each remaining copy's output list by looking up thread 0's nodes by name, so
        // index i is the same topic in every thread and matches fXXColumnIndex[i].
        for (var j = 1; j < fKBList.Count; ++j)
        {
            var nodeList = new DBossNodeList();
            if (outputNodes != null)
                foreach (var node in outputNodes)
                    nodeList.Add(fKBList[j].GetNamedObject(node.GetName()));
            fOutputTopicsList.Add(nodeList);
        }
    }
}
