namespace JalveLia.Lists
{
    /// <summary>
    /// In C# we need a callback function for the TList custom sort, this is ours, we try to mimic Object Pascal...
    /// </summary>
    public delegate int TListSortCompare(object o1, object o2);
}
