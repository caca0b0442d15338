/*
 * Defines a MemoryStream subtype whose constructors each forward to the matching MemoryStream
 * constructor without adding behavior. The forms that take a buffer wrap the given array and
 * cannot grow, while the parameterless and capacity forms give an expandable stream.
 */
namespace JalveLia.Stream
{
    class DTaskStream : System.IO.MemoryStream
    {
        public DTaskStream(int capacity) : base(capacity)
        {
        }

        public DTaskStream(byte[] buffer, int index, int count, bool writable, bool publiclyVisible) : base(buffer, index, count, writable, publiclyVisible)
        {
        }

        public DTaskStream(byte[] buffer, int index, int count, bool writable) : base(buffer, index, count, writable)
        {
        }

        public DTaskStream(byte[] buffer, int index, int count) : base(buffer, index, count)
        {
        }

        public DTaskStream(byte[] buffer, bool writable) : base(buffer, writable)
        {
        }

        public DTaskStream(byte[] buffer) : base(buffer)
        {
        }

        public DTaskStream()
        {
        }
    }
}
