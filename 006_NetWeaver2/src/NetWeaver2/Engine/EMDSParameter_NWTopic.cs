/*
 * Exposes one knowledge-base topic node as an EMDSParameter, keeping the node in fReferenceObject.
 * The quality, dissatisfaction, ignore and forced-value properties read or write that node on each
 * access, with no stored copies. GetAsXElement adds five of these values as attributes to the base
 * element. GetValue returns the node's result as a double or, for simple variables, as text.
 * UpdateNWProperties copies the node's ID, name, type name and result type into the model-topic
 * fields.
 */
using System.Xml.Linq;
using NetWeaver2.Engine;
using EMDS.API;

namespace NetWeaver2.Engine
{
    public class EMDSParameter_NWTopic : EMDSParameter
    {
        public EMDSParameter_NWTopic() : base() { }

        /// <summary>
        /// Looks the topic up by name and chains to the node constructor, which calls GetHint on
        /// the result, so the name must resolve to a topic node.
        /// </summary>
        public EMDSParameter_NWTopic(DKnowledgeBase aKB, string aTopicName) : this(aKB.GetNamedObject(aTopicName)) { }

        public EMDSParameter_NWTopic(XElement aXElement) : base(aXElement) { }

        public EMDSParameter_NWTopic(DBossNode aTopic)
        {
            fReferenceObject = aTopic;
            fModelTopicAlias = "";
            fModelTopicHint = "";
            fModelTopicDescription = aTopic.GetHint();
            fColumnName = "";
            // This call runs last, so the ID, name, type and result type come from the node just
            // stored.
            UpdateNWProperties();
        }

        public double DataDissatisfaction { get => GetDataDissatisfaction(); }

        public double DataQuality { get => GetDataQuality(); }

        public double ForcedValue { get => GetForcedValue(); set => SetForcedValue(value); }

        public bool IsForced { get => GetIsForced(); }

        public bool IsIgnored { get => GetIsIgnored(); set => SetIsIgnored(value); }

        protected override XElement GetAsXElement()
        {
            XElement result = base.GetAsXElement();

            // Each getter reads the node at the time of writing, and the doubles and bools are
            // written with plain ToString, so the text follows the current culture's number
            // format.
            result.Add(new XAttribute("DataQuality", DataQuality.ToString()));
            result.Add(new XAttribute("DataDissatisfaction", DataDissatisfaction.ToString()));
            result.Add(new XAttribute("IsIgnored", IsIgnored.ToString()));
            result.Add(new XAttribute("IsForced", IsForced.ToString()));
            result.Add(new XAttribute("ForcedValue", ForcedValue.ToString()));
            return result;
        }

        private double GetDataDissatisfaction()
        {
            double result = 0.0;
            if (fReferenceObject != null)
                result = (fReferenceObject as DBossNode).DataDissatisfaction();
            // Negative dissatisfaction is clamped to 0, so callers only ever see 0 or more; with
            // no node attached the result is also 0.
            if (result < 0) result = 0;
            return result;
        }

        private double GetDataQuality()
        {
            // With no node attached the quality reads as -1.0, not 0.
            double result = -1.0;
            if (fReferenceObject != null)
                result = (fReferenceObject as DBossNode).DataQuality;
            return result;
        }

        private double GetForcedValue()
        {
            // Forced hands back the value through its out parameter; when there is no DBossNode
            // the ?. skips the call and 0.0 is returned.
            double result = 0.0;
            (fReferenceObject as DBossNode)?.Forced(out result);
            return result;
        }

        private bool GetIsForced()
        {
            bool result = false;
            if (fReferenceObject != null)
            {
                double forcedValue;
                // Only the returned flag is used here; the out value is not used.
                result = (fReferenceObject as DBossNode).Forced(out forcedValue);
            }
            return result;
        }

        private bool GetIsIgnored()
        {
            bool result = false;
            if (fReferenceObject != null)
                result = (fReferenceObject as DBossNode).Ignore;
            return result;
        }

        protected override object GetValue()
        {
            object result;
            // Simple variables give their data as a string, or null when they hold none; every
            // other node is evaluated and its double returned boxed.
            if (fReferenceObject == null)
                result = null;
            else if (!(fReferenceObject is DSimpleVarNode))
                result = (fReferenceObject as DBossNode).Evaluate();
            else if (!(fReferenceObject as DSimpleVarNode).HasData())
                result = null;
            else
                result = (fReferenceObject as DSimpleVarNode).GetValue().AsString();
            return result;
        }

        private void SetForcedValue(double value)
        {
            (fReferenceObject as DBossNode)?.ForceValue(value);
        }

        private void SetIsIgnored(bool value)
        {
            if (fReferenceObject != null)
                (fReferenceObject as DBossNode).Ignore = value;
        }

        public void UpdateNWProperties()
        {
            // Without a DBossNode this returns early and leaves the model-topic fields as they
            // were.
            if (fReferenceObject == null || !(fReferenceObject is DBossNode)) return;
            DBossNode boss = fReferenceObject as DBossNode;

            fModelTopicID = boss.ID;
            fModelTopicName = boss.GetName();
            fModelTopicType = boss.GetType().Name;

            // Non-simple nodes, and simple variables that are always numeric, are listed as
            // Double; any other simple variable is listed as String.
            if (!(boss is DSimpleVarNode) || (boss as DSimpleVarNode).AlwaysNumeric())
                fModelTopicResultType = "Double";
            else
                fModelTopicResultType = "String";
        }

    }
}
