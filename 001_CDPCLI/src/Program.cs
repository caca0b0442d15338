/*
 * Runs one engine request per process. The whole of standard input is parsed as an EngineRequest,
 * and the "process" command then loads a model from ModelFilePath, turns the JSON row array into a
 * DataTable, binds input columns to the model's mapping rows from parameters.field_mappings,
 * validates the rows with ValnevikInputValidation and executes the model against them. A JSON
 * EngineResponse line is written to standard output, and the exit code is 0 only when that
 * response reports success. Failures at each stage become a response with Success false instead of
 * an unhandled exception.
 */
using System.Data;
using System.Text.Json;
using VALNEVIKNet;

namespace CDPCLI
{
    class Program
    {
        /// <summary>
        /// Error responses written before dispatch and from the outer catch reach the real standard
        /// output, because the writer is swapped only around the command and restored in finally.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                string requestJson = Console.In.ReadToEnd();

                if (string.IsNullOrWhiteSpace(requestJson))
                {
                    WriteError("No input provided");
                    return 1;
                }

                // Malformed JSON throws and ends in the outer catch as a "Fatal error" response;
                // the literal null deserializes to null and is handled below.
                var request = JsonSerializer.Deserialize<EngineRequest>(requestJson);
                if (request == null)
                {
                    WriteError("Failed to deserialize request");
                    return 1;
                }

                // The engine writes progress text with Console.Write; it goes to standard error
                // while the command runs, so standard output holds only the JSON response.
                TextWriter stdout = Console.Out;
                Console.SetOut(Console.Error);
                EngineResponse response;
                try
                {
                    // Command is matched case-sensitively, and only "process" is handled.
                    response = request.Command switch
                    {
                        "process" => ProcessData(request),
                        _ => new EngineResponse { Success = false, ErrorMessage = $"Unknown command: {request.Command}" }
                    };
                }
                finally
                {
                    Console.SetOut(stdout);
                }

                Console.WriteLine(JsonSerializer.Serialize(response));
                return response.Success ? 0 : 1;
            }
            catch (Exception ex)
            {
                WriteError("Fatal error: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Each stage either hands its result to the next or returns a failure response: model
        /// load, row conversion, column binding, validation, execution. Library failures report the
        /// library's ErrorDescription, and exceptions become "Processing error: " plus the message.
        /// </summary>
        static EngineResponse ProcessData(EngineRequest request)
        {
            try
            {
                var library = new WdObjectLibrary(request.ModelFilePath);
                if (!library.IsModelLoaded)
                {
                    return new EngineResponse { Success = false, ErrorMessage = library.Error.ErrorDescription };
                }

                DataTable inputData = request.DataJson.HasValue ? JsonToDataTable(request.DataJson.Value) : new DataTable();
                if (inputData.Rows.Count == 0)
                {
                    return new EngineResponse { Success = false, ErrorMessage = "No input data provided" };
                }

                // A target names a lowest criterion (the mapping row's Misc) or a mapping row
                // itself, such as "Name" for the display field and "AltIndex" for the key field.
                DataTable lowestCriteria = library.RetrieveLowestCriteria();
                DataTable mapping = library.GetEmptyMappingTable();
                // Each pair is tested against every mapping row case-insensitively, so one pair
                // may bind several rows, and a later pair wins over an earlier one for the same
                // row: pairs (A, "Name") then (B, "name") leave Name bound to B.
                foreach (var (sourceColumn, targetVariable) in ExtractFieldMappings(request.Parameters))
                {
                    foreach (DataRow row in mapping.Rows)
                    {
                        if (targetVariable.Equals(row["ModelFieldName"].ToString(), StringComparison.OrdinalIgnoreCase) ||
                            targetVariable.Equals(row["Misc"].ToString(), StringComparison.OrdinalIgnoreCase))
                            row["DataSourcesFieldNames"] = sourceColumn;
                    }
                }

                // Null parameters are passed as an empty dictionary; the validated rows, not
                // inputData, are what the model executes.
                var validation = ValnevikInputValidation.Apply(inputData, lowestCriteria, mapping,
                    request.Parameters ?? new Dictionary<string, object?>());

                DataTable outputData = library.ExecuteAgainstDataTable(validation.ValidatedInput, mapping);
                // A nonzero error number fails the request even when a table came back.
                if (outputData == null || library.Error.ErrorNumber != 0)
                {
                    return new EngineResponse { Success = false, ErrorMessage = library.Error.ErrorDescription };
                }

                return new EngineResponse
                {
                    Success = true,
                    ResultJson = DataTableToRows(outputData),
                    RowsProcessed = inputData.Rows.Count,
                    UnratedCount = validation.UnratedCount,
                    UnknownCount = validation.UnknownCount,
                    OffScaleCount = validation.OffScaleCount,
                    Message = $"Processed {inputData.Rows.Count} rows using model '{library.HierarchyName}'"
                };
            }
            catch (Exception ex)
            {
                return new EngineResponse { Success = false, ErrorMessage = "Processing error: " + ex.Message };
            }
        }

        /// <summary>
        /// Reads parameters["field_mappings"] as a JSON array of objects with source_column and
        /// target_variable. Non-object items and pairs with a blank side are skipped, while order
        /// and duplicates are kept. A missing key or any other value under it yields an empty list.
        /// A non-string value for either property makes GetString throw, which ProcessData reports
        /// as a processing error.
        /// </summary>
        static List<(string sourceColumn, string targetVariable)> ExtractFieldMappings(Dictionary<string, object?>? parameters)
        {
            var mappings = new List<(string sourceColumn, string targetVariable)>();
            if (parameters == null || !parameters.TryGetValue("field_mappings", out var rawMappings) ||
                rawMappings is not JsonElement element || element.ValueKind != JsonValueKind.Array)
            {
                return mappings;
            }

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

            return mappings;
        }

        /// <summary>
        /// Every row becomes a dictionary keyed by column name with DBNull turned into null, so the
        /// serialized result writes JSON null for empty cells.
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
        /// Columns come from every row object, in the order first seen; every column is object-typed.
        /// </summary>
        static DataTable JsonToDataTable(JsonElement jsonData)
        {
            var dataTable = new DataTable();

            if (jsonData.ValueKind != JsonValueKind.Array)
            {
                return dataTable; // Empty table if not array
            }

            var rowElements = jsonData.EnumerateArray().ToList();
            if (rowElements.Count == 0)
            {
                return dataTable;
            }

            // The first pass collects the union of property names, so a row lacking a property
            // leaves that cell DBNull; every element must be an object, since EnumerateObject
            // throws otherwise.
            foreach (var rowElement in rowElements)
            {
                foreach (var prop in rowElement.EnumerateObject())
                {
                    if (!dataTable.Columns.Contains(prop.Name))
                        dataTable.Columns.Add(prop.Name, typeof(object));
                }
            }

            foreach (var rowElement in rowElements)
            {
                var row = dataTable.NewRow();
                foreach (var prop in rowElement.EnumerateObject())
                {
                    // Every JSON number becomes a double (3 becomes 3.0), and nested arrays and
                    // objects are kept as their raw JSON text. A repeated name in one object keeps
                    // the last value.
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
        /// Writes to whatever Console.Out currently is; every call in Main happens while that is
        /// standard output.
        /// </summary>
        static void WriteError(string message)
        {
            var error = new EngineResponse
            {
                Success = false,
                ErrorMessage = message
            };
            Console.WriteLine(JsonSerializer.Serialize(error));
        }
    }
}
