/*
 * Loads one multi-criteria decision model from XML, converting legacy-format files or streams to
 * XML first, and turns it into in-memory collections: hierarchy, levels, scales, blocks,
 * lowest-level criteria, alternatives, notes and results. It then exposes those collections as
 * DataTables and runs the priority, decision-score, contribution, sensitivity and tradeoff
 * calculations on them. Public methods report problems by setting the shared `error` property and
 * returning false, an empty table or the error object, instead of throwing. Most retrieval and
 * calculation methods refuse to run until a load has set IsModelLoaded, and UnLoadModel swaps
 * every collection for a fresh empty one. Internal alternatives are calculated by Execute into
 * g_Results, while external rows go through ExecuteAgainstDataTable into g_XResults. The
 * UseExternalAlternatives flag in g_CalParamaters decides which of the two result sets the
 * Retrieve methods read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace LanleVio
{
    /// <summary>
    /// A single stateful model holder: the g_ fields below are shared by every method and are
    /// replaced as a group on load and unload, so the methods must be called in the order load,
    /// then parameters, then execute, then retrieve.
    /// </summary>
    public class WDObj
    {
        /// <summary>
        /// True only once accumulated block weights and lowest-level criterion weights have been
        /// computed for the current model; Execute recomputes both when it finds this false, and
        /// the results calculations receive it as an argument.
        /// </summary>
        internal bool g_bIsModelReadyToCalc = false;
        private EMDSErrorInfo errorSystemKickStart = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        /// <summary>
        /// Deep copy of the XML the current model was built from, stored at the very end of a
        /// successful load; the Save and GetModelAsIxrovik methods export this snapshot, and its
        /// null DocumentElement before any load is how they detect that there is nothing to write.
        /// </summary>
        private XmlDocument _loadedModelXml = new XmlDocument();
        internal ColAlternatives g_Alternatives = new ColAlternatives();
        /// <summary>
        /// Calculation settings used by Execute, the results, contributions and tradeoffs code;
        /// SetModelParameters, UpdateEMDSParameters and UnLoadModel each replace it with a new
        /// instance, so values set earlier through another route do not survive those calls.
        /// </summary>
        internal ClsCalcParameters g_CalParamaters = new ClsCalcParameters();
        /// <summary>
        /// Hierarchy blocks, built after g_Scales because their constructor needs the scales and
        /// the hierarchy's preference technique; most tables and calculations look blocks up here
        /// by HbLockId.
        /// </summary>
        internal ColHBlocks g_HBlocks = new ColHBlocks();
        internal clsHierarchy g_HRC = new clsHierarchy();
        internal colLevels g_Levels = new colLevels();
        internal colLLCriteria g_LLCriteria = new colLLCriteria();
        /// <summary>
        /// Field-to-criterion mapping used by the single-argument ExecuteAgainstDataTable; it is
        /// rebuilt by UpdateEMDSParameters and is not touched by loading or unloading a model.
        /// </summary>
        internal ClsMappingTable g_MappingTable = new ClsMappingTable();
        internal colNotes g_Notes = new colNotes();
        /// <summary>
        /// Results for alternatives stored inside the model file, rebuilt from g_Alternatives on
        /// load and filled by Execute.
        /// </summary>
        internal ColResults g_Results = new ColResults();
        internal colScales g_Scales = new colScales();
        /// <summary>
        /// Results for alternatives supplied as external data rows; each ExecuteAgainstDataTable
        /// call replaces it, and RetrieveResults, RetrieveContributions and RetrieveSensitivity
        /// read it instead of g_Results when UseExternalAlternatives is set.
        /// </summary>
        internal ColResults g_XResults = new ColResults();
        /// <summary>
        /// Stays null until UpdateEMDSParameters assigns it, so RetrieveModelParameters needs that
        /// call to have happened first.
        /// </summary>
        public List<EMDSParameter_VALNEVIK> Parameters;

        /// <summary>
        /// Sets the application identity and clears both the instance error and the static
        /// ValnevikErrors description; that static value is shared by every instance, so
        /// constructing a second object also clears it for the first.
        /// </summary>
        public WDObj()
        {
            App = new Application()
            {
                AppName = "LanleVio",
                VALNEVIKName = "Criterium DecisionPlus",
                Version = "6.0e"
            };

            IsModelLoaded = false;
            g_bIsModelReadyToCalc = false;
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            ValnevikErrors.ErrorSystemConstructorErrorDescription = string.Empty;
        }

        /// <summary>
        /// The constructor's assignment replaces the instance created by this initializer, because
        /// a get-only auto-property can still be assigned inside a constructor.
        /// </summary>
        public Application App { get; } = new Application();

        /// <summary>
        /// Status of the most recent operation; most public methods reset it to a new EMDSErrorInfo
        /// on entry, and throughout the class an ErrorNumber of 0 is treated as success.
        /// </summary>
        public EMDSErrorInfo error { get; set; }

        /// <summary>
        /// Holds the name given to the load call, not a validated path: stream and XmlDocument
        /// loads store whatever model name was passed, or an empty string when it was null.
        /// </summary>
        public string ModelFilename { get; private set; } = string.Empty;

        public bool IsModelLoaded { get; internal set; }

        /// <summary>
        /// Blank mapping-table template built on every read. With a model loaded, its rows or
        /// columns are derived from the blocks at level LevelCount - 2, the same level that
        /// ExecuteAgainstDataTable uses for criteria; without a model, an empty block list and
        /// false are passed instead.
        /// </summary>
        public DataTable MappingTableEmpty
        {
            get
            {
                var mt = new ClsMappingTable();
                if (IsModelLoaded)
                {
                    const bool ForExternalData = true;
                    var lstResultHb =
                        g_HBlocks.GetList_BlocksInLevel(g_HRC, g_HRC.LevelCount - 2, ForExternalData, false);
                    // Copy gives the caller a table detached from the temporary ClsMappingTable,
                    // so edits to it cannot reach that object.
                    var output = mt.GetEmptyTable(lstResultHb, true).Copy();
                    // Only a failure writes to error; a successful read leaves whatever status the
                    // previous operation left.
                    if (mt.Error.ErrorNumber != 0) error = mt.Error;
                    return output;
                }

                var temp = new List<ClsHBlock>();
                return mt.GetEmptyTable(temp, false).Copy();
            }
        }

        public MemoryStream ModelContents { get; set; }

        /// <summary>
        /// Maps an ErrorType to an error record by its numeric value: 0, 1 and 7 have their own
        /// codes and every other value falls to the unknown-code entry, so an ErrorType with value
        /// 3 yields CercErrorValnevikErrCodeUnkownS1. The result is returned and is not stored in
        /// error.
        /// </summary>
        public EMDSErrorInfo errorDescribe(ErrorType et)
        {
            var e = Convert.ToInt32(et, CultureInfo.InvariantCulture);
            EnValnevikErrCodes thiserror;
            switch (e)
            {
                case 0:
                    thiserror = EnValnevikErrCodes.CercNoError;
                    break;
                case 1:
                    thiserror = EnValnevikErrCodes.CercUnknownError;
                    break;
                case 7:
                    thiserror = EnValnevikErrCodes.CercModelNotloadedS1;
                    break;
                default:
                    thiserror = EnValnevikErrCodes.CercErrorValnevikErrCodeUnkownS1;
                    break;
            }

            return ValnevikErrors.GetEmdsErrorInfo(thiserror);
        }

        public string HierarchyName { get; set; }

        public string HierarchyNote { get; set; }

        /// <summary>
        /// File-based load: it picks legacy conversion or plain XML parsing from the file extension
        /// alone, then hands the resulting XmlDocument to LoadModelFromXmlDocument, which does the
        /// real model building and sets error on failure.
        /// </summary>
        public bool LoadModel(string FileName)
        {
            error = new EMDSErrorInfo();
            if (string.IsNullOrWhiteSpace(FileName))
            {
                error = ValnevikErrors.GetEmdsErrorInfo(
                    EnValnevikErrCodes.CercMethodFailedEx,
                    new ArgumentException("Model file name was not supplied.", nameof(FileName)));
                return false;
            }

            // XML syntax problems and every other failure, including I/O errors, are reported
            // under two different codes, each carrying the file name.
            try
            {
                if (LegacyValnevikConverter.IsLegacyValnevikExtension(FileName))
                {
                    // A failed conversion reports through the message string instead of an
                    // exception, so that message is wrapped in an InvalidDataException to fit the
                    // same error record used for thrown failures.
                    if (!LegacyValnevikConverter.TryConvertLegacyValnevikFile(FileName, out var convertedModel,
                            out var legacyConversionMessage))
                    {
                        error = ValnevikErrors.GetEmdsErrorInfo(
                            EnValnevikErrCodes.CercXmlLoadValnevik5FileFailEx1S,
                            new InvalidDataException(legacyConversionMessage),
                            FileName);
                        return false;
                    }

                    return LoadModelFromXmlDocument(convertedModel, FileName);
                }

                var xmlVALNEVIK = new XmlDocument();
                xmlVALNEVIK.Load(FileName);
                return LoadModelFromXmlDocument(xmlVALNEVIK, FileName);
            }
            catch (XmlException ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadXmlParseFailEx1S, ex, FileName);
                return false;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadValnevik5FileFailEx1S, ex, FileName);
                return false;
            }
        }

        /// <summary>
        /// Thin pass-through for a caller who already has a parsed document; the error reset and
        /// every check happen inside LoadModelFromXmlDocument.
        /// </summary>
        public bool LoadModel(XmlDocument xmlVALNEVIK, string ModelName)
        {
            return LoadModelFromXmlDocument(xmlVALNEVIK, ModelName);
        }

        /// <summary>
        /// Stream-based load: the input is copied into a new ModelContents stream kept on the
        /// instance, and all further reading works on that copy, so the caller's stream is read
        /// once and can be disposed afterwards.
        /// </summary>
        public bool LoadModel(string ModelName, MemoryStream mstream)
        {
            error = new EMDSErrorInfo();
            if (mstream == null)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, new ArgumentNullException(nameof(mstream)));
                return false;
            }

            try
            {
                // Rewinding makes the copy start at the first byte; a non-seekable stream is
                // copied from wherever its position currently is.
                if (mstream.CanSeek)
                {
                    mstream.Position = 0;
                }

                // ModelContents is replaced before the content is validated, so it holds the new
                // bytes even when the load below fails.
                ModelContents = new MemoryStream();
                mstream.CopyTo(ModelContents);
                ModelContents.Position = 0;

                // Unlike the file overload, a stream is treated as legacy either by its name or by
                // sniffing its content, so an unnamed stream in the legacy format is still
                // converted.
                if (LegacyValnevikConverter.IsLegacyValnevikExtension(ModelName) || LegacyValnevikConverter.LooksLikeLegacyValnevik(ModelContents))
                {
                    if (!LegacyValnevikConverter.TryConvertLegacyValnevikStream(ModelContents,
                            string.IsNullOrWhiteSpace(ModelName) ? "StreamModel.valnevik" : ModelName,
                            out var convertedModel, out var legacyConversionMessage))
                    {
                        error = ValnevikErrors.GetEmdsErrorInfo(
                            EnValnevikErrCodes.CercXmlLoadValnevik5FileFailEx1S,
                            new InvalidDataException(legacyConversionMessage),
                            ModelName);
                        return false;
                    }

                    return LoadModelFromXmlDocument(convertedModel, ModelName);
                }

                // Rewound again so XmlDocument.Load starts at byte 0 no matter where the content
                // check above left the position.
                if (ModelContents.CanSeek)
                {
                    ModelContents.Position = 0;
                }

                var xmlVALNEVIK = new XmlDocument();
                xmlVALNEVIK.Load(ModelContents);
                return LoadModelFromXmlDocument(xmlVALNEVIK, ModelName);
            }
            catch (XmlException ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadXmlParseFailEx1S, ex, ModelName);
                return false;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadValnevik5FileFailEx1S, ex, ModelName);
                return false;
            }
        }

        /// <summary>
        /// Writes the stored XML snapshot unchanged to a file path; XmlDocument.Save creates the
        /// file or overwrites an existing one.
        /// </summary>
        public bool SaveModelAsIxrovik(string fileName)
        {
            error = new EMDSErrorInfo();
            // Both conditions are checked because IsModelLoaded can be true while the snapshot is
            // still empty when a load failed after its sections were parsed.
            if (!IsModelLoaded || _loadedModelXml.DocumentElement == null)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, nameof(SaveModelAsIxrovik));
                return false;
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                error = ValnevikErrors.GetEmdsErrorInfo(
                    EnValnevikErrCodes.CercMethodFailedEx,
                    new ArgumentException("Output file name was not supplied.", nameof(fileName)));
                return false;
            }

            try
            {
                _loadedModelXml.Save(fileName);
                return true;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return false;
            }
        }

        /// <summary>
        /// Stream variant of the XML export; the stream is written but neither flushed by this
        /// method nor closed, so its lifetime stays with the caller.
        /// </summary>
        public bool SaveModelAsIxrovik(Stream outputStream)
        {
            error = new EMDSErrorInfo();
            if (!IsModelLoaded || _loadedModelXml.DocumentElement == null)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, nameof(SaveModelAsIxrovik));
                return false;
            }

            if (outputStream == null)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(
                    EnValnevikErrCodes.CercMethodFailedEx,
                    new ArgumentNullException(nameof(outputStream)));
                return false;
            }

            try
            {
                _loadedModelXml.Save(outputStream);
                return true;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return false;
            }
        }

        /// <summary>
        /// Creates or truncates the target file and delegates to the stream overload, which
        /// performs the model-loaded check and the legacy-format conversion.
        /// </summary>
        public bool SaveModelAsValnevik(string fileName)
        {
            error = new EMDSErrorInfo();
            if (string.IsNullOrWhiteSpace(fileName))
            {
                error = ValnevikErrors.GetEmdsErrorInfo(
                    EnValnevikErrCodes.CercMethodFailedEx,
                    new ArgumentException("Output file name was not supplied.", nameof(fileName)));
                return false;
            }

            try
            {
                using (var fileStream = File.Create(fileName))
                {
                    // Returning the inner result directly keeps the error set by the stream
                    // overload, since this method only overwrites error when something throws.
                    return SaveModelAsValnevik(fileStream);
                }
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return false;
            }
        }

        /// <summary>
        /// Exports the stored snapshot in the legacy format by passing it to the converter's
        /// writer; a false return with a message is wrapped in an InvalidOperationException for the
        /// error record.
        /// </summary>
        public bool SaveModelAsValnevik(Stream outputStream)
        {
            error = new EMDSErrorInfo();
            if (!IsModelLoaded || _loadedModelXml.DocumentElement == null)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, nameof(SaveModelAsValnevik));
                return false;
            }

            if (outputStream == null)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(
                    EnValnevikErrCodes.CercMethodFailedEx,
                    new ArgumentNullException(nameof(outputStream)));
                return false;
            }

            try
            {
                if (!LegacyValnevikConverter.TryWriteLegacyValnevik(_loadedModelXml, outputStream, out var legacyWriteMessage))
                {
                    error = ValnevikErrors.GetEmdsErrorInfo(
                        EnValnevikErrCodes.CercMethodFailedEx,
                        new InvalidOperationException(legacyWriteMessage));
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return false;
            }
        }

        /// <summary>
        /// Gives the caller a deep clone, so changes to the returned document cannot alter the
        /// stored snapshot or later saves. When nothing is loaded it returns false with a new empty
        /// document rather than null, and error is left untouched.
        /// </summary>
        public bool GetModelAsIxrovik(out XmlDocument xmlModel)
        {
            if (IsModelLoaded && _loadedModelXml.DocumentElement != null)
            {
                xmlModel = (XmlDocument)_loadedModelXml.CloneNode(true);
                return true;
            }

            xmlModel = new XmlDocument();
            return false;
        }

        /// <summary>
        /// Returns true at once when nothing is loaded, without resetting error. Otherwise it
        /// clears the flags first and swaps every model collection, the calculation parameters and
        /// the stored snapshot for fresh empty instances; g_MappingTable and Parameters keep their
        /// values.
        /// </summary>
        public bool UnLoadModel()
        {
            if (!IsModelLoaded) return true;

            error = new EMDSErrorInfo();

            try
            {
                IsModelLoaded = false;
                g_bIsModelReadyToCalc = false;
                g_CalParamaters = new ClsCalcParameters();
                HierarchyName = string.Empty;
                HierarchyNote = string.Empty;
                ModelFilename = string.Empty;
                ModelContents = new MemoryStream();
                _loadedModelXml = new XmlDocument();
                g_HRC = new clsHierarchy();
                g_Levels = new colLevels();
                g_HBlocks = new ColHBlocks();
                g_LLCriteria = new colLLCriteria();
                g_Alternatives = new ColAlternatives();
                g_Scales = new colScales();
                g_Notes = new colNotes();
                g_Results = new ColResults();
                g_XResults = new ColResults();
                return true;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the whole model from one XmlDocument in dependency order: hierarchy, levels,
        /// scales, blocks, goal block, lowest-level criteria, alternatives, notes, then weights and
        /// results. Each section's constructor reports through its own error property, and the
        /// first non-zero ErrorNumber is copied to error and ends the load. Each field is
        /// overwritten as its section is parsed, so a failure part-way leaves earlier fields from
        /// the new document and later ones from the previous model.
        /// </summary>
        private bool LoadModelFromXmlDocument(XmlDocument xmlVALNEVIK, string modelName)
        {
            error = new EMDSErrorInfo();
            // The null-conditional covers both a null document and one that was parsed but has no
            // root element.
            if (xmlVALNEVIK?.DocumentElement == null)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(
                    EnValnevikErrCodes.CercMethodFailedEx,
                    new InvalidDataException("Model XML was empty."));
                return false;
            }
            try
            {
                // Cleared before parsing so methods that check IsModelLoaded refuse to work while
                // the collections are being replaced.
                IsModelLoaded = false;
                g_bIsModelReadyToCalc = false;
                xmlVALNEVIK.SelectSingleNode(@"//VALNEVIK/Application");

                // The // prefix finds a VALNEVIK element anywhere in the document, and StoreHModel
                // must be its direct child; SelectSingleNode returns null when the section is
                // absent, and that null is passed on to the constructor.
                var xnStoreH = xmlVALNEVIK.SelectSingleNode(@"//VALNEVIK/StoreHModel");
                g_HRC = new clsHierarchy(xnStoreH);
                if (g_HRC.error.ErrorNumber != 0)
                {
                    error = g_HRC.error;
                    return false;
                }

                // Taken from the hierarchy just parsed, so HierarchyName is set even if a later
                // section fails.
                HierarchyName = g_HRC.Name;

                var xnLevels = xmlVALNEVIK.SelectSingleNode(@"//VALNEVIK/HLevels");
                g_Levels = new colLevels(xnLevels);
                if (g_Levels.error.ErrorNumber != 0)
                {
                    error = g_Levels.error;
                    return false;
                }

                // The // paths match these sections at any depth under VALNEVIK, not only as direct
                // children.
                var xnScales = xmlVALNEVIK.SelectSingleNode(@"//VALNEVIK//Scales");
                g_Scales = new colScales(xnScales);
                if (g_Scales.error.ErrorNumber != 0)
                {
                    error = g_Scales.error;
                    return false;
                }

                var xnHBlocks = xmlVALNEVIK.SelectSingleNode(@"//VALNEVIK//HBlocks");
                // Needs both the preference technique from the hierarchy and the already parsed
                // scales, which is why scales are loaded before blocks.
                g_HBlocks = new ColHBlocks(g_HRC.PreferenceTechnique, g_Scales, xnHBlocks);
                if (g_HBlocks.Error.ErrorNumber != 0)
                {
                    error = g_HBlocks.Error;
                    return false;
                }

                // The goal is the topmost block without parents; weights are walked down from it.
                var goalBlock = g_HBlocks.GetList_AllCriteria(-1, g_HRC).First(x => x.ParentCount == 0);
                g_HRC.GoalHBlockID = goalBlock.HbLockId;
                g_HRC.GoalLevelIndex = goalBlock.HbLockCell.Level;

                var xnLlCriteria = xmlVALNEVIK.SelectSingleNode(@"//VALNEVIK//LLCriteria");
                g_LLCriteria = new colLLCriteria(xnLlCriteria);
                if (g_LLCriteria.error.ErrorNumber != 0)
                {
                    error = g_LLCriteria.error;
                    return false;
                }

                // The section tag name is read from the current g_Alternatives instance before
                // that field is replaced with the newly parsed collection.
                var xnAlternatives =
                    xmlVALNEVIK.SelectSingleNode(@"//VALNEVIK//" + g_Alternatives.XmltagAlternativesTag);
                // Alternatives are parsed after blocks and levels because the constructor needs
                // both to resolve where each alternative sits.
                g_Alternatives = new ColAlternatives(xnAlternatives, g_HBlocks, g_Levels);
                if (g_Alternatives.Error.ErrorNumber != 0)
                {
                    error = g_Alternatives.Error;
                    return false;
                }

                // Notes are found by an element named VALNEVIKNotes anywhere in the document, not
                // as a child of VALNEVIK.
                var xnNotes = xmlVALNEVIK.SelectSingleNode(@"//VALNEVIKNotes");
                g_Notes = new colNotes(xnNotes);
                if (g_Notes.error.ErrorNumber != 0)
                {
                    error = g_Notes.error;
                    return false;
                }

                // A hierarchy whose note handle finds no note gets an empty string instead of a
                // null HierarchyNote.
                HierarchyNote = g_Notes.GetNote(g_HRC.NoteHandle)?.Note ?? string.Empty;
                ModelFilename = modelName ?? string.Empty;
                // From this point on, a failure returns false with IsModelLoaded already true
                // while _loadedModelXml still holds the previous snapshot.
                IsModelLoaded = true;

                // Accumulated weights are walked down from the goal block, so GoalHBlockID must be
                // set before this call.
                if (!g_HBlocks.RecalculateAccumulatedWeights(g_HRC, false, g_HRC.GoalHBlockID))
                {
                    error = g_HBlocks.Error;
                    return false;
                }

                // Lowest-level criterion weights are taken from the block weights computed just
                // above, so the two calls cannot be swapped.
                if (!g_LLCriteria.SetModelWeights(g_HBlocks))
                {
                    error = g_LLCriteria.error;
                    return false;
                }

                // Marked ready before the results collection is built, matching the state Execute
                // expects when it skips the weight recalculation.
                g_bIsModelReadyToCalc = true;
                g_Results = new ColResults(g_Alternatives);
                if (g_Results.Error.ErrorNumber != 0)
                {
                    error = g_Results.Error;
                    return false;
                }

                // The snapshot is stored last, so only a fully successful load replaces what the
                // Save methods export.
                _loadedModelXml = (XmlDocument)xmlVALNEVIK.CloneNode(true);
                return true;
            }
            catch (XmlException XmlEx)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadXmlParseFailEx1S, XmlEx, modelName);
                return false;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadValnevik5FileFailEx1S, ex, modelName);
                return false;
            }
        }

        /// <summary>
        /// One row per level with its block count and note text. There is no model-loaded check, so
        /// before a load it returns the columns with whatever rows the default g_Levels yields.
        /// </summary>
        public DataTable RetrieveLevels()
        {
            var dtLevels = new DataTable("Levels");
            var dataColumns = new[]
            {
                new DataColumn("Name", typeof(string)),
                new DataColumn("LevelID", typeof(int)),
                new DataColumn("BlockCount", typeof(int)),
                new DataColumn("Note", typeof(string))
            };
            dtLevels.Columns.AddRange(dataColumns);

            var levels = g_Levels.GetList();
            foreach (var theLevel in levels)
            {
                var thisrow = dtLevels.NewRow();
                thisrow["Name"] = theLevel.Name;
                thisrow["LevelID"] = theLevel.LevelID;
                thisrow["BlockCount"] = theLevel.BlockCount;
                var note = g_Notes.GetNote(theLevel.NoteHandle);
                thisrow["Note"] = note.Note;
                dtLevels.Rows.Add(thisrow);
            }

            return dtLevels;
        }

        /// <summary>
        /// One row per lowest criterion, as listed by g_HBlocks. Most column names come from tag
        /// properties of throwaway ClsHBlock, CELL and clsNote instances, so the table uses the
        /// same names as the serialized model, and ModelWeights carries each block's accumulated
        /// weight.
        /// </summary>
        public DataTable RetrieveLowestCriteria()
        {
            // returns all the columns of the serialized datatyable along with accum weights
            var mtLCTable = new DataTable("LCriteria");

            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveLowestCriteria";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtLCTable;
            }

            error = new EMDSErrorInfo();
            var thisHBlock = new ClsHBlock();
            var thisCell = new CELL();
            var thisNote = new clsNote();
            var dataColumns = new[]
            {
                new DataColumn(thisHBlock.XmltagName, typeof(string)),
                new DataColumn(thisHBlock.XmltagHBlockId, typeof(int)),
                new DataColumn(thisCell.xmltag_CELL_Level, typeof(int)),
                new DataColumn(thisCell.xmltag_CELL_VPos, typeof(int)),
                new DataColumn(thisHBlock.XmltagXid, typeof(string)),
                new DataColumn(thisNote.xmltag_Note, typeof(string)),
                new DataColumn("ModelWeights", typeof(double)),
                new DataColumn(thisHBlock.XmltagLLindex, typeof(int)),
                new DataColumn(thisHBlock.XmltagChildCount, typeof(int)),
                new DataColumn("RatingsType", typeof(string)),
                new DataColumn("PrimaryScaleType", typeof(string)),
                new DataColumn("PrimaryScaleName", typeof(string)),
                new DataColumn("ScaleDetails", typeof(string))
            };
            mtLCTable.Columns.AddRange(dataColumns);
            var theLowestCriteria = g_HBlocks.GetList_LowestCriteria();
            foreach (var thisBlock in theLowestCriteria)
            {
                var thisrow = mtLCTable.NewRow();
                thisrow[thisHBlock.XmltagName] = thisBlock.Name;
                thisrow[thisHBlock.XmltagHBlockId] = thisBlock.HbLockId;
                thisrow[thisCell.xmltag_CELL_Level] = thisBlock.HbLockCell.Level;
                thisrow[thisCell.xmltag_CELL_VPos] = thisBlock.HbLockCell.VerticalPosition;
                thisrow[thisHBlock.XmltagXid] = thisBlock.Xid;
                var note = g_Notes.GetNote(thisBlock.NoteHandle);
                thisrow[thisNote.xmltag_Note] = note.Note;
                thisrow[thisHBlock.XmltagLLindex] = thisBlock.LlIndex;
                thisrow[thisHBlock.XmltagChildCount] = thisBlock.ChildCount;

                thisrow["RatingsType"] = thisBlock.RatingsType.ToString();
                // The block's ratings type selects its primary ratings view; that view supplies
                // the scale type and index used to look the scale up in g_Scales.
                var PrimaryType = thisBlock.RatingsViewsCollection().PrimaryRatingsView(thisBlock.RatingsType)
                    .ScaleType;
                thisrow["PrimaryScaleType"] = PrimaryType;
                var PrimaryIndex = thisBlock.RatingsViewsCollection().PrimaryRatingsView(thisBlock.RatingsType)
                    .ScaleIndex;
                var name = string.Empty;
                var scale = g_Scales.GetScale(PrimaryType, PrimaryIndex);
                // Pairwise criteria have no scale entry and are listed as in RetrieveAllCriteria;
                // "Not Found" is written when any other scale lookup reports an error.
                name = PrimaryType == ScalesType.eST_Pairwise ? "(pairwise)" : g_Scales.error.ErrorNumber != 0 ? "Not Found" : scale.Name;

                thisrow["PrimaryScaleName"] = name;

                var details = string.Empty;
                // The null-conditional leaves details empty when the lookup returned no scale, as
                // well as for scale types that are neither numeric nor verbal.
                if (scale?.ScaleType == ScalesType.eST_Numeric)
                {
                    // Invariant culture keeps the decimal point fixed, so a scale from 0 to 2.5
                    // always reads "[0 - 2.5]" whatever the machine's locale.
                    details =
                        $"[{scale.Min.ToString(CultureInfo.InvariantCulture)} - {scale.Max.ToString(CultureInfo.InvariantCulture)}]";
                }
                else if (scale?.ScaleType == ScalesType.eST_Verbal)
                {
                    // Items are joined with a trailing "|" that is then cut off, so items Low,
                    // Medium, High give "Low|Medium|High"; the cut needs at least one item, since
                    // an empty list would ask Substring for length -1.
                    foreach (var t in scale.ScaleItems) details = details + t.Item + "|";
                    details = details.Substring(0, details.Length - 1);
                }

                thisrow["ModelWeights"] = thisBlock.AccumulatedWeight;
                thisrow["ScaleDetails"] = details;

                mtLCTable.Rows.Add(thisrow);
            }

            return mtLCTable;
        }


        /// <summary>
        /// Same columns as RetrieveLowestCriteria, with AccumulatedWeights in place of
        /// ModelWeights, but for blocks at the level given by LevelIndex (-1 by default) with
        /// phantom blocks left out unless SuppressPhantoms is false. Phantom blocks that are
        /// included are named "(Phantom)", and a failure in the block listing is returned as an
        /// error with an empty table that still has its columns.
        /// </summary>
        public DataTable RetrieveAllCriteria(int LevelIndex = -1, bool SuppressPhantoms = true)
        {
            // returns all the columns of the serialized datatyable along with accum weights
            var mtAllCriteriaTable = new DataTable("AllCriteria");

            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveLowestCriteria";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtAllCriteriaTable;
            }

            error = new EMDSErrorInfo();
            try
            {
                var thisHBlock = new ClsHBlock();
                var thisCell = new CELL();
                var thisNote = new clsNote();
                var dataColumns = new[]
                {
                    new DataColumn(thisHBlock.XmltagName, typeof(string)),
                    new DataColumn(thisHBlock.XmltagHBlockId, typeof(int)),
                    new DataColumn(thisCell.xmltag_CELL_Level, typeof(int)),
                    new DataColumn(thisCell.xmltag_CELL_VPos, typeof(int)),
                    new DataColumn(thisHBlock.XmltagXid, typeof(string)),
                    new DataColumn(thisNote.xmltag_Note, typeof(string)),
                    new DataColumn("AccumulatedWeights", typeof(double)),
                    new DataColumn(thisHBlock.XmltagLLindex, typeof(int)),
                    new DataColumn(thisHBlock.XmltagChildCount, typeof(int)),
                    new DataColumn("RatingsType", typeof(string)),
                    new DataColumn("PrimaryScaleType", typeof(string)),
                    new DataColumn("PrimaryScaleName", typeof(string)),
                    new DataColumn("ScaleDetails", typeof(string))
                };

                mtAllCriteriaTable.Columns.AddRange(dataColumns);
                var lstAllcriteria = g_HBlocks.GetList_AllCriteria(LevelIndex, g_HRC, SuppressPhantoms);
                // GetList_AllCriteria reports failure through g_HBlocks.Error rather than by
                // throwing, so the list is used only when that error is clear.
                if (g_HBlocks.Error.ErrorNumber == 0)
                {
                    foreach (var thisBlock in lstAllcriteria)
                    {
                        var thisrow = mtAllCriteriaTable.NewRow();
                        thisrow[thisHBlock.XmltagName] = thisBlock.IsPhantom ? "(Phantom)" : thisBlock.Name;
                        thisrow[thisHBlock.XmltagHBlockId] = thisBlock.HbLockId;
                        thisrow[thisCell.xmltag_CELL_Level] = thisBlock.HbLockCell.Level;
                        thisrow[thisCell.xmltag_CELL_VPos] = thisBlock.HbLockCell.VerticalPosition;
                        thisrow[thisHBlock.XmltagXid] = thisBlock.Xid;
                        var note = g_Notes.GetNote(thisBlock.NoteHandle);
                        thisrow[thisNote.xmltag_Note] = note.Note;
                        thisrow["AccumulatedWeights"] = thisBlock.AccumulatedWeight;
                        thisrow[thisHBlock.XmltagLLindex] = thisBlock.LlIndex;
                        thisrow[thisHBlock.XmltagChildCount] = thisBlock.ChildCount;
                        thisrow["RatingsType"] = thisBlock.RatingsType.ToString();
                        var PrimaryType = thisBlock.RatingsViewsCollection()
                            .PrimaryRatingsView(thisBlock.RatingsType).ScaleType;
                        thisrow["PrimaryScaleType"] = PrimaryType;
                        var PrimaryIndex = thisBlock.RatingsViewsCollection()
                            .PrimaryRatingsView(thisBlock.RatingsType).ScaleIndex;
                        var name = string.Empty;
                        var details = string.Empty;
                        // Pairwise criteria skip the scale lookup entirely and keep empty scale
                        // details.
                        if (PrimaryType == ScalesType.eST_Pairwise)
                        {
                            thisrow["PrimaryScaleName"] = "(pairwise)";
                        }
                        else
                        {
                            var scale = g_Scales.GetScale(PrimaryType, PrimaryIndex);
                            name = g_Scales.error.ErrorNumber != 0 ? "Not Found" : scale.Name;
                            thisrow["PrimaryScaleName"] = name;

                            // Here the scale is used without a null check, so a lookup that
                            // returns null throws and is reported by the catch below as
                            // CercMethodFailedEx.
                            if (scale.ScaleType == ScalesType.eST_Numeric)
                            {
                                details =
                                    $"[{scale.Min.ToString(CultureInfo.InvariantCulture)} - {scale.Max.ToString(CultureInfo.InvariantCulture)}]";
                            }
                            else if (scale.ScaleType == ScalesType.eST_Verbal)
                            {
                                foreach (var t in scale.ScaleItems) details = details + t.Item + "|";
                                details = details.Substring(0, details.Length - 1);
                            }
                        }

                        thisrow["ScaleDetails"] = details;

                        mtAllCriteriaTable.Rows.Add(thisrow);
                    }

                    return mtAllCriteriaTable;
                }

                error = g_HBlocks.Error;
                return mtAllCriteriaTable;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return mtAllCriteriaTable;
            }
        }

        /// <summary>
        /// One row per alternative in g_Alternatives; the note comes from the block named by the
        /// alternative's HbLockId, and the decision score is written under the column tagged
        /// XmltagAltTossDs.
        /// </summary>
        public DataTable RetrieveAlternatives()
        {
            var mtAltsTable = new DataTable("Alternatives");
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtAltsTable;
            }

            error = new EMDSErrorInfo();

            try
            {
                var thisAlt = new ClsAlternative();

                var dataColumns = new[]
                {
                    new DataColumn(thisAlt.XmltagAltName, typeof(string)),
                    new DataColumn(thisAlt.XmltagAltCounter, typeof(int)),
                    new DataColumn(thisAlt.XmltagAltIndex, typeof(int)),
                    new DataColumn(thisAlt.XmltagAltHbIndex, typeof(int)),
                    new DataColumn("AltXID", typeof(string)),
                    new DataColumn(thisAlt.XmltagAltLlCount, typeof(int)),
                    new DataColumn(thisAlt.XmltagAltTossDs, typeof(double)),
                    new DataColumn("Note", typeof(string))
                };
                mtAltsTable.Columns.AddRange(dataColumns);
                foreach (var thisAltRow in g_Alternatives.LstAlternatives)
                {
                    var thisrow = mtAltsTable.NewRow();
                    thisrow[thisAlt.XmltagAltName] = thisAltRow.Name;
                    thisrow[thisAlt.XmltagAltCounter] = thisAltRow.AltCounter;
                    thisrow[thisAlt.XmltagAltIndex] = thisAltRow.AltIndex;
                    thisrow[thisAlt.XmltagAltHbIndex] = thisAltRow.HbLockId;
                    thisrow["AltXID"] = thisAltRow.AltXid;
                    thisrow[thisAlt.XmltagAltLlCount] = thisAltRow.LlCount;
                    var theblock = g_HBlocks.GetCriterion(thisAltRow.HbLockId);
                    var note = g_Notes.GetNote(theblock.NoteHandle);
                    thisrow["Note"] = note.Note;
                    thisrow[thisAlt.XmltagAltTossDs] = thisAltRow.DecisionScore;
                    mtAltsTable.Rows.Add(thisrow);
                }

                return mtAltsTable;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return mtAltsTable;
            }
        }

        /// <summary>
        /// Pivots raw ratings into a grid: three alternative header columns followed by one column
        /// per lowest-level criterion in list order, and one row per alternative counter up to the
        /// largest AltCount. With showverbalprimaryscaleItems set, a criterion whose non-phantom
        /// ancestor uses a verbal primary scale gets a string column, and its numeric ratings are
        /// converted to verbal items.
        /// </summary>
        public DataTable RetrieveAltRawRatings(bool showverbalprimaryscaleItems = false)
        {
            var mtAltRawRatings = new DataTable("AltRawRatings");
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtAltRawRatings;
            }

            error = new EMDSErrorInfo();

            try
            {
                var thisLLCriterion = new clsLLCriterion();
                var dataColumns = new DataColumn[3];
                dataColumns[0] = new DataColumn(thisLLCriterion.xmltag_Alt_Name, typeof(string));
                dataColumns[1] = new DataColumn(thisLLCriterion.xmltag_Alt_Counter, typeof(int));
                dataColumns[2] = new DataColumn(thisLLCriterion.xmltag_Alt_Index, typeof(int));
                mtAltRawRatings.Columns.AddRange(dataColumns);

                var llCriteria = g_LLCriteria.GetList_LowestLevelCriteria();
                var maxalts = 0;
                foreach (var thisLCriterion in llCriteria)
                {
                    var colname = thisLCriterion.LCName;
                    if (mtAltRawRatings.Columns.Contains(colname))
                    {
                        // Duplicate names get "***" and then a growing run of digits: if "Cost" is
                        // taken, the candidate becomes "Cost***1"; if that is also taken,
                        // "Cost***12", then "Cost***123", until a free name appears or the loop
                        // ends.
                        colname = colname + "***"; // dealing with a duplicate name
                        for (var i = 1; i < llCriteria.Count; i++)
                        {
                            colname = colname + i;
                            if (!mtAltRawRatings.Columns.Contains(colname))
                                break;
                        }
                    }

                    if (showverbalprimaryscaleItems)
                    {
                        var modelBlock =
                            g_HBlocks.Walk_GetNonPhantomAncestor(thisLCriterion.HBIndex, g_HRC);
                        var rv =
                            modelBlock.RatingsViewsCollection()
                                .PrimaryRatingsView(modelBlock.RatingsType);
                        if (rv.ScaleType == ScalesType.eST_Verbal)
                            mtAltRawRatings.Columns.Add(colname, typeof(string));
                        else
                            mtAltRawRatings.Columns.Add(colname, typeof(double));
                    }
                    else
                    {
                        mtAltRawRatings.Columns.Add(colname, typeof(double));
                    }


                    // The row count is the largest AltCount over all criteria, so every
                    // alternative of every criterion has a row.
                    if (thisLCriterion.AltCount > maxalts)
                        maxalts = thisLCriterion.AltCount;
                }

                // Criterion columns start after the three header columns, so criterion index 0
                // sits in column 3 and index 2 in column 5; this holds because the columns were
                // added in llCriteria order.
                const int ALTHEADERCOUNT = 3;
                for (var altcounter = 0; altcounter < maxalts; altcounter++)
                {
                    var newrow = mtAltRawRatings.NewRow();
                    for (var lcindex = 0; lcindex < llCriteria.Count; lcindex++)
                    {
                        var thisLCriterion = llCriteria[lcindex];
                        var AltRow = thisLCriterion.GetAltRatingsRow(altcounter);
                        // Name, counter and index for each row are taken from the first
                        // criterion's ratings row only.
                        if (lcindex == 0)
                        {
                            newrow[thisLLCriterion.xmltag_Alt_Name] = AltRow[thisLLCriterion.xmltag_Alt_Name];
                            newrow[thisLLCriterion.xmltag_Alt_Counter] =
                                AltRow[thisLLCriterion.xmltag_Alt_Counter];
                            newrow[thisLLCriterion.xmltag_Alt_Index] =
                                AltRow[thisLLCriterion.xmltag_Alt_Index];
                        }

                        var wt = thisLCriterion.GetRawWeight(altcounter);
                        var verbalresult = "NOT FOUND 1.3456";
                        // The actual column name, including any duplicate suffix, is read back by
                        // position instead of recomputed from LCName.
                        var setkey = mtAltRawRatings.Columns[ALTHEADERCOUNT + lcindex].ColumnName;
                        if (!showverbalprimaryscaleItems)
                        {
                            newrow[setkey] = wt;
                        }
                        else
                        {
                            var modelBlock =
                                g_HBlocks.Walk_GetNonPhantomAncestor(thisLCriterion.HBIndex, g_HRC);
                            var rv =
                                modelBlock.RatingsViewsCollection()
                                    .PrimaryRatingsView(modelBlock.RatingsType);
                            if (rv.ScaleType == ScalesType.eST_Verbal)
                            {
                                // The numeric weight is converted to the matching verbal item; if
                                // conversion fails, the block's error is copied out and the table
                                // is returned holding only the rows finished so far.
                                if (modelBlock.ConvertValuesBetweenScales(g_Scales, ScalesType.eST_Numeric,
                                        ScalesType.eST_Verbal, ref wt, ref verbalresult))
                                {
                                    newrow[setkey] = verbalresult;
                                }
                                else
                                {
                                    error = modelBlock.Error;
                                    return mtAltRawRatings;
                                }
                            }
                            else
                            {
                                newrow[setkey] = wt;
                            }
                        }
                    }

                    mtAltRawRatings.Rows.Add(newrow);
                }

                return mtAltRawRatings;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return mtAltRawRatings;
            }
        }

        /// <summary>
        /// One row per lowest-level criterion record, joined with the hierarchy block it points to
        /// through HBIndex, so each row holds both the criterion's indexes and the block's
        /// position, note and primary-scale description.
        /// </summary>
        public DataTable RetrieveLLCriteria()
        {
            var llCriteriaTable = new DataTable("LLCriteria");
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return llCriteriaTable;
            }

            error = new EMDSErrorInfo();
            try
            {
                var thisLLCriterion = new clsLLCriterion();
                var thisHBlock = new ClsHBlock();
                var thisCell = new CELL();
                var thisNote = new clsNote();
                var dtColumns = new[]
                {
                    new DataColumn(thisLLCriterion.xmltag_LLIndex, typeof(int)),
                    new DataColumn(thisLLCriterion.xmltag_LCName, typeof(string)),
                    new DataColumn(thisLLCriterion.xmltag_HBIndex, typeof(int)),
                    new DataColumn(thisLLCriterion.xmltag_AltCount, typeof(int)),
                    new DataColumn(thisHBlock.XmltagName, typeof(string)),
                    new DataColumn(thisHBlock.XmltagHBlockId, typeof(int)),
                    new DataColumn(thisCell.xmltag_CELL_Level, typeof(int)),
                    new DataColumn(thisCell.xmltag_CELL_VPos, typeof(int)),
                    new DataColumn(thisHBlock.XmltagXid, typeof(string)),
                    new DataColumn(thisNote.xmltag_Note, typeof(string)),
                    new DataColumn("HB_" + thisHBlock.XmltagLLindex, typeof(int)),
                    new DataColumn(thisHBlock.XmltagChildCount, typeof(int)),
                    new DataColumn("RatingsType", typeof(string)),
                    new DataColumn("PrimaryScaleType", typeof(string)),
                    new DataColumn("PrimaryScaleName", typeof(string)),
                    new DataColumn("ScaleDetails", typeof(string))
                };

                llCriteriaTable.Columns.AddRange(dtColumns);
                var thelist = g_LLCriteria.GetList_LowestLevelCriteria();
                foreach (var thisCrit in thelist)
                {
                    var thisrow = llCriteriaTable.NewRow();
                    thisrow[thisLLCriterion.xmltag_LLIndex] = thisCrit.LLIndex;
                    thisrow[thisLLCriterion.xmltag_LCName] = thisCrit.LCName;
                    thisrow[thisLLCriterion.xmltag_HBIndex] = thisCrit.HBIndex;
                    thisrow[thisLLCriterion.xmltag_AltCount] = thisCrit.AltCount;
                    var thisBlock = g_HBlocks.GetCriterion(thisCrit.HBIndex);
                    thisrow[thisHBlock.XmltagName] = thisBlock.Name;
                    thisrow[thisHBlock.XmltagHBlockId] = thisBlock.HbLockId;
                    thisrow[thisCell.xmltag_CELL_Level] = thisBlock.HbLockCell.Level;
                    thisrow[thisCell.xmltag_CELL_VPos] = thisBlock.HbLockCell.VerticalPosition;
                    thisrow[thisHBlock.XmltagXid] = thisBlock.Xid;
                    var note = g_Notes.GetNote(thisBlock.NoteHandle);
                    thisrow[thisNote.xmltag_Note] = note.Note;
                    // Prefixed with "HB_" so the block's own index column stays distinct from the
                    // criterion's index column.
                    thisrow["HB_" + thisHBlock.XmltagLLindex] = thisBlock.LlIndex;
                    thisrow[thisHBlock.XmltagChildCount] = thisBlock.ChildCount;

                    thisrow["RatingsType"] = thisBlock.RatingsType.ToString();
                    var primaryType = thisBlock.RatingsViewsCollection()
                        .PrimaryRatingsView(thisBlock.RatingsType).ScaleType;
                    thisrow["PrimaryScaleType"] = primaryType;
                    var primaryIndex = thisBlock.RatingsViewsCollection()
                        .PrimaryRatingsView(thisBlock.RatingsType).ScaleIndex;
                    var name = string.Empty;
                    // Unlike RetrieveLowestCriteria there is no pairwise branch here, so every
                    // criterion goes through a scale lookup and the returned scale is dereferenced
                    // directly.
                    var scale = g_Scales.GetScale(primaryType, primaryIndex);
                    name = g_Scales.error.ErrorNumber != 0 ? "Not Found" : scale.Name;

                    thisrow["PrimaryScaleName"] = name;

                    var details = string.Empty;
                    if (scale.ScaleType == ScalesType.eST_Numeric)
                    {
                        details =
                            $"[{scale.Min.ToString(CultureInfo.InvariantCulture)} - {scale.Max.ToString(CultureInfo.InvariantCulture)}]";
                    }
                    else if (scale.ScaleType == ScalesType.eST_Verbal)
                    {
                        foreach (var t in scale.ScaleItems) details = details + t.Item + "|";
                        details = details.Substring(0, details.Length - 1);
                    }

                    thisrow["ScaleDetails"] = details;


                    llCriteriaTable.Rows.Add(thisrow);
                }

                return llCriteriaTable;
            }
            catch (Exception ex1)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex1);
                return llCriteriaTable;
            }
        }

        /// <summary>
        /// Lists each parent-to-child weight as one row: for every non-phantom block above level
        /// LevelCount - 2 with more than one child, it walks the children by counter and reads the
        /// stored priority entry for that child. WeightValue shows the verbal weight, the literal
        /// "{pairwise}", or the numeric weight, depending on the parent's primary scale type.
        /// </summary>
        public DataTable RetrieveWeights()
        {
            var mtWeights = new DataTable();
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtWeights;
            }

            error = new EMDSErrorInfo();

            try
            {
                var dataColumns = new[]
                {
                    new DataColumn("WeightID", typeof(string)),
                    new DataColumn("Criterion", typeof(string)),
                    new DataColumn("CriterionID", typeof(int)),
                    new DataColumn("SubCriterion", typeof(string)),
                    new DataColumn("SubCriterionID", typeof(int)),
                    new DataColumn("RatingType", typeof(string)),
                    new DataColumn("ScaleType", typeof(string)),
                    new DataColumn("WeightValue", typeof(string)),
                    new DataColumn("RawWeightValue", typeof(string)),
                    new DataColumn("PriorityValue", typeof(double))
                };

                mtWeights.Columns.AddRange(dataColumns);
                const int CTX_LEVEL = -1;
                var allCriteria =
                    g_HBlocks.GetList_AllCriteria(CTX_LEVEL, g_HRC, true).Where(
                        x => x.HbLockCell.Level < g_HRC.LevelCount - 2 && x.ChildCount > 1).ToList();
                foreach (var thisParent in allCriteria)
                {
                    for (var j = 0; j < thisParent.ChildCount; j++)
                    {
                        var thisrow = mtWeights.NewRow();
                        thisrow["Criterion"] = thisParent.Name.Trim();
                        thisrow["CriterionID"] = thisParent.HbLockId;
                        var thisChild = g_HBlocks.GetSubCriterionByChildCounter(thisParent.HbLockId, j);
                        // Each id is zero-padded to four digits and the two are joined, so parent
                        // 12 and child 7 give "00120007"; an id of 10000 or more prints wider, so
                        // the combined string is not always eight characters.
                        thisrow["WeightID"] = thisParent.HbLockId.ToString("0000") + thisChild.HbLockId.ToString("0000");
                        thisrow["SubCriterion"] = thisChild.Name.Trim();
                        thisrow["SubCriterionID"] = thisChild.HbLockId;
                        thisrow["RatingType"] = thisParent.RatingsType.ToString();
                        var primaryType = thisParent.RatingsViewsCollection().PrimaryScaleType;
                        thisrow["ScaleType"] = primaryType.ToString();

                        var temp = thisParent.WPriorities.GetSubCriterionPriority(thisChild.HbLockId);

                        if (primaryType == ScalesType.eST_Verbal) thisrow["WeightValue"] = temp.WeightVerbal;
                        else if (primaryType == ScalesType.eST_Pairwise) thisrow["WeightValue"] = "{pairwise}";
                        else thisrow["WeightValue"] = temp.WeightNumeric;

                        // RawWeightValue is always the numeric weight, even when WeightValue shows
                        // the verbal form or the pairwise marker.
                        thisrow["RawWeightValue"] =
                            thisParent.WPriorities.GetSubCriterionPriority(thisChild.HbLockId).WeightNumeric;
                        thisrow["PriorityValue"] = thisParent.WPriorities.GetSubCriterionPriority(thisChild.HbLockId).Pv;
                        mtWeights.Rows.Add(thisrow);
                    }
                }

                return mtWeights;
            }
            catch (Exception ex1)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex1);
            }

            return mtWeights;
        }

        /// <summary>
        /// Copies the stored parameters into a new list typed by EMDSParameter, so the caller can
        /// change the returned list without changing Parameters. There is no model-loaded check.
        /// </summary>
        public List<EMDSParameter> RetrieveModelParameters()
        {
            var FECParams = new List<EMDSParameter>();
            foreach (var Param in Parameters)
            {
                FECParams.Add(Param);
            }

            return FECParams;
        }

        /// <summary>
        /// Stores the parameter list and derives two things from it: a mapping table built against
        /// the current lowest criteria, then calculation parameters. A mapping failure returns
        /// before the calculation parameters are rebuilt, but Parameters keeps the new list either
        /// way.
        /// </summary>
        public bool UpdateEMDSParameters(List<EMDSParameter_VALNEVIK> emdsparams)
        {
            if (!IsModelLoaded)
            {
                const string MethodName = "UpdateModelParameters";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return false;
            }

            error = new EMDSErrorInfo();

            try
            {
                Parameters = emdsparams;
                g_MappingTable = new ClsMappingTable();
                var hbconsolidatedlist = g_HBlocks.GetList_LowestCriteria();
                g_MappingTable = new ClsMappingTable(Parameters, hbconsolidatedlist);
                if (g_MappingTable.Error.ErrorNumber != 0)
                {
                    error = g_MappingTable.Error;
                    return false;
                }

                g_CalParamaters = new ClsCalcParameters();
                g_CalParamaters = new ClsCalcParameters(Parameters);
                if (g_CalParamaters.Error.ErrorNumber != 0)
                {
                    error = g_CalParamaters.Error;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return false;
            }
        }

        /// <summary>
        /// Resets the calculation parameters to defaults and then applies only the keys present in
        /// the dictionary, so any setting not passed reverts to its default. Keys are matched by
        /// the dictionary's own comparer; integer values that do not parse are skipped and keep the
        /// default, and a null dictionary throws inside the try and returns false.
        /// </summary>
        public bool SetModelParameters(Dictionary<string, string> parameters)
        {
            bool retval;

            if (!IsModelLoaded)
            {
                const string MethodName = "SetModelParameters";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return false;
            }

            error = new EMDSErrorInfo();
            try
            {
                g_CalParamaters = new ClsCalcParameters();
                if (parameters.TryGetValue(g_CalParamaters.TagResultsUseXAlts, out var value))
                {
                    // Only the exact lower-case string "true" enables external alternatives;
                    // "True" or "1" leave the flag false.
                    g_CalParamaters.UseExternalAlternatives = value == "true";
                }

                if (parameters.TryGetValue(g_CalParamaters.TagResultsDecimalPlaces, out value) &&
                    int.TryParse(value, out var intvalue))
                {
                    g_CalParamaters.ResultsDecimalPlaces = intvalue;
                }

                if (parameters.TryGetValue(g_CalParamaters.TagContributionsTargetHBlock, out value) &&
                    int.TryParse(value, out intvalue))
                {
                    g_CalParamaters.ContributionsTargetHBlockId = intvalue;
                }

                if (parameters.TryGetValue(g_CalParamaters.TagContributionsLevelIndex, out value) &&
                    int.TryParse(value, out intvalue))
                {
                    g_CalParamaters.ContributionsLevelIndex = intvalue;
                }

                if (parameters.TryGetValue(g_CalParamaters.TagTradeoffsReferenceLcIndex, out value) &&
                    int.TryParse(value, out intvalue))
                {
                    g_CalParamaters.TradeoffsReferenceLcIndex = intvalue;
                }

                retval = true;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                retval = false;
            }

            return retval;
        }

        public bool SetValue(string ModelDataLinkName, object InputValue)
        {
            return false;
        }

        /// <summary>
        /// Runs the internal-alternatives calculation: it makes sure weights are ready, computes
        /// priority values, then decision scores and contributions when alternatives are loaded,
        /// and returns the error record, whose ErrorNumber is 0 on success. Asking for the external
        /// table returns a not-implemented error, as ExecuteAgainstDataTable handles that case.
        /// </summary>
        public EMDSErrorInfo Execute(bool UseExternalDataTable = false)
        {
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return error;
            }

            error = new EMDSErrorInfo();

            try
            {
                if (!g_bIsModelReadyToCalc)
                {
                    // always do accum weights first
                    if (!g_HBlocks.RecalculateAccumulatedWeights(g_HRC, false, g_HRC.GoalHBlockID))
                    {
                        error = g_HBlocks.Error;
                        return error;
                    }

                    // then process the the weights defined in the interior nodes on the lowest level sets
                    if (!g_LLCriteria.SetModelWeights(g_HBlocks))
                    {
                        error = g_LLCriteria.error;
                        return error;
                    }

                    g_bIsModelReadyToCalc = true;
                }

                // The priority-value table is kept in a local so the same table feeds the
                // contributions calculation below.
                var dtPVs = new DataTable();
                if (!UseExternalDataTable)
                    dtPVs = g_Results.Calculate_PVs(g_HRC, g_LLCriteria, g_HBlocks, g_Scales, g_CalParamaters);
                if (!UseExternalDataTable)
                {
                    // Without loaded alternatives only priority values are computed, and the call
                    // still returns the cleared error record.
                    if (g_Results.AreAlternativesLoaded)
                    {
                        // On this path the failure object from g_Results is returned directly and
                        // is not copied into error.
                        if (!g_Results.Calculate_DecisionScores(g_HRC, g_LLCriteria, g_HBlocks, g_Scales,
                                g_bIsModelReadyToCalc, g_CalParamaters))
                            return g_Results.Error;
                    }
                }
                else // using xternal data table -- moved to another method
                {
                    return ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1,
                        "Load model from stream");
                }

                if (!UseExternalDataTable)
                {
                    if (g_Results.AreAlternativesLoaded)
                    {
                        if (!g_Results.Calculate_Contributions(
                                g_HRC, dtPVs, g_LLCriteria, g_HBlocks, g_Scales, g_bIsModelReadyToCalc,
                                g_CalParamaters))
                        {
                            error = g_Results.Error;
                            return error;
                        }
                    }
                }
                else // using xternal data table -- moved to another method
                {
                    return ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1,
                        "Load model from stream");
                }
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
            }

            return error;
        }

        /// <summary>
        /// Scores external alternatives given as table rows, using the mapping table stored by
        /// UpdateEMDSParameters. Every mapped field, the display field and the key field must be
        /// present as columns; each input row then becomes an alternative row in a work table,
        /// priority values and contributions are computed into g_XResults, and each decision score
        /// is copied back as a PriorityScores column. Validation failures return the stored mapping
        /// table; other failures return an empty clone of the input's schema.
        /// </summary>
        public DataTable ExecuteAgainstDataTable(DataTable InputDataTable)
        {
            // for now, requires externaltable to be a set of cricria columns that are a
            // complete set of lowest criteria
            // dispenses with mapping tables and data sources
            // this apprach assumes a contiguous external data table where the rows are
            // individual alternatives
            // so essential it acts like on AltRatingsTAble (heading and all );
            var mtOutputTable = InputDataTable.Clone();
            // Clone copies the input's columns but none of its rows, giving a schema-only table to
            // return on early failures.
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtOutputTable;
            }

            error = new EMDSErrorInfo();
            try
            {
                var mt = g_MappingTable.MappingTable;
                if (!g_CalParamaters.UseExternalAlternatives)
                {
                    error = ValnevikErrors.GetEmdsErrorInfo(
                        EnValnevikErrCodes.CercCalcAlternativesNotLoadedS3, "ExecuteAgainstDataTable",
                        "This method is for external alterntaives only, yet internal specified by EMDS paramaters",
                        "Change EMDS pamater directuves");
                    return mt;
                }

                if (!g_MappingTable.IsMappingTableComplete)
                {
                    error = ValnevikErrors.GetEmdsErrorInfo(
                        EnValnevikErrCodes.CercNotreadyMappingtableIssueS3, "ExecuteAgainstDataTable",
                        "Mapping table is incomplete", "resubmit complete mapping table");
                    return mt;
                }

                var hbCriteriaLookup = g_MappingTable.HBlockIdLookUp;
                var stMessage = string.Empty;
                // Every missing mapped column adds its own sentence to stMessage before anything
                // fails, so the caller sees all missing fields in one error rather than just the
                // first.
                foreach (var hbOut in hbCriteriaLookup)
                {
                    var found = false;
                    var missingHblockName =
                        g_HBlocks.GetCriterion(Convert.ToInt32(hbOut.Value, CultureInfo.InvariantCulture))
                            .Name;
                    var fieldname = hbOut.Key;
                    foreach (DataColumn thisCol in InputDataTable.Columns)
                    {
                        // Column names are compared case-insensitively, so a mapped field "Cost"
                        // matches an input column "COST".
                        if (thisCol.ColumnName.Equals(fieldname, StringComparison.CurrentCultureIgnoreCase))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        stMessage +=
                            $"There is no column in the supplied alternatives data table corresponding to the input for Lowest criterion {missingHblockName}.  According to the Mapping Table, the DB field should be {fieldname}./n";
                }

                var displayColumnCount = 0;
                var keyColumnCount = 0;
                var thisDbFieldDisplay = g_MappingTable.DbFieldDisplay;
                var thisDbFieldKey = g_MappingTable.DbFieldKey;
                foreach (DataColumn thisCol2 in InputDataTable.Columns)
                {
                    var thiscolumnname = thisCol2.ColumnName;
                    if (thiscolumnname.Equals(thisDbFieldDisplay, StringComparison.CurrentCultureIgnoreCase))
                        displayColumnCount++;
                    if (thiscolumnname.Equals(thisDbFieldKey, StringComparison.CurrentCultureIgnoreCase))
                        keyColumnCount++;
                }

                if (displayColumnCount == 0)
                    stMessage = stMessage + "The display field is missing.  According to the Mapping Table is should be " +
                                thisDbFieldDisplay + "./n";
                if (keyColumnCount == 0)
                    stMessage = stMessage + "The Key field is missing.  According to the Mapping Table is should be " +
                                thisDbFieldKey + "./n";

                // Any text collected by the three checks above stops the run before g_XResults is
                // replaced.
                if (stMessage != string.Empty)
                {
                    error = ValnevikErrors.GetEmdsErrorInfo(
                        EnValnevikErrCodes.CercNotreadyMappingtableIssueS3, "ExecuteAgainstDataTable", stMessage,
                        "Resubmit complete corrected alternatives data table");
                    return mt;
                }

                // A new results collection means earlier external results are gone as soon as the
                // rows start being read.
                g_XResults = new ColResults();
                var thisResult = new ClsResult();
                var showverbalscaleitems = true;
                // The same block level as MappingTableEmpty, with the fourth argument true; the
                // work table gets one column per listed block.
                var llcriteria =
                    g_HBlocks.GetList_BlocksInLevel(g_HRC, g_HRC.LevelCount - 2, showverbalscaleitems, true);
                var nameoftable = "XAltData";
                var nameofcol1 = thisResult.TagAltName;
                var nameofcol2 = thisResult.TagAltCounter;
                const bool usecolDtypeS = true;
                // The work table starts with the name and counter columns and ends with HBlockID,
                // and its first row is the header row of block ids added by
                // prvConfigureTableColsFromList, so the alternative rows follow it.
                var dtAlt = prvConfigureTableColsFromList(llcriteria, nameoftable, nameofcol1,
                    usecolDtypeS, typeof(double), nameofcol2);

                for (var altindex = 0; altindex < InputDataTable.Rows.Count; altindex++)
                {
                    var thisRow = InputDataTable.Rows[altindex];
                    var addonRow = dtAlt.NewRow();
                    var setDisplayField = string.Empty;
                    var setKeyField = string.Empty;
                    foreach (DataColumn thisCol2 in InputDataTable.Columns)
                    {
                        var fieldname = thisCol2.ColumnName;
                        // The lookup key is the column name lower-cased with invariant culture, so
                        // HBlockIdLookUp is expected to hold lower-case field names for a column
                        // to be read as criterion data.
                        if (hbCriteriaLookup.TryGetValue(fieldname.ToLower(CultureInfo.InvariantCulture),
                                out var hbid))
                        {
                            // The work-table column is found by block name, the name
                            // prvConfigureTableColsFromList gave it, not by the input field name.
                            var hbname = g_HBlocks.GetCriterion(hbid).Name;
                            switch (Type.GetTypeCode(dtAlt.Columns[hbname].DataType))
                            {
                                case TypeCode.Double:
                                    // Null or blank numeric cells become
                                    // gCONST.WEIGHT_DBL_UNRATED, and blank verbal cells below
                                    // become gCONST.WEIGHT_VERBAL_UNRATED, so an unrated criterion
                                    // is marked rather than left empty.
                                    if (thisRow[fieldname] != DBNull.Value &&
                                        thisRow[fieldname].ToString().Trim() != string.Empty)
                                        addonRow[hbname] =
                                            Convert.ToDouble(thisRow[fieldname],
                                                CultureInfo.InvariantCulture);
                                    else addonRow[hbname] = gCONST.WEIGHT_DBL_UNRATED;
                                    break;
                                case TypeCode.String:
                                    if (thisRow[fieldname] != DBNull.Value &&
                                        thisRow[fieldname].ToString().Trim() != string.Empty)
                                        addonRow[hbname] = thisRow[fieldname].ToString();
                                    else addonRow[hbname] = gCONST.WEIGHT_VERBAL_UNRATED;
                                    break;
                                // Columns of any other type are filled through a double
                                // conversion, without the blank-cell handling above.
                                default:
                                    addonRow[hbname] =
                                        Convert.ToDouble(thisRow[fieldname],
                                            CultureInfo.InvariantCulture);
                                    break;
                            }
                        }

                        if (fieldname.Equals(thisDbFieldDisplay, StringComparison.CurrentCultureIgnoreCase))
                            setDisplayField = thisRow[fieldname].ToString();
                        if (fieldname.Equals(thisDbFieldKey, StringComparison.CurrentCultureIgnoreCase))
                            setKeyField = thisRow[fieldname].ToString();
                    }

                    // Result index and row index match because g_XResults was emptied above and
                    // one result is added per input row, so LstResults[altindex] on the following
                    // lines is the result just created.
                    var theresult = new ClsResult(altindex, setDisplayField, setKeyField);
                    g_XResults.LstResults.Add(theresult);
                    addonRow[theresult.TagAltName] = setDisplayField;
                    addonRow[theresult.TagAltCounter] = altindex;
                    addonRow["HBlockID"] = g_XResults.LstResults[altindex].HbLockId;
                    dtAlt.Rows.Add(addonRow);
                }

                g_XResults.AreAlternativesLoaded = true;
                // This overload computes priority values from the work table instead of from the
                // model's own alternatives.
                var dtPVs = g_XResults.Calculate_PVs(dtAlt, g_HRC, g_LLCriteria, g_HBlocks, g_Scales);

                if (g_XResults.Error.ErrorNumber != 0)
                    {
                        error = g_XResults.Error;
                        return mtOutputTable;
                    }

                g_XResults.AreAltPVsCalculated = true;
                g_XResults.AreAlternativesPVsUpToDate = true;

                //
                // attempt to call the contributions method
                //
                if (!g_XResults.Calculate_Contributions(
                        g_HRC, dtPVs, g_LLCriteria, g_HBlocks, g_Scales, g_bIsModelReadyToCalc, g_CalParamaters))
                    {
                        error = g_XResults.Error;
                        return mtOutputTable;
                    }

                g_XResults.AreResultsUpToDate = true;

                // Added only when missing, so a second run on the same results keeps a single
                // PriorityScores column.
                if (g_XResults.DtPVs.Columns["PriorityScores"] == null)
                {
                    g_XResults.DtPVs.Columns.Add(new DataColumn("PriorityScores", Type.GetType("System.Double")));
                }

                // Matches decision scores to priority rows with a cursor over the contributions
                // rows: a row with no HBlockID advances the cursor, a row whose id equals the
                // cursor row's id takes its score and advances, and a mismatch scans all
                // contribution rows without moving the cursor, keeping the last match. With DtPVs
                // ids [none, 5, 9], the first row moves the cursor to 1, then 5 and 9 match
                // contribution rows 1 and 2.
                var contributionsRowIndex = 0;
                foreach (DataRow dr in g_XResults.DtPVs.Rows)
                {
                    if (!(dr["HBlockID"] is DBNull))
                    {
                        if (Convert.ToInt32(dr["HBlockID"], CultureInfo.InvariantCulture) ==
                            Convert.ToInt32(g_XResults.DtContributions.Rows[contributionsRowIndex]["HBlockID"],
                                CultureInfo.InvariantCulture))
                        {
                            dr["PriorityScores"] =
                                g_XResults.DtContributions.Rows[contributionsRowIndex]["DecisionScore"];
                            contributionsRowIndex++;
                        }
                        else
                        {
                            foreach (DataRow dr2 in g_XResults.DtContributions.Rows)
                            {
                                if (Convert.ToInt32(dr["HBlockID"], CultureInfo.InvariantCulture) ==
                                    Convert.ToInt32(dr2["HBlockID"], CultureInfo.InvariantCulture))
                                    dr["PriorityScores"] = dr2["DecisionScore"];
                            }
                        }
                    }
                    else
                    {
                        contributionsRowIndex++;
                    }
                }

                // The copy is handed to CleanForOutputToEmds, and its return value, not the copy
                // itself, is what the caller receives.
                var thisTableOut = g_XResults.DtPVs.Copy();
                return g_XResults.CleanForOutputToEmds(thisTableOut, "priority values table");
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return mtOutputTable;
            }
        }

        /// <summary>
        /// Variant that takes the mapping as a table on each call instead of using g_MappingTable.
        /// It skips the UseExternalAlternatives check and the column-presence checks, and reads
        /// each input column through every mapping row whose TagDataSourcesFieldNames value matches
        /// the column name, case-insensitively.
        /// </summary>
        public DataTable ExecuteAgainstDataTable(DataTable InputDataTable, DataTable MappingTable)
        {
            var mtOutputTable = InputDataTable.Clone();
            if (!IsModelLoaded)
            {
                const string methodname = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, methodname);
                return mtOutputTable;
            }

            error = new EMDSErrorInfo();
            try
            {
                g_XResults = new ColResults();
                var mt = new ClsMappingTable();
                var thisResult = new ClsResult();
                var showverbalscaleitems = true;
                var llcriteria =
                    g_HBlocks.GetList_BlocksInLevel(g_HRC, g_HRC.LevelCount - 2, showverbalscaleitems, true);
                var nameoftable = "XAltData";
                var nameofcol1 = thisResult.TagAltName;
                var nameofcol2 = thisResult.TagAltCounter;
                const bool usecolDtypeS = true;
                var dtAlt = prvConfigureTableColsFromList(llcriteria, nameoftable, nameofcol1,
                    usecolDtypeS, typeof(double), nameofcol2);

                for (var altindex = 0; altindex < InputDataTable.Rows.Count; altindex++)
                {
                    var thisRow = InputDataTable.Rows[altindex];
                    var addonRow = dtAlt.NewRow();
                    var setDisplayField = string.Empty;
                    var setKeyField = string.Empty;
                    foreach (DataColumn thisCol2 in InputDataTable.Columns)
                    {
                        // An input column that appears in several mapping rows is handled once per
                        // matching row, so a later row can overwrite display, key or value.
                        var fieldname = thisCol2.ColumnName;
                        //
                        // SEARCH MAPPING TABLE
                        //
                        foreach (DataRow mappingrow in MappingTable.Rows)
                        {
                            //
                            // WE ARE TRYING TO MEATCH INPUTDDT COLUMN NAME WITH THE HEADNER OF THE MAPPING TABLE
                            //
                            if (fieldname.Equals(
                                    mappingrow[mt.TagDataSourcesFieldNames].ToString(),
                                    StringComparison.CurrentCultureIgnoreCase))
                            {
                                //
                                // found one -- check if it is the key or display data
                                //
                                var thishbname =
                                    mappingrow[mt.TagModelFieldName].ToString();
                                // A table from GetEmptyMappingTable names criteria "<HBlockID>__" and keeps the block name in Misc.
                                if (!dtAlt.Columns.Contains(thishbname)) thishbname = mappingrow[mt.TagMisc].ToString();
                                // An empty flag cell counts as false, so a mapping row with no
                                // display or key flags is treated as criterion data.
                                var isdisplay = mappingrow[mt.TagIsDisplayField] != DBNull.Value &&
                                                Convert.ToBoolean(mappingrow[mt.TagIsDisplayField]);
                                if (isdisplay)
                                    setDisplayField = thisRow[fieldname].ToString();

                                var iskey = mappingrow[mt.TagIsKeyField] != DBNull.Value &&
                                            Convert.ToBoolean(mappingrow[mt.TagIsKeyField]);
                                if (iskey)
                                    setKeyField = thisRow[fieldname].ToString();

                                // Only rows flagged neither display nor key carry a rating; both
                                // flags are evaluated and their values combined.
                                if (!(isdisplay | iskey))
                                {
                                    // If neither the model field name nor the Misc value names a
                                    // work-table column, the column lookup yields null and the
                                    // catch below reports CercMethodFailedEx.
                                    switch (Type.GetTypeCode(dtAlt.Columns[thishbname].DataType))
                                    {
                                        case TypeCode.Double:
                                            if (thisRow[fieldname] != DBNull.Value &&
                                                thisRow[fieldname].ToString().Trim() != string.Empty)
                                                addonRow[thishbname] = Convert.ToDouble(
                                                    thisRow[fieldname],
                                                    CultureInfo.InvariantCulture);
                                            else addonRow[thishbname] = gCONST.WEIGHT_DBL_UNRATED;
                                            break;
                                        case TypeCode.String:
                                            if (thisRow[fieldname] != DBNull.Value &&
                                                thisRow[fieldname].ToString().Trim() != string.Empty)
                                                addonRow[thishbname] = thisRow[fieldname].ToString();
                                            else addonRow[thishbname] = gCONST.WEIGHT_VERBAL_UNRATED;
                                            break;
                                        default:
                                            addonRow[thishbname] =
                                                Convert.ToDouble(thisRow[fieldname],
                                                    CultureInfo.InvariantCulture);
                                            break;
                                    }
                                }
                            }
                        }
                    }

                    var theresult = new ClsResult(altindex, setDisplayField, setKeyField);
                    g_XResults.LstResults.Add(theresult);

                    addonRow[theresult.TagAltName] = setDisplayField;
                    addonRow[theresult.TagAltCounter] = altindex;
                    addonRow["HBlockID"] = g_XResults.LstResults[altindex].HbLockId;
                    dtAlt.Rows.Add(addonRow);

                    // Set inside the loop, so an input table with no rows leaves
                    // AreAlternativesLoaded false before the calculation runs.
                    g_XResults.AreAlternativesLoaded = true;
                }

                var dtPVs = g_XResults.Calculate_PVs(dtAlt, g_HRC, g_LLCriteria, g_HBlocks, g_Scales);

                if (g_XResults.Error.ErrorNumber != 0)
                {
                    error = g_XResults.Error;
                    return mtOutputTable;
                }

                g_XResults.AreAltPVsCalculated = true;
                g_XResults.AreAlternativesPVsUpToDate = true;

                //
                // attempt to call the contributions method
                //
                if (!g_XResults.Calculate_Contributions(
                        g_HRC, dtPVs, g_LLCriteria, g_HBlocks, g_Scales, g_bIsModelReadyToCalc, g_CalParamaters))
                {
                    error = g_XResults.Error;
                    return mtOutputTable;
                }

                g_XResults.AreResultsUpToDate = true;

                if (g_XResults.DtPVs.Columns["PriorityScores"] == null)
                {
                    g_XResults.DtPVs.Columns.Add(new DataColumn("PriorityScores", Type.GetType("System.Double")));
                }

                // The same cursor-and-fallback matching as the single-argument overload, copying
                // each decision score into PriorityScores.
                var contributionsRowIndex = 0;
                foreach (DataRow dr in g_XResults.DtPVs.Rows)
                {
                    if (!(dr["HBlockID"] is DBNull))
                    {
                        if (Convert.ToInt32(dr["HBlockID"], CultureInfo.InvariantCulture) ==
                            Convert.ToInt32(g_XResults.DtContributions.Rows[contributionsRowIndex]["HBlockID"], CultureInfo.InvariantCulture))
                        {
                            dr["PriorityScores"] =
                                g_XResults.DtContributions.Rows[contributionsRowIndex]["DecisionScore"];
                            contributionsRowIndex++;
                        }
                        else
                        {
                            foreach (DataRow dr2 in g_XResults.DtContributions.Rows)
                            {
                                if (Convert.ToInt32(dr["HBlockID"]) == Convert.ToInt32(dr2["HBlockID"]))
                                    dr["PriorityScores"] = dr2["DecisionScore"];
                            }
                        }
                    }
                    else
                    {
                        contributionsRowIndex++;
                    }
                }

                var thisTableOut = g_XResults.DtPVs.Copy();
                return g_XResults.CleanForOutputToEmds(thisTableOut, "priority values table");
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return mtOutputTable;
            }
        }

        /// <summary>
        /// Lists results sorted by decision score, highest first, from g_XResults when
        /// UseExternalAlternatives is set and from g_Results otherwise; the chosen set must have
        /// up-to-date results or an error is returned with an empty table.
        /// </summary>
        public DataTable RetrieveResults()
        {
            var mtresults = new DataTable("Results");
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtresults;
            }

            error = new EMDSErrorInfo();
            if (g_CalParamaters.UseExternalAlternatives && !g_XResults.AreResultsUpToDate)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotreadyRequestedAltsNotloadedS3,
                    "RetrieveResults", "Decision Scores and Rules", "external");
                return mtresults;
            }

            if (!g_CalParamaters.UseExternalAlternatives && !g_Results.AreResultsUpToDate)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotreadyRequestedAltsNotloadedS3,
                    "RetrieveResults", "Decision Scores and Rules", "internal");
                return mtresults;
            }

            try
            {
                var thisAltObject = new ClsResult();
                var dataColumns = new[]
                {
                    new DataColumn(thisAltObject.TagAltName, typeof(string)),
                    new DataColumn(thisAltObject.TagAltCounter, typeof(int)),
                    new DataColumn(thisAltObject.TagAltIndex, typeof(int)),
                    new DataColumn(thisAltObject.TagAltHbLockId, typeof(int)),
                    new DataColumn(thisAltObject.TagAltXid, typeof(string)),
                    new DataColumn(thisAltObject.TagAltDs, typeof(double)),
                    new DataColumn(thisAltObject.TagAltPassRules, typeof(string))
                };

                mtresults.Columns.AddRange(dataColumns);

                // OrderByDescending is a stable sort, so alternatives with equal scores keep their
                // order from LstResults.
                var ResultsSorted = !g_CalParamaters.UseExternalAlternatives
                    ? g_Results.LstResults.ToList().OrderByDescending(x => x.DecisionScore)
                    : g_XResults.LstResults.ToList().OrderByDescending(x => x.DecisionScore);

                {
                    foreach (var thisResult in ResultsSorted)
                    {
                        var thisrow = mtresults.NewRow();
                        thisrow[thisAltObject.TagAltName] = thisResult.Name;
                        thisrow[thisAltObject.TagAltCounter] = thisResult.AltCounter;
                        thisrow[thisAltObject.TagAltIndex] = thisResult.AltIndex;
                        thisrow[thisAltObject.TagAltHbLockId] = thisResult.HbLockId;
                        thisrow[thisAltObject.TagAltXid] = thisResult.AltXid;
                        // Math.Round uses round-half-to-even by default, so 0.125 with two decimal
                        // places gives 0.12.
                        thisrow[thisAltObject.TagAltDs] = Math.Round(thisResult.DecisionScore,
                            g_CalParamaters.ResultsDecimalPlaces);
                        thisrow[thisAltObject.TagAltPassRules] = "N/A";
                        mtresults.Rows.Add(thisrow);
                    }
                }

                // Only external results pass through CleanForOutputToEmds; internal results are
                // returned as built.
                if (g_CalParamaters.UseExternalAlternatives)
                    return g_XResults.CleanForOutputToEmds(mtresults, "Contributions Table");
                return mtresults;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return mtresults;
            }
        }


        /// <summary>
        /// Sensitivity of the chosen result set to criterion weights, computed by the results
        /// object. RankID must be -1 or 0, and that check runs before the model-loaded check, so
        /// any other value reports not-implemented even with no model loaded.
        /// </summary>
        public DataTable RetrieveSensitivity(int RankID = -1)
        {
            var mtsensitivity = new DataTable();
            if (RankID != -1 && RankID != 0)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1,
                    "RetrieveSensitivity - with a specofied Rank that is not the current leading alternative.");
                return mtsensitivity;
            }

            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveSensitivity";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtsensitivity;
            }

            error = new EMDSErrorInfo();
            try
            {
                if (!IsModelLoaded)
                {
                    const string MethodName = "RetrieveSensitivity";
                    error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                    return mtsensitivity;
                }

                error = new EMDSErrorInfo();

                // Chooses between internal and external results by the same flag RetrieveResults
                // uses, so both methods always read the same set.
                ColResults theResults;
                string resulttype;
                if (g_CalParamaters.UseExternalAlternatives)
                {
                    theResults = g_XResults;
                    resulttype = "external";
                }
                else
                {
                    theResults = g_Results;
                    resulttype = "internal";
                }

                if (!theResults.AreResultsUpToDate)
                {
                    error = ValnevikErrors.GetEmdsErrorInfo(
                        EnValnevikErrCodes.CercNotreadyRequestedresultsNotNotuptodateS3,
                        "RetrieveContributions", "Contributions By Criteria for " + resulttype + "alternatives",
                        "recalculate");
                    return mtsensitivity;
                }

                mtsensitivity = theResults.Calculate_SensitivityToWeights(g_HRC, g_LLCriteria, g_HBlocks,
                    g_Scales, g_bIsModelReadyToCalc, g_CalParamaters, RankID);
                return mtsensitivity;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
            }

            return mtsensitivity;
        }

        /// <summary>
        /// Returns the contributions table, recalculating it when the caller's target node or
        /// source level differs from the values stored in g_CalParamaters. Invalid choices are
        /// replaced by the goal block and the level just below the goal, and those defaults are
        /// written back through the ref parameters so the caller learns what was actually used.
        /// </summary>
        public DataTable RetrieveContributions(ref int TargetNodeID, ref int SourceLevelID)
        {
            var mtContributions = new DataTable("Contributions");
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveContributions";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtContributions;
            }

            error = new EMDSErrorInfo();
            ColResults theResults;
            var resulttype = string.Empty;
            if (g_CalParamaters.UseExternalAlternatives)
            {
                theResults = g_XResults;
                resulttype = "external";
            }
            else
            {
                theResults = g_Results;
                resulttype = "internal";
            }

            if (!theResults.AreResultsUpToDate)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotreadyRequestedresultsNotNotuptodateS3,
                    "RetrieveContributions", "Contributions By Criteria for " + resulttype + "alternatives",
                    "recalculate");
            }

            try
            {
                // When both values already match the stored parameters, the stored DtContributions
                // is copied without recalculation.
                if (TargetNodeID != g_CalParamaters.ContributionsTargetHBlockId ||
                    SourceLevelID != g_CalParamaters.ContributionsLevelIndex)
                {
                    var stMessage = string.Empty;
                    var targetLevelId = gCONST.NOT_FOUND_INT;
                    try
                    {
                        targetLevelId = g_HBlocks.GetCriterion(TargetNodeID).HbLockCell.Level;
                        // With GoalLevelIndex 0 and LevelCount 6, a target block must sit on
                        // levels 0 to 4, and the source level must be no higher than the target's
                        // level and no deeper than 4; if both checks fail, the second message
                        // replaces the first.
                        if (targetLevelId < g_HRC.GoalLevelIndex ||
                            targetLevelId >
                            g_HRC.LevelCount - 2)
                            stMessage =
                                $"TargetNodeID = {TargetNodeID} is not a valid node - it is an alternative.";
                        if (targetLevelId > SourceLevelID ||
                            SourceLevelID > g_HRC.LevelCount - 2)
                            stMessage =
                                $"SourceLevelID = {SourceLevelID} is not a valid level - it is either above the level containing the traget node or the alternatives level.";
                    }
                    catch (Exception ex)
                    {
                        // A target id that GetCriterion cannot resolve ends up here, and its
                        // exception message becomes the reason the defaults are applied.
                        stMessage = ex.Message;
                    }

                    if (stMessage != string.Empty)
                    {
                        TargetNodeID = g_HRC.GoalHBlockID;
                        SourceLevelID = g_HRC.GoalLevelIndex + 1;
                        // The error is recorded, but the method goes on to calculate with the
                        // defaults instead of returning.
                        error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodInvalidparamsS3,
                            "RetrieveContributions", stMessage, "Parameters have been set to defaults.");
                    }

                    // The accepted or defaulted values are stored first so Calculate_Contributions
                    // receives them through g_CalParamaters.
                    g_CalParamaters.ContributionsLevelIndex = SourceLevelID;
                    g_CalParamaters.ContributionsTargetHBlockId = TargetNodeID;
                    theResults.AreResultsUpToDate = false;
                    // Contributions are recomputed from a copy of the stored priority values, so
                    // the stored DtPVs is not changed by this calculation.
                    var dtPVs = theResults.DtPVs.Copy();
                    if (!theResults.Calculate_Contributions(g_HRC, dtPVs,
                            g_LLCriteria, g_HBlocks, g_Scales, g_bIsModelReadyToCalc, g_CalParamaters))
                    {
                        error = theResults.Error;
                        return mtContributions;
                    }

                    theResults.AreResultsUpToDate = true;
                }

                mtContributions = theResults.DtContributions.Copy();
                if (g_CalParamaters.UseExternalAlternatives)
                    return g_XResults.CleanForOutputToEmds(mtContributions, "Contributions Table");
                return mtContributions;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return mtContributions;
            }
        }

        /// <summary>
        /// The ref parameter is replaced by the first lowest criterion when it does not name a
        /// lowest criterion, and the new value is returned to the caller. The tradeoffs object is
        /// built with the value after any replacement.
        /// </summary>
        public DataTable RetrieveTradeOffs(ref int ReferenceLCriterionHBLockID)
        {
            var mtTradeoffs = new DataTable();
            if (!IsModelLoaded)
            {
                const string MethodName = "RetrieveAltRawRatings";
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercModelNotloadedS1, MethodName);
                return mtTradeoffs;
            }

            error = new EMDSErrorInfo();
            var
                stMessage = string.Empty; // confirm first block is low cirtierion -- o.w. check level
            // The first lowest criterion is the fallback reference; it is looked up before the
            // try, so the catch below does not cover this lookup.
            var firstLowestCriterionHBlockId = g_HBlocks.GetList_LowestCriteria()[0].HbLockId;
            try
            {
                // A block id that GetCriterion cannot resolve throws, and its message is treated
                // the same as a block that is not a lowest criterion.
                if (!g_HBlocks.GetCriterion(ReferenceLCriterionHBLockID).IsLowestCriterion)
                {
                    stMessage =
                        $"The reference block with HBlockID {ReferenceLCriterionHBLockID} is not a lowest criterion";
                }
            }
            catch (Exception ex)
            {
                stMessage = ex.Message;
            }

            if (stMessage != string.Empty)
            {
                ReferenceLCriterionHBLockID = firstLowestCriterionHBlockId;
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodInvalidparamsS3,
                    "RetrieveContributions", stMessage, "Parameters have been set to defaults.");
            }

            // The chosen reference id is stored in the calculation parameters before GetTradeoffs
            // receives them.
            g_CalParamaters.TradeoffsReferenceLcIndex = ReferenceLCriterionHBLockID;
            var theTradeoffs = new ColTradeOffs(g_HRC, g_HBlocks, g_LLCriteria, g_Scales,
                ReferenceLCriterionHBLockID);
            mtTradeoffs = theTradeoffs.GetTradeoffs(g_CalParamaters);
            return mtTradeoffs;
        }

        public DataTable RetrieveStatistics()
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1, ToString());
            return new DataTable();
        }

        public DataTable RetrieveRules()
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1, ToString());
            return new DataTable();
        }

        public DataTable RetrieveRules(int AltKey)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1, ToString());
            return new DataTable();
        }


        public DataTable RetrieveUncertaintyPDFs(string AltID = "-1")
        {
            var mtETSIndividualResults = new DataTable();
            return mtETSIndividualResults;
        }

        public DataTable RetrieveUncertaintyResults(Guid SessionID)
        {
            var mtUncertaintyResults = new DataTable();
            return mtUncertaintyResults;
        }

        public DataTable RetrieveResultsByType(Guid SessionID, string ResultsTypeID)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1, ToString());
            return new DataTable();
        }

        /// <summary>
        /// Builds the table shape that holds one alternative per row. It has a string name column,
        /// an int second column, one column per block in list order, and a trailing int HBlockID
        /// column, plus a first row that records each block's HbLockId under its column. A failure
        /// sets error and returns whatever was built so far.
        /// </summary>
        private DataTable prvConfigureTableColsFromList(
            List<ClsHBlock> ColList,
            string NameofTable,
            string RowsName,
            bool UseColDataTypes,
            Type maindatatype,
            string nameCol2 = "")
        {
            var thisBlock = new ClsHBlock();
            if (NameofTable == string.Empty) NameofTable = "dtUnknown";

            var nameCol2Use = nameCol2;
            // An empty second-column name falls back to the block id tag name.
            if (nameCol2 == string.Empty) nameCol2Use = thisBlock.XmltagHBlockId;

            var dtConfigured = new DataTable(NameofTable);
            try
            {
                var leadingColumns = new[]
                {
                    new DataColumn(RowsName, typeof(string)), new DataColumn(nameCol2Use, typeof(int))
                };
                dtConfigured.Columns.AddRange(leadingColumns);
                foreach (var thisBlock2 in ColList)
                {
                    var colname = thisBlock2.Name;
                    // Blocks with a blank name are given a shared placeholder, which then passes
                    // through the duplicate-name handling below.
                    if (colname.Trim() == string.Empty) colname = "<phantom>";
                    if (dtConfigured.Columns.Contains(colname))
                    {
                        colname = colname + "***"; // dealing with a duplicate name
                        for (var i = 1; i < ColList.Count; i++)
                        {
                            colname = colname + i;
                            if (!dtConfigured.Columns.Contains(colname))
                                break;
                        }
                    }

                    if (UseColDataTypes)
                    {
                        if (thisBlock2.RatingsViewsCollection()
                                .PrimaryRatingsView(thisBlock2.RatingsType).ScaleType ==
                            ScalesType.eST_Verbal)
                            dtConfigured.Columns.Add(colname, typeof(string));
                        else dtConfigured.Columns.Add(colname, typeof(double));
                    }
                    else
                    {
                        // Only double, int and bool are honoured; for any other type none of these
                        // branches add the column, so the check below adds it as double.
                        if (maindatatype == typeof(double))
                            dtConfigured.Columns.Add(colname, typeof(double));
                        if (maindatatype == typeof(int))
                            dtConfigured.Columns.Add(colname, typeof(int));
                        if (maindatatype == typeof(bool))
                            dtConfigured.Columns.Add(colname, typeof(bool));
                        if (!dtConfigured.Columns.Contains(colname))
                            dtConfigured.Columns.Add(colname, typeof(double));
                    }
                }

                dtConfigured.Columns.Add("HBlockID", typeof(int));

                var hbIDrow = dtConfigured.NewRow();
                // Block columns start after the two leading columns, so block j sits at column 2 +
                // j; the columns were added in list order, which makes this positional read return
                // each block's actual, possibly suffixed, name.
                const int startcol = 2;
                hbIDrow[RowsName] = "HBlockIDs >>";
                hbIDrow[nameCol2Use] = gCONST.NOT_APPLICABLE;
                for (var j = 0; j < ColList.Count; j++)
                {
                    var thisBlock2 = ColList[j];
                    var colname = dtConfigured.Columns[startcol + j].ColumnName;
                    // Verbal-scale columns are string-typed, so in those columns the id is stored
                    // as text.
                    hbIDrow[colname] = thisBlock2.HbLockId;
                }

                dtConfigured.Rows.Add(hbIDrow);
            }
            catch (Exception ex2)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3,
                    "prvConfigureTableColsFromList", "Accumalted Values", ex2.Message);
            }

            return dtConfigured;
        }
    }
}
