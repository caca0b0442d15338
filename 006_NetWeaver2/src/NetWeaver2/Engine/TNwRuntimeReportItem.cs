/*
 * Implements a report item that decides, from its topic's evaluated value and data satisfaction,
 * whether it meets user-set bounds. The constructor creates the topic, bound and content
 * properties, registers them in fProperties, and sets defaults that admit any value in [-1, 1] and
 * any data satisfaction in [0, 1]. MeetsCriteria resolves the topic, expands a group into its
 * children, and passes each node to NodeMeetsCriteria. The stream methods store the topic as a
 * name and an ID, then the properties and nine placeholders, in one fixed order that both methods
 * must share.
 */
using JalveLia.Sets;
using DorroDex.JalveLia.Stream;
using System.IO;

namespace NetWeaver2.Engine
{
  class TNwRuntimeReportItem : TNwRuntimeItem
  {
    #region fields - synchronize with end of LoadFromStream and SaveToStream
    
    /// <summary>
    /// Unnamed placeholders kept out of fProperties; they only occupy stream slots after
    /// propAntiContent.
    /// </summary>
    readonly TNwRuntimeProperty propRepItemExtra0;
    readonly TNwRuntimeProperty propRepItemExtra1;
    readonly TNwRuntimeProperty propRepItemExtra2;
    readonly TNwRuntimeProperty propRepItemExtra3;
    readonly TNwRuntimeProperty propRepItemExtra4;
    readonly TNwRuntimeProperty propRepItemExtra5;
    readonly TNwRuntimeProperty propRepItemExtra6;
    readonly TNwRuntimeProperty propRepItemExtra7;
    readonly TNwRuntimeProperty propRepItemExtra8;

    #endregion

