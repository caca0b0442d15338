using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LanleVio;
using System.Data;

namespace VALNEVIKNet
{
    public class WdObjectLibrary
    {
        private DataTable _dtMappingTable; 
        public List<EMDSParameter_VALNEVIK> EmdsParameters;

        /// <summary>
        /// Return the name and version of the loaded library
        /// </summary>
        /// <returns></returns>
        public string GetWdObjVersion(){
            return Engine.App.AppName + " " + Engine.App.Version;
        }

        /// <summary>
        /// Returns the name of the model hierarchy loaded
        /// </summary>
        public string HierarchyName {
            get
            {
                return Engine.HierarchyName;
            }
        }

        /// <summary>
        /// Returns the notes associated to the model loaded
        /// </summary>
        public string HierarchyNote
        {
            get
            {
                return Engine.HierarchyNote;
            }
        }

        /// <summary>
        /// Returns true if a model is loaded
        /// </summary>
        public bool IsModelLoaded { get; }

        /// <summary>
        /// One engine per wrapper, created before any constructor body runs, so every constructor
        /// can touch Engine, Engine.error and Engine.Parameters at once.
        /// </summary>
        public WDObj Engine = new WDObj();

        /// <summary>
        /// Preferred constructor.
        /// Creates a new instance of WdObjectLibrary initialized with a list of parameters.
        /// Sets the internal parameter collection (emdsParameters) and initializes the engine state.
        /// </summary>
        public WdObjectLibrary(List<EMDSParameter_VALNEVIK> emdsParameters)
        {
            EmdsParameters = emdsParameters;
            // The engine starts with an empty parameter list here; the list passed in is kept only
            // in EmdsParameters and is not handed to the engine.
            Engine.Parameters = new List<EMDSParameter_VALNEVIK>();

            Error = Engine.error;
            // No model is loaded by this constructor, so the Retrieve and ExecuteAgainstDataTable
            // calls report the library-model error until IsModelLoaded becomes true, and it can
            // only be set in a constructor.
            IsModelLoaded = false;
        }

        /// <summary>
        /// Constructs a new instance of the WdObjectLibrary class by loading a model from the specified file.
        /// Initializes the engine, clears any previous state, and attempts to load the model file.
        /// </summary>
        public WdObjectLibrary(string fileName)
        {
            IsModelLoaded = false;

            Engine.Parameters = new List<EMDSParameter_VALNEVIK>();

            // Reset the engine and clears previous models and results from memory
            Engine.UnLoadModel();

            // Load the .IXROVIK configuration/architecture file
            if (Engine.error.ErrorNumber != 0)
            {
                // Error in resetting library
                Error = Engine.error;
            }
            else
            {
                // The load outcome is taken from Engine.IsModelLoaded below rather than from the
                // error number, so a load that records an error can still leave IsModelLoaded as
                // the engine reports it.
                Engine.LoadModel(fileName);
                if (Engine.error.ErrorNumber != 0)
                {
                    // Error in loading engine.LoadModel
                    Error = Engine.error;
                }
            }

            // IsModelLoaded is get-only, so this snapshot taken at construction is the gate for
            // every later Retrieve and ExecuteAgainstDataTable call.
            IsModelLoaded = Engine.IsModelLoaded;
        }

        /// <summary>
        /// Constructs a new instance of the WdObjectLibrary class by loading a model from the specified XmlDocument.
        /// Initializes the engine, clears any previous state, and attempts to load the model file.
        /// </summary>
        public WdObjectLibrary(XmlDocument model, string modelName)
        {
            IsModelLoaded = false;

            Engine.Parameters = new List<EMDSParameter_VALNEVIK>();

            // Reset the engine and clears previous models and results from memory
            Engine.UnLoadModel();

            // Load the .IXROVIK configuration/architecture file
            if (Engine.error.ErrorNumber != 0)
            {
                // Error in resetting library
                Error = Engine.error;
            }
            else
            {
                // The XmlDocument and a name are given to the engine in place of a file path;
                // reset and error handling match the file-name constructor.
                Engine.LoadModel(model, modelName);
                if (Engine.error.ErrorNumber != 0)
                {
                    // Error in loading engine.LoadModel
                    Error = Engine.error;
                }
            }

            IsModelLoaded = Engine.IsModelLoaded;
        }

