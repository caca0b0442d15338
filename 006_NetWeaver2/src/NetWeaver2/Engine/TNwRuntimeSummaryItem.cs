/*
 * Implements a summary item that tests its topic's evaluated value and data satisfaction against
 * configurable bounds and also carries an exclude-from-sort flag. It reports that it is not a
 * page. The constructor registers thirteen properties in fProperties and sets inclusive defaults
 * that accept values in [-1, 1] and satisfaction in [0, 1]. MeetsCriteria chooses between a single
 * node and a group's children, and NodeMeetsCriteria applies the bounds to one node. Saving writes
 * the topic as a name and an ID, then the properties, eight placeholders and a version value, and
 * loading reads back the same sequence.
 */
using DorroDex.JalveLia.Stream;
using System.IO;

namespace NetWeaver2.Engine
{
    internal class TNwRuntimeSummaryItem : TNwRuntimeItem
    {
        #region fields

        /// <summary>
        /// Eight unnamed placeholders outside fProperties; they only fill stream slots after
        /// propExcludeFromSort.
        /// </summary>
        readonly TNwRuntimeProperty propSumItemExtra0;
        readonly TNwRuntimeProperty propSumItemExtra1;
        readonly TNwRuntimeProperty propSumItemExtra2;
        readonly TNwRuntimeProperty propSumItemExtra3;
        readonly TNwRuntimeProperty propSumItemExtra4;
        readonly TNwRuntimeProperty propSumItemExtra5;
        readonly TNwRuntimeProperty propSumItemExtra6;
        readonly TNwRuntimeProperty propSumItemExtra7;

        #endregion

