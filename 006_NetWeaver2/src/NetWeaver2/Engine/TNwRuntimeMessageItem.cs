/*
 * Defines an item that shows a block of content given by a tag-valued property. The constructor
 * registers description and content in the item's property list and sets default texts. Both
 * criteria checks depend on the content text being non-empty, and MeetsCriteria also rejects
 * excluded items. Loading and saving extend the base item layout with the content property, then
 * ten placeholder properties, then a trailing 0.
 */
using JalveLia.Cryptography;
using JalveLia.DotNetHelpers;
using JalveLia.Stream;
using JalveLia.String;
using System.Web;

namespace NetWeaver2.Engine {
  public class TNwRuntimeMessageItem : TNwRuntimeItem {
    readonly TNwRuntimeProperty propMsgItemExtra0;
    readonly TNwRuntimeProperty propMsgItemExtra1;
    readonly TNwRuntimeProperty propMsgItemExtra2;
    readonly TNwRuntimeProperty propMsgItemExtra3;
    readonly TNwRuntimeProperty propMsgItemExtra4;
    readonly TNwRuntimeProperty propMsgItemExtra5;
    readonly TNwRuntimeProperty propMsgItemExtra6;
    readonly TNwRuntimeProperty propMsgItemExtra7;
    readonly TNwRuntimeProperty propMsgItemExtra8;
    readonly TNwRuntimeProperty propMsgItemExtra9;

    /// <summary>
    /// The base constructor runs first, so the inherited placeholder properties already exist
    /// before these are created.
    /// </summary>
    public TNwRuntimeMessageItem(TNwRuntimeSection AOwner) : base(AOwner) {
      propContent = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnContentTag, TNwRuntimeValueType.rvtTag);
      propMsgItemExtra0 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra1 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra2 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra3 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra4 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra5 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra6 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra7 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra8 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propMsgItemExtra9 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      // Registers description and the new content property in fProperties.
      fProperties.Add(propDescription);
      fProperties.Add(propContent);
      propTitle.AsWideString = "Message Item Title";
      propDescription.AsWideString = "Message Item Description";
      // The default content is a tag name, so a new item passes the content check until its
      // content is cleared.
      propContent.AsWideString = "XHTML_DIV_CONTENT";
      fHintTextType = TNwRuntimeHintTextType.htMessageItemDescription;
    }

    public TNwRuntimeProperty propContent {
      get;
    }

    /// <summary>
    /// Must read in the same order SaveToStream writes: base item data, content, the ten
    /// placeholders, then the 0 marker.
    /// </summary>
    public override void LoadFromStream(Stream stream) {
      base.LoadFromStream(stream);
      propContent.LoadFromStream(stream);
      propMsgItemExtra0.LoadFromStream(stream);
      propMsgItemExtra1.LoadFromStream(stream);
      propMsgItemExtra2.LoadFromStream(stream);
      propMsgItemExtra3.LoadFromStream(stream);
      propMsgItemExtra4.LoadFromStream(stream);
      propMsgItemExtra5.LoadFromStream(stream);
      propMsgItemExtra6.LoadFromStream(stream);
      propMsgItemExtra7.LoadFromStream(stream);
      propMsgItemExtra8.LoadFromStream(stream);
      propMsgItemExtra9.LoadFromStream(stream);
      stream.ReadVersion(0, "TNwRuntimeMessageItem.LoadFromStream");
    }

    /// <summary>
    /// An excluded item never qualifies. Otherwise the item qualifies only when the content text
    /// has at least one character; a null string gives false, because null?.Length &gt; 0 evaluates
    /// to false.
    /// </summary>
    public override bool MeetsCriteria() {
      if (fExcluded) return false;
      else return propContent.AsWideString?.Length > 0;
    }

    /// <summary>
    /// The node is not consulted and exclusion is not checked; only the content text decides.
    /// </summary>
    public override bool NodeMeetsCriteria(DBossNode node) {
      return propContent.AsWideString?.Length > 0;
    }

    public override void SaveToStream(ref Stream stream) {
      base.SaveToStream(ref stream);
      propContent.SaveToStream(ref stream);
      propMsgItemExtra0.SaveToStream(ref stream);
      propMsgItemExtra1.SaveToStream(ref stream);
      propMsgItemExtra2.SaveToStream(ref stream);
      propMsgItemExtra3.SaveToStream(ref stream);
      propMsgItemExtra4.SaveToStream(ref stream);
      propMsgItemExtra5.SaveToStream(ref stream);
      propMsgItemExtra6.SaveToStream(ref stream);
      propMsgItemExtra7.SaveToStream(ref stream);
      propMsgItemExtra8.SaveToStream(ref stream);
      propMsgItemExtra9.SaveToStream(ref stream);
      stream.WriteInt(0);
    }
  }
}