        /// <summary>
        /// Constructs a new instance of the WdObjectLibrary class by loading a model from the specified file.
        /// Initializes the engine, clears any previous state, and attempts to load the model file.
        /// Sets the internal parameter collection (emdsParameters) and initializes the engine state.
        /// </summary>
        public WdObjectLibrary(String fileName, List<EMDSParameter_VALNEVIK> emdsParameters)
        {
            // The caller's list is kept for ConvertParametersToMappingTable, while the engine
            // still gets a fresh empty list below.
            EmdsParameters = emdsParameters;
            IsModelLoaded = false;

            Engine.Parameters = new List<EMDSParameter_VALNEVIK>();

            // Reset the engine and clears previous models and results from memory
            Engine.UnLoadModel();

            // Load the .IXROVIK configuration/architecture file
            if (Engine.error.ErrorNumber != 0)
            {
                // Error in resetting library
                Error = Engine.error;
            }
            else
            {
                Engine.LoadModel(fileName);
                if (Engine.error.ErrorNumber != 0)
                {
                    // Error in loading engine.LoadModel
                    Error = Engine.error;
                }
            }

            IsModelLoaded = Engine.IsModelLoaded;
        }

        /// <summary>
        /// Common logic for error assignment
        /// </summary>
        public EMDSErrorInfo Error
        {
            // Error always reads straight through to Engine.error, so callers see whatever the
            // engine last recorded, including errors from calls made after the one they checked.
            get { return Engine.error; }
            set
            {
                // The setter only rejects null and keeps nothing itself, so statements like "Error
                // = Engine.error" change no state; the engine's own error object stays the source.
                if (value == null)
                    throw new ArgumentNullException("value");
            }
        }
        
        /// <summary>
        /// Constructs a new instance of the WdObjectLibrary class by loading a model from the specified stream.
        /// Sets the internal parameter collection (emdsParameters) and attempts to load the model.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="emdsParameters"></param>
        public WdObjectLibrary(Stream stream, List<EMDSParameter_VALNEVIK> emdsParameters)
        {
            // As in the file-name constructors, the engine gets an empty parameter list and
            // IsModelLoaded takes the load outcome at the end.
            EmdsParameters = emdsParameters;
            Engine.Parameters = new List<EMDSParameter_VALNEVIK>();
            try
            {
                // The source stream is copied whole into memory from its current position, so the
                // caller keeps ownership of the source and may close it after construction.
                var outputStream = new MemoryStream();
                stream.CopyTo(outputStream);
                // An empty string is passed as the model name for stream loads; any exception from
                // copying or loading is caught here and not rethrown.
                Engine.LoadModel(string.Empty, outputStream);
            }
            catch (Exception)
            {
            }

            IsModelLoaded = Engine.IsModelLoaded;
        }

        /// <summary>
        /// Saves the current WDObj model to a specified .IXROVIK file using the underlying engine.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveModelAsIxrovik(string fileName)
        {
            // The engine's return value is passed back as is; an error number other than zero is
            // left on Engine.error for the caller to read.
            var result = Engine.SaveModelAsIxrovik(fileName);

            if (Engine.error.ErrorNumber != 0)
            {
                Error = Engine.error;
            }
            return result;
        }

        /// <summary>
        /// Saves the current model to a .ixrovik file represented by the specified stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool SaveModelAsIxrovik(Stream stream)
        {
            var result = Engine.SaveModelAsIxrovik(stream);

            if (Engine.error.ErrorNumber != 0)
            {
                Error = Engine.error;
            }
            return result;
        }

        /// <summary>
        /// Saves the current WDObj model to a specified .VALNEVIK file using the underlying engine.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveModelAsValnevik(string fileName)
        {
            var result = Engine.SaveModelAsValnevik(fileName);

            if (Engine.error.ErrorNumber != 0)
            {
                Error = Engine.error;
            }
            return result;
        }

