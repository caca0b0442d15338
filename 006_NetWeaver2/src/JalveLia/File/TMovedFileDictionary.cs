/*
 * Provides a string-to-string dictionary type whose constructors each pass their arguments
 * straight to Dictionary<string,string>, adding no behavior of its own. Keys are unique under the
 * chosen comparer; without one the default string comparison is ordinal and case-sensitive, so two
 * paths that differ only in case are separate keys.
 */
using System.Collections.Generic;
using System.IO;


namespace JalveLia.File
{
    /// <summary>
    /// Индексно - файлов буфер - за ползване в приложение за търсене на намерени файлове
    /// </summary>
    public class TMovedFileDictionary : Dictionary<string,string>
    {
        /// <summary>
        /// Lets an instance be rebuilt from serialized data through the base deserialization path.
        /// </summary>
        public TMovedFileDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public TMovedFileDictionary(int capacity, IEqualityComparer<string> comparer) : base(capacity, comparer)
        {
        }

        public TMovedFileDictionary(int capacity) : base(capacity)
        {
        }

        public TMovedFileDictionary(IEqualityComparer<string> comparer) : base(comparer)
        {
        }

        public TMovedFileDictionary(IDictionary<string, string> dictionary, IEqualityComparer<string> comparer) :
            base(dictionary, comparer)
        {
        }

        public TMovedFileDictionary(IDictionary<string, string> dictionary) : base(dictionary)
        {
        }

        public TMovedFileDictionary()
        {
        }
    }
}
