namespace JalveLia.Lists
{
    /// <summary>
    /// In C# we need a callback function for the TStringList custom sort, this is ours...
    /// </summary>
    public delegate int TStringListSortCompare(System.Collections.Generic.Dictionary<string, System.Object> List, int Index1, int Index2);

}