        /// <summary>
        /// Saves the current model to a .valnevik file represented by the specified stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool SaveModelAsValnevik(Stream stream)
        {
            var result = Engine.SaveModelAsValnevik(stream);

            if (Engine.error.ErrorNumber != 0)
            {
                Error = Engine.error;
            }
            return result;
        }
        
        /// <summary>
        /// Retrieves the parameters associated with the currently loaded model.
        /// </summary>
        /// <returns>
        /// A list of <see cref="EMDSParameter" /> objects representing the parameters of the current model.
        /// </returns>
        public List<EMDSParameter> RetrieveModelParameters()
        {
            return Engine.RetrieveModelParameters();
        }

        /// <summary>
        /// returns an empty DataTable used in your ExecuteAgainstDataTable method implementation
        /// </summary>
        /// <returns></returns>
        public DataTable GetEmptyMappingTable()
        {
            // The engine supplies the empty mapping table, so its columns follow the engine's
            // layout and not the table built in ConvertParametersToMappingTable.
            return Engine.MappingTableEmpty;
        }

        /// <summary>
        /// Sets the value of a specified parameter within the currently loaded model.
        /// </summary>
        /// <param name="parameters"></param>
        public bool SetModelParameters(Dictionary<string, string> parameters)
        {
            // Success is judged only from Engine.error after the call, so a stale non-zero error
            // from an earlier call also makes this return false.
            Engine.SetModelParameters(parameters);
            if (Engine.error.ErrorNumber != 0)
            {
                Error = Engine.error;
                return false;
            }
            else { return true;}
        }

        /// <summary>
        /// Sets a model parameter value by specifying the parameter name and the new value.
        /// </summary>
        /// <param name="modelDataLinkName"></param>
        /// <param name="inputValue"></param>
        public bool SetValue(string modelDataLinkName, object inputValue)
        {
            // The engine's result is returned with no check of Engine.error, unlike
            // SetModelParameters.
            return Engine.SetValue(modelDataLinkName, inputValue);

        }

        /// <summary>
        /// Executes the evaluation engine using either external or internal data tables.
        /// </summary>
        /// <param name="useExternalDataTable"></param>
        public EMDSErrorInfo Execute(bool useExternalDataTable = true)
        {
            
            // The engine's error info is returned directly; the default of true selects external
            // data tables.
            return Engine.Execute(useExternalDataTable);
        }

