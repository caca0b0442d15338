/*
 * Extension methods that form a small binary serialization layer over System.IO.Stream. Primitives
 * are written as their BitConverter bytes in the platform byte order, and strings as a 4-byte
 * count followed by the payload. Each Read method mirrors a Write method, so fields must be read
 * back with the matching reader in the order they were written. Length-prefixed reads go through
 * EnsureAvailable, which rejects negative counts and, on seekable streams, counts larger than the
 * bytes left. The comparison, progress and chunked copy helpers rely on Length and Position, so
 * they need seekable streams.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace DorroDex.JalveLia.Stream
{
    using StreamExt = DorroDex.JalveLia.Stream.StreamExtensions;

    public static class StreamExtensions
    {
        /// <summary>
        /// Rewinds both streams and compares them byte by byte, so both must be seekable, and each
        /// position is left wherever the comparison stopped. Streams of different length are
        /// rejected before any byte is read.
        /// </summary>
        public static bool IsEquivalentMemoryStream(this System.IO.Stream stream, System.IO.Stream memoryStream)
        {
            if (stream.Length != memoryStream.Length)
            {
                return false;
            }

            stream.Position = 0;
            memoryStream.Position = 0;

            while (stream.Position < stream.Length)
            {
                if (stream.ReadByte() != memoryStream.ReadByte())
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsTaskStream(this System.IO.Stream stream)
        {
            // True for a MemoryStream or any subclass of it; this is only a type test.
            return stream is System.IO.MemoryStream;
        }

        public static void WriteString(this System.IO.Stream stream, string s)
        {
            // The prefix counts UTF-16 code units, not bytes, and the payload is l * 2 bytes of
            // little-endian UTF-16. For example, "ab" writes 2 and then four bytes. An empty
            // string writes only the zero prefix, and a null string fails at s.Length.
            int l = s.Length;
            WriteInt(stream, l);

            if (l > 0)
            {
                stream.Write(Encoding.Unicode.GetBytes(s), 0, l * 2);
            }
        }

        public static void WriteInt(this System.IO.Stream stream, int i)
        {
            stream.Write(BitConverter.GetBytes(i), 0, 4);
        }

        public static void WriteWideChar(this System.IO.Stream stream, char c)
        {
            stream.Write(BitConverter.GetBytes(c), 0, 2);
        }

        public static void WriteWord(this System.IO.Stream stream, ushort w)
        {
            stream.Write(BitConverter.GetBytes(w), 0, 2);
        }

        public static void WriteUInt(this System.IO.Stream stream, uint i)
        {
            stream.Write(BitConverter.GetBytes(i), 0, 4);
        }

        public static void WriteBool(this System.IO.Stream stream, bool b)
        {
            // Convert.ToByte gives 1 for true and 0 for false.
            byte[] temp = { Convert.ToByte(b) };
            stream.Write(temp, 0, 1);
        }

        public static void WriteDouble(this System.IO.Stream stream, double i)
        {
            stream.Write(BitConverter.GetBytes(i), 0, 8);
        }

        public static void WriteTBytes(this System.IO.Stream stream, byte[] b, int n)
        {
            stream.Write(b, 0, n);
        }

        public static double ReadDateTime(this System.IO.Stream stream)
        {
            // A date has no encoding of its own: it is the 8-byte double written by WriteDouble.
            return StreamExt.ReadDouble(stream);
        }

        public static int ReadInt(this System.IO.Stream stream)
        {
            // The buffer starts zeroed, so any byte the stream does not supply stays zero in the
            // result.
            byte[] b = new byte[4];
            stream.Read(b, 0, 4);
            return BitConverter.ToInt32(b, 0);
        }

        public static uint ReadUInt(this System.IO.Stream stream)
        {
            byte[] b = new byte[4];
            stream.Read(b, 0, 4);
            return BitConverter.ToUInt32(b, 0);
        }

        public static ushort ReadWord(this System.IO.Stream stream)
        {
            byte[] b = new byte[2];
            stream.Read(b, 0, 2);
            return BitConverter.ToUInt16(b, 0);
        }

        public static char ReadWideChar(this System.IO.Stream stream)
        {
            byte[] b = new byte[2];
            stream.Read(b, 0, 2);
            return BitConverter.ToChar(b, 0);
        }

        public static bool ReadBool(this System.IO.Stream stream)
        {
            // Any nonzero byte reads as true, and end of stream (-1) reads as false.
            return stream.ReadByte() > 0;
        }

        public static void WriteByte(this System.IO.Stream stream, byte value)
        {
            stream.WriteByte(value);
        }

        public static int ReadByte(this System.IO.Stream stream)
        {
            return stream.ReadByte();
        }

        public static double ReadDouble(this System.IO.Stream stream)
        {
            byte[] b = new byte[8];
            stream.Read(b, 0, 8);
            return BitConverter.ToDouble(b, 0);
        }

        public static byte[] ReadTBytes(this System.IO.Stream stream, int n)
        {
            // Throws EndOfStreamException before allocating when n is negative or, on a seekable
            // stream, exceeds the bytes left. An n of 0 returns an empty array.
            EnsureAvailable(stream, n);
            byte[] b = new byte[n];
            stream.Read(b, 0, n);
            return b;
        }

        public static string ReadAnsiString(this System.IO.Stream stream)
        {
            // Reads one byte per character, and Encoding.ASCII decodes bytes above 127 as '?'. Any
            // failure, including a negative or oversized prefix, returns an empty string instead
            // of throwing, with the stream left after the prefix.
            int l = ReadInt(stream);
            try
            {
                EnsureAvailable(stream, l);
                byte[] d = new byte[l];
                if (l > 0)
                {
                    stream.Read(d, 0, l);
                }
                return Encoding.ASCII.GetString(d, 0, l);
            }
            catch (Exception _)
            {
                byte[] d = new byte[0];
                return Encoding.ASCII.GetString(d, 0, 0);
            }
        }

        public static string ReadString(this System.IO.Stream stream)
        {
            // Counterpart of WriteString, where a prefix of 3 reads 6 bytes. The check casts to
            // long so that a prefix near int.MaxValue is compared without overflowing. A failure
            // returns an empty string.
            int l = ReadInt(stream);
            try
            {
                EnsureAvailable(stream, (long)l * 2);
                byte[] d = new byte[l * 2];
                if (l > 0)
                {
                    stream.Read(d, 0, l * 2);
                }
                return Encoding.Unicode.GetString(d);
            }
            catch (Exception _)
            {
                byte[] d = new byte[0];
                return Encoding.ASCII.GetString(d, 0, 0);
            }
        }

        /// <summary>
        /// This method reads an integer representing
        /// the version of data format serialized to the stream
        /// and reports in the debug output when it is above the expected upper limit.
        /// </summary>
        public static int ReadVersion(this System.IO.Stream stream, int upperLimit, string whereUsed)
        {
            int v = ReadInt(stream);
            // The value is returned unchanged even when it is above upperLimit; only a debug line
            // is written, so reading continues.
            if (v > upperLimit)
            {
                Debug.WriteLine("Version is out of bounds");
            }
            return v;
        }

        public static void Rewind(this System.IO.Stream stream)
        {
            stream.Position = 0;
        }

        private static void EnsureAvailable(System.IO.Stream stream, long count)
        {
            // Non-seekable streams get only the negative-count check. Example: with Length 10 and
            // Position 6, a count of 5 throws.
            if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
            {
                throw new System.IO.EndOfStreamException();
            }
        }

        /// <summary>
        /// return the progress of the stream in percentage 0 - 1
        /// </summary>
        public static double Progress(this System.IO.Stream stream)
        {
            long l = stream.Length;

            // An empty stream reports 1.0 (complete), which also avoids dividing by zero. For
            // example, Position 25 of Length 100 gives 0.25.
            if (l == 0)
            {
                return 1.0;
            }
            else
            {
                return ((double)stream.Position) / l;
            }
        }

        public static long Size(this System.IO.Stream stream)
        {
            return stream.Length;
        }

        public static long CopyFrom(this System.IO.Stream stream, System.IO.MemoryStream fromStream, long nBytes)
        {
            long ChunkSize = 61440;
            long Available = 0;

            // An nBytes of 0 means copy all of fromStream from its start. The method returns the
            // bytes not copied: 0 on success, or a positive remainder if the source ran out or a
            // logged exception stopped the loop.
            if (nBytes == 0)
            {
                fromStream.Position = 0;
                nBytes = fromStream.Length;
            }
            // One buffer of min(nBytes, 61440) bytes is reused. For example, 100000 bytes are
            // copied as 61440 and then 38560.
            if (nBytes > ChunkSize)
            {
                Available = ChunkSize;
            }
            else
            {
                Available = nBytes;
            }

            byte[] Buf = new byte[Available];

            try
            {
                while (nBytes != 0)
                {
                    long I;
                    if (nBytes > Available)
                    {
                        I = Available;
                    }
                    else
                    {
                        I = nBytes;
                    }

                    // Read may return fewer bytes than requested; nBytes drops by the actual
                    // count, so short reads just take more passes, and 0 means the source is
                    // exhausted.
                    int read = fromStream.Read(Buf, 0, Convert.ToInt32(I));
                    if (read == 0)
                    {
                        break;
                    }
                    stream.Write(Buf, 0, read);
                    nBytes = nBytes - read;
                }
            }
            catch (Exception E)
            {
                Debug.WriteLine(E.Message);
            }
            return nBytes;
        }
    }
}
