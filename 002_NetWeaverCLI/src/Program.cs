/*
 * Runs as a command-line bridge to the model engine. Main reads one JSON EngineRequest from
 * standard input, dispatches on its Command to one static handler, and prints one EngineResponse
 * as a single JSON line on standard output; the exit code is 0 only when Success is true. Each
 * handler loads a zlib-compressed model file into its own NetWeaverEngine, walks the knowledge
 * base's goals, calculated nodes, variables and groups, and returns dictionaries or anonymous
 * objects. The process command binds table columns to model inputs and selected goal topics to
 * output columns, runs the engine once per row, and returns the results as Arrow IPC bytes or JSON
 * rows. Request parameters arrive as JsonElement values and are read through small extractors that
 * fall back to defaults instead of throwing.
 */
using System.IO.Compression;
using System.Globalization;
using System.Data;
using System.Text;
using System.Text.Json;
using Apache.Arrow;
using Apache.Arrow.Ipc;
using Apache.Arrow.Memory;
using NetWeaver2.Engine;
using EMDS.API;

namespace NetWeaverCLI
{
    /// <summary>
    /// Every command handler is a static method here. Handlers catch their own exceptions and turn
    /// them into failed responses, and Main catches whatever escapes dispatch, so the caller always
    /// receives exactly one JSON line.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Upper bound on the number of entries WalkTopicNetwork lists. A node reachable along
        /// several paths is listed once per path, so a shared subgraph can multiply the count
        /// quickly. Once the list holds this many entries, no further children are added and the
        /// walk reports truncated.
        /// </summary>
        private const int NetworkNodeBudget = 20000;
        /// <summary>
        /// Deepest level WalkTopicNetwork expands. The root is depth 0, so nodes at depth 64 are
        /// still listed but their own children are never asked for, and reaching that level marks
        /// the result as truncated.
        /// </summary>
        private const int NetworkDepthCap = 64;

        /// <summary>
        /// Counts NaN, both infinities, double.MaxValue and anything below -9000 as missing.
        /// double.MaxValue is included because ReadNodeValue returns it when reading a value
        /// throws, so a failed read is reported as no data rather than as a huge number. For
        /// example, -9999 and -9000.5 are no data, while -9000 itself is kept as a value.
        /// </summary>
        private static bool IsNoDataValue(double v)
        {
            return double.IsNaN(v)
                || double.IsInfinity(v)
                || v == double.MaxValue
                || v < -9000;
        }

        /// <summary>
        /// Reads a node's value without letting an engine exception escape. On failure it returns
        /// double.MaxValue, which IsNoDataValue then classifies as missing.
        /// </summary>
        private static double ReadNodeValue(DNode node)
        {
            try { return node.Value; }
            catch { return double.MaxValue; }
        }

        /// <summary>
        /// Returns the node's hint, or an empty string when the hint is null or reading it throws,
        /// so callers can store the result directly in a response entry.
        /// </summary>
        private static string ReadNodeHint(DNode node)
        {
            try { return node.GetHint() ?? string.Empty; }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Handles get_node_network. It requires a topic_name, resolves it to a node and returns
        /// the flattened child network of that node without values. A blank topic name or an
        /// unknown topic produces a failed response, the latter naming the loaded model. Any
        /// exception, including a missing model file raised by LoadEngine, is reported with its
        /// stack trace.
        /// </summary>
        private static EngineResponse GetNodeNetwork(EngineRequest request)
        {
            try
            {
                string topicName = GetStringParameterValue(request.Parameters, "topic_name");
                if (string.IsNullOrWhiteSpace(topicName))
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = "get_node_network requires parameters.topic_name"
                    };
                }

                NetWeaverEngine engine = LoadEngine(request.ModelFilePath);
                DNode? root = ResolveTopicNode(engine, topicName);
                if (root == null)
                {
                    string modelName = engine.KB.GetName();
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = $"Topic '{topicName}' not found in model '{modelName}'"
                    };
                }

                // Structure only: with this flag off, entries carry no value, no_data or ignored
                // keys, and no evaluation is run before the walk.
                bool includeValues = false;
                List<Dictionary<string, object?>> nodes = WalkTopicNetwork(engine, root, includeValues, out bool truncated);

