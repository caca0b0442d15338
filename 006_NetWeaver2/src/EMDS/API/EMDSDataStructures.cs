using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Xml.Linq;

namespace EMDS.API {
    /// <summary>
    /// Parameter for external data source
    /// </summary>
    public class EMDSParameter {
        public EMDSParameter() {
            ;
        }

        /// <summary>
        /// Missing attributes leave the field defaults in place, and a bad boolean reads as false.
        /// A bad ModelTopicID reads as -1, the same as the default. ModelTopicResultType and Value
        /// are never read back, even though GetAsXElement writes them.
        /// </summary>
        public EMDSParameter(XElement aXElement) {
            XAttribute aXAttribute;

            aXAttribute = aXElement.Attribute("IsInput");
            if (aXAttribute != null) {
                if (!Boolean.TryParse(aXAttribute.Value, out fIsInput))
                    fIsInput = false;
            }

            aXAttribute = aXElement.Attribute("IsOutput");
            if (aXAttribute != null) {
                if (!Boolean.TryParse(aXAttribute.Value, out fIsOutput))
                    fIsOutput = false;
            }

            aXAttribute = aXElement.Attribute("ModelTopicID");
            if (aXAttribute != null) {
                if (!Int32.TryParse(aXAttribute.Value, out fModelTopicID))
                    fModelTopicID = -1;
            }

            aXAttribute = aXElement.Attribute("ModelTopicName");
            if (aXAttribute != null) fModelTopicName = aXAttribute.Value;

            aXAttribute = aXElement.Attribute("ModelTopicAlias");
            if (aXAttribute != null) fModelTopicAlias = aXAttribute.Value;

            aXAttribute = aXElement.Attribute("ModelTopicType");
            if (aXAttribute != null) fModelTopicType = aXAttribute.Value;

            aXAttribute = aXElement.Attribute("ModelTopicHint");
            if (aXAttribute != null) fModelTopicHint = aXAttribute.Value;

            aXAttribute = aXElement.Attribute("ModelTopicDescription");
            if (aXAttribute != null) fModelTopicDescription = aXAttribute.Value;

            aXAttribute = aXElement.Attribute("ModelTopicUnits");
            if (aXAttribute != null) fModelTopicUnits = aXAttribute.Value;

            aXAttribute = aXElement.Attribute("ColumnName");
            if (aXAttribute != null) fColumnName = aXAttribute.Value;
        }

        public XElement AsXElement {
            get { return GetAsXElement(); }
        }

        public string ColumnName {
            get { return fColumnName; }
            set { fColumnName = value; }
        }

        public bool IsInput {
            get { return fIsInput; }
            set { fIsInput = value; }
        }

        public bool IsOutput {
            get { return fIsOutput; }
            set { fIsOutput = value; }
        }

        public string modelTopicAlias {
            get { return fModelTopicAlias; }
            set { fModelTopicAlias = value; }
        }

        public string modelTopicDescription {
            get { return fModelTopicDescription; }
            set { fModelTopicDescription = value; }
        }

        public int modelTopicID {
            get { return fModelTopicID; }
            set { fModelTopicID = value; }
        }

        public string modelTopicHint {
            get { return fModelTopicHint; }
            set { fModelTopicHint = value; }
        }

        public string modelTopicName {
            get { return fModelTopicName; }
            set { fModelTopicName = value; }
        }

        public string modelTopicResultType {
            get { return fModelTopicResultType; }
            set { fModelTopicResultType = value; }
        }

        public string modelTopicType {
            get { return fModelTopicType; }
            set { fModelTopicType = value; }
        }

        public string modelTopicUnits {
            get { return fModelTopicUnits; }
            set { fModelTopicUnits = value; }
        }

        public object ReferenceObject {
            get { return fReferenceObject; }
            set { fReferenceObject = value; }
        }

        public object Value {
            get { return GetValue(); }
        }

