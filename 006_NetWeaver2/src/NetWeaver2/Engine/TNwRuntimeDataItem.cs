/*
 * Ties a topic variable node to input rules: data type, optional minimum and maximum with
 * inclusive flags, default value, and hidden and required flags. TryValue checks raw text against
 * these rules. If the text passes, it replaces the node's value with a choice item built for the
 * data type and marks the item accepted. Skip and UnSkip set the skipped flag and report a data
 * change to the session. The stream methods write and read the topic by name and ID, then the
 * properties in one fixed order, and the session methods keep the skipped, accepted and value
 * state in an INI section named after the topic.
 */
using System;
using System.IO;
using JalveLia.IniFiles;
using JalveLia.Math;
using DorroDex.JalveLia.Stream;


namespace NetWeaver2.Engine;

public class TNwRuntimeDataItem : TNwRuntimeItem
{
  private readonly TNwRuntimeProperty propDataItemExtra0;
  private readonly TNwRuntimeProperty propDataItemExtra1;
  private readonly TNwRuntimeProperty propDataItemExtra2;
  private readonly TNwRuntimeProperty propDataItemExtra3;
  private readonly TNwRuntimeProperty propDataItemExtra4;
  private readonly TNwRuntimeProperty propDataItemExtra5;
  private readonly TNwRuntimeProperty propDataItemExtra6;
  private readonly TNwRuntimeProperty propDataItemExtra7;
  private readonly TNwRuntimeProperty propDataItemExtra8;
  private readonly TNwRuntimeProperty propDataItemExtra9;

  private bool FAccepted;
  public TNwRuntimeProperty propDataType { get; }
  public TNwRuntimeProperty propDefaultValue { get; }
  public TNwRuntimeProperty propHidden { get; }
  public TNwRuntimeProperty propMaxIncludeValue { get; }
  public TNwRuntimeProperty propMaxValue { get; }
  public TNwRuntimeProperty propMinIncludeValue { get; }
  public TNwRuntimeProperty propMinValue { get; }
  public TNwRuntimeProperty propRequired { get; }

  public bool Skipped { get; private set; }


  public TNwRuntimeDataItem(TNwRuntimeModule? aModule, DVarNode? aVarNode) : base(aModule)
  {
    fModule = aModule;

    Skipped = false;
    FAccepted = false;

    // Most methods below dereference the topic with !, so they expect this node to be present.
    fPropTopic = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnTopic,
      TNwRuntimeValueType.rvtNone);
    fPropTopic.AsTopic = aVarNode;