                // The count in the message is of listed entries, which counts a node once per path
                // that reaches it, not once per distinct node.
                return new EngineResponse
                {
                    Success = true,
                    Message = $"Topic '{root.GetName()}' network has {nodes.Count} node occurrence(s)",
                    EngineVersion = GetEngineVersion(),
                    ModelInfo = new
                    {
                        root = root.GetName(),
                        nodes,
                        truncated
                    }
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "get_node_network failed: " + ex.Message + "\n" + ex.StackTrace
                };
            }
        }

        /// <summary>
        /// Handles evaluate_row: loads the model, applies ignore overrides, binds one row of values
        /// to the model inputs, evaluates, and reports every node's value. An optional topic_name
        /// adds a valued network walk under that topic. An empty or missing row is the only
        /// validation failure; engine errors during evaluation are swallowed so a partial result is
        /// still returned.
        /// </summary>
        private static EngineResponse EvaluateRow(EngineRequest request)
        {
            try
            {
                NetWeaverEngine engine = LoadEngine(request.ModelFilePath);

                // The row must be a JSON object of column to value. Anything else, including an
                // array or a missing key, yields an empty dictionary and therefore this failure.
                Dictionary<string, object?> row = ExtractRowValues(request.Parameters, "row");
                if (row.Count == 0)
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = "evaluate_row requires parameters.row (column -> value map)"
                    };
                }

                // Here field_mappings is an object mapping variable name to column name. The
                // process command reads the same key as an array of source_column/target_variable
                // objects instead.
                Dictionary<string, string> fieldMappings = ExtractStringMap(request.Parameters, "field_mappings");

                // Overrides are applied before inputs and evaluation so the changed ignore flags
                // take part in this evaluation. They change only the in-memory engine; the model
                // file on disk is not written.
                List<string> ignoreOverrideUnresolved = ApplyIgnoreOverrides(engine, request.Parameters, out int ignoreOverrideCount);

                int inputsApplied = ApplyRowToEngine(engine, row, fieldMappings, out List<string> unresolved, out Dictionary<string, string> resolved);

                // A failure in the whole-model evaluation is ignored; the goal loop below
                // evaluates each goal again on its own.
                try { engine.KB.EvaluateAll(); }
                catch { }

                // Marks every goal dirty and evaluates it again, so each goal value is computed
                // after the inputs were applied. A failure on one goal is swallowed and the
                // remaining goals still run.
                for (int gi = 0; gi < engine.KB.GoalCount(); gi++)
                {
                    try
                    {
                        DGoalNode goal = engine.KB.GetGoal(gi);
                        goal.SetDirty(true);
                        goal.Evaluate();
                    }
                    catch { }
                }

                Dictionary<string, object?> nodeValues = new Dictionary<string, object?>(StringComparer.Ordinal);
                List<string> noData = new List<string>();
                List<string> ignored = new List<string>();

                // Records one value per trimmed node name; the first node seen under a name wins.
                // Because goals are visited before calcs, variables and groups, a goal's value
                // wins over a same-named node of another kind. No-data values become null and the
                // name is also listed in noData. The ignore flag is read separately, so one node
                // can be both no-data and ignored.
                void Collect(DNode node)
                {
                    string name = node.GetName()?.Trim() ?? string.Empty;
                    if (name.Length == 0 || nodeValues.ContainsKey(name)) return;
                    double v = ReadNodeValue(node);
                    bool display;
                    try { display = node.DisplayAsNull; }
                    catch { display = false; }
                    if (display || IsNoDataValue(v))
                    {
                        nodeValues[name] = null;
                        noData.Add(name);
                    }
                    else
                    {
                        nodeValues[name] = v;
                    }
                    try
                    {
                        if (node.Ignore) ignored.Add(name);
                    }
                    catch { }
                }

                for (int i = 0; i < engine.KB.GoalCount(); i++) Collect(engine.KB.GetGoal(i));
                for (int i = 0; i < engine.KB.CalcCount(); i++) Collect(engine.KB.GetCalc(i));
                for (int i = 0; i < engine.KB.VarCount(); i++) Collect(engine.KB.GetVar(i));
                for (int i = 0; i < engine.KB.GroupCount(); i++) Collect(engine.KB.GetGroup(i));

                // Optional focus view. An unknown topic name is not an error here: focus_nodes
                // stays null and focus_truncated stays false.
                List<Dictionary<string, object?>>? focusNodes = null;
                string focusName = GetStringParameterValue(request.Parameters, "topic_name");
                bool focusTruncated = false;
                if (!string.IsNullOrWhiteSpace(focusName))
                {
                    DNode? focusRoot = ResolveTopicNode(engine, focusName);
                    if (focusRoot != null)
                    {
                        // The focus root is evaluated again first; only a DBossNode can be marked
                        // dirty, other node kinds are evaluated as they are. Any failure is
                        // swallowed and the walk still runs.
                        try
                        {
                            if (focusRoot is DBossNode focusBoss)
                                focusBoss.SetDirty(true);
                            focusRoot.Evaluate();
                        }
                        catch { }

                        List<Dictionary<string, object?>> networkNodes =
                            WalkTopicNetwork(engine, focusRoot, includeValues: true, out focusTruncated);
                        // Keeps only five keys of each walked entry. The id is still the entry's
                        // position in the walk, but the children lists are dropped, so the caller
                        // receives values without the tree links.
                        focusNodes = networkNodes
                            .Select(entry => new Dictionary<string, object?>
                            {
                                ["id"] = entry["id"],
                                ["name"] = entry["name"],
                                ["value"] = entry["value"],
                                ["no_data"] = entry["no_data"],
                                ["ignored"] = entry["ignored"]
                            })
                            .ToList();
                    }
                }

                // inputs_resolved can list more variables than inputs_applied counts, because a
                // variable whose column held null, a no-data number or a rejected value is still
                // resolved.
                return new EngineResponse
                {
                    Success = true,
                    Message = $"Applied {inputsApplied} input value(s); evaluated '{engine.KB.GetName()}'",
                    EngineVersion = GetEngineVersion(),
                    ModelInfo = new
                    {
                        inputs_applied = inputsApplied,
                        inputs_unresolved = unresolved,
                        inputs_resolved = resolved,
                        nodes = nodeValues,
                        no_data = noData,
                        ignored_nodes = ignored,
                        ignore_overrides_applied = ignoreOverrideCount,
                        ignore_overrides_unresolved = ignoreOverrideUnresolved,
                        focus_nodes = focusNodes,
                        focus_truncated = focusTruncated
                    }
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "evaluate_row failed: " + ex.Message + "\n" + ex.StackTrace
                };
            }
        }

        /// <summary>
        /// Handles get_documents: collects documentation items, hints and hyperlinks for model
        /// nodes and for the model itself. Without topic_name every node is a candidate. With one,
        /// only nodes whose names occur in that topic's network are kept, and an unknown topic
        /// fails the request.
        /// </summary>
        private static EngineResponse GetDocuments(EngineRequest request)
        {
            try
            {
                NetWeaverEngine engine = LoadEngine(request.ModelFilePath);
                string topicName = GetStringParameterValue(request.Parameters, "topic_name");

                HashSet<string>? scope = null;
                if (!string.IsNullOrWhiteSpace(topicName))
                {
                    DNode? root = ResolveTopicNode(engine, topicName);
                    if (root == null)
                    {
                        return new EngineResponse
                        {
                            Success = false,
                            ErrorMessage = $"Topic '{topicName}' not found in model '{engine.KB.GetName()}'"
                        };
                    }

                    // The scope compares names case-insensitively, while seenNames below is
                    // case-sensitive, so two names that differ only in case can both be listed
                    // when one of them is in scope.
                    scope = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (Dictionary<string, object?> entry in WalkTopicNetwork(engine, root, includeValues: false, out _))
                    {
                        if (entry["name"] is string walkedName && !string.IsNullOrWhiteSpace(walkedName))
                            scope.Add(walkedName);
                    }
                }

                var nodes = new List<Dictionary<string, object?>>();
                var seenNames = new HashSet<string>(StringComparer.Ordinal);
                // Adds a node only when it has a non-empty name, lies in scope and has at least
                // one document, hint or hyperlink. The name is marked as seen only after that
                // filter passes, so a node without any documentation does not block a later
                // same-named node of another kind.
                void CollectNode(string nodeType, DBossNode node)
                {
                    string name = node.GetName()?.Trim() ?? string.Empty;
                    if (name.Length == 0 || seenNames.Contains(name)) return;
                    if (scope != null && !scope.Contains(name)) return;

                    List<Dictionary<string, object?>> docs = ExtractDocItems(node);
                    string hint;
                    try { hint = node.GetHint() ?? string.Empty; }
                    catch { hint = string.Empty; }
                    string hyperlink;
                    try { hyperlink = node.HasHyperLink() ? (node.GetHyperLink() ?? "") : ""; }
                    catch { hyperlink = string.Empty; }
                    if (docs.Count == 0 && string.IsNullOrWhiteSpace(hint) && string.IsNullOrWhiteSpace(hyperlink))
                        return;

                    seenNames.Add(name);
                    nodes.Add(new Dictionary<string, object?>
                    {
                        ["name"] = name,
                        ["type"] = nodeType,
                        ["hint"] = hint,
                        ["hyperlink"] = hyperlink,
                        ["docs"] = docs
                    });
                }

                // Visiting order decides which kind wins for a duplicate name: goal, then calc,
                // then var, then group.
                for (int i = 0; i < engine.KB.GoalCount(); i++) CollectNode("goal", engine.KB.GetGoal(i));
                for (int i = 0; i < engine.KB.CalcCount(); i++) CollectNode("calc", engine.KB.GetCalc(i));
                for (int i = 0; i < engine.KB.VarCount(); i++) CollectNode("var", engine.KB.GetVar(i));
                for (int i = 0; i < engine.KB.GroupCount(); i++) CollectNode("group", engine.KB.GetGroup(i));

                string modelHyperlink;
                try { modelHyperlink = engine.KB.HasHyperLink() ? (engine.KB.GetHyperLink() ?? "") : ""; }
                catch { modelHyperlink = string.Empty; }

                // The model entry reads documentation straight from the knowledge base, which
                // ExtractDocItems accepts as a DDocumentObject just like a node.
                return new EngineResponse
                {
                    Success = true,
                    Message = $"Collected documentation from {nodes.Count} node(s) of '{engine.KB.GetName()}'",
                    EngineVersion = GetEngineVersion(),
                    ModelInfo = new
                    {
                        model = new Dictionary<string, object?>
                        {
                            ["name"] = engine.KB.GetName() ?? string.Empty,
                            ["file"] = request.ModelFilePath ?? string.Empty,
                            ["hyperlink"] = modelHyperlink,
                            ["docs"] = ExtractDocItems(engine.KB)
                        },
                        nodes,
                        topic_name = string.IsNullOrWhiteSpace(topicName) ? null : topicName
                    }
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "get_documents failed: " + ex.Message + "\n" + ex.StackTrace
                };
            }
        }

        /// <summary>
        /// Turns a source's documentation items into key, title, text and has_rtf dictionaries. If
        /// DocCount throws, the result is empty. A null item, an item with nonzero Flags, or one
        /// without any text entry is skipped, and an exception on one item skips only that item.
        /// </summary>
        private static List<Dictionary<string, object?>> ExtractDocItems(DDocumentObject source)
        {
            var docs = new List<Dictionary<string, object?>>();
            int docCount;
            try { docCount = source.DocCount(); }
            catch { return docs; }

            for (int i = 0; i < docCount; i++)
            {
                try
                {
                    JalveLia.TranslatedText.TLannenoTranslatedRtfDocItem? item = source.GetDoc(i);
                    if (item == null || item.Flags != 0) continue;
                    // The translated entry is preferred; the original is used only when no
                    // translation is present.
                    JalveLia.TranslatedText.TLannenoRtfDocItem? entry = item.Translated ?? item.Original;
                    if (entry == null) continue;
                    docs.Add(new Dictionary<string, object?>
                    {
                        ["key"] = item.Key ?? string.Empty,
                        ["title"] = entry.Title ?? string.Empty,
                        ["text"] = entry.Text ?? string.Empty,
                        ["has_rtf"] = entry.RtfLength > 0
                    });
                }
                catch { }
            }

            return docs;
        }

        /// <summary>
        /// Looks the topic up by exact object name first, then falls back to FindNamedNode, which
        /// also accepts a group's or goal's display name and ignores case.
        /// </summary>
        private static DNode? ResolveTopicNode(NetWeaverEngine engine, string topicName)
        {
            DNode? root = engine.KB.GetNamedObject(topicName);
            if (root == null)
                root = FindNamedNode(engine, topicName);
            return root;
        }

        /// <summary>
        /// Flattens the subtree under root into a list in depth-first order. Each entry's id equals
        /// its index in the list, and its children list holds the ids of the entries added under
        /// it. No visited set is kept, so a node reached by two paths appears twice with two ids.
        /// The truncated flag reports that the depth cap or the node budget stopped the walk.
        /// </summary>
        private static List<Dictionary<string, object?>> WalkTopicNetwork(
            NetWeaverEngine engine,
            DNode root,
            bool includeValues,
            out bool truncated)
        {
            Dictionary<string, string> dbFieldByVar = BuildVarDbFieldMap(engine);
            var nodes = new List<Dictionary<string, object?>>();
            bool wasTruncated = false;

            // The id is taken from the list count before the entry is added, which keeps id and
            // list index equal. db_field is filled only when the node's name matches a variable
            // name that has a database field.
            Dictionary<string, object?> AddNode(DNode node, string connection)
            {
                var entry = new Dictionary<string, object?>
                {
                    ["id"] = nodes.Count,
                    ["name"] = node.GetName() ?? string.Empty,
                    ["type"] = node.GetType().Name,
                    ["label"] = GetNodeLabel(node),
                    ["hint"] = ReadNodeHint(node),
                    ["children"] = new List<int>(),
                    ["connection"] = connection,
                    ["db_field"] = dbFieldByVar.TryGetValue(node.GetName() ?? string.Empty, out string? dbField) ? dbField : null
                };
                // Value keys are present only on request. A display-as-null node or a no-data
                // value gives a null value with no_data true, and an unreadable ignore flag is
                // reported as false.
                if (includeValues)
                {
                    double value = ReadNodeValue(node);
                    bool display;
                    try { display = node.DisplayAsNull; }
                    catch { display = false; }
                    bool noData = display || IsNoDataValue(value);
                    entry["value"] = noData ? null : value;
                    entry["no_data"] = noData;
                    bool ignored;
                    try { ignored = node.Ignore; }
                    catch { ignored = false; }
                    entry["ignored"] = ignored;
                }
                nodes.Add(entry);
                return entry;
            }

            // Depth-first expansion. At depth 64 the node itself is already listed but its
            // children are not asked for, and truncated is set. The budget is checked before each
            // child is added: with 20000 entries already listed, the walk stops and sets
            // truncated, so the list never holds more than 20000 entries.
            void Expand(DNode node, Dictionary<string, object?> entry, int depth)
            {
                if (depth >= NetworkDepthCap)
                {
                    wasTruncated = true;
                    return;
                }

                int childrenCount;
                // A node whose children cannot be counted is kept as a leaf without marking the
                // walk truncated.
                try { childrenCount = node.ChildrenCount(); }
                catch { return; }

                for (int i = 0; i < childrenCount; i++)
                {
                    if (nodes.Count >= NetworkNodeBudget)
                    {
                        wasTruncated = true;
                        return;
                    }

                    DNode? child;
                    try { child = node.GetChild(i); }
                    catch { continue; }
                    if (child == null) continue;

                    // The child's connection type comes from its boss node's ignore flags, while
                    // the root entry is always labelled normal.
                    Dictionary<string, object?> childEntry = AddNode(child, GetConnectionTypeName(child));
                    ((List<int>)entry["children"]!).Add((int)childEntry["id"]!);
                    Expand(child, childEntry, depth + 1);
                }
            }

            Dictionary<string, object?> rootEntry = AddNode(root, "normal");
            Expand(root, rootEntry, depth: 0);

            truncated = wasTruncated;
            return nodes;
        }

        /// <summary>
        /// Maps variable name to database field name, ignoring case. Variables without a name or
        /// without a field are left out, and when two names differ only in case the first variable
        /// keeps the entry.
        /// </summary>
        private static Dictionary<string, string> BuildVarDbFieldMap(NetWeaverEngine engine)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < engine.KB.VarCount(); i++)
            {
                DSimpleVarNode? var = engine.KB.GetVar(i);
                string name = var?.GetName() ?? string.Empty;
                if (var == null || string.IsNullOrWhiteSpace(name)) continue;

                string? dbField = null;
                try { dbField = var.DbLink?.fieldname; }
                catch { }
                if (string.IsNullOrWhiteSpace(dbField)) continue;

                if (!map.ContainsKey(name))
                    map[name] = dbField;
            }
            return map;
        }

        /// <summary>
        /// Reads ignore flags through the child's boss node. A child that is not a DProxyNode makes
        /// the cast throw, which is caught and reported as normal. When both flags are set,
        /// conditional is reported because it is checked first.
        /// </summary>
        private static string GetConnectionTypeName(DNode child)
        {
            try
            {
                if (((DProxyNode)child).ItsBoss().ConditionalIgnore)
                    return "conditional";
                if (((DProxyNode)child).ItsBoss().PersistentIgnore)
                    return "persistent";
            }
            catch { }
            return "normal";
        }

        /// <summary>
        /// Chooses a short operator label by the node's runtime type name. Any type not listed,
        /// including a subclass of a listed type, falls to the default and shows the node's own
        /// name instead.
        /// </summary>
        private static string GetNodeLabel(DNode node)
        {
            return node.GetType().Name switch
            {
                "DOrNode" => "OR",
                "DAndNode" => "AND",
                "DNotNode" => "Not",
                "DXorNode" => "XOR",
                "DCompareNode" => "AND",
                "DUnionNode" => "U",
                "DGTNode" => ">",
                "DGENode" => "≥",
                "DEqualsNode" => "=",
                "DLENode" => "≤",
                "DLTNode" => "<",
                "DAddNode" => "+",
                "DSubNode" => "-",
                "DMultNode" => "x",
                "DMultiNode" => "*",
                "DDivNode" => "/",
                "DPiNode" => "PI",
                "DIfNode" => "if",
                "DSorNode" => "SOR",
                "DCoordinatePairNode" => "xy",
                "DFuncNode" => GetFuncNodeLabel(node as DFuncNode),
                _ => node.GetName() ?? string.Empty
            };
        }

        /// <summary>
        /// Picks a label from the function node's code. A null node, which happens when the cast in
        /// GetNodeLabel fails, or an unlisted code gives the generic FUNC label.
        /// </summary>
        private static string GetFuncNodeLabel(DFuncNode? funcNode)
        {
            if (funcNode == null) return "FUNC";

            return funcNode.fFuncCode switch
            {
                NW_NodeCodes.__MIN => "MIN",
                NW_NodeCodes.__MAX => "MAX",
                NW_NodeCodes.__AVE => "AVE",
                NW_NodeCodes.__AVENZ => "AVENZ",
                NW_NodeCodes.__COS => "COS",
                NW_NodeCodes.__SIN => "SIN",
                NW_NodeCodes.__TAN => "TAN",
                NW_NodeCodes.__COSH => "COSH",
                NW_NodeCodes.__SINH => "SINH",
                NW_NodeCodes.__TANH => "TANH",
                NW_NodeCodes.__ACOS => "ACOS",
                NW_NodeCodes.__ASIN => "ASIN",
                NW_NodeCodes.__LN => "LN",
                NW_NodeCodes.__EXP => "EXP",
                NW_NodeCodes.__SQRT => "SQRT",
                NW_NodeCodes.__ABS => "ABS",
                NW_NodeCodes.__CEIL => "CEIL",
                NW_NodeCodes.__FLOOR => "FLOOR",
                NW_NodeCodes.__ROUND => "ROUND",
                NW_NodeCodes.__D2R => "D2R",
                NW_NodeCodes.__R2D => "R2D",
                NW_NodeCodes.__ATAN => "ATAN",
                NW_NodeCodes.__LOG => "LOG",
                NW_NodeCodes.__POW => "POW",
                NW_NodeCodes.__MOD => "MOD",
                _ => "FUNC"
            };
        }

        /// <summary>
        /// Binds caller-supplied row values to the model inputs: an entry in
        /// <paramref name="fieldMappings"/> first, then the input's database link
        /// field, then the input name, and finally a truncation/extension match.
        /// </summary>
        /// <returns>Number of inputs successfully set.</returns>
        private static int ApplyRowToEngine(
            NetWeaverEngine engine,
            Dictionary<string, object?> row,
            Dictionary<string, string> fieldMappings,
            out List<string> unresolved,
            out Dictionary<string, string> resolvedInputs)
        {
            unresolved = new List<string>();
            resolvedInputs = new Dictionary<string, string>(StringComparer.Ordinal);
            int applied = 0;

            // Only simple variables receive values. Each one searches the row for its own column,
            // and nothing marks a column as used, so one column can feed several variables.
            for (int i = 0; i < engine.KB.VarCount(); i++)
            {
                DSimpleVarNode? var = engine.KB.GetVar(i);
                string? varName = var?.GetName();
                if (var == null || string.IsNullOrWhiteSpace(varName)) continue;

                string? column = null;
                // fieldMappings ignores case on the variable name, and the mapped column is
                // matched against row keys ignoring case as well. A mapped column that is not in
                // the row does not fail the variable; the search simply moves on to the next rule.
                if (fieldMappings.TryGetValue(varName, out string? mapped))
                    column = FindColumnKey(mapped, row);
                if (column == null)
                {
                    // Reading the database link can throw; that is treated as having no linked
                    // field.
                    try { column = FindColumnKey(var.DbLink?.fieldname, row); }
                    catch { }
                }
                if (column == null)
                    column = FindColumnKey(varName, row);

                if (column == null)
                {
                    // Last resort: the first row key that IsTruncationMatch accepts wins, in the
                    // dictionary's enumeration order.
                    foreach (string key in row.Keys)
                    {
                        if (IsTruncationMatch(varName, key))
                        {
                            column = key;
                            break;
                        }
                    }
                }

                if (column == null)
                {
                    unresolved.Add(varName);
                    continue;
                }

                // Recorded as resolved before the value is checked, so a null or no-data value
                // still appears in resolvedInputs while not being counted as applied.
                resolvedInputs[varName] = column;
                object? raw = row[column];
                // A JSON null in the row leaves the input unset instead of clearing it.
                if (raw == null) continue;

                try
                {
                    // No-data values are skipped and leave the input unset.
                    bool numeric = true;
                    double number;
                    // JSON numbers arrive as double and booleans become 1.0 or 0.0. Other values
                    // are parsed with the invariant culture: "3.5" becomes 3.5, but "1,5" fails
                    // because thousands separators are not allowed by NumberStyles.Float, so it is
                    // passed on as the text "1,5".
                    switch (raw)
                    {
                        case double d:
                            number = d;
                            break;
                        case bool b:
                            number = b ? 1.0 : 0.0;
                            break;
                        default:
                            numeric = double.TryParse(Convert.ToString(raw, CultureInfo.InvariantCulture) ?? string.Empty,
                                NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                            break;
                    }

                    bool set;
                    if (numeric)
                    {
                        if (IsNoDataValue(number)) continue;
                        set = engine.SetValue(varName, number, 1.0);
                    }
                    else
                    {
                        // Text that is not a number is handed to the string overload of SetValue.
                        set = engine.SetValue(varName, Convert.ToString(raw) ?? string.Empty, 1.0);
                    }
                    // Only inputs that SetValue reports as set are counted; an exception on one
                    // input skips it and the loop continues.
                    if (set) applied++;
                }
                catch { }
            }

            return applied;
        }

        /// <summary>
        /// Applies per-node ignore overrides.
        /// ignore_overrides maps node name -> { "conditional": bool, "persistent": bool };
        /// TRUE sets the flag, FALSE clears it. Returns the names of the overrides that
        /// could not be resolved against the model.
        /// </summary>
        private static List<string> ApplyIgnoreOverrides(
            NetWeaverEngine engine,
            Dictionary<string, object?>? parameters,
            out int overrideCount)
        {
            overrideCount = 0;
            var unresolved = new List<string>();

            // A missing key, a non-JSON value or a JSON value that is not an object means no
            // overrides, without an error.
            if (parameters == null || !parameters.TryGetValue("ignore_overrides", out object? raw)
                || raw is not JsonElement overridesElement
                || overridesElement.ValueKind != JsonValueKind.Object)
            {
                return unresolved;
            }

            foreach (JsonProperty property in overridesElement.EnumerateObject())
            {
                // Names resolve as in FindNamedNode: group or goal name or display name ignoring
                // case, then the exact named object.
                DBossNode? node = FindNamedNode(engine, property.Name);
                if (node == null)
                {
                    unresolved.Add(property.Name);
                    continue;
                }

                // A resolved node with a non-object value is skipped silently and is not listed as
                // unresolved.
                if (property.Value.ValueKind != JsonValueKind.Object)
                    continue;

                // Each flag counts separately and only when it is a JSON boolean. For example
                // {"Soil": {"conditional": true, "persistent": false}} sets one flag and clears
                // the other, adding 2 to the count, while "conditional": "yes" is ignored.
                if (property.Value.TryGetProperty("conditional", out JsonElement cond)
                    && (cond.ValueKind == JsonValueKind.True || cond.ValueKind == JsonValueKind.False))
                {
                    node.ConditionalIgnore = cond.GetBoolean();
                    overrideCount++;
                }

                if (property.Value.TryGetProperty("persistent", out JsonElement persistent)
                    && (persistent.ValueKind == JsonValueKind.True || persistent.ValueKind == JsonValueKind.False))
                {
                    node.PersistentIgnore = persistent.GetBoolean();
                    overrideCount++;
                }
            }

            return unresolved;
        }

        /// <summary>
        /// Converts a JSON object into a case-sensitive column map. Numbers become double, strings
        /// stay strings, booleans become bool, and null, arrays and nested objects all become null.
        /// Any non-object value yields an empty map.
        /// </summary>
        private static Dictionary<string, object?> ExtractRowValues(Dictionary<string, object?>? parameters, string key)
        {
            var row = new Dictionary<string, object?>(StringComparer.Ordinal);
            if (parameters == null || !parameters.TryGetValue(key, out object? raw) || raw is not JsonElement element)
                return row;
            if (element.ValueKind != JsonValueKind.Object)
                return row;

            foreach (JsonProperty property in element.EnumerateObject())
            {
                row[property.Name] = property.Value.ValueKind switch
                {
                    JsonValueKind.Number => property.Value.GetDouble(),
                    JsonValueKind.String => property.Value.GetString(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    _ => null
                };
            }

            return row;
        }

        /// <summary>
        /// Reads a JSON object of string values into a case-insensitive map. Non-string or blank
        /// values and blank names are skipped, and when two names differ only in case the first one
        /// is kept.
        /// </summary>
        private static Dictionary<string, string> ExtractStringMap(Dictionary<string, object?>? parameters, string key)
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (parameters == null || !parameters.TryGetValue(key, out object? raw) || raw is not JsonElement element)
                return map;
            if (element.ValueKind != JsonValueKind.Object)
                return map;

            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (property.Value.ValueKind != JsonValueKind.String) continue;
                string? value = property.Value.GetString();
                if (string.IsNullOrWhiteSpace(property.Name) || string.IsNullOrWhiteSpace(value)) continue;
                if (!map.ContainsKey(property.Name))
                    map[property.Name] = value!;
            }

            return map;
        }

        /// <summary>
        /// Matches a name to a row key ignoring case but returns the row's own spelling of the key,
        /// which is needed because the row dictionary compares keys exactly.
        /// </summary>
        private static string? FindColumnKey(string? name, Dictionary<string, object?> row)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            foreach (string key in row.Keys)
            {
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                    return key;
            }
            return null;
        }

        // Column and model names may be truncated differently. After normalising
        // both, two names match when they are equal, or when they share their
        // trailing digits and the longer one either starts with the shorter one,
        // or begins with the same character and contains the shorter one as an
        // ordered subsequence. Minimum-length and length-ratio guards keep very
        // short names with coincidental shared characters unmatched.
        private static bool IsTruncationMatch(string modelField, string column)
        {
            string m = NormalizeForMatch(modelField);
            string c = NormalizeForMatch(column);
            // Names made only of punctuation normalise to empty and never match, for example "__"
            // against anything.
            if (m.Length == 0 || c.Length == 0) return false;
            if (m == c) return true;

            string shorter = m.Length <= c.Length ? m : c;
            string longer = m.Length <= c.Length ? c : m;

            // Names shorter than four characters after normalising only match when identical, so
            // "ab" never matches "abc".
            if (shorter.Length < 4) return false;
            // Trailing digits must agree exactly: "Band1" and "Band10" normalise to "band1" and
            // "band10", whose trailing digits "1" and "10" differ, so the prefix rule below never
            // gets to pair them.
            if (!TrailingDigitsEqual(m, c)) return false;

            // Prefix rule: "SoilMoist" against "Soil_Moisture" gives "soilmoist" and
            // "soilmoisture"; both end in no digits and the longer starts with the shorter, so
            // they match.
            if (longer.StartsWith(shorter, StringComparison.Ordinal)) return true;

            if (shorter[0] != longer[0]) return false;
            // Ratio guard: "TempMax2" against "Temperature_Maximum_2" gives lengths 8 and 19; 8/19
            // is about 0.42, below 0.5, so they do not match.
            if ((double)shorter.Length / longer.Length < 0.5) return false;

            // Subsequence rule: "ElevMn" against "Elev_Mean" gives "elevmn" and "elevmean"; same
            // first letter, ratio 6/8 = 0.75, and e, l, e, v, m, n occur in order within
            // "elevmean", so they match.
            return IsOrderedSubsequence(shorter, longer);
        }

        /// <summary>
        /// Keeps only letters and digits, lowercased, so "Soil_Moisture (%)" becomes
        /// "soilmoisture". Null or empty input gives an empty string.
        /// </summary>
        private static string NormalizeForMatch(string? s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            var sb = new StringBuilder(s.Length);
            foreach (char ch in s)
            {
                if (char.IsLetterOrDigit(ch)) sb.Append(char.ToLowerInvariant(ch));
            }
            return sb.ToString();
        }

        private static bool TrailingDigitsEqual(string a, string b)
        {
            return TrailingDigits(a) == TrailingDigits(b);
        }

        /// <summary>
        /// Returns the run of digits at the end: "abc123" gives "123", "123" gives "123", and "abc"
        /// gives an empty string.
        /// </summary>
        private static string TrailingDigits(string s)
        {
            int i = s.Length;
            while (i > 0 && char.IsDigit(s[i - 1])) i--;
            return s.Substring(i);
        }

        /// <summary>
        /// Greedy scan: each character of full advances the match when it equals the next needed
        /// character of sub. Taking the earliest possible match never loses a later one, so the
        /// greedy result is exact.
        /// </summary>
        private static bool IsOrderedSubsequence(string sub, string full)
        {
            int matched = 0;
            foreach (char ch in full)
            {
                if (matched < sub.Length && sub[matched] == ch)
                    matched++;
                if (matched == sub.Length) return true;
            }
            return matched == sub.Length;
        }

        /// <summary>
        /// Entry point. The exit code is 1 for empty input, unparsable input, an unknown command, a
        /// failed response or an unexpected exception, and 0 only for a successful response.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                string requestJson;
                // ReadToEnd waits for end of input, so the caller must close standard input after
                // writing the request.
                using (var reader = new StreamReader(Console.OpenStandardInput()))
                {
                    requestJson = reader.ReadToEnd();
                }

                if (string.IsNullOrWhiteSpace(requestJson))
                {
                    WriteError("No input provided");
                    return 1;
                }

                // Deserialisation returns null when the input is the JSON literal null; malformed
                // JSON throws and lands in the fatal-error handler below.
                var request = JsonSerializer.Deserialize<EngineRequest>(requestJson);
                if (request == null)
                {
                    WriteError("Failed to deserialize request");
                    return 1;
                }

                // set_node_ignore and set_node_ignores share one handler. An unknown command still
                // produces a printed failed response rather than an exception.
                EngineResponse response = request.Command switch
                {
                    "process" => ProcessData(request),
                    "validate_model" => ValidateModel(request),
                    "get_model_info" => GetModelInfo(request),
                    "get_topic_tree" => GetTopicTree(request),
                    "get_topic_variables" => GetTopicVariables(request),
                    "get_model_summary" => GetModelSummary(request),
                    "get_editable_nodes" => GetEditableNodes(request),
                    "set_node_ignore" => SetNodeIgnore(request),
                    "set_node_ignores" => SetNodeIgnore(request),
                    "get_node_network" => GetNodeNetwork(request),
                    "evaluate_row" => EvaluateRow(request),
                    "get_documents" => GetDocuments(request),
                    _ => new EngineResponse { Success = false, ErrorMessage = $"Unknown command: {request.Command}" }
                };

                var opts = new JsonSerializerOptions { WriteIndented = false };
                // The response is always one unindented line on standard output, while progress
                // lines go to standard error, so a caller can read standard output as exactly one
                // JSON document.
                Console.WriteLine(JsonSerializer.Serialize(response, opts));
                return response.Success ? 0 : 1;
            }
            catch (Exception ex)
            {
                // Fatal errors are written in the same response shape as normal failures, with the
                // stack trace appended to the message.
                WriteError("Fatal error: " + ex.Message + "\n" + ex.StackTrace);
                return 1;
            }
        }

        /// <summary>
        /// Handles process. It loads the model, reads the input table, derives output mappings and
        /// metadata, runs every row through ProcessWithNetWeaver and returns the results either as
        /// JSON rows or as Arrow IPC bytes. The response fails when the model or input is missing,
        /// when setup throws, or when some rows report errors and no row produced any output value.
        /// </summary>
        static EngineResponse ProcessData(EngineRequest request)
        {
            try
            {
                var startTime = DateTime.Now;
                NetWeaverEngine? engine = null;

                // Loads the model the same way LoadEngine does, including the name fallback; a
                // model given only as ModelJson is rejected.
                if (!string.IsNullOrEmpty(request.ModelFilePath))
                {
                    if (!File.Exists(request.ModelFilePath))
                    {
                        return new EngineResponse
                        {
                            Success = false,
                            ErrorMessage = $"Model file not found: {request.ModelFilePath}"
                        };
                    }

                    // .nw2 model files are zlib-compressed
                    using var fileStream = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(
                        File.OpenRead(request.ModelFilePath));

                    engine = new NetWeaverEngine();
                    engine.KB.LoadKbFromStream(fileStream, request.ModelFilePath);

                    // Ensure engine has a name (fallback to file name if not set from model)
                    if (string.IsNullOrEmpty(engine.KB.GetName()))
                    {
                        engine.KB.SetName(Path.GetFileNameWithoutExtension(request.ModelFilePath));
                    }
                }
                else if (!string.IsNullOrEmpty(request.ModelJson))
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = "ModelJson not yet supported - please use ModelFilePath for .nw2 files"
                    };
                }
                else
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = "No model provided (ModelFilePath required)"
                    };
                }

                // Get input data (from Arrow file or inline JSON)
                DataTable? inputData = null;

                // Prefer file paths
                if (!string.IsNullOrEmpty(request.DataArrowFilePath))
                {
                    // Input sources are tried in a fixed order: Arrow file path, then inline
                    // Base64 Arrow, then inline JSON rows; only the first one present is read.
                    byte[] arrowBytes = File.ReadAllBytes(request.DataArrowFilePath);
                    inputData = ArrowToDataTable(arrowBytes);
                }
                else if (!string.IsNullOrEmpty(request.DataArrowBase64))
                {
                    // Fallback: inline Base64
                    byte[] arrowBytes = Convert.FromBase64String(request.DataArrowBase64);
                    inputData = ArrowToDataTable(arrowBytes);
                }
                else if (request.DataJson.HasValue)
                {
                    // Fallback: JSON format
                    inputData = JsonToDataTable(request.DataJson.Value);
                }

                // A table with zero rows fails here before any binding or mapping work.
                if (inputData == null || inputData.Rows.Count == 0)
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = "No input data provided"
                    };
                }

                // The mappings are built once and given both to the metadata and to the row loop,
                // so the reported column names always match the columns in the output table.
                var outputMappings = BuildOutputMappings(engine, request.Parameters);
                var resultMetadata = BuildResultMetadata(outputMappings, request.Parameters);

                // Process the data
                DataTable outputData = ProcessWithNetWeaver(engine, inputData, request.Parameters, outputMappings);

                // The elapsed time covers model loading and input reading as well as row
                // processing.
                var processingTime = (DateTime.Now - startTime).TotalMilliseconds;
                var errorRows = SummarizeRowErrors(outputData);
                int usefulOutputRows = CountRowsWithAnyOutputValue(outputData, outputMappings);

                if (WantsJsonResult(request.Parameters))
                {
                    // Partial success counts as success. With 10 rows where 3 report errors and 7
                    // carry output values, the response succeeds; with 10 error rows and no output
                    // values anywhere, it fails and quotes the first five row errors while still
                    // returning the rows.
                    if (errorRows.Count > 0 && usefulOutputRows == 0)
                    {
                        string detail = string.Join(" | ", errorRows.Take(5));
                        return new EngineResponse
                        {
                            Success = false,
                            ErrorMessage =
                                $"NetWeaver processing produced row-level errors for {errorRows.Count}/{outputData.Rows.Count} rows. " +
                                $"No usable output values were generated. {detail}",
                            ResultJson = DataTableToRows(outputData),
                            RowsProcessed = inputData.Rows.Count,
                            ProcessingTimeMs = (long)processingTime,
                            ResultMetadata = resultMetadata
                        };
                    }

                    return new EngineResponse
                    {
                        Success = true,
                        ResultJson = DataTableToRows(outputData),
                        RowsProcessed = inputData.Rows.Count,
                        ProcessingTimeMs = (long)processingTime,
                        ResultMetadata = resultMetadata,
                        EngineVersion = GetEngineVersion(),
                        Message = $"Processed {inputData.Rows.Count} rows using NetWeaver model '{engine.KB.GetName()}'"
                    };
                }

                // Serialize output to Arrow bytes
                byte[] resultArrowBytes = DataTableToArrow(outputData);

                // Write to file if requested, otherwise return inline
                if (!string.IsNullOrEmpty(request.ResultArrowFilePath))
                {
                    // The result file is written before the error check, so a failed run still
                    // leaves its result file at the requested path.
                    File.WriteAllBytes(request.ResultArrowFilePath, resultArrowBytes);
                }

                // Same partial-success rule as the JSON branch, returning the Arrow result through
                // the file path or inline Base64.
                if (errorRows.Count > 0 && usefulOutputRows == 0)
                {
                    string detail = string.Join(" | ", errorRows.Take(5));
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage =
                            $"NetWeaver processing produced row-level errors for {errorRows.Count}/{outputData.Rows.Count} rows. " +
                            $"No usable output values were generated. {detail}",
                        ResultArrowFilePath = request.ResultArrowFilePath,
                        ResultArrowBase64 = string.IsNullOrEmpty(request.ResultArrowFilePath)
                            ? Convert.ToBase64String(resultArrowBytes)
                            : null,
                        RowsProcessed = inputData.Rows.Count,
                        ProcessingTimeMs = (long)processingTime,
                        ResultMetadata = resultMetadata
                    };
                }

                // Inline Base64 is filled only when no result file path was given; otherwise the
                // caller reads the file.
                return new EngineResponse
                {
                    Success = true,
                    ResultArrowFilePath = request.ResultArrowFilePath,
                    ResultArrowBase64 = string.IsNullOrEmpty(request.ResultArrowFilePath)
                        ? Convert.ToBase64String(resultArrowBytes)
                        : null, // Fallback: inline if no file path specified
                    RowsProcessed = inputData.Rows.Count,
                    ProcessingTimeMs = (long)processingTime,
                    ResultMetadata = resultMetadata,
                    EngineVersion = GetEngineVersion(),
                    Message = $"Processed {inputData.Rows.Count} rows using NetWeaver model '{engine.KB.GetName()}'"
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "Processing error: " + ex.Message + "\n" + ex.StackTrace
                };
            }
        }

        // Process data with NetWeaver engine
        static DataTable ProcessWithNetWeaver(NetWeaverEngine engine, DataTable inputData,
            Dictionary<string, object?>? parameters,
            List<(string topicName, string resultColumn, string dissatisfactionColumn)> outputMappings)
        {
            // Unresolved input mappings abort the whole run; the thrown exception surfaces in
            // ProcessData as a processing error.
            var (boundInputCount, inputParameters, unresolvedInputs) = BuildInputBindings(engine, parameters);
            if (unresolvedInputs.Count > 0)
            {
                throw new InvalidOperationException(
                    "NetWeaver input mappings reference variables that were not found in the model: " +
                    string.Join(", ", unresolvedInputs));
            }

            // No outputs happens when every goal is ignored or selected_topics matches no goal.
            if (outputMappings.Count == 0)
            {
                throw new InvalidOperationException("No NetWeaver output topics were selected for processing.");
            }

            // RowID flows through as a plain pass-through output column.
            var resultData = new DataTable("NetWeaverResults");
            // The output layout is RowID, RowErrorNumber and RowErrorMessage first, then a result
            // and a dissatisfaction column per topic, then the input columns.
            resultData.Columns.Add("RowID", typeof(int));
            resultData.Columns.Add("RowErrorNumber", typeof(int));
            resultData.Columns.Add("RowErrorMessage", typeof(string));

            // Use the topic names selected by the caller.
            foreach (var (topicName, resultColumn, dissatisfactionColumn) in outputMappings)
            {
                if (!resultData.Columns.Contains(resultColumn))
                {
                    resultData.Columns.Add(resultColumn, typeof(double));
                }

                if (!resultData.Columns.Contains(dissatisfactionColumn))
                {
                    resultData.Columns.Add(dissatisfactionColumn, typeof(double));
                }
            }

            // Input columns are appended after the outputs so each result row carries its source
            // values; a name that is already present is not added a second time.
            foreach (DataColumn column in inputData.Columns)
            {
                if (!resultData.Columns.Contains(column.ColumnName))
                {
                    resultData.Columns.Add(column.ColumnName, column.DataType);
                }
            }

            // Output tables filled by EMDS for each row, keyed by RowID.
            var outputDt = new DataTable("output");
            outputDt.Columns.Add(new DataColumn("RowID", typeof(int)));
            foreach (var (_, resultColumn, _) in outputMappings)
            {
                outputDt.Columns.Add(new DataColumn(resultColumn, typeof(double)));
            }

            var dissatisfactionDt = outputDt.Clone();
            dissatisfactionDt.TableName = "output dd";

            var dataQualityDt = outputDt.Clone();
            dataQualityDt.TableName = "output data quality";

            // The input quality table has no columns; only its single placeholder row is created.
            var inputQualityDt = new DataTable("input data quality");

            // Order matters here: string inputs that need direct setting are split out first, and
            // only the remaining inputs are pushed to the engine and bound, so text columns are
            // not also bound through the data binding.
            var outputParameters = BuildOutputParameters(engine, outputMappings);
            var directStringInputBindings = BuildDirectStringInputBindings(inputParameters, inputData);
            var boundInputParameters = BuildBoundInputParameters(inputParameters, directStringInputBindings);
            if (!engine.UpdateEMDSParameters(boundInputParameters))
            {
                throw new InvalidOperationException("UpdateEMDSParameters failed before NetWeaver row processing began.");
            }

            // Init EMDS data bindings once before the row loop
            var initParameters = new EMDSParameters();
            // The data bindings are initialised with the bound inputs and the output topics
            // together.
            foreach (EMDSParameter p in boundInputParameters) initParameters.Add(p);
            initParameters.AddRange(outputParameters);

            // Binding setup runs once before the loop, and a nonzero error number aborts the whole
            // run before any row is processed.
            var error = engine.InitDataBindings(initParameters);
            if (error != null && error.ErrorNumber != 0)
            {
                throw new InvalidOperationException(
                    $"InitDataBindings failed ({error.ErrorNumber}): {FormatEmdsError(error)}");
            }

            // Add 1 placeholder row per table
            outputDt.Rows.Add(outputDt.NewRow());
            // Each table gets a single placeholder row, created once and reused for every input
            // row, which is why every iteration clears them before processing.
            dissatisfactionDt.Rows.Add(dissatisfactionDt.NewRow());
            dataQualityDt.Rows.Add(dataQualityDt.NewRow());
            inputQualityDt.Rows.Add(inputQualityDt.NewRow());

            // Build DataRows list keyed by EMDSTableTypes: input=source data, results_normalized=output, results_dd=output dd, results_dq=output data quality, input_dq=input data quality
            var outputRow = outputDt.Rows[0];
            var dissatisfactionRow = dissatisfactionDt.Rows[0];
            var dataQualityRow = dataQualityDt.Rows[0];
            var inputQualityRow = inputQualityDt.Rows[0];

            int lastProgress = -1;

            for (int i = 0; i < inputData.Rows.Count; i++)
            {
                var row = inputData.Rows[i];
                DataRow resultRow = resultData.NewRow();
                // RowID comes from an input RowID column when one exists, otherwise from the
                // zero-based row index, so the third row of a table without RowID gets 2.
                object rowId = inputData.Columns.Contains("RowID") ? row["RowID"] : i;
                resultRow["RowID"] = rowId;
                resultRow["RowErrorNumber"] = DBNull.Value;
                resultRow["RowErrorMessage"] = DBNull.Value;

                foreach (DataColumn column in inputData.Columns)
                {
                    resultRow[column.ColumnName] = row[column];
                }

                // Clear all output placeholder rows before each iteration
                foreach (DataColumn col in outputDt.Columns) outputRow[col] = DBNull.Value;
                foreach (DataColumn col in dissatisfactionDt.Columns) dissatisfactionRow[col] = DBNull.Value;
                foreach (DataColumn col in dataQualityDt.Columns) dataQualityRow[col] = DBNull.Value;
                foreach (DataColumn col in inputQualityDt.Columns) inputQualityRow[col] = DBNull.Value;

                // The row id is copied into the output placeholder rows; the input quality table
                // has no RowID column to receive it.
                outputRow["RowID"] = rowId;
                dissatisfactionRow["RowID"] = rowId;
                dataQualityRow["RowID"] = rowId;

                // The binding map is rebuilt for every row so that the input entry points at the
                // current input row, while the output entries keep pointing at the reused
                // placeholder rows.
                var bindingRows = new DataRowDictionary();
                bindingRows.Add((int)EMDSTableTypes.input, row);           // source data
                bindingRows.Add((int)EMDSTableTypes.results_normalized, outputRow);      // output
                bindingRows.Add((int)EMDSTableTypes.results_dd, dissatisfactionRow);     // output dd
                bindingRows.Add((int)EMDSTableTypes.results_dq, dataQualityRow); // output data quality
                bindingRows.Add((int)EMDSTableTypes.input_dq, inputQualityRow); // input data quality

                try
                {
                    // Direct string inputs are set before ProcessRow so this row's text is in
                    // place during evaluation; an empty cell clears the value left by the previous
                    // row.
                    ApplyDirectStringInputs(engine, row, directStringInputBindings);

                    // An engine error number is recorded on the row, but the outputs that were
                    // produced are still copied, so a row can carry both an error and values.
                    var rowError = engine.ProcessRow(bindingRows, 1.0);
                    if (rowError != null && rowError.ErrorNumber != 0)
                    {
                        resultRow["RowErrorNumber"] = rowError.ErrorNumber;
                        resultRow["RowErrorMessage"] = FormatEmdsError(rowError);
                    }

                    // The result value is read from the output row and the dissatisfaction value
                    // from the dd row, both under the topic's result column name.
                    foreach (var (_, resultColumn, dissatisfactionColumn) in outputMappings)
                    {
                        if (outputDt.Columns.Contains(resultColumn))
                        {
                            resultRow[resultColumn] = outputRow[resultColumn];
                        }

                        if (dissatisfactionDt.Columns.Contains(resultColumn))
                        {
                            resultRow[dissatisfactionColumn] = dissatisfactionRow[resultColumn];
                        }
                    }
                }
                catch (Exception rowEx)
                {
                    // An exception on a row marks it with -1 and nulls every output and
                    // dissatisfaction column, then processing continues with the next row.
                    resultRow["RowErrorNumber"] = -1;
                    resultRow["RowErrorMessage"] = rowEx.Message;

                    // Set all output values to null
                    foreach (var (_, resultColumn, dissatisfactionColumn) in outputMappings)
                    {
                        resultRow[resultColumn] = DBNull.Value;
                        resultRow[dissatisfactionColumn] = DBNull.Value;
                    }
                }

                // Add to output table
                resultData.Rows.Add(resultRow);

                // Report progress to stderr
                int percent = (int)(((double)(i + 1) / inputData.Rows.Count) * 100);
                // Progress is printed only when the whole percentage grows. For 3 rows the lines
                // show 33, 66 and 100; for 1000 rows the first line shows 0 after row 1 and
                // further lines appear every 10 rows.
                if (percent > lastProgress)
                {
                    lastProgress = percent;
                    // Lines have the form PROGRESS:done/total:percent on standard error, keeping
                    // standard output free for the final JSON.
                    Console.Error.WriteLine($"PROGRESS:{i + 1}/{inputData.Rows.Count}:{percent}");
                    Console.Error.Flush();
                }
            }

            return resultData;
        }

        /// <summary>
        /// Picks input parameters whose result type is String and whose bound column exists and
        /// holds at least one non-numeric text cell. These are set per row through SetValue instead
        /// of the data binding.
        /// </summary>
        static List<(string topicName, string modelFieldName)> BuildDirectStringInputBindings(
            EMDSParameters parameters,
            DataTable inputData)
        {
            var bindings = new List<(string topicName, string modelFieldName)>();

            foreach (EMDSParameter parameter in parameters)
            {
                if (!string.Equals(parameter.modelTopicResultType, "String", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string columnName = parameter.ColumnName;
                string topicName = parameter.modelTopicName;
                if (string.IsNullOrWhiteSpace(columnName))
                {
                    continue;
                }

                if (!inputData.Columns.Contains(columnName))
                {
                    continue;
                }

                if (!ColumnContainsNonNumericText(inputData, columnName))
                {
                    continue;
                }

                bindings.Add((topicName, columnName));
            }

            return bindings;
        }

        /// <summary>
        /// Returns true at the first non-empty cell that does not parse as an invariant-culture
        /// number. For cells "12", "" and "high" the answer is true; for "12", null and "3.5" it is
        /// false, so that column stays with the data binding.
        /// </summary>
        static bool ColumnContainsNonNumericText(DataTable inputData, string columnName)
        {
            foreach (DataRow row in inputData.Rows)
            {
                object raw = row[columnName];
                if (raw == null || raw == DBNull.Value)
                {
                    continue;
                }

                string text = raw.ToString() ?? string.Empty;
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the parameters, dropping every parameter whose topic name, ignoring case, is
        /// handled as a direct string input.
        /// </summary>
        static EMDSParameters BuildBoundInputParameters(
            EMDSParameters parameters,
            List<(string topicName, string modelFieldName)> directStringInputBindings)
        {
            var boundParameters = new EMDSParameters();
            var directStringTopicNames = new HashSet<string>(
                directStringInputBindings.Select(binding => binding.topicName),
                StringComparer.OrdinalIgnoreCase);

            foreach (EMDSParameter parameter in parameters)
            {
                if (directStringTopicNames.Contains(parameter.modelTopicName))
                {
                    continue;
                }

                boundParameters.Add(parameter);
            }

            return boundParameters;
        }

        /// <summary>
        /// Sets each direct string input from the current row. A null, DBNull or whitespace cell
        /// clears the topic so no value carries over from an earlier row.
        /// </summary>
        static void ApplyDirectStringInputs(
            NetWeaverEngine engine,
            DataRow inputRow,
            List<(string topicName, string modelFieldName)> directStringInputBindings)
        {
            foreach (var (topicName, columnName) in directStringInputBindings)
            {
                object raw = inputRow[columnName];
                if (raw == null || raw == DBNull.Value || string.IsNullOrWhiteSpace(raw.ToString()))
                {
                    engine.ClearValue(topicName);
                    continue;
                }

                engine.SetValue(topicName, raw.ToString() ?? string.Empty, 1.0);
            }
        }

        /// <summary>
        /// JSON output is chosen only when result_format is the string "json" in any letter case; a
        /// missing key, a JSON number or any other text selects Arrow output.
        /// </summary>
        static bool WantsJsonResult(Dictionary<string, object?>? parameters)
        {
            if (parameters == null || !parameters.TryGetValue("result_format", out var raw) || raw == null)
            {
                return false;
            }

            if (raw is JsonElement element)
            {
                return element.ValueKind == JsonValueKind.String &&
                    string.Equals(element.GetString(), "json", StringComparison.OrdinalIgnoreCase);
            }

            return string.Equals(raw.ToString(), "json", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Converts every row to a case-insensitive dictionary, turning DBNull into null so it
        /// serialises as JSON null.
        /// </summary>
        static List<Dictionary<string, object?>> DataTableToRows(DataTable table)
        {
            var rows = new List<Dictionary<string, object?>>();
            foreach (DataRow row in table.Rows)
            {
                var entry = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
                foreach (DataColumn column in table.Columns)
                {
                    object? value = row[column];
                    entry[column.ColumnName] = value == DBNull.Value ? null : value;
                }
                rows.Add(entry);
            }
            return rows;
        }

        /// <summary>
        /// Binds each requested mapping to one of the engine's input parameters by normalised name.
        /// The returned count is the number of mappings read, including duplicates that were
        /// skipped.
        /// </summary>
        static (int boundInputCount, EMDSParameters parameters, List<string> unresolvedInputs) BuildInputBindings(
            NetWeaverEngine engine,
            Dictionary<string, object?>? parameters)
        {
            var mappings = ExtractFieldMappings(parameters);
            var unresolvedInputs = new List<string>();

            if (mappings.Count == 0)
            {
                return (0, new EMDSParameters(), unresolvedInputs);
            }

            // The engine's own parameter objects are edited in place (column name and direction)
            // and collected into the bound list.
            EMDSParameters inputParameters = engine.RetrieveParameters(NetWeaverEngine.InputParameterList, null);
            var boundParameters = new EMDSParameters();
            var seenTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var (sourceColumn, targetVariable) in mappings)
            {
                if (string.IsNullOrWhiteSpace(sourceColumn) || string.IsNullOrWhiteSpace(targetVariable))
                {
                    continue;
                }

                // When two mappings target the same variable, ignoring case, the first one wins
                // and the later one is skipped silently.
                if (!seenTargets.Add(targetVariable))
                {
                    continue;
                }

                bool found = false;
                foreach (EMDSParameter parameter in inputParameters)
                {
                    // Only the first parameter whose normalised topic name matches is bound, and
                    // the search stops there.
                    if (!NamesMatch(targetVariable, parameter.modelTopicName))
                    {
                        continue;
                    }

                    parameter.ColumnName = sourceColumn;
                    parameter.IsInput = true;
                    parameter.IsOutput = false;
                    boundParameters.Add(parameter);
                    found = true;
                    break;
                }

                if (!found)
                {
                    unresolvedInputs.Add(targetVariable);
                }
            }

            return (mappings.Count, boundParameters, unresolvedInputs);
        }

        /// <summary>
        /// Reads field_mappings as an array of objects with source_column and target_variable.
        /// Entries that are not objects, or that miss either value, are dropped. An object-shaped
        /// field_mappings yields no mappings at all here.
        /// </summary>
        static List<(string sourceColumn, string targetVariable)> ExtractFieldMappings(Dictionary<string, object?>? parameters)
        {
            var mappings = new List<(string sourceColumn, string targetVariable)>();
            if (parameters == null || !parameters.TryGetValue("field_mappings", out var rawMappings) || rawMappings == null)
            {
                return mappings;
            }

            if (rawMappings is JsonElement element && element.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in element.EnumerateArray())
                {
                    if (item.ValueKind != JsonValueKind.Object)
                    {
                        continue;
                    }

                    string sourceColumn = item.TryGetProperty("source_column", out var sourceColumnElement)
                        ? sourceColumnElement.GetString() ?? string.Empty
                        : string.Empty;
                    string targetVariable = item.TryGetProperty("target_variable", out var targetVariableElement)
                        ? targetVariableElement.GetString() ?? string.Empty
                        : string.Empty;

                    if (!string.IsNullOrWhiteSpace(sourceColumn) && !string.IsNullOrWhiteSpace(targetVariable))
                    {
                        mappings.Add((sourceColumn, targetVariable));
                    }
                }
            }

            return mappings;
        }

        /// <summary>
        /// Both names are trimmed, spaces become underscores and case is ignored, so "Soil
        /// Moisture" matches " soil_moisture" but not "Soil-Moisture".
        /// </summary>
        static bool NamesMatch(string left, string right)
        {
            return NormalizeName(left) == NormalizeName(right);
        }

        /// <summary>
        /// Formats an engine error as "#number: description", with a fixed message when no error
        /// object is available.
        /// </summary>
        static string FormatEmdsError(EMDSErrorInfo? error)
        {
            if (error == null)
            {
                return "No error details available.";
            }

            return $"#{error.ErrorNumber}: {error.ErrorDescription}";
        }

        /// <summary>
        /// Lists each row whose error number is set and nonzero as "row &lt;id&gt; =&gt;
        /// &lt;message&gt;", using "?" for a missing RowID and a fixed text for a missing message.
        /// </summary>
        static List<string> SummarizeRowErrors(DataTable resultData)
        {
            var summaries = new List<string>();
            foreach (DataRow row in resultData.Rows)
            {
                if (row["RowErrorNumber"] == DBNull.Value)
                {
                    continue;
                }

                int errorNumber = Convert.ToInt32(row["RowErrorNumber"]);
                if (errorNumber == 0)
                {
                    continue;
                }

                string rowId = row["RowID"] == DBNull.Value ? "?" : row["RowID"]?.ToString() ?? "?";
                string message = row["RowErrorMessage"] == DBNull.Value
                    ? "Unknown row error"
                    : row["RowErrorMessage"]?.ToString() ?? "Unknown row error";
                summaries.Add($"row {rowId} => {message}");
            }

            return summaries;
        }

        /// <summary>
        /// Counts rows where at least one result column holds a value; dissatisfaction columns are
        /// not considered. With no result columns present, the count is zero.
        /// </summary>
        static int CountRowsWithAnyOutputValue(
            DataTable resultData,
            List<(string topicName, string resultColumn, string dissatisfactionColumn)> outputMappings)
        {
            var outputColumns = outputMappings
                .Select(mapping => resultData.Columns[mapping.resultColumn])
                .Where(column => column != null)
                .Cast<DataColumn>()
                .ToList();

            if (outputColumns.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (DataRow row in resultData.Rows)
            {
                if (outputColumns.Any(col => row[col] != DBNull.Value && row[col] != null))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Chooses which goals become outputs and names their columns. Ignored goals are always
        /// skipped, and selected_topics, when present, restricts the rest. Each goal gets a result
        /// column made from the prefix and its sanitised name, plus that column with "__dd"
        /// appended. Any two goals that would share a column name make the whole request fail.
        /// </summary>
        static List<(string topicName, string resultColumn, string dissatisfactionColumn)> BuildOutputMappings(
            NetWeaverEngine engine,
            Dictionary<string, object?>? parameters)
        {
            // Selected names are normalised the same way as goal names before comparing, so
            // "Forest Health" selects a goal named "forest_health". An empty list selects every
            // non-ignored goal.
            var selectedTopics = new HashSet<string>(
                ExtractStringList(parameters, "selected_topics").Select(NormalizeName),
                StringComparer.OrdinalIgnoreCase);
            // netweaver_output_schema_version takes precedence over output_schema_version, which
            // defaults to 1; zero or negative values are raised to 1.
            int schemaVersion = Math.Max(1, ExtractInt(parameters, "netweaver_output_schema_version",
                ExtractInt(parameters, "output_schema_version", 1)));
            // A blank requested prefix falls back to "nw_" for schema 1 and "nw0__" for schema 2
            // and above.
            string requestedPrefix = SanitizeOutputPrefix(ExtractString(parameters, "output_column_prefix")!);
            string prefix = !string.IsNullOrWhiteSpace(requestedPrefix)
                ? requestedPrefix
                : (schemaVersion >= 2 ? "nw0__" : "nw_");

            var mappings = new List<(string topicName, string resultColumn, string dissatisfactionColumn)>();
            var reservedColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < engine.KB.GoalCount(); i++)
            {
                DGoalNode goal = engine.KB.GetGoal(i);
                // An ignored goal never becomes an output column, even when it is named in
                // selected_topics.
                if (goal.PersistentIgnore || goal.ConditionalIgnore)
                {
                    continue;
                }

                string topicName = goal.GetName();
                if (selectedTopics.Count > 0 && !selectedTopics.Contains(NormalizeName(topicName)))
                {
                    continue;
                }

                // Schema v2 lowercases and tokenises the topic name.
                string sanitized = schemaVersion >= 2
                    ? NormalizeOutputToken(topicName)
                    : NormalizeName(topicName);
                // Schema 1 keeps underscores and other punctuation from the trimmed lowercase
                // name, while schema 2 turns every run of other characters into one underscore. A
                // schema 2 name such as "%%" becomes empty and fails the request.
                if (string.IsNullOrWhiteSpace(sanitized))
                {
                    throw new InvalidOperationException(
                        $"NetWeaver topic '{topicName}' does not contain a field-safe character.");
                }

                // For schema 2, "Forest Health (2)" becomes "forest_health_2", giving
                // "nw0__forest_health_2" and "nw0__forest_health_2__dd"; for schema 1, "Forest
                // Health" gives "nw_forest_health".
                string resultColumn = prefix + sanitized;
                string dissatisfactionColumn = resultColumn + "__dd";

                // Under schema 2, goals "A-B" and "A B" both become "a_b", so the second one fails
                // here.
                if (reservedColumns.TryGetValue(resultColumn, out var existingTopic))
                {
                    throw new InvalidOperationException(
                        $"NetWeaver topics '{existingTopic}' and '{topicName}' produce the same output column '{resultColumn}'.");
                }
                reservedColumns[resultColumn] = topicName;

                // Under schema 1, a goal named "x__dd" listed before a goal "x" reserves
                // "nw_x__dd" as a result column; goal "x" then wants the same name as its
                // dissatisfaction column and fails here.
                if (reservedColumns.TryGetValue(dissatisfactionColumn, out existingTopic))
                {
                    throw new InvalidOperationException(
                        $"NetWeaver topic '{topicName}' produces dissatisfaction column '{dissatisfactionColumn}', " +
                        $"which conflicts with output from topic '{existingTopic}'.");
                }
                reservedColumns[dissatisfactionColumn] = topicName;

                mappings.Add((topicName, resultColumn, dissatisfactionColumn));
            }

            return mappings;
        }

        /// <summary>
        /// Describes the output columns for the caller. The schema version and prefix are worked
        /// out with the same rules as BuildOutputMappings, so both must change together. Two topic
        /// names differing only in case cannot reach these case-insensitive dictionaries, because
        /// they produce the same column and BuildOutputMappings has already rejected them.
        /// </summary>
        static Dictionary<string, object?> BuildResultMetadata(
            List<(string topicName, string resultColumn, string dissatisfactionColumn)> outputMappings,
            Dictionary<string, object?>? parameters)
        {
            int schemaVersion = Math.Max(1, ExtractInt(parameters, "netweaver_output_schema_version",
                ExtractInt(parameters, "output_schema_version", 1)));
            var topicColumns = outputMappings.ToDictionary(
                item => item.topicName,
                item => item.resultColumn,
                StringComparer.OrdinalIgnoreCase);

            var dissatisfactionColumns = outputMappings.ToDictionary(
                item => item.topicName,
                item => item.dissatisfactionColumn,
                StringComparer.OrdinalIgnoreCase);

            string requestedPrefix = SanitizeOutputPrefix(ExtractString(parameters, "output_column_prefix")!);
            string prefix = !string.IsNullOrWhiteSpace(requestedPrefix)
                ? requestedPrefix
                : (schemaVersion >= 2 ? "nw0__" : "nw_");

            return new Dictionary<string, object?>
            {
                ["netweaver_output_schema_version"] = schemaVersion,
                ["output_column_prefix"] = prefix,
                ["topic_columns"] = topicColumns,
                ["topic_dissatisfaction_columns"] = dissatisfactionColumns
            };
        }

        /// <summary>
        /// Creates one output parameter per mapped topic, bound to its result column. The
        /// dissatisfaction column gets no parameter of its own; its value is read from the dd
        /// placeholder row in ProcessWithNetWeaver.
        /// </summary>
        static EMDSParameters BuildOutputParameters(
            NetWeaverEngine engine,
            List<(string topicName, string resultColumn, string dissatisfactionColumn)> outputMappings)
        {
            var outputParameters = new EMDSParameters();

            foreach (var (topicName, resultColumn, _) in outputMappings)
            {
                var parameter = new EMDSParameter_NWTopic(engine.KB, topicName);
                parameter.ColumnName = resultColumn;
                parameter.IsInput = false;
                parameter.IsOutput = true;
                outputParameters.Add(parameter);
            }

            return outputParameters;
        }

        /// <summary>
        /// A missing or null parameter gives an empty string. A JSON string gives its text, and any
        /// other JSON value gives its raw JSON text.
        /// </summary>
        static string? ExtractString(Dictionary<string, object?>? parameters, string key)
        {
            if (parameters == null || !parameters.TryGetValue(key, out var raw) || raw == null)
            {
                return string.Empty;
            }

            if (raw is JsonElement element)
            {
                return element.ValueKind == JsonValueKind.String
                    ? element.GetString() ?? string.Empty
                    : element.ToString();
            }

            return raw.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Accepts a JSON integer or a numeric JSON string: 2 and "2" both give 2. A value such as
        /// 2.5 fails both JSON checks and the final text parse, so the default is returned.
        /// </summary>
        static int ExtractInt(Dictionary<string, object?>? parameters, string key, int defaultValue)
        {
            if (parameters == null || !parameters.TryGetValue(key, out var raw) || raw == null)
            {
                return defaultValue;
            }

            if (raw is JsonElement element)
            {
                if (element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out int number))
                {
                    return number;
                }

                if (element.ValueKind == JsonValueKind.String && int.TryParse(element.GetString(), out number))
                {
                    return number;
                }
            }

            return int.TryParse(raw.ToString(), out int parsed) ? parsed : defaultValue;
        }

        /// <summary>
        /// Trims and lowercases, then turns every run of characters other than letters, digits and
        /// underscores into one underscore: " My Run-1 " becomes "my_run_1". Trailing underscores
        /// and doubled underscores are kept.
        /// </summary>
        static string SanitizeOutputPrefix(string? value)
        {
            string normalized = (value ?? string.Empty).Trim().ToLowerInvariant();
            return System.Text.RegularExpressions.Regex.Replace(normalized, "[^a-z0-9_]+", "_");
        }

        /// <summary>
        /// Trims and lowercases, turns every run of non-alphanumeric characters, underscores
        /// included, into one underscore, then strips underscores at both ends: "Forest Health (2)"
        /// becomes "forest_health_2".
        /// </summary>
        static string NormalizeOutputToken(string? value)
        {
            string normalized = (value ?? string.Empty).Trim().ToLowerInvariant();
            normalized = System.Text.RegularExpressions.Regex.Replace(normalized, "[^a-z0-9]+", "_");
            return normalized.Trim('_');
        }

        /// <summary>
        /// Reads only a JSON array; non-string items and blank strings are dropped, and duplicates
        /// are kept.
        /// </summary>
        static List<string> ExtractStringList(Dictionary<string, object?>? parameters, string key)
        {
            var values = new List<string>();
            if (parameters == null || !parameters.TryGetValue(key, out var raw) || raw == null)
            {
                return values;
            }

            if (raw is JsonElement element && element.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in element.EnumerateArray())
                {
                    if (item.ValueKind == JsonValueKind.String)
                    {
                        string? value = item.GetString();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            values.Add(value);
                        }
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Only plain spaces become underscores; tabs and other whitespace inside the name are
        /// kept.
        /// </summary>
        static string NormalizeName(string? value)
        {
            return (value ?? string.Empty)
                .Trim()
                .Replace(" ", "_", StringComparison.Ordinal)
                .ToLowerInvariant();
        }

        /// <summary>
        /// Treats a successful load as a valid model and reports goal and variable counts. Unlike
        /// LoadEngine it does not fall back to the file name when the model is unnamed, and its
        /// error message omits the stack trace.
        /// </summary>
        static EngineResponse ValidateModel(EngineRequest request)
        {
            try
            {
                if (string.IsNullOrEmpty(request.ModelFilePath))
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = "ModelFilePath required for validation"
                    };
                }

                if (!File.Exists(request.ModelFilePath))
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = $"Model file not found: {request.ModelFilePath}"
                    };
                }

                using var fileStream = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(
                    File.OpenRead(request.ModelFilePath));

                var engine = new NetWeaverEngine();
                engine.KB.LoadKbFromStream(fileStream, request.ModelFilePath);

                var goalCount = engine.KB.GoalCount();
                var varCount = engine.KB.VarCount();
                string name = engine.KB.GetName();

                return new EngineResponse
                {
                    Success = true,
                    Message = $"Model '{name}' is valid: {goalCount} goals, {varCount} variables"
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "Model validation failed: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Loads the model and returns its name, file name, counts and the goal and variable lists.
        /// The engine_version here is a fixed label, not the assembly version returned by other
        /// commands.
        /// </summary>
        static EngineResponse GetModelInfo(EngineRequest request)
        {
            try
            {
                if (string.IsNullOrEmpty(request.ModelFilePath))
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = "ModelFilePath required"
                    };
                }

                if (!File.Exists(request.ModelFilePath))
                {
                    return new EngineResponse
                    {
                        Success = false,
                        ErrorMessage = $"Model file not found: {request.ModelFilePath}"
                    };
                }

                using var fileStream = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(
                    File.OpenRead(request.ModelFilePath));

                var engine = new NetWeaverEngine();
                engine.KB.LoadKbFromStream(fileStream, request.ModelFilePath);

                var goals = new List<object>();
                for (int i = 0; i < engine.KB.GoalCount(); i++)
                {
                    var goal = engine.KB.GetGoal(i);
                    // persistent_ignore is true when either the persistent or the conditional
                    // ignore flag is set.
                    goals.Add(new
                    {
                        name = goal.GetName(),
                        type = goal.GetType().Name,
                        persistent_ignore = goal.PersistentIgnore || goal.ConditionalIgnore
                    });
                }

                var variables = new List<object>();
                for (int i = 0; i < engine.KB.VarCount(); i++)
                {
                    var variable = engine.KB.GetVar(i);
                    variables.Add(new
                    {
                        name = variable.GetName(),
                        type = variable.GetType().Name,
                        persistent_ignore = variable.PersistentIgnore || variable.ConditionalIgnore
                    });
                }

                var info = new
                {
                    Name = engine.KB.GetName(),
                    file = Path.GetFileName(request.ModelFilePath),
                    GoalCount = engine.KB.GoalCount(),
                    VariableCount = engine.KB.VarCount(),
                    group_count = engine.KB.GroupCount(),
                    engine_version = "NetWeaver 2.0",
                    goals = goals,
                    variables = variables
                };

                return new EngineResponse
                {
                    Success = true,
                    Message = $"Model '{info.Name}' loaded: {info.GoalCount} goals, {info.VariableCount} variables",
                    ModelInfo = info
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "Failed to get model info: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Returns the flat topic tree built by BuildTopicTree; each entry carries ID and ParentID
        /// so the caller can rebuild the hierarchy.
        /// </summary>
        static EngineResponse GetTopicTree(EngineRequest request)
        {
            try
            {
                NetWeaverEngine engine = LoadEngine(request.ModelFilePath);
                List<object> fullTree = BuildTopicTree(engine);

                return new EngineResponse
                {
                    Success = true,
                    Message = $"Loaded topic tree with {fullTree.Count} nodes",
                    ModelInfo = new
                    {
                        tree = fullTree
                    }
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "Failed to get topic tree: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Resolves the variables feeding a set of topics: the requested names are expanded to
        /// every topic below them in the tree, each expanded topic is asked for its simple
        /// variables, and the union is returned without duplicates. Unknown topic names simply
        /// contribute nothing.
        /// </summary>
        static EngineResponse GetTopicVariables(EngineRequest request)
        {
            try
            {
                NetWeaverEngine engine = LoadEngine(request.ModelFilePath);
                List<object> topicTree = BuildTopicTree(engine);
                List<string> selectedTopics = ExtractTopicNames(request.Parameters);
                List<string> expandedTopics = ExpandSelectedTopics(selectedTopics, topicTree);
                List<Dictionary<string, object?>> relevantVars = RetrieveVariablesForTopics(engine, expandedTopics);

                return new EngineResponse
                {
                    Success = true,
                    Message = $"Resolved {relevantVars.Count} variables for {expandedTopics.Count} expanded topics",
                    ModelInfo = new
                    {
                        selectedTopics,
                        expandedTopics,
                        variables = relevantVars.Select(v => (string)v["name"]!).ToList(),
                        relevantVariables = relevantVars
                    }
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "Failed to get topic variables: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Reports the loaded engine assembly's version, or an empty string when it has none or
        /// cannot be read.
        /// </summary>
        private static string GetEngineVersion()
        {
            try
            {
                return typeof(NetWeaverEngine).Assembly.GetName().Version?.ToString() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Lists goals, calcs and variables with their ignore flags; groups are not included.
        /// Entries are sorted ordinally by type and then by name, so every "calc" comes before
        /// every "goal", which comes before every "var".
        /// </summary>
        static EngineResponse GetEditableNodes(EngineRequest request)
        {
            try
            {
                NetWeaverEngine engine = LoadEngine(request.ModelFilePath);

                var nodes = new List<Dictionary<string, object?>>();

                void AddNode(string type, DBossNode n)
                {
                    nodes.Add(new Dictionary<string, object?>
                    {
                        ["name"] = n.GetName(),
                        ["type"] = type,
                        ["persistent_ignore"] = n.PersistentIgnore,
                        ["conditional_ignore"] = n.ConditionalIgnore
                    });
                }

                for (int i = 0; i < engine.KB.GoalCount(); i++)
                    AddNode("goal", engine.KB.GetGoal(i));

                for (int i = 0; i < engine.KB.CalcCount(); i++)
                    AddNode("calc", engine.KB.GetCalc(i));

                for (int i = 0; i < engine.KB.VarCount(); i++)
                    AddNode("var", engine.KB.GetVar(i));

                nodes.Sort((a, b) =>
                {
                    int typeCmp = string.CompareOrdinal((string)a["type"]!, (string)b["type"]!);
                    return typeCmp != 0 ? typeCmp : string.CompareOrdinal((string)a["name"]!, (string)b["name"]!);
                });

                return new EngineResponse
                {
                    Success = true,
                    Message = $"Loaded {nodes.Count} editable node(s) for '{engine.KB.GetName()}'",
                    EngineVersion = GetEngineVersion(),
                    ModelInfo = new
                    {
                        name = engine.KB.GetName(),
                        nodes
                    }
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "Failed to get editable nodes: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Handles set_node_ignore: sets the persistent ignore flag on the nodes in ignore_nodes,
        /// clears it on the nodes in clear_nodes, saves the model as a new zlib-compressed file,
        /// then reloads that file to build a summary and returns the file both as a path and as
        /// Base64.
        /// </summary>
        static EngineResponse SetNodeIgnore(EngineRequest request)
        {
            try
            {
                NetWeaverEngine engine = LoadEngine(request.ModelFilePath);

                List<string> ignoreNodes = ExtractStringList(request.Parameters, "ignore_nodes");
                List<string> clearNodes = ExtractStringList(request.Parameters, "clear_nodes");
                // Without output_path the model is written to a new uniquely named file in the
                // temp folder; the input model file itself is not overwritten unless output_path
                // points at it.
                string? outPath = GetStringParameterValue(request.Parameters, "output_path");
                if (string.IsNullOrWhiteSpace(outPath))
                {
                    outPath = Path.Combine(Path.GetTempPath(), $"nw_edit_{Guid.NewGuid():N}.nw2");
                }

                int changed = 0;
                var unresolved = new List<string>();

                foreach (string nodeName in ignoreNodes)
                {
                    DBossNode? node = FindNamedNode(engine, nodeName);
                    if (node != null)
                    {
                        node.PersistentIgnore = true;
                        changed++;
                    }
                    else
                    {
                        unresolved.Add(nodeName);
                    }
                }

                // Clearing runs after setting, so a name listed in both lists ends up cleared.
                // Each resolved name counts as a change even when the flag already had that value.
                foreach (string nodeName in clearNodes)
                {
                    DBossNode? node = FindNamedNode(engine, nodeName);
                    if (node != null)
                    {
                        node.PersistentIgnore = false;
                        changed++;
                    }
                    else
                    {
                        unresolved.Add(nodeName);
                    }
                }

                // The deflater writes the zlib format that the inflater used by LoadEngine reads
                // back.
                using (var outFile = new FileStream(outPath!, FileMode.Create))
                using (var deflater = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(outFile))
                {
                    Stream saveStream = deflater;
                    engine.KB.SaveKbToStream(ref saveStream);
                    // Finish writes the remaining compressed data before the streams close, so the
                    // saved file is complete when it is reloaded just below.
                    deflater.Finish();
                }

                // Build the summary from the saved file by reloading it.
                Dictionary<string, object> modelSummary = BuildNetWeaverModelSummary(LoadEngine(outPath!));

                // The saved bytes are returned inline so the caller receives the updated model
                // even without access to the output path.
                byte[] updatedBytes = File.ReadAllBytes(outPath!);

                return new EngineResponse
                {
                    Success = true,
                    Message = $"Set ignore flags on {changed} node(s); saved to {outPath}",
                    EngineVersion = GetEngineVersion(),
                    ModelInfo = new
                    {
                        updated_model_file_path = outPath,
                        updated_model_base64 = Convert.ToBase64String(updatedBytes),
                        changed,
                        not_found_nodes = unresolved,
                        model_summary = modelSummary
                    }
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "set_node_ignore failed: " + ex.Message + "\n" + ex.StackTrace
                };
            }
        }

        /// <summary>
        /// A missing or null parameter gives an empty string; a JSON string gives its text and any
        /// other JSON value gives its raw JSON text, so 5 becomes "5".
        /// </summary>
        private static string GetStringParameterValue(Dictionary<string, object?>? parameters, string key)
        {
            if (parameters == null || !parameters.TryGetValue(key, out object? rawValue) || rawValue == null)
            {
                return string.Empty;
            }

            if (rawValue is JsonElement element)
            {
                return element.ValueKind == JsonValueKind.String
                    ? element.GetString() ?? string.Empty
                    : element.ToString();
            }

            return Convert.ToString(rawValue) ?? string.Empty;
        }

        /// <summary>
        /// Returns the summary from BuildNetWeaverModelSummary for the loaded model.
        /// </summary>
        static EngineResponse GetModelSummary(EngineRequest request)
        {
            try
            {
                NetWeaverEngine engine = LoadEngine(request.ModelFilePath);
                Dictionary<string, object> summary = BuildNetWeaverModelSummary(engine);

                return new EngineResponse
                {
                    Success = true,
                    Message = $"Built model summary for '{engine.KB.GetName()}'",
                    EngineVersion = GetEngineVersion(),
                    ModelInfo = new
                    {
                        summary
                    }
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse
                {
                    Success = false,
                    ErrorMessage = "Failed to build model summary: " + ex.Message
                };
            }
        }

        // Lowercase hyphenated slug.
        private static string SummarySlug(string? name)
        {
            // Trims, lowercases and replaces each whitespace run with one hyphen: " Forest  Health
            // " becomes "forest-health".
            string raw = (name ?? string.Empty).Trim().ToLowerInvariant();
            return System.Text.RegularExpressions.Regex.Replace(raw, "\\s+", "-");
        }

        // Topics: the non-ignored group topics first, then the non-ignored goal
        // topics and the non-ignored calced topics (in that engine order),
        // deduplicated on the slug of the trimmed name.
        private static Dictionary<string, object> BuildNetWeaverModelSummary(NetWeaverEngine engine)
        {
            var topics = new List<Dictionary<string, object?>>();
            var topicSeen = new HashSet<string>(StringComparer.Ordinal);

            void AddTopic(string? rawName, bool ignored)
            {
                if (ignored) return;
                string name = (rawName ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(name)) return;

                string id = "topic://" + SummarySlug(name);
                if (!topicSeen.Add(id)) return;

                topics.Add(new Dictionary<string, object?>
                {
                    ["id"] = id,
                    ["id_kind"] = "synthetic",
                    ["name"] = name
                });
            }

            for (int i = 0; i < engine.KB.GroupCount(); i++)
            {
                DGoalGroupNode group = engine.KB.GetGroup(i);
                AddTopic(group.GetName(), group.PersistentIgnore || group.ConditionalIgnore);
            }

            for (int i = 0; i < engine.KB.GoalCount(); i++)
            {
                DGoalNode goal = engine.KB.GetGoal(i);
                AddTopic(goal.GetName(), goal.PersistentIgnore || goal.ConditionalIgnore);
            }

            for (int i = 0; i < engine.KB.CalcCount(); i++)
            {
                DCalcedVarNode calc = engine.KB.GetCalc(i);
                AddTopic(calc.GetName(), calc.PersistentIgnore || calc.ConditionalIgnore);
            }

            // The final list is sorted by id, so the output order follows the slugs; engine order
            // only decides which duplicate survives.
            topics.Sort((a, b) => string.Compare((string)a["id"]!, (string)b["id"]!, StringComparison.Ordinal));

            var dataLinks = new List<Dictionary<string, object?>>();
            var dataLinkSeen = new HashSet<string>(StringComparer.Ordinal);
            // Each non-ignored variable with a name becomes a data link whose expected field is
            // the variable name itself, not any database field linked to it.
            for (int i = 0; i < engine.KB.VarCount(); i++)
            {
                DSimpleVarNode variable = engine.KB.GetVar(i);
                if (variable.PersistentIgnore || variable.ConditionalIgnore) continue;

                string name = (variable.GetName() ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(name)) continue;

                // Variable names whose slugs collide keep the first one.
                string id = "dl://" + SummarySlug(name);
                if (!dataLinkSeen.Add(id)) continue;

                dataLinks.Add(new Dictionary<string, object?>
                {
                    ["id"] = id,
                    ["id_kind"] = "synthetic",
                    ["name"] = name,
                    ["expected_field"] = name
                });
            }

            dataLinks.Sort((a, b) => string.Compare((string)a["id"]!, (string)b["id"]!, StringComparison.Ordinal));

            // The summary and schema version values are fixed literals in this method.
            return new Dictionary<string, object>
            {
                ["summary_schema_version"] = 1,
                ["model_kind"] = "netweaver",
                ["name"] = (engine.KB.GetName() ?? string.Empty).Trim(),
                ["schema_version"] = "6",
                ["topics"] = topics,
                ["data_links"] = dataLinks
            };
        }

        /// <summary>
        /// Loads a model file into a new engine. A blank path throws InvalidOperationException and
        /// a missing file throws FileNotFoundException, which the calling handlers turn into failed
        /// responses.
        /// </summary>
        static NetWeaverEngine LoadEngine(string? modelFilePath)
        {
            if (string.IsNullOrEmpty(modelFilePath))
            {
                throw new InvalidOperationException("ModelFilePath required");
            }

            if (!File.Exists(modelFilePath))
            {
                throw new FileNotFoundException("Model file not found: " + modelFilePath);
            }

            // The using declaration closes the inflater stream when the method returns, after the
            // load has read it completely.
            using var fileStream = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(
                File.OpenRead(modelFilePath));

            var engine = new NetWeaverEngine();
            engine.KB.LoadKbFromStream(fileStream, modelFilePath);

            // An unnamed model takes its file name without extension, so "forest.nw2" is named
            // "forest".
            if (string.IsNullOrEmpty(engine.KB.GetName()))
            {
                engine.KB.SetName(Path.GetFileNameWithoutExtension(modelFilePath));
            }

            return engine;
        }

        /// <summary>
        /// Builds the topic tree as a flat list of anonymous entries with ID, ParentID, Name and
        /// IsGoal. Top-level entries are the antecedents collected from each group and have
        /// ParentID 0; their descendants are added by GatherListChildren.
        /// </summary>
        static List<object> BuildTopicTree(NetWeaverEngine engine)
        {
            var fullTree = new List<object>();
            int nextId = 1;

            for (int i = 0; i < engine.KB.GroupCount(); i++)
            {
                var group = engine.KB.GetGroup(i);
                var antList = new DBossNodeList();
                group.CollectAntecedents(antList, 1, true);

                foreach (var an in antList)
                {
                    // An ignored antecedent is skipped together with its whole subtree.
                    if (an.PersistentIgnore || an.ConditionalIgnore)
                    {
                        continue;
                    }

                    // Ids are handed out in depth-first order starting at 1, so a parent always
                    // receives its id before its children do.
                    int currentId = nextId++;
                    fullTree.Add(new
                    {
                        ID = currentId,
                        ParentID = 0,
                        Name = an.GetName()!,
                        IsGoal = true
                    });

                    GatherListChildren(currentId, an, fullTree, ref nextId);
                }
            }

            return fullTree;
        }

        /// <summary>
        /// Adds the non-variable, non-ignored antecedents of a node as children of parentId and
        /// recurses into each. A node reached through several parents is added once under each,
        /// with a new id every time.
        /// </summary>
        static void GatherListChildren(int parentId, DBossNode node, List<object> fullTree, ref int nextId)
        {
            var children = new DBossNodeList();
            node.CollectAntecedents(children, 2, true);
            // The collected list may include the node itself; removing it keeps the node from
            // being listed as its own child and recursing on itself without end.
            children.Remove(node);

            foreach (var c in children)
            {
                // Simple and calculated variables are left out, so the tree holds only topic-like
                // nodes.
                if (c is DSimpleVarNode || c is DCalcedVarNode)
                {
                    continue;
                }

                if (c.PersistentIgnore || c.ConditionalIgnore)
                {
                    continue;
                }

                // Children are named by display name, while top-level entries use GetName; topic
                // selection in ExpandSelectedTopics matches against whichever name the entry
                // holds.
                int currentId = nextId++;
                fullTree.Add(new
                {
                    ID = currentId,
                    ParentID = parentId,
                    Name = c.GetDisplayName()!,
                    IsGoal = false
                });

                GatherListChildren(currentId, c, fullTree, ref nextId);
            }
        }

        /// <summary>
        /// Accepts topics as a JSON array, as any other non-string collection, or as one scalar
        /// value. Blank entries are dropped, and exact duplicates are removed with a case-sensitive
        /// check.
        /// </summary>
        static List<string> ExtractTopicNames(Dictionary<string, object?>? parameters)
        {
            var names = new List<string>();

            if (parameters == null || !parameters.TryGetValue("topics", out object? topicsRaw) || topicsRaw == null)
            {
                return names;
            }

            if (topicsRaw is JsonElement element && element.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in element.EnumerateArray())
                {
                    string? value = item.GetString();
                    if (!string.IsNullOrWhiteSpace(value) && !names.Contains(value))
                    {
                        names.Add(value);
                    }
                }
            }
            else if (topicsRaw is System.Collections.IEnumerable enumerable && topicsRaw is not string)
            {
                foreach (object? item in enumerable)
                {
                    string? value = item?.ToString();
                    if (!string.IsNullOrWhiteSpace(value) && !names.Contains(value))
                    {
                        names.Add(value!);
                    }
                }
            }
            else
            {
                string value = topicsRaw.ToString()!;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    names.Add(value);
                }
            }

            return names;
        }

        /// <summary>
        /// Indexes the tree by id and by parent, then expands every entry whose name equals a
        /// selected topic, ignoring case, into that entry and all its descendants. The result is a
        /// case-insensitive set of names.
        /// </summary>
        static List<string> ExpandSelectedTopics(List<string> selectedTopics, List<object> topicTree)
        {
            var nameById = new Dictionary<int, string>();
            var childrenByParent = new Dictionary<int, List<int>>();

            foreach (var entry in topicTree)
            {
                // Tree entries are anonymous objects held as object, so their properties are read
                // by serialising each entry to JSON and reading ID, ParentID and Name back; these
                // property names must stay in step with BuildTopicTree.
                JsonElement json = JsonSerializer.Deserialize<JsonElement>(JsonSerializer.Serialize(entry))!;
                int id = json.GetProperty("ID").GetInt32();
                int parentId = json.GetProperty("ParentID").GetInt32();
                string name = json.GetProperty("Name").GetString() ?? string.Empty;

                nameById[id] = name;
                if (!childrenByParent.ContainsKey(parentId))
                {
                    childrenByParent[parentId] = new List<int>();
                }

                childrenByParent[parentId].Add(id);
            }

            var expanded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (string topic in selectedTopics)
            {
                // A topic name can occur at several places in the tree, and every occurrence is
                // expanded.
                var matches = nameById.Where(pair => pair.Value.Equals(topic, StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (var match in matches)
                {
                    ExpandTopicRecursive(match.Key, nameById, childrenByParent, expanded);
                }
            }

            return expanded.ToList();
        }

        /// <summary>
        /// Adds the entry's name and recurses into its children. No visited set is needed because
        /// the tree from BuildTopicTree has unique ids and each entry's parent is created before
        /// it, so the parent links cannot form a cycle.
        /// </summary>
        static void ExpandTopicRecursive(
            int currentId,
            Dictionary<int, string> nameById,
            Dictionary<int, List<int>> childrenByParent,
            HashSet<string> expanded)
        {
            if (nameById.TryGetValue(currentId, out var name) && !string.IsNullOrWhiteSpace(name))
            {
                expanded.Add(name);
            }

            if (!childrenByParent.TryGetValue(currentId, out var childIds))
            {
                return;
            }

            foreach (int childId in childIds)
            {
                ExpandTopicRecursive(childId, nameById, childrenByParent, expanded);
            }
        }

        /// <summary>
        /// Merges the variables of every expanded topic, keeping the first entry for each name
        /// while ignoring case.
        /// </summary>
        static List<Dictionary<string, object?>> RetrieveVariablesForTopics(NetWeaverEngine engine, List<string> expandedTopics)
        {
            var relevantVars = new List<Dictionary<string, object?>>();

            foreach (string topic in expandedTopics)
            {
                foreach (var variable in RetrieveVariablesForTopic(engine, topic))
                {
                    string name = (string)variable["name"]!;
                    if (!relevantVars.Any(existing => ((string)existing["name"]!).Equals(name, StringComparison.OrdinalIgnoreCase)))
                    {
                        relevantVars.Add(variable);
                    }
                }
            }

            return relevantVars;
        }

        /// <summary>
        /// Returns the simple variables under one topic with their ignore flags. A blank or unknown
        /// topic name gives an empty list rather than an error.
        /// </summary>
        static List<Dictionary<string, object?>> RetrieveVariablesForTopic(NetWeaverEngine engine, string currentGoal)
        {
            var relevantVars = new List<Dictionary<string, object?>>();

            if (string.IsNullOrWhiteSpace(currentGoal))
            {
                return relevantVars;
            }

            DBossNode? goal = FindNamedNode(engine, currentGoal);
            if (goal == null)
            {
                return relevantVars;
            }

            var topicParameter = new EMDSParameter_NWTopic(goal);
            // Asks the engine for the parameters under the given topic; only simple variables
            // that resolve in the model are kept, each name once.
            foreach (EMDSParameter parameter in engine.RetrieveParameters(NetWeaverEngine.TopicParameterList, topicParameter.AsXElement))
            {
                if (!string.Equals(parameter.modelTopicType, "DSimpleVarNode", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Parameters whose name does not resolve to a model object are dropped, and the
                // ignore flags are read from that resolved object.
                DBossNode? retrievedNode = engine.KB.GetNamedObject(parameter.modelTopicName);
                if (retrievedNode != null &&
                    !relevantVars.Any(existing => ((string)existing["name"]!).Equals(parameter.modelTopicName, StringComparison.OrdinalIgnoreCase)))
                {
                    bool persistentIgnore = retrievedNode.PersistentIgnore;
                    bool conditionalIgnore = retrievedNode.ConditionalIgnore;
                    relevantVars.Add(new Dictionary<string, object?>
                    {
                        ["name"] = parameter.modelTopicName,
                        ["persistent_ignore"] = persistentIgnore,
                        ["conditional_ignore"] = conditionalIgnore
                    });
                }
            }

            return relevantVars;
        }

        /// <summary>
        /// Looks for a group, then a goal, whose name or display name equals the given name
        /// ignoring case, and falls back to an exact named-object lookup for every other node kind.
        /// </summary>
        static DBossNode? FindNamedNode(NetWeaverEngine engine, string nodeName)
        {
            for (int i = 0; i < engine.KB.GroupCount(); i++)
            {
                var group = engine.KB.GetGroup(i);
                if (group.GetName()!.Equals(nodeName, StringComparison.OrdinalIgnoreCase) ||
                    group.GetDisplayName()!.Equals(nodeName, StringComparison.OrdinalIgnoreCase))
                {
                    return group;
                }
            }

            for (int i = 0; i < engine.KB.GoalCount(); i++)
            {
                var goal = engine.KB.GetGoal(i);
                if (goal.GetName()!.Equals(nodeName, StringComparison.OrdinalIgnoreCase) ||
                    goal.GetDisplayName()!.Equals(nodeName, StringComparison.OrdinalIgnoreCase))
                {
                    return goal;
                }
            }

            return engine.KB.GetNamedObject(nodeName);
        }

        // Arrow IPC helpers
        static DataTable ArrowToDataTable(byte[] arrowBytes)
        {
            // Reads an Arrow IPC stream into a DataTable. The column schema is taken from the
            // first record batch, and rows from every batch are appended. An empty stream gives a
            // table with no columns and no rows.
            using var stream = new MemoryStream(arrowBytes);
            using var reader = new ArrowStreamReader(stream);

            var dataTable = new DataTable();

            // Read the first record batch
            RecordBatch? batch = reader.ReadNextRecordBatch();
            if (batch == null) return dataTable;

            // Get schema from batch
            foreach (var field in batch.Schema.FieldsList)
            {
                // Int32, Int64, Double, string kinds and Boolean map to matching .NET types; any
                // other Arrow type becomes an object column whose cells GetValue fills with
                // DBNull.
                Type dataType = field.DataType.TypeId switch
                {
                    Apache.Arrow.Types.ArrowTypeId.Int32 => typeof(int),
                    Apache.Arrow.Types.ArrowTypeId.Int64 => typeof(long),
                    Apache.Arrow.Types.ArrowTypeId.Double => typeof(double),
                    Apache.Arrow.Types.ArrowTypeId.String => typeof(string),
                    Apache.Arrow.Types.ArrowTypeId.LargeString => typeof(string),
                    Apache.Arrow.Types.ArrowTypeId.StringView => typeof(string),
                    Apache.Arrow.Types.ArrowTypeId.Boolean => typeof(bool),
                    _ => typeof(object)
                };
                dataTable.Columns.Add(field.Name, dataType);
            }

            // Copy data from every batch
            while (batch != null)
            {
                // Values are copied by column position, which relies on each later batch having
                // the same columns in the same order as the first.
                for (int i = 0; i < batch.Length; i++)
                {
                    var row = dataTable.NewRow();
                    for (int col = 0; col < batch.ColumnCount; col++)
                    {
                        var array = batch.Column(col);
                        row[col] = GetValue(array, i);
                    }
                    dataTable.Rows.Add(row);
                }
                batch = reader.ReadNextRecordBatch();
            }

            return dataTable;
        }

        /// <summary>
        /// Reads one cell as a .NET value; Arrow nulls and unsupported array types both become
        /// DBNull.
        /// </summary>
        static object GetValue(IArrowArray array, int index)
        {
            if (array.IsNull(index)) return DBNull.Value;

            return array switch
            {
                Int32Array intArr => intArr.GetValue(index) ?? (object)DBNull.Value,
                Int64Array longArr => longArr.GetValue(index) ?? (object)DBNull.Value,
                DoubleArray doubleArr => doubleArr.GetValue(index) ?? (object)DBNull.Value,
                StringArray strArr => strArr.GetString(index) ?? (object)DBNull.Value,
                LargeStringArray largeStrArr => largeStrArr.GetString(index) ?? (object)DBNull.Value,
                StringViewArray strViewArr => strViewArr.GetString(index) ?? (object)DBNull.Value,
                BooleanArray boolArr => boolArr.GetValue(index) ?? (object)DBNull.Value,
                _ => DBNull.Value
            };
        }

        /// <summary>
        /// Writes the table as an Arrow IPC stream holding one record batch with all rows and
        /// nullable columns. Int32, Int64, Double, String and Boolean columns keep their types; any
        /// other column type is written as strings.
        /// </summary>
        static byte[] DataTableToArrow(DataTable dataTable)
        {
            var fields = new List<Field>();

            foreach (DataColumn column in dataTable.Columns)
            {
                // Columns from JSON input are of type object, so they are written as strings: a
                // JSON number 3 becomes the text "3".
                Apache.Arrow.Types.IArrowType arrowType = column.DataType.Name switch
                {
                    nameof(Int32) => Apache.Arrow.Types.Int32Type.Default,
                    nameof(Int64) => Apache.Arrow.Types.Int64Type.Default,
                    nameof(Double) => Apache.Arrow.Types.DoubleType.Default,
                    nameof(String) => Apache.Arrow.Types.StringType.Default,
                    nameof(Boolean) => Apache.Arrow.Types.BooleanType.Default,
                    _ => Apache.Arrow.Types.StringType.Default
                };

                fields.Add(new Field(column.ColumnName, arrowType, nullable: true));
            }

            var schema = new Schema(fields, null);

            using var stream = new MemoryStream();
            using var writer = new ArrowStreamWriter(stream, schema);

            // Write each column as an Arrow array
            IArrowArray[] arrays = new IArrowArray[dataTable.Columns.Count];
            for (int colIdx = 0; colIdx < dataTable.Columns.Count; colIdx++)
            {
                var column = dataTable.Columns[colIdx];
                arrays[colIdx] = BuildArray(dataTable, colIdx, column.DataType);
            }

            var batch = new RecordBatch(schema, arrays, dataTable.Rows.Count);
            writer.WriteRecordBatch(batch);
            // WriteEnd appends the end-of-stream marker, which has to be in the buffer before
            // ToArray copies it.
            writer.WriteEnd();

            return stream.ToArray();
        }

        /// <summary>
        /// Chooses the builder by the same type-name rule as the schema above, so each array's type
        /// matches its field.
        /// </summary>
        static IArrowArray BuildArray(DataTable dt, int colIdx, Type dataType)
        {
            return dataType.Name switch
            {
                nameof(Int32) => BuildInt32Array(dt, colIdx),
                nameof(Int64) => BuildInt64Array(dt, colIdx),
                nameof(Double) => BuildDoubleArray(dt, colIdx),
                nameof(String) => BuildStringArray(dt, colIdx),
                nameof(Boolean) => BuildBooleanArray(dt, colIdx),
                _ => BuildStringArray(dt, colIdx) // default to string
            };
        }

        /// <summary>
        /// Each builder below walks every row of one column in order, appending null for DBNull and
        /// the converted value otherwise, so the array length equals the row count given to the
        /// batch.
        /// </summary>
        static Int32Array BuildInt32Array(DataTable dt, int colIdx)
        {
            var builder = new Int32Array.Builder();
            foreach (DataRow row in dt.Rows)
            {
                var val = row[colIdx];
                if (val == DBNull.Value)
                    builder.AppendNull();
                else
                    builder.Append(Convert.ToInt32(val));
            }
            return builder.Build();
        }

        static Int64Array BuildInt64Array(DataTable dt, int colIdx)
        {
            var builder = new Int64Array.Builder();
            foreach (DataRow row in dt.Rows)
            {
                var val = row[colIdx];
                if (val == DBNull.Value)
                    builder.AppendNull();
                else
                    builder.Append(Convert.ToInt64(val));
            }
            return builder.Build();
        }

        static DoubleArray BuildDoubleArray(DataTable dt, int colIdx)
        {
            var builder = new DoubleArray.Builder();
            foreach (DataRow row in dt.Rows)
            {
                var val = row[colIdx];
                if (val == DBNull.Value)
                    builder.AppendNull();
                else
                    builder.Append(Convert.ToDouble(val));
            }
            return builder.Build();
        }

        /// <summary>
        /// Values of any non-primitive column type reach this builder and are written through
        /// ToString.
        /// </summary>
        static StringArray BuildStringArray(DataTable dt, int colIdx)
        {
            var builder = new StringArray.Builder();
            foreach (DataRow row in dt.Rows)
            {
                var val = row[colIdx];
                if (val == DBNull.Value)
                    builder.AppendNull();
                else
                    builder.Append(val.ToString()!);
            }
            return builder.Build();
        }

        static BooleanArray BuildBooleanArray(DataTable dt, int colIdx)
        {
            var builder = new BooleanArray.Builder();
            foreach (DataRow row in dt.Rows)
            {
                var val = row[colIdx];
                if (val == DBNull.Value)
                    builder.AppendNull();
                else
                    builder.Append(Convert.ToBoolean(val));
            }
            return builder.Build();
        }

        /// <summary>
        /// Turns a JSON array of row objects into a DataTable of object-typed columns. A non-array
        /// value or an empty array gives an empty table.
        /// </summary>
        static DataTable JsonToDataTable(JsonElement jsonData)
        {
            var dataTable = new DataTable();

            if (jsonData.ValueKind != JsonValueKind.Array)
            {
                return dataTable; // Empty table if not array
            }

            // Collect all row elements; an empty array gives an empty table
            var rowElements = jsonData.EnumerateArray().ToList();
            if (rowElements.Count == 0)
            {
                return dataTable;
            }

            // Build columns from every row, starting with the first row's keys
            foreach (var rowElement in rowElements)
            {
                // Columns are the union of keys over all rows, in first-seen order, so a row that
                // lacks a key keeps DBNull in that column.
                foreach (var prop in rowElement.EnumerateObject())
                {
                    if (!dataTable.Columns.Contains(prop.Name))
                        dataTable.Columns.Add(prop.Name, typeof(object));
                }
            }

            // Build rows
            foreach (var rowElement in rowElements)
            {
                var row = dataTable.NewRow();
                foreach (var prop in rowElement.EnumerateObject())
                {
                    // Numbers become double, strings stay strings, booleans become bool and null
                    // becomes DBNull; nested arrays and objects are stored as their raw JSON text.
                    row[prop.Name] = prop.Value.ValueKind switch
                    {
                        JsonValueKind.Number => prop.Value.GetDouble(),
                        JsonValueKind.String => prop.Value.GetString(),
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        JsonValueKind.Null => DBNull.Value,
                        _ => prop.Value.ToString()
                    };
                }
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Prints a failed response in the same one-line shape as normal output, so callers parse
        /// errors and results the same way.
        /// </summary>
        static void WriteError(string message)
        {
            var error = new EngineResponse
            {
                Success = false,
                ErrorMessage = message
            };
            var opts = new JsonSerializerOptions { WriteIndented = false };
            Console.WriteLine(JsonSerializer.Serialize(error, opts));
        }
    }
}
