/*
 * Holds one model parameter as a flat set of independent auto-properties: the model topic's ID,
 * name, alias, description, hint, type, result type and units, a data column name, input/output
 * flags, a free-form Value and a workflow task ID. Subclasses fill these in from their own
 * constructors.
 */
using System.Xml.Linq;

namespace LanleVio
{
    public class EMDSParameter
    {
        protected string fColumnName;
        protected bool fIsInput;
        protected bool fIsOutput;
        protected string fModelTopicAlias;
        protected string fModelTopicDescription;
        protected string fModelTopicHint;
        protected int fModelTopicID;
        protected string fModelTopicName;
        protected string fModelTopicResultType;
        protected string fModelTopicType;
        protected string fModelTopicUnits;
        protected object fReferenceObject;

        public XElement AsXElement { get; }

        public string ColumnName { get; set; }

        public bool IsInput { get; set; }

        public bool IsOutput { get; set; }

        public string modelTopicAlias { get; set; }

        public string modelTopicDescription { get; set; }

        /// <summary>
        /// The derived class reuses this for whatever code it needs, such as an enum value cast to
        /// int or an object ID.
        /// </summary>
        public int modelTopicID { get; set; }

        public string modelTopickHint { get; set; }

        public string modelTopicName { get; set; }

        public string modelTopicResultType { get; set; }

        public string modelTopicType { get; set; }

        public string modelTopicUnits { get; set; }

        public object ReferenceObject { get; set; }

        /// <summary>
        /// Untyped, so the reader must know the parameter's kind to unbox it; the derived class
        /// stores a bool or an int here.
        /// </summary>
        public object Value { get; set; }

        public int WorkflowTaskID { get; set; }
    }
}
