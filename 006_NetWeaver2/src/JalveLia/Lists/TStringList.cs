/*
 * Generic list helpers in the style of Object Pascal containers. TLannenoObjectList<T> extends
 * List<T> with Pascal-named operations such as Delete, Exchange, Move and RemoveThese. The pair,
 * triplet and string-list lists inherit these operations, and the pair and triplet lists add sorts
 * on a double member. TPair and TTriplet are plain mutable holders built through static Create
 * methods. TSortableList is an ArrayList whose QuickSort follows whatever order a subclass defines
 * in CompareItems and reorders elements through SwapItems.
 */
using System;
using System.Collections.Generic;

namespace JalveLia.Lists
{
    /// <summary>
    /// Exception for string-list errors; each constructor passes its arguments straight to
    /// Exception.
    /// </summary>
    internal class TStringListException : Exception
    {
        public TStringListException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public TStringListException(string message) : base(message)
        {
        }

        public TStringListException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public TStringListException()
        {
        }
    }

    internal class TStringItem
    {
        public string s { get; set; }

        public object obj { get; set; }
    }

    public class TLannenoObjectList<T> : List<T>
    {
        #region Fields and Properties

        public TLannenoObjectList(IEnumerable<T> collection) : base(collection)
        {
        }

        public TLannenoObjectList(int capacity) : base(capacity)
        {
        }

        public TLannenoObjectList() : base()
        {
        }

        public bool OwnsObjects { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Like RemoveAt, this throws ArgumentOutOfRangeException for an index outside 0..Count-1.
        /// </summary>
        public void Delete(int anIndex)
        {
            RemoveAt(anIndex);
        }

        /// <summary>
        /// Swaps two positions in place; the same index twice leaves the list unchanged.
        /// </summary>
        public void Exchange(int idx1, int idx2)
        {
            var tmp = base[idx1];
            base[idx1] = base[idx2];
            base[idx2] = tmp;
        }

        public void Free()
        {
        }

        /// <summary>
        /// IndexOf uses the default equality comparer for T, so reference types match by Equals and
        /// not by their contents unless Equals is overridden.
        /// </summary>
        public bool Includes(T obj)
        {
            return IndexOf(obj) > -1;
        }

        /// <summary>
        /// Returns true at the first element of the argument that is also in this list. A null or
        /// empty argument gives false. Each check is a linear search, so the cost grows with the
        /// product of both lengths.
        /// </summary>
        public bool Intersects(TLannenoObjectList<T> aLannenoList)
        {
            if (aLannenoList != null)
                foreach (var item in aLannenoList)
                    if (Includes(item)) return true;
            return false;
        }

        /// <summary>
        /// The element is removed before it is inserted, so iTo counts positions in the shortened
        /// list. For example, [a,b,c,d] with Move(0,2) becomes [b,c,d] and then [b,c,a,d].
        /// </summary>
        public void Move(int iFrom, int iTo)
        {
            var tmp = base[iFrom];
            RemoveAt(iFrom);
            Insert(iTo, tmp);
        }

        /// <summary>
        /// Remove deletes only the first match for each item, so [a,a,b] minus [a] leaves [a,b]. A
        /// null argument does nothing.
        /// </summary>
        public void RemoveThese(TLannenoObjectList<T> aLannenoList)
        {
            if (aLannenoList != null)
                foreach (var obj in aLannenoList)
                    Remove(obj);
        }

        #endregion
    }

// <summary>
//     Encapsulates a generic key/value pair.
// </summary>
// <typeparam name="T0">The type of the key.</typeparam>
// <typeparam name="T1">The type of the value.</typeparam>
    public class TPair<T0, T1>
    {
        #region Fields and Properties

        /// <summary>
        ///     Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public T0 Key;

        /// <summary>
        ///     Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public T1 Value;

        #endregion

        #region Methods

        /// <summary>
        ///     Creates a key/value pair from the specified key and value.
        /// </summary>
        /// <param name="aKey">The key.</param>
        /// <param name="aValue">The value.</param>
        /// <returns>A TPair{``0``, ``1``} that contains the specified key and value.</returns>
        public static TPair<T0, T1> Create(T0 aKey, T1 aValue)
        {
            return new TPair<T0, T1> {Key = aKey, Value = aValue};
        }

        #endregion
    }

    /// <summary>
    /// A key with two further values; the triplet list sorts on X only.
    /// </summary>
    public class TTriplet<T0, T1, T2>
    {
        #region Fields and Properties

        public T0 Key;

        public T1 X;

        public T2 Y;

        #endregion

        #region Methods

