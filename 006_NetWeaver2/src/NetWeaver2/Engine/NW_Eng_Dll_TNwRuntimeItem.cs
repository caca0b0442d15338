/*
 * Defines the abstract base for runtime items that belong to a section and module, plus a typed
 * list for them. Each item holds a topic property, which subclasses fill, and ten placeholder
 * properties that exist only to keep a fixed stream layout. CollectDataNeeds walks from the topic
 * node to the __SVAR nodes it depends on. LoadFromStream and SaveToStream extend the base object's
 * stream layout in one matching order, and subclasses supply the criteria checks.
 */
using JalveLia.Stream;

namespace NetWeaver2.Engine {
  public abstract class TNwRuntimeItem : TNwRuntimeBossObject {
    protected TNwRuntimeProperty fPropTopic;

    public TNwRuntimeItem(TNwRuntimeModule aModule) : base(aModule) {
      TNwRuntimeSection? b = null;
      this.itsSection = b;
    }

    /// <summary>
    /// A null section is allowed; the base then gets a null module and itsSection stays null.
    /// fPropTopic starts as null despite the null-forgiving operator and stays so until a subclass
    /// assigns it, which is why CollectDataNeeds tests propTopic for null.
    /// </summary>
    public TNwRuntimeItem(TNwRuntimeSection aSection) : base(aSection != null ? aSection.itsModule : null) {
      TNwRuntimeModule? b = null;
      if (aSection != null)
        b = aSection.itsModule;
      itsSection = aSection;
      fPropTopic = null!;
      // The ten placeholder properties have no name or value type; they exist so the stream layout
      // stays fixed.
      propItemExtra0 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra1 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra2 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra3 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra4 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra5 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra6 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra7 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra8 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propItemExtra9 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
    }

    public virtual bool IsPage() {
      return true;
    }

    public TNwRuntimeProperty propTopic => fPropTopic;

    readonly TNwRuntimeProperty propItemExtra0;
    readonly TNwRuntimeProperty propItemExtra1;
    readonly TNwRuntimeProperty propItemExtra2;
    readonly TNwRuntimeProperty propItemExtra3;
    readonly TNwRuntimeProperty propItemExtra4;
    readonly TNwRuntimeProperty propItemExtra5;
    readonly TNwRuntimeProperty propItemExtra6;
    readonly TNwRuntimeProperty propItemExtra7;
    readonly TNwRuntimeProperty propItemExtra8;
    readonly TNwRuntimeProperty propItemExtra9;

    /// <summary>
    /// Adds to list the __SVAR nodes this item's topic needs, skipping any already present. A
    /// __SVAR topic is added itself; otherwise its antecedents are gathered into a temporary list
    /// and only the __SVAR ones are kept. Example: antecedents A (__SVAR) and B (another class) add
    /// only A, or nothing if A is already listed.
    /// </summary>
    public void CollectDataNeeds(DBossNodeList list) {
      if (propTopic != null && propTopic.AsTopic != null) {
        if (propTopic.AsTopic.ClassID() != NW_NodeCodes.__SVAR) {
          var TList = new DBossNodeList();
          try {
            propTopic.AsTopic.CollectAntecedents(TList);
            if (TList != null) {
              foreach (var Node in TList) if (Node.ClassID() == NW_NodeCodes.__SVAR && !list.Includes(Node)) list.Add(Node);
            }
          }
          finally {
            // The temporary list is freed even if CollectAntecedents throws.
            TList.Free();
          }
        }
        else {
          var Node = propTopic.AsTopic;
          if (!list.Includes(Node)) list.Add(Node);
        }
      }
    }

    public abstract bool MeetsCriteria();
    public abstract bool NodeMeetsCriteria(DBossNode node);

    public override int ImageIndex() {
      return 147;
    }

    /// <summary>
    /// Reads in the exact order SaveToStream writes: base data, the ten placeholders, then the
    /// trailing 0. Changing the order in either method breaks reading of saved streams.
    /// </summary>
    public virtual void LoadFromStream(Stream stream) {
      base.LoadFromStream(stream);
      propItemExtra0.LoadFromStream(stream);
      propItemExtra1.LoadFromStream(stream);
      propItemExtra2.LoadFromStream(stream);
      propItemExtra3.LoadFromStream(stream);
      propItemExtra4.LoadFromStream(stream);
      propItemExtra5.LoadFromStream(stream);
      propItemExtra6.LoadFromStream(stream);
      propItemExtra7.LoadFromStream(stream);
      propItemExtra8.LoadFromStream(stream);
      propItemExtra9.LoadFromStream(stream);
      stream.ReadVersion(0, "TNwRuntimeItem.LoadFromStream");
    }

    public TNwRuntimeSection? itsSection {
      get;
    }

    public virtual void SaveToStream(ref Stream stream) {
      base.SaveToStream(ref stream);

      propItemExtra0.SaveToStream(ref stream);
      propItemExtra1.SaveToStream(ref stream);
      propItemExtra2.SaveToStream(ref stream);
      propItemExtra3.SaveToStream(ref stream);
      propItemExtra4.SaveToStream(ref stream);
      propItemExtra5.SaveToStream(ref stream);
      propItemExtra6.SaveToStream(ref stream);
      propItemExtra7.SaveToStream(ref stream);
      propItemExtra8.SaveToStream(ref stream);
      propItemExtra9.SaveToStream(ref stream);
      stream.WriteInt(0);
    }
  }

  /// <summary>
  /// Typed list of items; each constructor passes its argument straight to the base list.
  /// </summary>
  public class TNwRuntimeItemList : JalveLia.Lists.TLannenoObjectList<TNwRuntimeItem> {
    public TNwRuntimeItemList(IEnumerable<TNwRuntimeItem> collection) : base(collection) { }
    public TNwRuntimeItemList(int capacity) : base(capacity) { }
    public TNwRuntimeItemList() { }
  }
}
