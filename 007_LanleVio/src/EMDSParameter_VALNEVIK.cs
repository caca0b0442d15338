/*
 * Builds one parameter of three kinds, each constructor tagging it through ParemType and giving
 * the inherited modelTopicID and Value a different meaning. A results option stores its option
 * code in modelTopicID and a level index in Value. An engine option stores its option code and
 * either a flag or a precision in Value. A mapping-table entry stores an object ID, column and
 * field names, key and display flags and a workflow task ID, and leaves Value unset.
 */
namespace LanleVio
{
    public enum cdpparamtypes
    {
        cdppt_mappingtable,
        cdppt_engineoptions,
        cdppt_resultsoptions
    }
    
    public enum cdppt_resoptions
    {
        /// <summary>
        /// These explicit numbers become the modelTopicID of a results-option parameter.
        /// </summary>
        cdppt_ros_contributions_TargetBlock = 1,
        cdppt_ros_contributions_SourceLevelID = 2,
        cdppt_ros_tradeoffs_HBlockID = 10
    }

    public enum cdppt_engoptions
    {
        /// <summary>
        /// Only these two codes are matched by the engine-option constructor's switch.
        /// </summary>
        cdppt_eos_altsSourceext = -200,
        cdppt_eos_outputprecision = -199
    }

    public enum cdppt_resulttype
    {
        cdppt_restype_decisionscores,
        cdppt_restype_rules,
        cdppt_restype_contributions,
        cdppt_restype_tradeoffs,
        cdppt_restype_sensitivitytoweights
    }

    public class EMDSParameter_VALNEVIK : EMDSParameter
    {
        /// <summary>
        /// LevelIndex is boxed as an int into Value; ParemType is set to cdppt_resultsoptions.
        /// </summary>
        public EMDSParameter_VALNEVIK(cdppt_resoptions resultoption, int HBLockID, int LevelIndex)
        {
            this.ParemType = cdpparamtypes.cdppt_resultsoptions;
            this.modelTopicID = (int)resultoption;
            this.HBlockID = HBLockID;
            this.Value = LevelIndex;
        }

        public EMDSParameter_VALNEVIK(cdppt_engoptions engineoption, bool UseExternalData, int DecimalPrecision)
        {
            this.ParemType = cdpparamtypes.cdppt_engineoptions;
            this.modelTopicID = (int)engineoption;
            // Only one of the two arguments is kept: for example (cdppt_eos_altsSourceext, true,
            // 3) stores Value = true and drops 3. An int cast to cdppt_engoptions that matches
            // neither case leaves Value at its default null.
            switch (engineoption)
            {
                case cdppt_engoptions.cdppt_eos_altsSourceext:
                    this.Value = UseExternalData;
                    break;
                case cdppt_engoptions.cdppt_eos_outputprecision:
                    this.Value = DecimalPrecision;
                    break;
            }
        }

        public EMDSParameter_VALNEVIK(int ObjectID, string Columnname, string ModelFieldName, int HBLockID, bool IsKeyField, bool IsDisplayField, int WorkflowTaskID)
        {
            this.ParemType = cdpparamtypes.cdppt_mappingtable;
            this.modelTopicID = ObjectID; // Alternative ID / Criterion ID
            this.ColumnName = Columnname; // Column name in DataFrame
            this.modelTopicName = ModelFieldName; // Field name in Alternatives / Criteria table
            this.HBlockID = HBLockID;
            this.IsKeyField = IsKeyField;
            this.IsDisplayField = IsDisplayField;
            this.WorkflowTaskID = WorkflowTaskID;
        }

        public int HBlockID { get; set; }

        public bool IsDisplayField { get; set; }

        public bool IsKeyField { get; set; }

        /// <summary>
        /// Tells a reader how to interpret modelTopicID and Value for this instance.
        /// </summary>
        public cdpparamtypes ParemType { get; set; }
    }
}
