using System;
using System.Data;
using System.IO;
using System.Xml.Linq;
using EMDS.API;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// The EMDS engine over one knowledge base (KB). Values are set on variables by name or id. A
    /// row is processed through the bound parameters: input parameters feed variables from the
    /// row's columns, and output parameters name the topics whose value, data dissatisfaction and
    /// data quality go back into the result rows under the parameter's column name.
    /// </summary>
    public class NetWeaverEngine : EMDSEngine
    {
        /// <summary>
        /// RetrieveParameters list types: the model's input variables, and the topics under the
        /// topic that the constraints element names.
        /// </summary>
        public const int InputParameterList = 1001;
        public const int TopicParameterList = 1007;

        private EMDSParameters fInputs = new EMDSParameters();
        private EMDSParameters fOutputs = new EMDSParameters();
        private bool fBound;

        public NetWeaverEngine()
        {
            KB = new DKnowledgeBase();
        }

        public DKnowledgeBase KB { get; }

        /// <summary>
        /// Resolves each parameter's topic by name into ReferenceObject and splits the list into
        /// inputs and outputs; the name of the first topic not in the model is returned.
        /// </summary>
        private string Bind(EMDSParameters parameters)
        {
            EMDSParameters inputs = new EMDSParameters();
            EMDSParameters outputs = new EMDSParameters();
            foreach (EMDSParameter parameter in parameters ?? new EMDSParameters())
            {
                DBossNode node = KB.GetNamedObject(parameter.modelTopicName);
                if (node == null)
                    return parameter.modelTopicName;
                parameter.ReferenceObject = node;
                if (parameter.IsInput)
                    inputs.Add(parameter);
                if (parameter.IsOutput)
                    outputs.Add(parameter);
            }
            fInputs = inputs;
            fOutputs = outputs;
            return null;
        }

        /// <summary>
        /// Fills the columns named RowCount, ColumnCount and HighestWeightedRow that the results
        /// statistics table has: the input table's row and column counts, and the zero-based index
        /// of the row with the highest weight in the weights table (-1 without one).
        /// </summary>
        public override EMDSErrorInfo CalculateStatistics(DataTableDictionary tables)
        {
            if (!tables.TryGetValue((int)EMDSTableTypes.results_stats, out DataTable stats) ||
                !tables.TryGetValue((int)EMDSTableTypes.input, out DataTable input))
                return new EMDSErrorInfo(EMDSErrorInfo.eeInvalidDataRow, "The input and results statistics tables are needed.", false);
            int highest = -1;
            if (tables.TryGetValue((int)EMDSTableTypes.weights, out DataTable weights))
                for (int i = 0; i < weights.Rows.Count; i++)
                    if (highest < 0 || Convert.ToDouble(weights.Rows[i][0]) > Convert.ToDouble(weights.Rows[highest][0]))
                        highest = i;
            if (stats.Rows.Count == 0)
                stats.Rows.Add(stats.NewRow());
            DataRow row = stats.Rows[0];
            if (stats.Columns.Contains("RowCount"))
                row["RowCount"] = input.Rows.Count;
            if (stats.Columns.Contains("ColumnCount"))
                row["ColumnCount"] = input.Columns.Count;
            if (stats.Columns.Contains("HighestWeightedRow"))
                row["HighestWeightedRow"] = highest;
            return null;
        }

        public override bool ClearValue(string modelDataLinkName)
        {
            DBossNode node = KB.GetNamedObject(modelDataLinkName);
            node?.ClearValue();
            return node != null;
        }

        public override bool ClearValue(int modelDataLinkID)
        {
            DBossNode node = KB.GetNodeFromID(modelDataLinkID);
            node?.ClearValue();
            return node != null;
        }

        /// <summary>
        /// Runs the whole input table through the batch processor, with this engine's thread
        /// count.
        /// </summary>
        public override EMDSErrorInfo Execute(EMDSParameters parameters, DataTableDictionary tables)
        {
            try
            {
                EMDSNetWeaverBatchProcessor processor = new EMDSNetWeaverBatchProcessor(this, parameters, tables);
                processor.ThreadCount = ThreadCount;
                processor.InitializeProcessing();
                processor.ProcessAll();
                processor.FinalizeProcessing();
                return null;
            }
            catch (Exception e)
            {
                return new EMDSErrorInfo(e, true);
            }
        }

        public override object GetValue(string NodeName)
        {
            DBossNode node = KB.GetNamedObject(NodeName);
            return node == null ? null : new EMDSParameter_NWTopic(node).Value;
        }

        public override object GetValue(int NodeID)
        {
            DBossNode node = KB.GetNodeFromID(NodeID);
            return node == null ? null : new EMDSParameter_NWTopic(node).Value;
        }

        public override EMDSErrorInfo InitDataBindings(EMDSParameters parameters)
        {
            string missing = Bind(parameters);
            fBound = missing == null;
            return fBound ? null : new EMDSErrorInfo(EMDSErrorInfo.eeTopicsNotFoundInParameterList,
                $"Topic \"{missing}\" is not in the model.", true);
        }

        /// <summary>
        /// Sets the input variables from the source row (1101) with the qualities in the input
        /// data-quality row (1102); an empty cell clears the variable. Each output topic's value
        /// goes to row 1105, its data dissatisfaction to 1106 and its data quality to 1107; a topic
        /// without a value is written as DBNull.
        /// </summary>
        public override EMDSErrorInfo ProcessRow(DataRowDictionary rows, double Weight = 1)
        {
            if (!fBound)
                return new EMDSErrorInfo(EMDSErrorInfo.eeProcessingNotInitialized, "InitDataBindings has not succeeded.", false);
            if (!rows.TryGetValue((int)EMDSTableTypes.input, out DataRow source) || source == null)
                return new EMDSErrorInfo(EMDSErrorInfo.eeInvalidDataRow, "There is no source row.", false);
            try
            {
                rows.TryGetValue((int)EMDSTableTypes.input_dq, out DataRow quality);
                foreach (EMDSParameter input in fInputs)
                {
                    if (!source.Table.Columns.Contains(input.ColumnName))
                        return new EMDSErrorInfo(EMDSErrorInfo.eeInvalidDataColumn, $"There is no column \"{input.ColumnName}\".", false);
                    object cell = source[input.ColumnName];
                    double dq = 1.0;
                    if (quality != null && quality.Table.Columns.Contains(input.ColumnName) && !quality.IsNull(input.ColumnName))
                        dq = Convert.ToDouble(quality[input.ColumnName]);
                    if (cell == DBNull.Value || string.IsNullOrWhiteSpace(cell.ToString()))
                        ((DBossNode)input.ReferenceObject).ClearValue();
                    else
                        SetValue(input.modelTopicName, cell, dq);
                }
                foreach (EMDSParameter output in fOutputs)
                {
                    DBossNode node = (DBossNode)output.ReferenceObject;
                    double v = node.Evaluate();
                    Put(rows, EMDSTableTypes.results_normalized, output.ColumnName, v == double.MaxValue ? DBNull.Value : v);
                    Put(rows, EMDSTableTypes.results_dd, output.ColumnName, Math.Max(0.0, node.DataDissatisfaction()));
                    Put(rows, EMDSTableTypes.results_dq, output.ColumnName, node.DataQuality);
                }
                return null;
            }
            catch (Exception e)
            {
                return new EMDSErrorInfo(e, false);
            }
        }

        private static void Put(DataRowDictionary rows, EMDSTableTypes key, string column, object value)
        {
            if (rows.TryGetValue((int)key, out DataRow row) && row != null && row.Table.Columns.Contains(column))
                row[column] = value;
        }

        /// <summary>
        /// InputParameterList gives every simple variable as an input; TopicParameterList gives
        /// the topics under the topic the constraints element names. Other lists are empty.
        /// </summary>
        public override EMDSParameters RetrieveParameters(int listType, XElement Constraints = null)
        {
            EMDSParameters result = new EMDSParameters();
            if (listType == InputParameterList)
            {
                for (int i = 0; i < KB.VarCount(); i++)
                    result.Add(new EMDSParameter_NWTopic(KB.GetVar(i)) { IsInput = true });
            }
            else if (listType == TopicParameterList && Constraints != null)
            {
                DBossNode topic = KB.GetNamedObject(new EMDSParameter(Constraints).modelTopicName);
                if (topic != null)
                {
                    DBossNodeList under = new DBossNodeList();
                    topic.CollectAntecedents(under);
                    under.Remove(topic);
                    foreach (DBossNode node in under)
                        result.Add(new EMDSParameter_NWTopic(node));
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the knowledge base zlib-compressed, as model files are kept.
        /// </summary>
        public override bool SaveModel(Stream stream)
        {
            using (DeflaterOutputStream deflater = new DeflaterOutputStream(stream) { IsStreamOwner = false })
            {
                Stream kbStream = deflater;
                KB.SaveKbToStream(ref kbStream);
                deflater.Finish();
            }
            return true;
        }

        public override bool SaveModel(string filename)
        {
            using (FileStream file = new FileStream(filename, FileMode.Create))
                return SaveModel(file);
        }

        /// <summary>
        /// Gives the variable the value with this data quality; false when there is no such
        /// variable. Null or DBNull clears it.
        /// </summary>
        private bool SetVarValue(DBossNode node, object value, double dataQuality)
        {
            if (!(node is DVarNode aVar))
                return false;
            DChoiceItem item;
            if (value == null || value == DBNull.Value)
            {
                aVar.ClearValue();
                return true;
            }
            if (value is string s)
                item = new DChoiceItem(s, "", "", false, NW_ArgumentOperators.EQ, false);
            else if (value is bool b)
                item = new DChoiceItem(b ? DSession.gTrueString : DSession.gFalseString, "", "", false, NW_ArgumentOperators.EQ, false);
            else if (value is DateTime d)
                item = new DChoiceItem(d.ToOADate(), "", "", NW_ArgumentOperators.EQ);
            else
                item = new DChoiceItem(Convert.ToDouble(value), "", "", NW_ArgumentOperators.EQ);
            item.DataQuality = dataQuality;
            aVar.SetValue(item);
            return true;
        }

        public override bool SetValue(string modelDataLinkName, string inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        public override bool SetValue(string modelDataLinkName, bool inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        public override bool SetValue(string modelDataLinkName, int inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        public override bool SetValue(string modelDataLinkName, DateTime inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        public override bool SetValue(string modelDataLinkName, double inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        public override bool SetValue(string modelDataLinkName, object inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        public override bool SetValue(int modelDataLinkID, string inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        public override bool SetValue(int modelDataLinkID, bool inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        public override bool SetValue(int modelDataLinkID, int inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        public override bool SetValue(int modelDataLinkID, DateTime inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        public override bool SetValue(int modelDataLinkID, double inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        public override bool SetValue(int modelDataLinkID, object inputValue, double inputDataQuality = 1) => SetVarValue(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);

        /// <summary>
        /// Binds the parameters as InitDataBindings does; false when a topic is not in the model.
        /// </summary>
        public override bool UpdateEMDSParameters(EMDSParameters parameters)
        {
            fBound = Bind(parameters) == null;
            return fBound;
        }
    }
}
