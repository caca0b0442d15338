/*
 * Holds the translations for one language, keyed by source text, together with its code, name,
 * culture and text direction. Entries load from a file or a sorted list, and printf-style
 * placeholders are turned into numbered composite-format slots so that a translated value can go
 * straight into string.Format. Translate replaces the given text in place when a translation
 * exists.
 */
using JalveLia.Lists;
using JalveLia.String;

namespace JalveLia.Translation
{
  public class TLanguageDictionary
  {
    private readonly SortedDictionary<string, object> fDictionary;
    public TLanguageDictionary(string aLangCode, string aLangName, System.Globalization.CultureInfo aCultureInfo, FlowDirection aFlowDirection)
    {
      LangCode = aLangCode;
      LanguageName = aLangName;
      CultureInfo = aCultureInfo;
      FlowDirection = aFlowDirection;
      fDictionary = new SortedDictionary<string, object>();
    }
    public System.Globalization.CultureInfo CultureInfo { get; }

    public FlowDirection FlowDirection { get; }

    public string LangCode { get; }

    public string LanguageName { get; }

    /// <summary>
    /// Each entry is a single key-value text, split by SplitKeyValuePair; text that fails to split
    /// is ignored.
    /// </summary>
    private void AddTranslation(string keyValuePair)
    {
      if (keyValuePair.SplitKeyValuePair(out string key, out string value, true))
      {
        // Turning %d and %f into %s first lets one left-to-right pass number all of them, e.g. "%s
        // of %d" becomes "{0} of {1}".
        value = value.Replace("%d", "%s");
        value = value.Replace("%f", "%s");
        int nPar = 0;
        for (int i = value.IndexOf("%s"); i > -1; i = value.IndexOf("%s"))
        {
          value = value.Remove(i, 2);
          value = value.Insert(i, "{" + nPar.ToString() + "}");
          nPar++;
        }
        // A repeated key overwrites the earlier value, so the last entry loaded wins.
        if (!fDictionary.ContainsKey(key))
          fDictionary.Add(key, value);
        else
          fDictionary[key] = value;
      }
    }
    public void AddTranslations(SortedDictionary<string, object> list)
    {
      // Only the keys are read, since each key holds a whole entry; the values are ignored.
      foreach (KeyValuePair<string, object> kvp in list)
      {
        AddTranslation(kvp.Key);
      }
    }
    public void AddTranslations(string fn)
    {
      SortedDictionary<string, object> list = new SortedDictionary<string, object>();
      list.LoadFromFile(fn);
      AddTranslations(list);
    }
    /// <summary>
    /// On a miss the string is left unchanged and false is returned; a null key makes the
    /// SortedDictionary lookup throw.
    /// </summary>
    public bool Translate(ref string s)
    {
      bool found = fDictionary.ContainsKey(s);
      if (found)
        s = fDictionary[s] as string;
      return found;
    }
  }
  public class Typeface
  {
    public Typeface(string s)
    {

    }
  }
  public class FontFamily
  {
    public FontFamily(string s)
    {

    }
  }
}
