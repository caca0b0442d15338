/*
 * Holds a titled text item together with an optional raw RTF payload kept as bytes, and moves it
 * to and from streams and files. LoadFromStream and SaveToStream share one layout: Title and Text
 * as length-prefixed UTF-16 strings, then a 4-byte RTF length and that many bytes, where 0 means
 * no RTF. The RTF-only and text-only save methods write raw bytes with no prefix, so their output
 * can be read back only with an explicit length or by taking the whole stream.
 */
using System.IO;
using System.Text;

namespace JalveLia.TranslatedText
{
    using StreamExt = DorroDex.JalveLia.Stream.StreamExtensions;

    public class TLannenoRtfDocItem
    {
        /// <summary>
        /// Null stands for no RTF: RtfLength reports it as 0, RtfText as an empty string, and loads
        /// store null rather than an empty array.
        /// </summary>
        private byte[] fRTF;

        public TLannenoRtfDocItem()
        {
            // Title is left null here, unlike Text.
            Text = "";
            fRTF = null;
        }

        public int RtfLength
        {
            get { return GetRtfLength(); }
        }

        public string RtfText
        {
            get { return GetRtfText(); }
        }

        public string Text { get; set; }

        public string Title { get; set; }

        private int GetRtfLength()
        {
            if (fRTF == null)
            {
                return 0;
            }
            else
            {
                int result = fRTF is not null ? fRTF.Length : 0;
                return result;
            }
        }

        private string GetRtfText()
        {
            if (fRTF == null)
            {
                return "";
            }
            else
            {
                int l = fRTF is not null ? fRTF.Length : 0;
                string result = System.Text.Encoding.UTF8.GetString(fRTF, 0, l);
                return result;
            }
        }

        public void LoadFromStream(System.IO.Stream stream)
        {
            Title = StreamExt.ReadString(stream);
            Text = StreamExt.ReadString(stream);
            int l = StreamExt.ReadInt(stream);

            if (l <= 0)
            {
                fRTF = null;
            }
            else
            {
                fRTF = StreamExt.ReadTBytes(stream, l);
            }
        }

        public void LoadRtfFromFile(string fn)
        {
            // The file is copied into memory first. StreamToMemory already closes the file, and
            // the Close in finally on an already closed FileStream has no effect.
            System.IO.FileStream f = new System.IO.FileStream(fn, FileMode.Open);
            try
            {
                LoadRtfFromStream(StreamToMemory(f));
            }
            finally
            {
                f.Close();
            }
        }

        public void LoadRtfFromStream(System.IO.Stream stream, int len = -1)
        {
            LoadRtfFromStream_(stream, len);
        }

        private void LoadRtfFromStream_(System.IO.Stream stream, int len)
        {
            int l;
            // A negative len takes the whole stream from position 0; otherwise len bytes are read
            // from the current position. A length of zero or less leaves no RTF, and a seekable
            // stream with too few bytes throws EndOfStreamException.
            if (len < 0)
            {
                l = (int)stream.Length;
                stream.Position = 0;
            }
            else
            {
                l = len;
            }

            if (l <= 0)
            {
                fRTF = null;
            }
            else
            {
                fRTF = StreamExt.ReadTBytes(stream, l);
            }
        }

        private static System.IO.Stream StreamToMemory(System.IO.FileStream fileStream)
        {
            // Sizes the memory stream to the file length and reads straight into its internal
            // buffer. Position stays at 0 for the caller, and the file stream is closed here.
            var memoryStream = new MemoryStream();
            memoryStream.SetLength(fileStream.Length);
            fileStream.Read(memoryStream.GetBuffer(), 0, (int)fileStream.Length);

            memoryStream.Flush();
            fileStream.Close();
            return memoryStream;
        }

        public void SaveRtfToFile(string fn)
        {
            System.IO.FileStream f = new System.IO.FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                SaveRtfToStream(f);
            }
            finally
            {
                f.Close();
            }
        }

        public void SaveRtfToStream(System.IO.Stream stream)
        {
            int l = RtfLength;

            if (l > 0)
            {
                StreamExt.WriteTBytes(stream, fRTF, l);
            }
        }

        public void SaveTextToStream(System.IO.Stream stream)
        {
            // Writes Text as little-endian UTF-16 bytes, two per character, without the length
            // prefix that WriteString adds.
            int l = Text?.Length ?? 0;

            if (l > 0)
            {
                StreamExt.WriteTBytes(stream, Encoding.Unicode.GetBytes(Text), l * 2);
            }
        }

        public void SaveToStream(System.IO.Stream stream)
        {
            StreamExt.WriteString(stream, Title);
            StreamExt.WriteString(stream, Text);

            int l = RtfLength;
            StreamExt.WriteInt(stream, l);

            if (l > 0)
            {
                StreamExt.WriteTBytes(stream, fRTF, l);
            }
        }
    }
}