    propDataType = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnDataType,
      TNwRuntimeValueType.rvtDataType);
    
    propMinValue = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMinValue,
      TNwRuntimeValueType.rvtString);
    
    propMinIncludeValue = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMinValue,
      TNwRuntimeValueType.rvtBoolean);
    
    propMaxValue = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnMaxValue,
      TNwRuntimeValueType.rvtString);
    
    propMaxIncludeValue = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnIncludeMaxValue,
      TNwRuntimeValueType.rvtBoolean);
    
    propDefaultValue = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnDefaultValue,
      TNwRuntimeValueType.rvtString);
    
    propHidden = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnHiddenWhenHasData,
      TNwRuntimeValueType.rvtBoolean);
    
    propRequired = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnRequiredNoSkipping,
      TNwRuntimeValueType.rvtBoolean);

    propDataItemExtra0 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra1 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra2 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra3 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra4 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra5 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra6 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra7 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra8 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);
    propDataItemExtra9 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone,
      TNwRuntimeValueType.rvtNone);

    // Both bounds are inclusive by default, so a minimum of 1 accepts 1 until the flag is cleared.
    propMinIncludeValue.AsBoolean = true;
    propMaxIncludeValue.AsBoolean = true;

    // These eight properties follow whatever the base constructor added; the ten extras stay out
    // of the list.
    fProperties.Add(propDataType);
    fProperties.Add(propMinValue);
    fProperties.Add(propMinIncludeValue);
    fProperties.Add(propMaxValue);
    fProperties.Add(propMaxIncludeValue);
    fProperties.Add(propDefaultValue);
    fProperties.Add(propHidden);
    fProperties.Add(propRequired);
  }

  public bool Accepted
  {
    // The result is true only when the flag is set and the topic node also has data, so a node
    // without a value reads as not accepted even if FAccepted is still true.
    get => GetAccepted();
    set => FAccepted = value;
  }

  /// <summary>
  /// Resets Skipped but leaves FAccepted as it is.
  /// </summary>
  public void ClearValue()
  {
    Skipped = false;

    propTopic.AsTopic!.ClearValue();
  }

  public override string Description()
  {
    return propTopic.AsTopic!.GetHint();
  }

  private bool GetAccepted()
  {
    return FAccepted && propTopic.AsTopic!.HasData();
  }

  public override int ImageIndex()
  {
    return 87;
  }

  /// <summary>
  /// Reads the base part first, then resolves the topic through the module by ID and name, so
  /// itsModule must be set before loading.
  /// </summary>
  public override void LoadFromStream(Stream? stream)
  {
    base.LoadFromStream(stream);

    var topicName = stream!.ReadString();
    var topicID = stream.ReadInt();

    propTopic.AsTopic = itsModule!.FindTopic(topicID, topicName);

    propDataType.LoadFromStream(stream);
    propMinValue.LoadFromStream(stream);
    propMinIncludeValue.LoadFromStream(stream);
    propMaxValue.LoadFromStream(stream);
    propMaxIncludeValue.LoadFromStream(stream);
    propDefaultValue.LoadFromStream(stream);
    propHidden.LoadFromStream(stream);
    propRequired.LoadFromStream(stream);

    propDataItemExtra0.LoadFromStream(stream);
    propDataItemExtra1.LoadFromStream(stream);
    propDataItemExtra2.LoadFromStream(stream);
    propDataItemExtra3.LoadFromStream(stream);
    propDataItemExtra4.LoadFromStream(stream);
    propDataItemExtra5.LoadFromStream(stream);
    propDataItemExtra6.LoadFromStream(stream);
    propDataItemExtra7.LoadFromStream(stream);
    propDataItemExtra8.LoadFromStream(stream);
    propDataItemExtra9.LoadFromStream(stream);

    // The trailing version value is read only to keep the stream position and is discarded.
    _ = stream.ReadVersion(0, "TNwRuntimeDataItem.LoadFromStream");
  }

  public override void LoadSessionData(TLannenoMemIniFile ini)
  {
    var sectionName = propTopic.AsTopic!.GetName();
    Skipped = ini.ReadBool(sectionName, "skipped");
    FAccepted = ini.ReadBool(sectionName, "accepted");

    var varNode = propTopic.AsTopic as DVarNode;
    var value = ini.ReadString(sectionName, "value");

    // A missing or empty value clears the node and returns before the data type is read.
    if (!(value?.Length > 0))
    {
      varNode!.ClearValue();
      return;
    }

    // The data type is the one SaveSessionData wrote, which may have been promoted to dtFloat. Any
    // other value sets nothing, so the node keeps its previous value.
    switch (ini.ReadInteger(sectionName, "datatype"))
    {
      case NWDataType.dtString:
        varNode!.SetValue(new DChoiceItem(value, 0d, "", "", false, NW_ArgumentOperators.EQ, false));
        break;
      case NWDataType.dtBoolean:
        // Booleans come back from valueX, with the saved text kept alongside; numbers are rebuilt
        // from valueX alone.
        varNode!.SetValue(new DChoiceItem(ini.ReadBool(sectionName, "valueX"), value, "", "",
          NW_ArgumentOperators.EQ));
        break;
      case NWDataType.dtInteger:
      case NWDataType.dtFloat:
        varNode!.SetValue(new DChoiceItem(ini.ReadFloat(sectionName, "valueX"), "", "",
          NW_ArgumentOperators.EQ));
        break;
    }
  }

  public override bool MeetsCriteria()
  {
    // Excluded items never qualify; otherwise the result depends only on propHidden, because
    // NodeMeetsCriteria ignores its argument.
    if (fExcluded)
      return false;

    return NodeMeetsCriteria(propTopic.AsTopic as DVarNode);
  }

  public override bool NodeMeetsCriteria(DBossNode? node)
  {
    return !propHidden.AsBoolean;
  }

  public override void SaveSessionData(TLannenoMemIniFile ini)
  {
    var varNode = propTopic.AsTopic as DVarNode;
    var sectionName = varNode!.GetName();
    var datatype = propDataType.AsInteger;

    // A data type of 0 on a node that is always numeric is saved as dtFloat, so LoadSessionData
    // rebuilds a numeric value from valueX.
    if (datatype == 0 && varNode.AlwaysNumeric())
      datatype = NWDataType.dtFloat;

    // The id, skipped, accepted and datatype keys are always written, before the check for data.
    ini.WriteInteger(sectionName, "id", varNode.ID);
    ini.WriteBool(sectionName, "skipped", Skipped);
    ini.WriteBool(sectionName, "accepted", FAccepted);
    ini.WriteInteger(sectionName, "datatype", datatype);

    if (!varNode.HasData())
    {
      // LoadSessionData reads an empty value as "clear the node".
      ini.WriteString(sectionName, "value", "");
      return;
    }

    ini.WriteString(sectionName, "value", varNode.GetValue().AsString());

    // valueX is written only for boolean and numeric types; string values live only in the value
    // key.
    switch (datatype)
    {
      case NWDataType.dtBoolean:
        ini.WriteBool(sectionName, "valueX", varNode.GetValue().AsBoolean());
        break;
      case NWDataType.dtInteger:
      case NWDataType.dtFloat:
        ini.WriteFloat(sectionName, "valueX", varNode.GetValue().AsFloat());
        break;
    }
  }

  public override void SaveToStream(ref Stream? stream)
  {
    base.SaveToStream(ref stream);

    int topicID;
    string topicName;
    var topicTest = propTopic.AsTopic;

    // A missing topic is written as an empty name and ID 0, so the field layout stays the same as
    // when a topic is present.
    if (topicTest == null)
    {
      topicName = "";
      topicID = 0;
    }
    else
    {
      topicName = topicTest.GetName();
      topicID = topicTest.ID;
    }

    stream!.WriteString(topicName);
    stream.WriteInt(topicID);

    // This order must match LoadFromStream exactly.
    propDataType.SaveToStream(ref stream);
    propMinValue.SaveToStream(ref stream);
    propMinIncludeValue.SaveToStream(ref stream);
    propMaxValue.SaveToStream(ref stream);
    propMaxIncludeValue.SaveToStream(ref stream);
    propDefaultValue.SaveToStream(ref stream);
    propHidden.SaveToStream(ref stream);
    propRequired.SaveToStream(ref stream);

    propDataItemExtra0.SaveToStream(ref stream);
    propDataItemExtra1.SaveToStream(ref stream);
    propDataItemExtra2.SaveToStream(ref stream);
    propDataItemExtra3.SaveToStream(ref stream);
    propDataItemExtra4.SaveToStream(ref stream);
    propDataItemExtra5.SaveToStream(ref stream);
    propDataItemExtra6.SaveToStream(ref stream);
    propDataItemExtra7.SaveToStream(ref stream);
    propDataItemExtra8.SaveToStream(ref stream);
    propDataItemExtra9.SaveToStream(ref stream);

    stream.WriteInt(0); // reserved version number
  }

  public void Skip()
  {
    // Skipping leaves the node's value and FAccepted unchanged.
    Skipped = true;

    DSession.TrackChange(NW_ChangeType.changed_data, propTopic.AsTopic);
  }

  public override string Title()
  {
    return propTopic.AsTopic!.GetName();
  }

  /// <summary>
  /// On rejection the method returns false and leaves the node value and FAccepted unchanged, but
  /// Skipped is cleared either way.
  /// </summary>
  public bool TryValue(string value)
  {
    Skipped = false;

    var retVal = false;
    double valueX = 0;

    var varNode = propTopic.AsTopic as DVarNode;
    var name = varNode!.GetName();
    var datatype = propDataType.AsInteger;
    
    // A node that is always numeric gets the numeric checks even if its data type is dtString; the
    // value is then still stored as text by the switch below.
    var isNumeric = 
      datatype is NWDataType.dtInteger or NWDataType.dtFloat 
        || varNode.AlwaysNumeric();
    
    var isInteger = datatype == NWDataType.dtInteger;
    
    if (datatype == NWDataType.dtBoolean)
    {
      var tempStr = value.ToLower();

      // -1 marks "not recognised". Spellings are matched case-insensitively, so "Yes" becomes
      // "yes" and gives 1, while "maybe" stays at -1 and is rejected.
      valueX = -1;

      if (tempStr == "1" || tempStr == "y" || tempStr == "yes" || tempStr == "t" || tempStr == "true")
        valueX = 1;

      if (tempStr == "0" || tempStr == "n" || tempStr == "no" || tempStr == "f" || tempStr == "false")
        valueX = 0;

      if (valueX < 0)
      {
        Console.WriteLine("Topic Requires Boolean Input: " + name, "Error in TryValue");
        return retVal;
      }
    }

    if (isNumeric)
    {
      // LannenoVal writes the parsed number into valueX through ref; on failure the message
      // depends on whether integers are required.
      if (!TLannenoMathUtils.LannenoVal(value, ref valueX))
      {
        if (!isInteger)
          Console.WriteLine("Topic Requires Numeric Input:" + name, "Error in TryValue int");
        else
          Console.WriteLine("Topic Requires Integer Input: " + name, "Error in TryValue string");

        return retVal;
      }

      // For example, "2.5" parses to 2.5, which differs from its rounded value, so it is rejected;
      // "3.0" gives 3 and passes.
      if (isInteger && valueX != Math.Round(valueX))
      {
        Console.WriteLine("Topic Requires Integer Input: " + name, "Error in TryValue");
        return retVal;
      }

      // A bound applies only when its text is non-empty. With a minimum of "10" and the inclusive
      // flag set, 10 passes and 9.5 fails; with the flag cleared, 10 also fails.
      var minLen = propMinValue.AsWideString?.Length ?? 0;

      if (minLen > 0)
        if (propMinIncludeValue.AsBoolean)
        {
          if (valueX < propMinValue.AsFloat)
          {
            Console.WriteLine("Value Must Be GE: " + propMinValue.AsWideString, "Warning");
            return retVal;
          }
        }
        else if (valueX <= propMinValue.AsFloat)
        {
          Console.WriteLine("Value Must Be GT: " + propMinValue.AsWideString, "Warning");
          return retVal;
        }

      var maxLen = propMaxValue.AsWideString?.Length ?? 0;

      // The maximum mirrors the minimum: an inclusive maximum of "5" accepts 5, and an exclusive
      // one rejects it.
      if (maxLen > 0)
        if (propMaxIncludeValue.AsBoolean)
        {
          if (valueX > propMaxValue.AsFloat)
          {
            Console.WriteLine("Value Must Be LE: " + propMaxValue.AsWideString, "Warning");
            return retVal;
          }
        }
        else if (valueX >= propMaxValue.AsFloat)
        {
          Console.WriteLine("Value Must Be LT: " + propMaxValue.AsWideString, "Warning");
          return retVal;
        }
    }

    retVal = true;
    // The node is cleared before the switch, so a data type outside these cases leaves it cleared
    // while the call still reports success.
    varNode.ClearValue();

    switch (datatype)
    {
      case NWDataType.dtString:
        varNode.SetValue(new DChoiceItem(value, 0d, "", "", false, NW_ArgumentOperators.EQ, false));
        break;
      case NWDataType.dtBoolean:
        // For booleans, valueX is 1 or 0 from the parse above, and the original text is kept in
        // the choice item.
        varNode.SetValue(new DChoiceItem(valueX != 0, value, "", "", NW_ArgumentOperators.EQ));
        break;
      case NWDataType.dtInteger:
      case NWDataType.dtFloat:
        varNode.SetValue(new DChoiceItem(valueX, "", "", NW_ArgumentOperators.EQ));
        break;
    }

    // Set only after a value is stored, so Accepted turns true only here or through the setter.
    FAccepted = true;

    return retVal;
  }

  public void UnSkip()
  {
    // Clears the flag only; the value is not restored.
    Skipped = false;

    DSession.TrackChange(NW_ChangeType.changed_data, propTopic.AsTopic);
  }
}
