/*
 * Tag records that carry a hint string and persist themselves to streams, plus dictionary types
 * that hold tags by name. TLannenoTagInfo supplies the Hint and declares the
 * LoadFromStream/SaveToStream pair that subclasses implement. TLannenoTextTagInfo writes the hint
 * and then its text, and reads them back in the same order. TLannenoTagList<T> maps a string key
 * to a T, and TLannenoTagListGroup<T> maps a string key to such a list; both only forward the
 * Dictionary constructors.
 */
using System.Collections.Generic;
using System.IO;
using DorroDex.JalveLia.Stream;

namespace JalveLia.RuntimeDatabase
{
    public abstract class TLannenoTagInfo
    {
        protected string fHint;

        public abstract void LoadFromStream(System.IO.Stream stream);
        public abstract void SaveToStream(System.IO.Stream stream);

        public TLannenoTagInfo()
        {
            fHint = "";
        }

        public string Hint
        {
            get => fHint;
            set => fHint = value;
        }
    }

    public class TLannenoTagListGroup<T> : Dictionary<string, TLannenoTagList<T>>
    {
        public TLannenoTagListGroup(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The comparer decides when two keys are equal; without one, keys match by the default,
        /// case-sensitive string comparison.
        /// </summary>
        public TLannenoTagListGroup(IDictionary<string, TLannenoTagList<T>> dictionary, IEqualityComparer<string> comparer) :
            base(dictionary, comparer)
        {
        }

        public TLannenoTagListGroup(IDictionary<string, TLannenoTagList<T>> dictionary) : base(dictionary)
        {
        }

        public TLannenoTagListGroup(int capacity, IEqualityComparer<string> comparer) : base(capacity, comparer)
        {
        }

        public TLannenoTagListGroup(IEqualityComparer<string> comparer) : base(comparer)
        {
        }

        public TLannenoTagListGroup(int capacity) : base(capacity)
        {
        }

        public TLannenoTagListGroup()
        {
        }
    }

    public class TLannenoTagList<T> : Dictionary<string, T>
    {
        public TLannenoTagList(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info,
            context)
        {
        }

        /// <summary>
        /// As in the group type, a comparer such as StringComparer.OrdinalIgnoreCase makes the tag
        /// names case-insensitive.
        /// </summary>
        public TLannenoTagList(IDictionary<string, T> dictionary, IEqualityComparer<string> comparer) : base(dictionary,
            comparer)
        {
        }

        public TLannenoTagList(IDictionary<string, T> dictionary) : base(dictionary)
        {
        }

        public TLannenoTagList(int capacity, IEqualityComparer<string> comparer) : base(capacity, comparer)
        {
        }

        public TLannenoTagList(IEqualityComparer<string> comparer) : base(comparer)
        {
        }

        public TLannenoTagList(int capacity) : base(capacity)
        {
        }

        public TLannenoTagList()
        {
        }
    }

    public class TLannenoTextTagInfo : TLannenoTagInfo
    {
        public TLannenoTextTagInfo()
        {
            Text = "";
        }

        public string Text { get; set; }

        /// <summary>
        /// Reads in the same order that SaveToStream writes, hint first and then text; changing
        /// either order makes the two incompatible with streams already written.
        /// </summary>
        public override void LoadFromStream(System.IO.Stream stream)
        {
            fHint = stream.ReadString();
            Text = stream.ReadString();
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            stream.WriteString(fHint);
            stream.WriteString(Text);
        }
    }

    public enum TLannenoTagSourceType
    {
        stNotFound,
        stDefault,
        stDefaultLangOverride,
        stOverride
    }
}