        /// <summary>
        /// Writes every field as an attribute, so the element round-trips through the XElement
        /// constructor except for ModelTopicResultType and Value. Description and units fall back
        /// to "" when null. The other string attributes have no fallback, so a null set through
        /// their setters reaches the XAttribute constructor, which rejects null.
        /// </summary>
        protected virtual XElement GetAsXElement() {
            XElement aXElement;

            aXElement = new XElement("EMDSParameter");

            aXElement.Add(new XAttribute("IsInput", this.fIsInput));
            aXElement.Add(new XAttribute("IsOutput", this.fIsOutput));
            aXElement.Add(new XAttribute("ModelTopicID", this.fModelTopicID));
            aXElement.Add(new XAttribute("ModelTopicName", this.fModelTopicName));
            aXElement.Add(new XAttribute("ModelTopicAlias", this.fModelTopicAlias));
            aXElement.Add(new XAttribute("ModelTopicType", this.fModelTopicType));
            aXElement.Add(new XAttribute("ModelTopicResultType", this.fModelTopicResultType));
            aXElement.Add(new XAttribute("ModelTopicHint", this.fModelTopicHint));
            aXElement.Add(new XAttribute("ModelTopicDescription", this.fModelTopicDescription ?? ""));
            aXElement.Add(new XAttribute("ModelTopicUnits", this.fModelTopicUnits ?? ""));
            aXElement.Add(new XAttribute("ColumnName", this.fColumnName));

            // Value is virtual and may throw in a subclass. A failure is only written to the debug
            // output, and the element is returned without a Value attribute instead of aborting
            // serialization.
            try {
                // Null is written as an empty attribute rather than being omitted, so readers
                // always find a Value attribute unless GetValue threw.
                if (this.Value == null)
                    aXElement.Add(new XAttribute("Value", ""));
                else
                    aXElement.Add(new XAttribute("Value", this.Value.ToString()));
            }
            catch (Exception e) {
                Debug.WriteLine(e.Message);
            }

            return aXElement;
        }

        /// <summary>
        /// The base parameter carries no value. Subclasses override this to supply the object that
        /// AsXElement writes.
        /// </summary>
        protected virtual object GetValue() {
            return null;
        }

        protected bool fIsInput;
        protected bool fIsOutput;
        protected object fReferenceObject;
        protected string fColumnName = "";
        protected string fModelTopicAlias = "";
        protected string fModelTopicDescription = "";
        protected string fModelTopicHint = "";
        protected int fModelTopicID = -1;
        protected string fModelTopicName = "";
        protected string fModelTopicResultType = "";
        protected string fModelTopicType = "";
        protected string fModelTopicUnits = "";
    }

    /// <summary>
    /// Parameter collection for external data used by EMDS engine.
    /// </summary>
    public class EMDSParameters : List<EMDSParameter> {
        public EMDSParameters(
            int capacity
        ) : base(capacity) {
            ;
        }

        public EMDSParameters(
            IEnumerable<EMDSParameter> collection
        ) : base(collection) {
            ;
        }

        public EMDSParameters() : base() {
            ;
        }

        public XElement AsXElement {
            get { return this.GetAsXElement(); }
        }

        /// <summary>
        /// Produces one child element per parameter, in list order. An empty list yields an empty
        /// EMDSParameters element.
        /// </summary>
        protected XElement GetAsXElement() {
            XElement aXElement;

            aXElement = new XElement("EMDSParameters");

            if (this != null) {
                foreach (EMDSParameter aParameter in this) {
                    aXElement.Add(aParameter.AsXElement);
                }
            }

            return aXElement;
        }
    }

    /// <summary>
    /// Dictionary of rows with ID as key. Used to call EMDS to process a row.
    /// </summary>
    public class DataRowDictionary : Dictionary<Int32, DataRow> {
        public DataRowDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {

        }

        public DataRowDictionary(int capacity, IEqualityComparer<int> comparer)
            : base(capacity, comparer) {

        }

        public DataRowDictionary(int capacity)
            : base(capacity)  {

        }

        public DataRowDictionary(IEqualityComparer<int> comparer)
            : base(comparer)  {

        }

        public DataRowDictionary()
            : base()  {

        }
    }

    /// <summary>
    /// Dictionary of tables with ID as the key. Used to call EMDS to process a table.
    /// </summary>
    public class DataTableDictionary : Dictionary<Int32, DataTable> {
        public DataTableDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {

        }

        public DataTableDictionary(int capacity, IEqualityComparer<int> comparer)
            : base(capacity, comparer) {

        }

        public DataTableDictionary(int capacity)
            : base(capacity) {

        }

        public DataTableDictionary(IEqualityComparer<int> comparer)
            : base(comparer) {

        }

        public DataTableDictionary(IDictionary<int, DataTable> dictionary, IEqualityComparer<int> comparer)
            : base(dictionary, comparer) {

        }

        public DataTableDictionary(IDictionary<int, DataTable> dictionary)
            : base(dictionary) {

        }

        public DataTableDictionary()
            : base() {

        }
    }

