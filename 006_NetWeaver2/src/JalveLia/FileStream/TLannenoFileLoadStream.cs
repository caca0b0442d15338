using System.IO;
using System.IO.Compression;

namespace JalveLia.FileStream
{
    /// <summary>
    /// Loads a zlib-compressed file whole; gZipStream holds its inflated contents.
    /// </summary>
    public class TLannenoFileLoadStream
    {
        public TLannenoFileLoadStream(string fn)
        {
            gZipStream = new MemoryStream();
            using (System.IO.FileStream file = System.IO.File.OpenRead(fn))
            using (ZLibStream inflater = new ZLibStream(file, CompressionMode.Decompress))
                inflater.CopyTo(gZipStream);
            gZipStream.Position = 0;
        }

        public MemoryStream gZipStream { get; }
    }
}
