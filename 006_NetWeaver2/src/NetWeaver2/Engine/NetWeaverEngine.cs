using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using EMDS.API;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// The EMDS engine over one knowledge base. Values are set and read by topic name or id;
    /// row processing uses the bindings that InitDataBindings resolves, and Execute runs the
    /// whole input table through EMDSNetWeaverBatchProcessor.
    /// </summary>
    public class NetWeaverEngine : EMDSEngine
    {
        /// <summary>
        /// RetrieveParameters list types: the model's input variables, and the topics under the
        /// topic that the constraints element names.
        /// </summary>
        public const int ListInputs = 1001;
        public const int ListTopicAntecedents = 1007;

        private readonly List<(DBossNode node, string column)> fInputs = new List<(DBossNode, string)>();
        private readonly List<(DBossNode node, string column)> fOutputs = new List<(DBossNode, string)>();
        private EMDSParameters fParameters = new EMDSParameters();

        public NetWeaverEngine()
        {
            KB = new DKnowledgeBase();
        }

        public DKnowledgeBase KB { get; }

        /// <summary>
        /// Fills the statistics columns present in the results_stats table from the
        /// results_normalized table: RowCount, ColumnCount and HighestWeightedRow (the 0-based row
        /// with the largest weight in the weights table, 0 without one).
        /// </summary>
        public override EMDSErrorInfo CalculateStatistics(DataTableDictionary tables)
        {
            try
            {
                if (tables == null || !tables.TryGetValue((int)EMDSTableTypes.results_stats, out DataTable stats) ||
                    !tables.TryGetValue((int)EMDSTableTypes.results_normalized, out DataTable results))
                    return new EMDSErrorInfo(EMDSErrorInfo.eeInvalidDataColumn, "Statistics and results tables required.", true);
                tables.TryGetValue((int)EMDSTableTypes.weights, out DataTable weights);
                int highest = 0;
                double best = double.MinValue;
                for (int i = 0; weights != null && i < weights.Rows.Count; ++i)
                {
                    if (double.TryParse(weights.Rows[i][0].ToString(), out double w) && w > best)
                    {
                        best = w;
                        highest = i;
                    }
                }

                if (stats.Rows.Count == 0)
                    stats.Rows.Add(stats.NewRow());
                DataRow row = stats.Rows[0];
                if (stats.Columns.Contains("RowCount")) row["RowCount"] = results.Rows.Count;
                if (stats.Columns.Contains("ColumnCount")) row["ColumnCount"] = results.Columns.Count;
                if (stats.Columns.Contains("HighestWeightedRow")) row["HighestWeightedRow"] = highest;
                return null;
            }
            catch (Exception e)
            {
                return new EMDSErrorInfo(e, true);
            }
        }

        public override bool ClearValue(string modelDataLinkName)
        {
            return ClearNode(KB.GetNamedObject(modelDataLinkName));
        }

        public override bool ClearValue(int modelDataLinkID)
        {
            return ClearNode(KB.GetNodeFromID(modelDataLinkID));
        }

        private static bool ClearNode(DBossNode node)
        {
            if (node is not DVarNode var)
                return false;
            var.ClearValue();
            return true;
        }

        public override EMDSErrorInfo Execute(EMDSParameters parameters, DataTableDictionary tables)
        {
            try
            {
                var processor = new EMDSNetWeaverBatchProcessor(this, parameters ?? fParameters, tables);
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

        /// <summary>
        /// Resolves each input and output parameter to its node; the column is the parameter's
        /// ColumnName, or its topic name when that is empty. Without parameters the set kept by
        /// UpdateEMDSParameters is bound.
        /// </summary>
        public override EMDSErrorInfo InitDataBindings(EMDSParameters parameters)
        {
            fInputs.Clear();
            fOutputs.Clear();
            foreach (EMDSParameter parameter in parameters ?? fParameters)
            {
                DBossNode node = KB.GetNamedObject(parameter.modelTopicName);
                if (node == null)
                    return new EMDSErrorInfo(EMDSErrorInfo.eeTopicsNotFoundInParameterList,
                        "Topic \"" + parameter.modelTopicName + "\" not found in the knowledgebase.", true);
                string column = string.IsNullOrEmpty(parameter.ColumnName) ? parameter.modelTopicName : parameter.ColumnName;
                if (parameter.IsInput)
                    fInputs.Add((node, column));
                if (parameter.IsOutput)
                    fOutputs.Add((node, column));
            }
            return null;
        }

        /// <summary>
        /// Sets each bound input from the source row (its data quality from the input_dq row when
        /// that has the column, else 1), then writes each output topic's value, data
        /// dissatisfaction (negative reported as 0) and data quality to the result rows given.
        /// </summary>
        public override EMDSErrorInfo ProcessRow(DataRowDictionary rows, double Weight = 1)
        {
            try
            {
                if (rows == null || !rows.TryGetValue((int)EMDSTableTypes.input, out DataRow source) || source == null)
                    return new EMDSErrorInfo(EMDSErrorInfo.eeInvalidDataRow, "No input data row.", true);
                rows.TryGetValue((int)EMDSTableTypes.input_dq, out DataRow inputDQ);
                rows.TryGetValue((int)EMDSTableTypes.results_normalized, out DataRow xx);
                rows.TryGetValue((int)EMDSTableTypes.results_dd, out DataRow dd);
                rows.TryGetValue((int)EMDSTableTypes.results_dq, out DataRow dq);

                foreach (var (node, column) in fInputs)
                {
                    if (!source.Table.Columns.Contains(column))
                        return new EMDSErrorInfo(EMDSErrorInfo.eeInvalidDataColumn, "Column \"" + column + "\" not in input row.", false);
                    double quality = 1;
                    if (inputDQ != null && inputDQ.Table.Columns.Contains(column) &&
                        !double.TryParse(Convert.ToString(inputDQ[column], CultureInfo.InvariantCulture),
                            NumberStyles.Float, CultureInfo.InvariantCulture, out quality))
                        quality = 1;
                    SetNode(node, source[column], quality);
                }

                foreach (var (node, column) in fOutputs)
                {
                    double v = node.Evaluate();
                    if (xx != null) xx[column] = v;
                    if (dd != null) dd[column] = Math.Max(0.0, node.DataDissatisfaction());
                    if (dq != null) dq[column] = node.DataQuality;
                }
                return null;
            }
            catch (Exception e)
            {
                return new EMDSErrorInfo(e, false);
            }
        }

        /// <summary>
        /// ListInputs gives the simple variables, marked as inputs; ListTopicAntecedents the topics
        /// under the topic named by the constraints' ModelTopicName (none when it is not found);
        /// any other list type gives every topic, goals marked as outputs.
        /// </summary>
        public override EMDSParameters RetrieveParameters(int listType, XElement Constraints = null)
        {
            var result = new EMDSParameters();
            var topics = new DBossNodeList();
            if (listType == ListInputs)
            {
                for (int i = 0; i < KB.VarCount(); ++i)
                    topics.Add(KB.GetVar(i));
            }
            else if (listType == ListTopicAntecedents)
            {
                DBossNode topic = Constraints == null ? null : KB.GetNamedObject(new EMDSParameter(Constraints).modelTopicName);
                if (topic != null)
                {
                    topic.CollectAntecedents(topics, 0, true);
                    topics.Remove(topic);
                }
            }
            else
                KB.CollectTopics(topics);

            foreach (DBossNode topic in topics)
            {
                var parameter = new EMDSParameter_NWTopic(topic);
                parameter.IsInput = topic is DSimpleVarNode;
                parameter.IsOutput = topic is DGoalNode;
                result.Add(parameter);
            }
            return result;
        }

        /// <summary>
        /// Writes the knowledge base zlib-compressed, as model files are read; the stream stays open.
        /// </summary>
        public override bool SaveModel(Stream stream)
        {
            try
            {
                var deflater = new DeflaterOutputStream(stream) { IsStreamOwner = false };
                Stream saveStream = deflater;
                KB.SaveKbToStream(ref saveStream);
                deflater.Finish();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool SaveModel(string filename)
        {
            using (var file = new FileStream(filename, FileMode.Create))
                return SaveModel(file);
        }

        public override bool SetValue(string modelDataLinkName, string inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        }

        public override bool SetValue(string modelDataLinkName, bool inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        }

        public override bool SetValue(string modelDataLinkName, int inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        }

        public override bool SetValue(string modelDataLinkName, DateTime inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        }

        public override bool SetValue(string modelDataLinkName, double inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        }

        public override bool SetValue(int modelDataLinkID, string inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        }

        public override bool SetValue(int modelDataLinkID, bool inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        }

        public override bool SetValue(int modelDataLinkID, int inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        }

        public override bool SetValue(int modelDataLinkID, DateTime inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        }

        public override bool SetValue(int modelDataLinkID, double inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        }

        public override bool SetValue(string modelDataLinkName, object inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNamedObject(modelDataLinkName), inputValue, inputDataQuality);
        }

        public override bool SetValue(int modelDataLinkID, object inputValue, double inputDataQuality = 1)
        {
            return SetNode(KB.GetNodeFromID(modelDataLinkID), inputValue, inputDataQuality);
        }

        /// <summary>
        /// Sets a variable's value: null or DBNull clears it, numbers are set as numbers, anything
        /// else as text (bool as the session's true or false string), taking a copy of the
        /// variable's own choice of that text when it has one. Only variables take values.
        /// </summary>
        private static bool SetNode(DBossNode node, object value, double dataQuality)
        {
            if (node is not DVarNode var)
                return false;
            if (value == null || value is DBNull)
                return ClearNode(node);
            DChoiceItem item;
            switch (value)
            {
                case double or float or decimal or int or long or short or byte:
                    item = new DChoiceItem(Convert.ToDouble(value, CultureInfo.InvariantCulture), "", "", NW_ArgumentOperators.EQ);
                    break;
                default:
                    string s = value is bool b ? (b ? DSession.gTrueString : DSession.gFalseString)
                        : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
                    DChoiceItem choice = var.GetChoice(s);
                    item = choice != null ? new DChoiceItem(choice, null) : new DChoiceItem(s, "", "", false, NW_ArgumentOperators.EQ, false);
                    break;
            }
            item.DataQuality = dataQuality;
            var.SetValue(item);
            return true;
        }

        /// <summary>
        /// Keeps the parameter set that Execute and InitDataBindings use when given none; false
        /// when a parameter names a topic the knowledge base does not have.
        /// </summary>
        public override bool UpdateEMDSParameters(EMDSParameters parameters)
        {
            fParameters = new EMDSParameters(parameters ?? new EMDSParameters());
            foreach (EMDSParameter parameter in fParameters)
                if (KB.GetNamedObject(parameter.modelTopicName) == null)
                    return false;
            return true;
        }
    }
}