        public static TTriplet<T0, T1, T2> Create(T0 aKey, T1 aX, T2 aY)
        {
            var result = new TTriplet<T0, T1, T2> {Key = aKey, X = aX, Y = aY};
            return result;
        }

        #endregion
    }

    /// <summary>
    /// List of pairs whose Value is a double, so the list can be sorted by that number.
    /// </summary>
    public class TLannenoPairList<T> : TLannenoObjectList<TPair<T, double>>
    {
        #region Constructors and Destructors

        public TLannenoPairList(int capacity) : base(capacity)
        {
        }

        public TLannenoPairList(IEnumerable<TPair<T, double>> collection) : base(collection)
        {
        }

        public TLannenoPairList() : base()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Sort on Value
        /// </summary>
        public void SortOnValueAscending()
        {
            // double.CompareTo orders NaN before every number. List.Sort is not stable, so pairs
            // with equal values may change their relative order.
            Sort((L, R) => L.Value.CompareTo(R.Value));
        }

        /// <summary>
        ///     Sort on Value
        /// </summary>
        public void SortOnValueDescending()
        {
            // The operands are swapped to reverse the order, so NaN values end up last.
            Sort((L, R) => R.Value.CompareTo(L.Value));
        }

        #endregion
    }

    public class TLannenoTripletList<T> : TLannenoObjectList<TTriplet<T, double, double>>
    {
        #region Constructors and Destructors

        public TLannenoTripletList(int capacity) : base(capacity)
        {
        }

        public TLannenoTripletList(IEnumerable<TTriplet<T, double, double>> collection) : base(collection)
        {
        }

        public TLannenoTripletList() : base()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Sort on Value
        /// </summary>
        public void SortOnValueAscending()
        {
            // Y is ignored, so triplets with equal X have no guaranteed order among themselves.
            Sort((L, R) => L.X.CompareTo(R.X));
        }

        /// <summary>
        ///     Sort on Value
        /// </summary>
        public void SortOnValueDescending()
        {
            Sort((L, R) => R.X.CompareTo(L.X));
        }

        #endregion
    }

    public class TLannenoStringListList : TLannenoObjectList<List<string>>
    {
        #region Constructors and Destructors

        public TLannenoStringListList(int capacity) : base(capacity)
        {
        }

        public TLannenoStringListList(IEnumerable<List<string>> collection) : base(collection)
        {
        }

        public TLannenoStringListList() : base()
        {
        }

        #endregion

        #region Methods

        public static TLannenoStringListList Create(bool AOwnsObjects = false)
        {
            return new TLannenoStringListList();
        }

        #endregion
    }

    /// <summary>
    /// ArrayList that subclasses make sortable by comparing items by index; QuickSort and SwapItems
    /// reorder the list in place.
    /// </summary>
    public abstract class TSortableList : System.Collections.ArrayList
    {
        /// <summary>
        /// Compares the items at two indexes: a negative result sorts i first, a positive result
        /// sorts j first.
        /// </summary>
        protected abstract int CompareItems(int i, int j);

        protected TSortableList(int capacity) : base(capacity)
        {
        }

        protected TSortableList(System.Collections.ICollection c) : base(c)
        {
        }

        protected TSortableList() : base()
        {
        }

        /// <summary>
        /// Hoare-style partition over the inclusive range iBegin..iEnd. It recurses on the left
        /// part and loops on the right part by moving iBegin, which limits the recursion on that
        /// side. Callers pass a non-empty range, usually 0 to Count-1.
        /// </summary>
        protected void QuickSort(int iBegin, int iEnd)
        {
            int i, pivot, j;

            while (true)
            {
                i = iBegin;
                j = iEnd;
                // Addition binds tighter than the shift, so this is the midpoint: 2..7 gives 9 >>
                // 1 = 4.
                pivot = iBegin + iEnd >> 1;

                do
                {
                    while (CompareItems(i, pivot) < 0) ++i;
                    while (CompareItems(j, pivot) > 0) --j;
                    if (i > j)
                        break;

                    SwapItems(i, j);
                    // CompareItems compares by index, so the pivot index has to follow its element
                    // when a swap moves it; otherwise the later comparisons would use whatever
                    // item now sits at the old index.
                    if (pivot == i)
                        pivot = j;
                    else if (pivot == j)
                        pivot = i;
                    ++i;
                    --j;
                } while (i <= j);

                if (iBegin < j)
                    QuickSort(iBegin, j);
                iBegin = i;

                // Stops once the right part has at most one element left.
                if (i >= iEnd)
                    break;
            }
        }

        protected void SwapItems(int i, int j)
        {
            var tmp = this[i];
            this[i] = this[j];
            this[j] = tmp;
        }
    }
}