    public class EMDSErrorInfo {
        /// <summary>
        /// Wraps an exception as error number eeExceptionThrown. The description holds the type
        /// name, message, target site and stack trace on separate lines, so it can be long.
        /// </summary>
        public EMDSErrorInfo(
            Exception e,
            bool aDoesInvalidateEntireResults
        ) {
            fErrorNumber = eeExceptionThrown;
            this.fErrorDescription =
                e.GetType().FullName + ": " +
                e.Message + "\n" +
                "At: " + e.TargetSite + "\n" +
                "Stack: " + e.StackTrace;
            fDoesInvalidateEntireResults = aDoesInvalidateEntireResults;
        }

        /// <summary>
        /// Create exception error and description
        /// </summary>
        /// <param name="aDoesInvalidateEntireResults">If true, the operation should be considered a failure, and the results discarded.</param>
        public EMDSErrorInfo(
            int aErrorNumber,
            string aErrorDescription,
            bool aDoesInvalidateEntireResults
        ) {
            fErrorNumber = aErrorNumber;
            fErrorDescription = aErrorDescription;
            fDoesInvalidateEntireResults = aDoesInvalidateEntireResults;
        }

        public bool DoesInvalidateEntireResults {
            get { return fDoesInvalidateEntireResults; }
        }

        public string ErrorDescription {
            get { return fErrorDescription; }
        }

        public int ErrorNumber {
            get { return fErrorNumber; }
        }

        /// <summary>
        /// Exception was thrown - see error description string.
        /// </summary>
        public const int eeExceptionThrown = 1000;

        /// <summary>
        /// Parameter could not be set because the topic was not found in the parameter repository
        /// </summary>
        public const int eeTopicsNotFoundInParameterList = 1001;

        /// <summary>
        /// One of the range ops among EMDSEngine, EMDSEngineEntity, and Linkage Manager was called before initialize
        /// </summary>
        public const int eeProcessingNotInitialized = 1002;

        /// <summary>
        /// DataRow is invalid. This may indicate a zero row, or a data row with no columns
        /// </summary>
        public const int eeInvalidDataRow = 1003;

        /// <summary>
        /// Column is invalid. This may indicate a non-existent or null column
        /// </summary>
        public const int eeInvalidDataColumn = 1004;

        protected bool fDoesInvalidateEntireResults;
        protected string fErrorDescription;

        protected int fErrorNumber;
    }

    /// <summary>
    /// The EMDS Engine generic abstract interface
    /// Allows wrapper classes to run various EMDS engine instances such as clips, .NET, and map
    /// </summary>
    public abstract class EMDSEngine {
        #region Progress handling
        /// <summary>
        /// Uses explicit accessors over a private delegate so that SetProgress can test for
        /// subscribers and invoke them directly.
        /// </summary>
        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged {
            add {
                _ProgressChanged = System.Delegate.Combine(_ProgressChanged, value) as System.ComponentModel.ProgressChangedEventHandler;
            }
            remove {
                _ProgressChanged = System.Delegate.Remove(_ProgressChanged, value) as System.ComponentModel.ProgressChangedEventHandler;
            }
        }
        #endregion

        public EMDSEngine() {
            ;
        }

        public EMDSEngine(string aFilename) {
            ;
        }

        public EMDSEngine(System.IO.Stream aStream) {
            ;
        }

        #region Abstract Methods
        /// <summary>
        /// Calculate the set of statistics that may be contained in the data table depending upon their presence in the EMDSParameter list
        /// Currently known and supported by all engines are:
        /// RowCount, ColumnCount and HighestWeightedRow
        /// </summary>
        public abstract EMDSErrorInfo CalculateStatistics(DataTableDictionary tables);
        
        public abstract bool ClearValue(string modelDataLinkName);

        public abstract bool ClearValue(int modelDataLinkID);

        /// <summary>
        /// Execute a data logic model. This should be called prior to extracting parameters, computing statistics, etc.
        /// If the return state for this function is eeExceptionThrown, or DoesInvalidateEntireResults then the operation
        /// being executed was not completed and should be discarded entirely. Otherwise, the operation was considered to
        /// have been completed successfully
        /// </summary>
        public abstract EMDSErrorInfo Execute(EMDSParameters parameters, DataTableDictionary tables);

        public abstract object GetValue(string NodeName);

        public abstract object GetValue(int NodeID);

        /// <summary>
        /// Map the data in the parameter list to and from either datamodel or data column required for future operations. Then disable
        /// range check and veto checks
        /// This is used once per set of operations lasting until the model is closed, either by reset
        /// if the engine is remote
        /// </summary>
        public abstract EMDSErrorInfo InitDataBindings(EMDSParameters parameters);

