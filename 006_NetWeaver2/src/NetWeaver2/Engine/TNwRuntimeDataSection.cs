/*
 * Provides a data section whose items each wrap a variable node, and renders those items as HTML
 * form controls for data entry. DataInputAsList turns each item into a select list or text box,
 * plus an ignore checkbox for nodes that are not required. UpdateStatus fills the status array
 * with one code per item and marks the module's current item. The section creates no items itself,
 * and its persistence wraps the base section layout with a leading 1, ten placeholder properties
 * and a trailing 0.
 */
using JalveLia.DotNetHelpers;
using JalveLia.Stream;
using JalveLia.String;

namespace NetWeaver2.Engine {
  public class TNwRuntimeDataSection : TNwRuntimeSection {
    public TNwRuntimeDataSection(TNwRuntimeModule AOwner) : base(AOwner) {
      // The item list is marked as not owning its items.
      fItems.OwnsObjects = false;
      propDataSecExtra0 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra1 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra2 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra3 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra4 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra5 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra6 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra7 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra8 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);
      propDataSecExtra9 = TNwRuntimeProperty.Create(this, TNwRuntimePropertyNameType.pnNone, TNwRuntimeValueType.rvtNone);

      // Default texts, and the page template tag that CurrentPage hands to the module for
      // processing.
      propTitle.AsWideString = "Data Section Title";
      propDescription.AsWideString = "Data Section Description";
      propPageTemplate.AsWideString = "XHTML_PAGE_DATA";
      fHintTextType = TNwRuntimeHintTextType.htDataSectionDescription;
    }

    readonly TNwRuntimeProperty propDataSecExtra0;
    readonly TNwRuntimeProperty propDataSecExtra1;
    readonly TNwRuntimeProperty propDataSecExtra2;
    readonly TNwRuntimeProperty propDataSecExtra3;
    readonly TNwRuntimeProperty propDataSecExtra4;
    readonly TNwRuntimeProperty propDataSecExtra5;
    readonly TNwRuntimeProperty propDataSecExtra6;
    readonly TNwRuntimeProperty propDataSecExtra7;
    readonly TNwRuntimeProperty propDataSecExtra8;
    readonly TNwRuntimeProperty propDataSecExtra9;

    public override string BuildContent() {
      return "";
    }

    public void ClearItems() {
      fItems.Clear();
    }

    public override string CurrentPage() {
      return itsModule.ProcessPageTag(propPageTemplate.AsWideString);
    }

    /// <summary>
    /// Requires every item to be a TNwRuntimeDataItem whose topic is a DVarNode. Each item becomes
    /// a div. With choices it holds a select named topic_choice_ plus the node ID: the current
    /// value first as SELECTED, then an empty option, then each choice. Without choices it holds a
    /// text input with the current value. Example: ID 12 with value "A" and two choices yields the
    /// div, the select, a SELECTED "A" option, the empty option, two choice options and the closing
    /// tags. No items yields an empty string.
    /// </summary>
    public string DataInputAsList() {
      string texto = null;
      List<string> contlist = [];

      try {
        for (int i = 0, loopTo = ItemCount() - 1; i <= loopTo; ++i) {
          var dataitem = (Items[i] as TNwRuntimeDataItem)!;
          var node = dataitem.propTopic.AsTopic!;
          var dvar = node as DVarNode;
          var vchoice = dvar!.GetValue();
          // A missing value renders as an empty string; values and choice text are HTML-encoded
          // before going into attributes.
          string val = vchoice == null ? "" : TLannenoStringUtils.HtmlEncode(vchoice.AsString());
          contlist.Add("<div class=\"\">");
          int n = dvar.ChoicesCount();
          if (n > 0) {
            contlist.Add($"<select name=\"topic_choice_{SysUtils.IntToStr(dvar.ID)}\" size=\"1\">");
            if (vchoice != null) {
              contlist.Add($"<option SELECTED value=\"{val}\">{val}</option>");
            }

            contlist.Add("<option></option>");
            for (int j = 0, loopTo1 = n - 1; j <= loopTo1; ++j) {
              var schoice = dvar.GetChoice(j);
              texto = TLannenoStringUtils.HtmlEncode(schoice!.AsString());
              // The option's value is the plain choice text, while its label also carries the
              // hint.
              string tmp2 = TLannenoStringUtils.HtmlEncode(schoice.AsStringWithHint());
              contlist.Add($"<option value=\"{texto}\">{tmp2}</option>");
            }

            contlist.Add("</select>");
          }
          else {
            contlist.Add($"<input type=\"text\" name=\"topic_choice_{SysUtils.IntToStr(dvar.ID)}\" value=\"{val}\" />");
          }

          if (!dvar.Required) {
            // The checkbox value is the bool Ignore converted to text, "True" or "False".
            contlist.Add($"<input type=\"checkbox\" name=\"topic_ignore_{SysUtils.IntToStr(dvar.ID)}\" value=\"{Convert.ToString(dvar.Ignore)}\" />");
            contlist.Add("Ignore");
          }

          contlist.Add("</div>");
        }

        string tmp3 = string.Empty;
        // Every line, the last one included, is followed by Environment.NewLine.
        foreach (string s in contlist) tmp3 += s + Environment.NewLine;
        texto = tmp3;
      }
      finally {
        contlist.Clear();
      }

      return texto;
    }