    public TNwRuntimeReportItem(TNwRuntimeSection aSection, DGoalNode aNode) : base(aSection)
    {
      propEditedContent  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnUserEditedContent      , TNwRuntimeValueType.rvtString         );
      // For report items the topic property is created with the goal value type.
      fPropTopic         = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnControllingDependencyNetwork, TNwRuntimeValueType.rvtGoal);
      propMaxValue       = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMaxValue            , TNwRuntimeValueType.rvtGoalValue      );
      propMaxIncludeValue= TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMaxValue      , TNwRuntimeValueType.rvtBoolean        );
      propMinValue       = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMinValue            , TNwRuntimeValueType.rvtGoalValue      );
      propMinIncludeValue= TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMinValue      , TNwRuntimeValueType.rvtBoolean        );
      propMaxData        = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMaxDataSatisfaction , TNwRuntimeValueType.rvtDataSufficiency);
      propMaxIncludeData = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMaxDataSatisfaction , TNwRuntimeValueType.rvtBoolean);
      propMinData        = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMinDataSatisfaction , TNwRuntimeValueType.rvtDataSufficiency);
      propMinIncludeData = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMinDataSatisfaction , TNwRuntimeValueType.rvtBoolean);
      propContent        = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnContentTag         , TNwRuntimeValueType.rvtTopicTag       );
      propAntiContent    = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnAntiContentTag     , TNwRuntimeValueType.rvtTopicTag       );

      propRepItemExtra0  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );
      propRepItemExtra1  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );
      propRepItemExtra2  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );
      propRepItemExtra3  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );
      propRepItemExtra4  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );
      propRepItemExtra5  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );
      propRepItemExtra6  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );
      propRepItemExtra7  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );
      propRepItemExtra8  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                , TNwRuntimeValueType.rvtNone           );

      // Registration order in fProperties; the placeholders are not registered.
      fProperties.Add(propDescription  );
      fProperties.Add(propTopic        );
      fProperties.Add(propMaxValue       );
      fProperties.Add(propMaxIncludeValue);
      fProperties.Add(propMinValue       );
      fProperties.Add(propMinIncludeValue);
      fProperties.Add(propMaxData        );
      fProperties.Add(propMaxIncludeData );
      fProperties.Add(propMinData        );
      fProperties.Add(propMinIncludeData );
      fProperties.Add(propContent        );
      fProperties.Add(propAntiContent    );

      // Defaults: value bounds of -1 and 1 and data bounds of 0 and 1, all inclusive, so a fresh
      // item accepts any node whose value and satisfaction fall within those closed ranges.
      propTopic.AsTopic = aNode;
      propMaxValue.AsFloat = 1.0;
      propMaxIncludeValue.AsBoolean = true;
      propMinValue.AsFloat = -1.0;
      propMinIncludeValue.AsBoolean = true;
      propMaxData.AsFloat = 1.0;
      propMaxIncludeData.AsBoolean = true;
      propMinData.AsFloat = 0.0;
      propMinIncludeData.AsBoolean = true;
      propTitle.AsWideString = "Report Item Title";
      propDescription.AsWideString = "Report Item Description";
      fHintTextType = TNwRuntimeHintTextType.htReportItemDescription;
      propContent.AsWideString = "XHTML_DIV_CONTENT";
    }

    public TNwRuntimeProperty propAntiContent    { get; }
    public TNwRuntimeProperty propContent        { get; }
    public TNwRuntimeProperty propEditedContent  { get; }
    public TNwRuntimeProperty propMaxData        { get; }
    public TNwRuntimeProperty propMaxIncludeData { get; }
    public TNwRuntimeProperty propMaxIncludeValue { get; }
    public TNwRuntimeProperty propMaxValue       { get; }
    public TNwRuntimeProperty propMinData        { get; }
    public TNwRuntimeProperty propMinIncludeData { get; }
    public TNwRuntimeProperty propMinIncludeValue { get; }
    public TNwRuntimeProperty propMinValue       { get; }

    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      // The topic is stored as a raw name and ID rather than through its property's own stream
      // method, and it is resolved against the module with FindTopic.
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

      // Nine placeholder reads, then the version value; the count and order must match
      // SaveToStream.
      propRepItemExtra0.LoadFromStream(stream);
      propRepItemExtra1.LoadFromStream(stream);
      propRepItemExtra2.LoadFromStream(stream);
      propRepItemExtra3.LoadFromStream(stream);
      propRepItemExtra4.LoadFromStream(stream);
      propRepItemExtra5.LoadFromStream(stream);
      propRepItemExtra6.LoadFromStream(stream);
      propRepItemExtra7.LoadFromStream(stream);
      propRepItemExtra8.LoadFromStream(stream);

      stream.ReadVersion(0, "TNwRuntimeReportItem.LoadFromStream");
    }

    /// <summary>
    /// Excluded items never pass, and neither do items without a topic. A group topic passes as
    /// soon as one child passes. An empty group, or one where no child passes, yields false.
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
    /// Runs four bound checks and stops at the first failure: value against the maximum, then the
    /// minimum, then data satisfaction against the maximum and the minimum. Each include flag
    /// chooses between an inclusive and a strict comparison.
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
        // Data satisfaction is 1 minus the dissatisfaction. Example: Evaluate 0.4 with
        // dissatisfaction 0.25 gives satisfaction 0.75, which passes the defaults but fails a
        // minimum of 0.8.
        double d = node.DataDissatisfaction();
        // A negative dissatisfaction is clamped to 0, giving a satisfaction of 1.0. That passes a
        // maximum of 1.0 only while propMaxIncludeData is true.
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
      // A missing topic is written as an empty name and ID 0, and LoadFromStream passes these
      // values to FindTopic as they are.
      DBossNode node = propTopic.AsTopic;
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
      
      propRepItemExtra0.SaveToStream(ref stream);
      propRepItemExtra1.SaveToStream(ref stream);
      propRepItemExtra2.SaveToStream(ref stream);
      propRepItemExtra3.SaveToStream(ref stream);
      propRepItemExtra4.SaveToStream(ref stream);
      propRepItemExtra5.SaveToStream(ref stream);
      propRepItemExtra6.SaveToStream(ref stream);
      propRepItemExtra7.SaveToStream(ref stream);
      propRepItemExtra8.SaveToStream(ref stream);

      // Version value, checked on load by ReadVersion(0, ...).
      stream.WriteInt(0);
    }
  }
}
