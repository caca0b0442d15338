namespace JalveLia.Lists
{
    /// <summary>
    /// in Pascal we have TDuplicates, in C# this is our counterpart...
    /// </summary>
    public enum TDuplicates { dupIgnore, dupAccept, dupError }
}