        public TNwRuntimeSummaryItem(TNwRuntimeSection aSection, DGoalNode aNode) : base(aSection)
        {
            // Here the topic property uses the topic value type, where the report item's topic
            // property uses the goal value type.
            fPropTopic = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnControllingTopic   , TNwRuntimeValueType.rvtTopic);
            propMaxValue        = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMaxValue            , TNwRuntimeValueType.rvtGoalValue);
            propMaxIncludeValue = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMaxValue      , TNwRuntimeValueType.rvtBoolean);
            propMinValue        = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMinValue            , TNwRuntimeValueType.rvtGoalValue);
            propMinIncludeValue = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMinValue      , TNwRuntimeValueType.rvtBoolean);
            propMaxData         = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMaxDataSatisfaction , TNwRuntimeValueType.rvtDataSufficiency);
            propMaxIncludeData  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMaxDataSatisfaction, TNwRuntimeValueType.rvtBoolean);
            propMinData         = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMinDataSatisfaction , TNwRuntimeValueType.rvtDataSufficiency);
            propMinIncludeData  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMinDataSatisfaction, TNwRuntimeValueType.rvtBoolean);
            propContent = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnContentTag         , TNwRuntimeValueType.rvtTopicTag);
            propAntiContent = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnAntiContentTag     , TNwRuntimeValueType.rvtTopicTag);
            // A Boolean flag; in this class it is only registered and streamed.
            propExcludeFromSort = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnExcludeFromSort   , TNwRuntimeValueType.rvtBoolean);
            propSumItemExtra0 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone);
            propSumItemExtra1 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone);
            propSumItemExtra2 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone);
            propSumItemExtra3 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone);
            propSumItemExtra4 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone);
            propSumItemExtra5 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone);
            propSumItemExtra6 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone);
            propSumItemExtra7 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone);

            fProperties.Add(propDescription);
            fProperties.Add(propTopic);
            fProperties.Add(propMaxValue);
            fProperties.Add(propMaxIncludeValue);
            fProperties.Add(propMinValue);
            fProperties.Add(propMinIncludeValue);
            fProperties.Add(propMaxData);
            fProperties.Add(propMaxIncludeData);
            fProperties.Add(propMinData);
            fProperties.Add(propMinIncludeData);
            fProperties.Add(propContent);
            fProperties.Add(propAntiContent);
            fProperties.Add(propExcludeFromSort);
            // With these defaults a value of exactly 1.0 passes. If propMaxIncludeValue is set to
            // false, the same value fails, because 1.0 < 1.0 is false.
            propTopic.AsTopic = aNode;
            propMaxValue.AsFloat = 1.0;
            propMaxIncludeValue.AsBoolean = true;
            propMinValue.AsFloat = -1.0;
            propMinIncludeValue.AsBoolean = true;
            propMaxData.AsFloat = 1.0;
            propMaxIncludeData.AsBoolean = true;
            propMinData.AsFloat = 0.0;
            propMinIncludeData.AsBoolean = true;
            propTitle.AsWideString = "Summary Item Title";
            propDescription.AsWideString = "Summary Item Description";
            fHintTextType = TNwRuntimeHintTextType.htSummaryItemDescription;
            propContent.AsWideString = "XHTML_DIV_CONTENT";
        }

        #region properties

        public TNwRuntimeProperty propAntiContent { get; }
        public TNwRuntimeProperty propContent { get; }
        public TNwRuntimeProperty propExcludeFromSort { get; }
        public TNwRuntimeProperty propMaxData { get; }
        public TNwRuntimeProperty propMaxIncludeData { get; }
        public TNwRuntimeProperty propMaxIncludeValue { get; }
        public TNwRuntimeProperty propMaxValue { get; }
        public TNwRuntimeProperty propMinData { get; }
        public TNwRuntimeProperty propMinIncludeData { get; }
        public TNwRuntimeProperty propMinIncludeValue { get; }
        public TNwRuntimeProperty propMinValue { get; }
       
        /// <summary>
        /// Summary items always report that they are not pages.
        /// </summary>
        public override bool IsPage() => false;

        #endregion

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            // The topic comes first as a name and an ID, which are resolved through the module's
            // FindTopic rather than read as a property.
            string topicName = stream.ReadString();
            int topicID = stream.ReadInt();
            propTopic.AsTopic = itsModule.FindTopic(topicID, topicName);

            propMaxValue.LoadFromStream(stream);
            propMaxIncludeValue.LoadFromStream(stream);
            propMinValue.LoadFromStream(stream);
            propMinIncludeValue.LoadFromStream(stream);

            propMaxData.LoadFromStream(stream);
            propMaxIncludeData.LoadFromStream(stream);
            propMinData.LoadFromStream(stream);
            propMinIncludeData.LoadFromStream(stream);
            propContent.LoadFromStream(stream);
            propAntiContent.LoadFromStream(stream);
            // Read right after propAntiContent, in the same slot where SaveToStream writes it.
            propExcludeFromSort.LoadFromStream(stream);

            // Eight placeholder reads, matching the eight writes in SaveToStream, then the version
            // value.
            propSumItemExtra0.LoadFromStream(stream);
            propSumItemExtra1.LoadFromStream(stream);
            propSumItemExtra2.LoadFromStream(stream);
            propSumItemExtra3.LoadFromStream(stream);
            propSumItemExtra4.LoadFromStream(stream);
            propSumItemExtra5.LoadFromStream(stream);
            propSumItemExtra6.LoadFromStream(stream);
            propSumItemExtra7.LoadFromStream(stream);

            stream.ReadVersion(0, "TNwRuntimeSummaryItem.LoadFromStream");
        }

        /// <summary>
        /// Exclusion or a missing topic gives false. For a group, the children are tried in order
        /// and the first passing child ends the loop with true. Example: children evaluating to 1.5
        /// and 0.2 fail the first default bound and pass on the second, so the item passes.
        /// </summary>
        public override bool MeetsCriteria()
        {
            if (fExcluded) return false;
            bool result = false;
            DBossNode node = propTopic.AsTopic;
            if (node != null)
            {
                if (node.ClassID() != NW_NodeCodes.__GROUP)
                    result = NodeMeetsCriteria(node);
                else
                {
                    int cnt = (node.ChildrenCount() - 1) + 1;
                    for (int i = 0; i < cnt; i++)
                    {
                        result = NodeMeetsCriteria(node.GetChild(i) as DBossNode);
                        if (result) return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The value bounds are checked before the data bounds, and each check returns at once on
        /// failure. Example: Evaluate -1.0 passes the default minimum, but fails once
        /// propMinIncludeValue is false, because -1.0 &gt; -1.0 is false.
        /// </summary>
        public override bool NodeMeetsCriteria(DBossNode node)
        {
            bool result = false;
            if (node == null) return result;
            double v = node.Evaluate();
            result = propMaxIncludeValue.AsBoolean ? (v <= propMaxValue.AsFloat) : (v < propMaxValue.AsFloat);
            if (!result) return result;
            result = propMinIncludeValue.AsBoolean ? (v >= propMinValue.AsFloat) : (v > propMinValue.AsFloat);
            if (!result) return result;
            // Satisfaction is 1 minus the dissatisfaction clamped at 0. A dissatisfaction of 1.3
            // gives -0.3, which fails the default minimum of 0.
            double d = node.DataDissatisfaction();
            if (d < 0.0) d = 0.0;
            v = 1.0 - d;
            result = propMaxIncludeData.AsBoolean ? (v <= propMaxData.AsFloat) : (v < propMaxData.AsFloat);
            if (!result) return result;
            result = propMinIncludeData.AsBoolean ? (v >= propMinData.AsFloat) : (v > propMinData.AsFloat);
            return result;
        }

        public override void SaveToStream(ref Stream stream)
        {
            base.SaveToStream(ref stream);
            string s;
            int id;
            DBossNode node = propTopic.AsTopic;
            // Without a topic, an empty name and ID 0 are written, so the stream layout stays the
            // same either way.
            if (node == null)
            {
                s = "";
                id = 0;
            }
            else
            {
                s = node.GetName();
                id = node.ID;
            }
            stream.WriteString(s);
            stream.WriteInt(id);

            propMaxValue.SaveToStream(ref stream);
            propMaxIncludeValue.SaveToStream(ref stream);
            propMinValue.SaveToStream(ref stream);
            propMinIncludeValue.SaveToStream(ref stream);

            propMaxData.SaveToStream(ref stream);
            propMaxIncludeData.SaveToStream(ref stream);
            propMinData.SaveToStream(ref stream);
            propMinIncludeData.SaveToStream(ref stream);
            propContent.SaveToStream(ref stream);
            propAntiContent.SaveToStream(ref stream);
            propExcludeFromSort.SaveToStream(ref stream);

            propSumItemExtra0.SaveToStream(ref stream);
            propSumItemExtra1.SaveToStream(ref stream);
            propSumItemExtra2.SaveToStream(ref stream);
            propSumItemExtra3.SaveToStream(ref stream);
            propSumItemExtra4.SaveToStream(ref stream);
            propSumItemExtra5.SaveToStream(ref stream);
            propSumItemExtra6.SaveToStream(ref stream);
            propSumItemExtra7.SaveToStream(ref stream);

            // Version value that LoadFromStream checks with ReadVersion(0, ...).
            stream.WriteInt(0);
        }
    }
}
