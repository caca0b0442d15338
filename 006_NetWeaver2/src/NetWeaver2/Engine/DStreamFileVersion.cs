/*
 * Pairs a stream with an integer version number, held in two public fields that the constructor
 * fills.
 */
using System.IO;
using JalveLia.Lists;
using JalveLia.DotNetHelpers;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine
{
    class DStreamFileVersion
    {
        public DStreamFileVersion(Stream aStream, int aVersion)
        {
            stream = aStream;
            version = aVersion;
        }
        public Stream stream;
        public int version;
    }
}