        /// <summary>
        /// Process a data row
        /// If the return state for this function is eeExceptionThrown, or DoesInvalidateEntireResults then the operation
        /// should not be considered completed. Otherwise, the operation should be considered to have been completed
        /// successfully.
        /// </summary>
        /// <remarks>Processing a row more than once by calling this function is not supported - manage the weights outside the engine in that case.</remarks>
        public abstract EMDSErrorInfo ProcessRow(DataRowDictionary rows, Double Weight = 1);

        /// <summary>
        /// Returns the EMDSParameters for the compiled data model. The optional Constraints may be used to filter the output
        /// so internal gobledegook can be removed. See NWMap phElement for a full XML description.
        /// For now the constraint element is the same as seen in standard output styles. Allowed attributes are:
        ///     Override-Original-Filters="true | false", 
        ///     Apply-Conditional-Rule="true | false", 
        ///     Apply-Advanced-Where-Clause="true | false", 
        ///     Apply-Statistics-Filter="true | false", 
        ///     Apply-Weight-Filter="true | false", 
        ///     Apply-Alpha-Cut="true | false"
        /// </summary>
        public abstract EMDSParameters RetrieveParameters(int listType, XElement Constraints = null);

        public abstract bool SaveModel(System.IO.Stream stream);

        public abstract bool SaveModel(string filename);

        public abstract bool SetValue(
            string modelDataLinkName,
            string inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            string modelDataLinkName,
            bool inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            string modelDataLinkName,
            int inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            string modelDataLinkName,
            DateTime inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            string modelDataLinkName,
            Double inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            int modelDataLinkID,
            string inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            int modelDataLinkID,
            bool inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            int modelDataLinkID,
            int inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            int modelDataLinkID,
            DateTime inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            int modelDataLinkID,
            Double inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            string modelDataLinkName,
            object inputValue,
            Double inputDataQuality = (1)
        );

        public abstract bool SetValue(
            int modelDataLinkID,
            object inputValue,
            Double inputDataQuality = (1)
        );

        /// <summary>
        /// Update the set of parameters (primarily input/output) in multi-run datamodel
        /// </summary>
        public abstract bool UpdateEMDSParameters(EMDSParameters parameters);
        #endregion

        #region Implementation methods
        /// <summary>
        /// Clamps the stored count into 1..MaxThreadCount each time it is read. This keeps the
        /// result valid even if fMaxThreadCount is changed after the count was set. The clamp also
        /// writes back to the field.
        /// </summary>
        protected int GetThreadCount() {
            if (fThreadCount > this.MaxThreadCount)
                fThreadCount = this.MaxThreadCount;

            if (fThreadCount < 1)
                fThreadCount = 1;

            return fThreadCount;
        }

        /// <summary>
        /// Progress only rises. A value at or below the current percentage raises no event. A
        /// negative value starts a new run: the stored value becomes -1 if any progress had been
        /// made, and the percent becomes 0. That lets a report of 0 fire once again. Example: at
        /// 50, Progress = -5 stores -1 and then 0 and raises an event with 0. Progress = 30 then
        /// raises 30, while a later Progress = 20 is ignored.
        /// </summary>
        protected void SetProgress(int percent) {
            if (percent < 0) {
                percent = 0;
                if (fCompletionPercentage > 0)
                    fCompletionPercentage = -1;
            }

            if (percent > fCompletionPercentage) {
                fCompletionPercentage = percent;
                if (_ProgressChanged != null)
                    _ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(fCompletionPercentage, null));
            }
        }

        /// <summary>
        /// Limits the count to 1..MaxThreadCount. For example, with 8 processors a value of 20
        /// stores 8, and 0 or a negative value stores 1.
        /// </summary>
        protected void SetThreadCount(int value) {
            if (value >= MaxThreadCount)
                fThreadCount = MaxThreadCount;
            else
                fThreadCount = value;

            if (fThreadCount < 1)
                fThreadCount = 1;
        }

        System.ComponentModel.ProgressChangedEventHandler _ProgressChanged = null;
        protected int fCompletionPercentage = 0;
        /// <summary>
        /// Both the limit and the default thread count start at the processor count, so the default
        /// is to use all cores.
        /// </summary>
        protected int fMaxThreadCount = Environment.ProcessorCount;
        private int fThreadCount = Environment.ProcessorCount;
        #endregion

        #region Properties
        public int MaxThreadCount {
            get { return fMaxThreadCount; }
        }

        public int Progress {
            get { return fCompletionPercentage; }
            set { SetProgress(value); }
        }

        public int ThreadCount {
            get { return GetThreadCount(); }
            set { SetThreadCount(value); }
        }
        #endregion
    }
}
