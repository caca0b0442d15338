/*
 * Computes the Levenshtein edit distance between two strings by filling a full (n+1)×(m+1)
 * dynamic-programming table, with MinOfThree choosing the cheapest edit for each cell. The other
 * static methods take target and candidate lists, thresholds and ref cursors for matching strings.
 * TLannenoLevenshteinDistanceResults pairs a distance with a match ratio.
 */
using JalveLia.Lists;

namespace JalveLia.String
{
  /*
    The Levenshtein distance between two words is the minimum number of single-character edits 
    (insertions, deletions or substitutions) required to change one word into the other.   
  */
  internal class TLevenshteinDistance
    {
    public static int LevenshteinDistance(string sBase, string sTest)
    {
      // Levenshtein distance algorithm
      int n = sBase?.Length ?? 0;
      int m = sTest?.Length ?? 0;
      // A null string counts as length 0, so when either side is empty the distance is the other
      // side's length, e.g. "" against "abc" gives 3.
      if (n == 0)
        return m;
      if (m == 0)
        return n;
      int[,] d = new int[n + 1, m + 1];
      // Row 0 and column 0 hold the cost of building a prefix from nothing, d[i,0] = i and d[0,j]
      // = j, which every later cell builds on.
      for (int i = 0; i <= n; d[i, 0] = i++){}
      for (int j = 0; j <= m; d[0, j] = j++){ }

      int cost;
      // Calculate the distance array via an algorithm
      for (int i = 1; i <= n; i++)
      {        
        for (int j = 1; j <= m; j++)
        {
          // Matching characters add nothing, e.g. for "cat" against "cut" only the a/u pair costs
          // 1, giving distance 1.
          cost = (sBase[i - 1] == sTest[j - 1]) ? 0 : 1;
          // min of three: deletion, insertion or substitution
          d[i, j] = MinOfThree(d[i - 1, j] + 1, d[i, j - 1] + 1, d[i - 1, j - 1] + cost);
        }
      }
      // The bottom-right cell covers both whole strings, e.g. "kitten" against "sitting" ends at
      // 3.
      return d[n, m];
    }
    /// <summary>
    /// Returns the smallest argument; on a tie the earlier argument is kept.
    /// </summary>
    public static int MinOfThree(int i0, int i1, int i2)
    {
      int iResult = i0;
      if (i1 < iResult)
        iResult = i1;
      if (i2 < iResult)
        iResult = i2;
      return iResult;
    }
    public static  void MatchStringLists(SortedDictionary<string, object> matchtargets, SortedDictionary<string, object> matchcandidates, SortedDictionary<string, object> matches, double matchRatioThreshold, bool caseSensitive = false )
    {
      

    }
    public static  bool NextMatchStringList( int nTargets, SortedDictionary<string, object> matchtargets, int nCandidates,int [,] lds, SortedDictionary<string, object> matchcandidates, double matchRatioThreshold, ref int cTarget, ref int cCandidate, ref double cMatchRatio )
    {
      return true;
    }
    public static  void OrderStringList(string matchtarget, SortedDictionary<string, object> matchcandidates, SortedDictionary<string, object> orderedcandidates, double matchRatioThreshold, bool caseSensitive = false )
    {
      

    }
    public static  bool NextMatchOrderedStringList( int nCandidates, SortedDictionary<string, object> matchcandidates, SortedDictionary<string, object> orderedcandidates, int[] lds, int lenTarget, double matchRatioThreshold, ref int cCandidate, ref double cMatchRatio )
    {
      return true;
    }
  }
  class TLannenoLevenshteinDistanceResults
  {
    public int LevenshteinDistance { get; set; }
    public double MatchRatio { get; set; }
  }
}
