/*
 * Defines the abstract base for a runtime section that owns an ordered list of items, plus a typed
 * list of sections. The constructor builds the page template, enable variable and open/close
 * script properties, registers those four in fProperties, and creates seven unnamed placeholder
 * properties that are only streamed. Lookups, topic collection and data-need collection walk the
 * items in list order and hand the work to each item. Every change to the item list marks the
 * section dirty. LoadFromStream must read exactly the sequence that SaveToStream writes.
 */
using System.Collections.Generic;
using System.IO;

using JalveLia.Lists;
using JalveLia.DotNetHelpers;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine
{
  public abstract class TNwRuntimeSection : TNwRuntimeBossObject
  {
    #region fields

    /// <summary>
    /// Items owned by this section; the indexes taken by GetItem and SetItem refer to positions in
    /// this list.
    /// </summary>
    protected TNwRuntimeItemList fItems;
    public int[] status;
    /// <summary>
    /// Placeholder properties with no name or value type. They are kept out of fProperties but
    /// still fill fixed stream slots between the named properties and the version value.
    /// </summary>
    readonly TNwRuntimeProperty propSecExtra0;
    readonly TNwRuntimeProperty propSecExtra1;
    readonly TNwRuntimeProperty propSecExtra2;
    readonly TNwRuntimeProperty propSecExtra3;
    readonly TNwRuntimeProperty propSecExtra4;
    readonly TNwRuntimeProperty propSecExtra5;
    readonly TNwRuntimeProperty propSecExtra6;

    #endregion

    public abstract string BuildContent();

    public abstract string CurrentPage();

    public abstract TNwRuntimeItem NewItem();

    public abstract int UpdateStatus();

    public TNwRuntimeSection(TNwRuntimeModule aModule)
      : base(aModule)
    {
      // Array.Resize on the null field allocates a zero-length array, so status starts out empty
      // rather than null.
      global::System.Array.Resize(ref status, 0);
      fItems = new TNwRuntimeItemList();
      propPageTemplate   = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnPageTemplateTag   , TNwRuntimeValueType.rvtTag);
      propEnableVariable = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnSectionEnableVariable , TNwRuntimeValueType.rvtString);
      propOnOpenScript   = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnOnOpenScript       , TNwRuntimeValueType.rvtTag);
      propOnCloseScript  = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnOnCloseScript      , TNwRuntimeValueType.rvtTag);
      propSecExtra0      = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                 , TNwRuntimeValueType.rvtNone);
      propSecExtra1      = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                 , TNwRuntimeValueType.rvtNone);
      propSecExtra2      = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                 , TNwRuntimeValueType.rvtNone);
      propSecExtra3      = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                 , TNwRuntimeValueType.rvtNone);
      propSecExtra4      = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                 , TNwRuntimeValueType.rvtNone);
      propSecExtra5      = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                 , TNwRuntimeValueType.rvtNone);
      propSecExtra6      = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone                 , TNwRuntimeValueType.rvtNone);

      // Only these four properties are registered; the seven placeholders stay outside
      // fProperties.
      fProperties.Add(propPageTemplate);
      fProperties.Add(propEnableVariable);
      fProperties.Add(propOnOpenScript);
      fProperties.Add(propOnCloseScript);
      // With an empty enable variable, Enabled returns true, so a new section starts out enabled.
      propEnableVariable.AsWideString = "";
    }

    public TNwRuntimeItem cItem { get => GetCurrItem(); }

    public TNwRuntimeItemList Items { get => fItems; }

    public TNwRuntimeProperty propEnableVariable { get; }
    public TNwRuntimeProperty propOnCloseScript  { get; }
    public TNwRuntimeProperty propOnOpenScript   { get; }
    public TNwRuntimeProperty propPageTemplate   { get; }

    public TNwRuntimeItem ItemByName(string anItemName)
    {
      return GetItem(anItemName);
    }

    /// <summary>
    /// Each item adds its own data needs to the shared list, in item order.
    /// </summary>
    public void CollectDataNeeds(DBossNodeList list)
    {
      int cnt = (this.ItemCount() - 1) + 1;
      for (int i = 0; i < cnt; i++)
        GetItem(i).CollectDataNeeds(list);
    }

    public void DeleteItem(TNwRuntimeItem anItem)
    {
      int i = fItems.IndexOf(anItem);
      fItems.Delete(i);
      this.SetDirty();
    }

    /// <summary>
    /// An empty variable name means the section is enabled. Otherwise the module value named by the
    /// variable counts as on when it lowercases to 1, on, true or yes. If it is not on, the section
    /// is still enabled when the module's section_enable_variable value equals the variable name,
    /// ignoring case. Example: with the variable ShowRisk and ShowRisk = Yes, the result is true;
    /// with ShowRisk = 0 and section_enable_variable = showrisk, the result is also true.
    /// </summary>
    public virtual bool Enabled()
    {
        int len;
        string s = this.propEnableVariable.AsWideString;
        string StrTemp1;
        StrTemp1 = s;
        if (StrTemp1 == null) len = 0; else len = StrTemp1.Length;
        if (len == 0) return true;
        bool res = false;

        string s2 = itsModule[s].AsWideString.ToLower();
        res = (s2 == "1") || (s2 == "on") || (s2 == "true") || (s2 == "yes");
        if (res) return res;
        s2 = itsModule["section_enable_variable"].AsWideString.ToLower();
        res = s2 == s.ToLower();

      return res;
    }

    /// <summary>
    /// Checks this object through the base lookup first, then each item in order. Returns the first
    /// non-null match, or null if nothing matches.
    /// </summary>
    public override TNwRuntimeBossObject FindBossObjectByID(string anID)
    {
      TNwRuntimeBossObject result = base.FindBossObjectByID(anID);
      if (result == null)
      {
        int cnt = (this.ItemCount() - 1) + 1;
        for (int i = 0; i < cnt; i++)
        {
          result = GetItem(i).FindBossObjectByID(anID);
          if (result != null)
          {
            break;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Narrows the module-wide current item to one contained in fItems, and returns null otherwise.
    /// </summary>
    protected TNwRuntimeItem GetCurrItem()
    {
      TNwRuntimeItem result = itsModule.cItem;
      if (!fItems.Includes(result)) result = null;
      return result;
    }

    protected TNwRuntimeItem GetItem(int i)
    {
      return fItems[i];
    }

    /// <summary>
    /// Returns the first item whose title matches under SysUtils.SameText, or null if none matches;
    /// with duplicate titles the earliest item wins.
    /// </summary>
    protected TNwRuntimeItem GetItem(string anItemName)
    {
      int cnt = (this.ItemCount() - 1) + 1;
      for (int i = 0; i < cnt; i++)
      {
        if (SysUtils.SameText(GetItem(i).propTitle.AsWideString, anItemName))
          return GetItem(i);
      }
      return null;
    }

    /// <summary>
    /// Collects the topics of all items without duplicates. A group topic contributes its children
    /// instead of itself, any other topic is added directly, and items without a topic are skipped.
    /// </summary>
    public void GetTopics(DBossNodeList topicList)
    {
      int cnt = (this.ItemCount() - 1) + 1;
      for (int i = 0; i < cnt; i++)
      {
        TNwRuntimeProperty p = this.GetItem(i).propTopic;
        DBossNode node = p?.AsTopic;
        if (node != null)
        {
          if (node.ClassID() == NW_NodeCodes.__GROUP)
          {
            int cnt1 = (node.ChildrenCount() - 1) + 1;
            for (int i1 = 0; i1 < cnt1; i1++)
            {
              DBossNode child = node.GetChild(i1) as DBossNode;
              if (!topicList.Includes(child)) topicList.Add(child);
            }
          }
          else if (!topicList.Includes(node))
          {
            topicList.Add(node);
          }
        }
      }
    }

    public override int ImageIndex()
    {
      return 116;
    }

    public int ItemCount()
    {
      return fItems.Count;
    }

    public int ItemIndex(TNwRuntimeItem anItem)
    {
        return fItems.IndexOf(anItem);
    }

    /// <summary>
    /// The order must mirror SaveToStream: base data, the four named properties, the seven
    /// placeholders, then the trailing version value written as 0.
    /// </summary>
    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);

      propPageTemplate.LoadFromStream(stream);
      this.propEnableVariable.LoadFromStream(stream);
      this.propOnOpenScript.LoadFromStream(stream);
      this.propOnCloseScript.LoadFromStream(stream);

      propSecExtra0.LoadFromStream(stream);
      propSecExtra1.LoadFromStream(stream);
      propSecExtra2.LoadFromStream(stream);
      propSecExtra3.LoadFromStream(stream);
      propSecExtra4.LoadFromStream(stream);
      propSecExtra5.LoadFromStream(stream);
      propSecExtra6.LoadFromStream(stream);

      stream.ReadVersion(0, "TNwRuntimeSection.LoadFromStream");
    }

    public override void SaveToStream(ref Stream stream)
    {
      base.SaveToStream(ref stream);

      propPageTemplate.SaveToStream(ref stream);
      propEnableVariable.SaveToStream(ref stream);
      propOnOpenScript.SaveToStream(ref stream);
      propOnCloseScript.SaveToStream(ref stream);

      propSecExtra0.SaveToStream(ref stream);
      propSecExtra1.SaveToStream(ref stream);
      propSecExtra2.SaveToStream(ref stream);
      propSecExtra3.SaveToStream(ref stream);
      propSecExtra4.SaveToStream(ref stream);
      propSecExtra5.SaveToStream(ref stream);
      propSecExtra6.SaveToStream(ref stream);

      stream.WriteInt(0);
    }

    /// <summary>
    /// A non-null item that is not yet listed is inserted at i. One that is already present is
    /// moved from its current index to i, so it never appears twice. A null item deletes the entry
    /// at i.
    /// </summary>
    protected void SetItem(int i, TNwRuntimeItem anItem)
    {
      if (anItem != null)
      {
          int idx = fItems.IndexOf(anItem);
        if (idx <= -1)
          fItems.Insert(i, anItem);
        else
          fItems.Move(idx, i);
      }
      else
      {
        fItems.Delete(i);
      }
      SetDirty();
    }
  }

  public class TNwRuntimeSectionList : TLannenoObjectList<TNwRuntimeSection>
  {
    public TNwRuntimeSectionList(IEnumerable<TNwRuntimeSection> collection)
      : base(collection) { }

    public TNwRuntimeSectionList(int capacity)
      : base(capacity) { }

    public TNwRuntimeSectionList() : base() { }
  }

}