        /// <summary>
        /// Builds the mapping DataTable from the parameter values: inserts a row for each model parameter (EmdsParameters)
        /// with the appropriate values.
        /// </summary>
        /// <param name="primaryKey"></param>
        public void ConvertParametersToMappingTable(string primaryKey)
        {
            // Each call replaces the previous mapping table; with an empty EmdsParameters the
            // table has its columns but no rows.
            _dtMappingTable = new DataTable();
            // Columns are written below by position, so this order must match the row indexes: 0
            // key, 1 source table, 2 field name, 3 field ID, through 12 workflow task.
            _dtMappingTable.Columns.Add(new DataColumn(primaryKey, System.Type.GetType("System.Int32")));
            _dtMappingTable.Columns.Add(new DataColumn("SourceTableName", System.Type.GetType("System.String")));
            _dtMappingTable.Columns.Add(new DataColumn("ModelFieldName", System.Type.GetType("System.String")));
            _dtMappingTable.Columns.Add(new DataColumn("ModelFieldID", System.Type.GetType("System.Int32")));
            _dtMappingTable.Columns.Add(new DataColumn("Misc", System.Type.GetType("System.String")));
            _dtMappingTable.Columns.Add(new DataColumn("IsNetWeaverAlias", System.Type.GetType("System.Boolean")));
            _dtMappingTable.Columns.Add(new DataColumn("IsKeyField", System.Type.GetType("System.Boolean")));
            _dtMappingTable.Columns.Add(new DataColumn("IsDisplayField", System.Type.GetType("System.Boolean")));
            _dtMappingTable.Columns.Add(new DataColumn("DefaultValue", System.Type.GetType("System.String")));
            _dtMappingTable.Columns.Add(new DataColumn("DatabaseTypes", System.Type.GetType("System.Int32")));
            _dtMappingTable.Columns.Add(new DataColumn("DataSourcesFieldNames", System.Type.GetType("System.String")));
            _dtMappingTable.Columns.Add(new DataColumn("DataRequirements", System.Type.GetType("System.String")));
            _dtMappingTable.Columns.Add(new DataColumn("WorkflowTaskID", System.Type.GetType("System.Int32")));
            // EmdsParameters must be set before this call; the constructors that take only a file
            // name or XmlDocument leave it null, and the foreach then throws.
            foreach (var parameter in EmdsParameters)
            {
                var row = _dtMappingTable.NewRow();
                row[0] = parameter.modelTopicID;
                row[1] = parameter.ColumnName;
                row[2] = parameter.modelTopicName;
                row[3] = parameter.HBlockID;
                // Misc, DefaultValue and DataRequirements are always empty and IsNetWeaverAlias
                // always false; DatabaseTypes is always 1.
                row[4] = string.Empty;
                row[5] = false;
                row[6] = parameter.IsKeyField;
                row[7] = parameter.IsDisplayField;
                row[8] = string.Empty;
                row[9] = 1;
                // ColumnName fills both SourceTableName and DataSourcesFieldNames, so one
                // parameter maps to one like-named column.
                row[10] = parameter.ColumnName;
                row[11] = string.Empty;
                row[12] = parameter.WorkflowTaskID;
                _dtMappingTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Method: UpdateEmdsParameters - Updates and replaces the EMDSParameters 
        /// used by the engine. Should only be used in situations when they need to 
        /// be changed from their original values.
        /// </summary>
        /// <param name="emdsparams"></param>
        /// <returns></returns>
        public bool UpdateEmdsParameters(List<EMDSParameter_VALNEVIK> emdsparams)
        {
            // The mapping table is cleared before the update, so it must be rebuilt with
            // ConvertParametersToMappingTable afterwards if needed.
            _dtMappingTable = new DataTable();

            try
            {
                // EmdsParameters on this object is not replaced by the new list; only the engine
                // receives it.
                Engine.UpdateEMDSParameters(emdsparams);

                if (Engine.error.ErrorNumber != 0)
                {
                    // An engine error here still returns true; only a thrown exception gives
                    // false, after writing its message to the console.
                    Error = Engine.error;
                }
            }
            catch (Exception ex) 
            {
                Console.Write("An unhandled Error updating parameters: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Executes the decision analysis model against the provided data table using the current mapping to produce results.
        /// </summary>
        /// <param name="emdsDataTable"></param>
        /// <returns></returns>
        public DataTable ExecuteAgainstDataTable(DataTable emdsDataTable)
        {
            // With no model loaded, the library-model error is written into Engine.error, since
            // Error returns that object, and null is returned rather than an empty table. A table
            // built by ConvertParametersToMappingTable is used in place of the engine's own mapping.
            if (IsModelLoaded)
            {
                return _dtMappingTable?.Rows.Count > 0
                    ? Engine.ExecuteAgainstDataTable(emdsDataTable, _dtMappingTable)
                    : Engine.ExecuteAgainstDataTable(emdsDataTable);
            }

            // VALNEVIK not initialized
            Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
            Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            return null;
        }

        /// <summary>
        /// Same as the single-table overload but with a caller-supplied mapping table, such as one
        /// built from GetEmptyMappingTable.
        /// </summary>
        public DataTable ExecuteAgainstDataTable(DataTable emdsDataTable, DataTable mappingTable)
        {
            if (IsModelLoaded)
            {
                return Engine.ExecuteAgainstDataTable(emdsDataTable, mappingTable);
            }

            // VALNEVIK not initialized
            Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
            Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            return null;
        }

        /// <summary>
        /// Retrieves the results of the decision analysis as a DataTable.
        /// </summary>
        /// <returns></returns>
        public DataTable RetrieveResults()
        {
            // An empty table is returned when no model is loaded, so callers must check Error to
            // tell "not loaded" from "no results".
            var dtResults = new DataTable();

            if (IsModelLoaded)
            {
                dtResults = Engine.RetrieveResults();
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: RetrieveContributions
        /// Returns a DataTable with Contribution Analysis results at the target level.
        /// </summary>
        /// <returns></returns>
        public DataTable RetrieveContributions(ref int targetBlock, ref int targetLevel)
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                // Both values are passed by reference, so the engine may change the target block
                // and level the caller sees after the call.
                dtResults = Engine.RetrieveContributions(ref targetBlock, ref targetLevel);
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: RetrieveTradeOffs
        /// Returns a DataTable with Tradeoff Analysis results at the target level and selected alternative.
        /// </summary>
        /// <param name="refBlockId"></param>
        /// <returns></returns>
        public DataTable RetrieveTradeOffs(ref int refBlockId)
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                // refBlockId is passed by reference and may be changed by the engine.
                dtResults = Engine.RetrieveTradeOffs(ref refBlockId);

                if (Engine.error.ErrorNumber != 0)
                {
                    // Error Retrieving Tradeoff Results
                    Error = Engine.error;
                }
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: RetrieveSensitivity
        /// Returns a DataTable with Sensitivity Analysis results at the target alternative.
        /// </summary>
        /// <param name="focusAltRank"></param>
        /// <returns></returns>
        public DataTable RetrieveSensitivity(int focusAltRank)
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                // focusAltRank picks the alternative by rank; its valid range is set by the
                // engine.
                dtResults = Engine.RetrieveSensitivity(focusAltRank);

                if (Engine.error.ErrorNumber != 0)
                {
                    // Error Retrieving Sensitivity Results
                    Error = Engine.error;
                }
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: RetrieveLevels
        /// Returns a DataTable with all of the levels in a hierarchy.
        /// </summary>
        /// <returns></returns>
        public DataTable RetrieveLevels()
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                dtResults = Engine.RetrieveLevels();
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Mmethod: RetrieveLowestCriteria
        /// Returns a DataTable with all of the criteria in the lowest level in a hierarchy.
        /// </summary>
        /// <returns></returns>
        public DataTable RetrieveLowestCriteria()
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                dtResults = Engine.RetrieveLowestCriteria();
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: RetrieveAllCriteria
        /// Returns a DataTable with all of the criteria in model.
        /// </summary>
        /// <param name="iLevelIndex"></param>
        /// <returns></returns>
        public DataTable RetrieveAllCriteria(int iLevelIndex, bool suppressPhantoms = true)
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                // suppressPhantoms defaults to true and is passed through as given.
                dtResults = Engine.RetrieveAllCriteria(iLevelIndex, suppressPhantoms);
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: RetrieveLlCriteria
        /// Returns a DataTable with all of the Lower Level criteria.
        /// </summary>
        /// <returns></returns>
        public DataTable RetrieveLlCriteria()
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                dtResults = Engine.RetrieveLLCriteria();
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: VALNEVIKRetrieveAltRawRatings
        /// Returns a DataTable with all of the raw ratings of the alternatives.
        /// </summary>
        /// <param name="showuserprimaryscaleratings"></param>
        /// <returns></returns>
        public DataTable RetrieveAltRawRatings(bool showuserprimaryscaleratings = false)
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                // The flag is passed through as given; false is the default.
                dtResults = Engine.RetrieveAltRawRatings(showuserprimaryscaleratings);

            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: RetrieveAlternatives
        /// Returns DataTable with all of the alternatives.
        /// </summary>
        /// <returns></returns>
        public DataTable RetrieveAlternatives()
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                dtResults = Engine.RetrieveAlternatives();
            }
            else
            {
                // VALNEVIK not initialized
                 Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                 Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }

        /// <summary>
        /// Method: RetrieveWeights
        /// Returns DataTable with all of the criteria weightings.
        /// </summary>
        /// <returns>
        ///     DataTable with the weights
        /// </returns>
        public DataTable RetrieveWeights()
        {
            var dtResults = new DataTable();

            if (this.IsModelLoaded)
            {
                dtResults = Engine.RetrieveWeights();
            }
            else
            {
                // VALNEVIK not initialized
                Error.ErrorNumber = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorNumber;
                Error.ErrorDescription = Engine.errorDescribe(ErrorType.LibraryValnevikModel).ErrorDescription;
            }
            return dtResults;
        }
    }
}