    public override int ImageIndex() {
      return 87;
    }

    public override void LoadFromStream(Stream stream) {
      base.LoadFromStream(stream);
      propDataSecExtra0.LoadFromStream(stream);
      propDataSecExtra1.LoadFromStream(stream);
      propDataSecExtra2.LoadFromStream(stream);
      propDataSecExtra3.LoadFromStream(stream);
      propDataSecExtra4.LoadFromStream(stream);
      propDataSecExtra5.LoadFromStream(stream);
      propDataSecExtra6.LoadFromStream(stream);
      propDataSecExtra7.LoadFromStream(stream);
      propDataSecExtra8.LoadFromStream(stream);
      propDataSecExtra9.LoadFromStream(stream);
      stream.ReadVersion(0, "TNwRuntimeDataSection.LoadFromStream");
    }

    /// <summary>
    /// Returns null, so this section builds no items through NewItem.
    /// </summary>
    public override TNwRuntimeItem? NewItem() {
      return null;
    }

    public override void SaveToStream(ref Stream stream) {
      // The leading 1 is written before the base data; LoadFromStream in this class starts with
      // the base data and does not read it back.
      stream.WriteInt(1);
      base.SaveToStream(ref stream);
      propDataSecExtra0.SaveToStream(ref stream);
      propDataSecExtra1.SaveToStream(ref stream);
      propDataSecExtra2.SaveToStream(ref stream);
      propDataSecExtra3.SaveToStream(ref stream);
      propDataSecExtra4.SaveToStream(ref stream);
      propDataSecExtra5.SaveToStream(ref stream);
      propDataSecExtra6.SaveToStream(ref stream);
      propDataSecExtra7.SaveToStream(ref stream);
      propDataSecExtra8.SaveToStream(ref stream);
      propDataSecExtra9.SaveToStream(ref stream);
      stream.WriteInt(0);
    }

    /// <summary>
    /// Resizes status to one entry per item and returns the item count. Codes are tested in order:
    /// 5 if the topic has data, else 6 if it is ignored, else 4 if the item is not skipped, else 7.
    /// Then 100 is added for the module's current item. Example: the current item, with no data,
    /// not ignored and not skipped, gets 104.
    /// </summary>
    public override int UpdateStatus() {
      int n = ItemCount();
      Array.Resize(ref status, n);
      int a = n;
      int loopTo = n - 1;
      for (int i = 0; i <= loopTo; ++i) {
        var tmp = (Items[i] as TNwRuntimeDataItem)!;
        var tmp1 = tmp.propTopic.AsTopic!;
        if (tmp1.HasData()) status[i] = 5;
        else if (tmp1.Ignore) status[i] = 6;
        else if (!tmp.Skipped) status[i] = 4;
        else status[i] = 7;
        if (Items[i] == itsModule.cItem) status[i] += 100;
      }

      return a;
    }
  }
}
