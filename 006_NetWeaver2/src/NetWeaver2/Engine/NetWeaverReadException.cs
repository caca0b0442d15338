using System;
using System.Runtime.Serialization;

namespace NetWeaver2.Engine
{
	/// <summary>
	/// Thrown when an error is encountered 
	/// while reading a BLACKALIGHT/Multiple
	/// version compatible stream
	/// </summary>
	internal class NetWeaverStreamReadException : Exception
	{
        /// <summary>
        /// Raised when a binary or legacy stream being read does not match the expected layout.
        /// </summary>
        public NetWeaverStreamReadException(string message, Exception innerException)
            : base(message, innerException) { }

        public NetWeaverStreamReadException(string message)
			:base(message)	{ }

		public NetWeaverStreamReadException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		public NetWeaverStreamReadException()
			:base()	 { }
	}

	/// <summary>
	/// Thrown when an error is encountered while
	/// writing a BLACKALIGHT/Multiple version compatible 
	/// stream
	/// </summary>
	internal class NetWeaverStreamWriteException : Exception
	{
        /// <summary>
        /// Raised when writing a knowledge base stream fails.
        /// </summary>
        public NetWeaverStreamWriteException(string message, Exception innerException)
            : base(message, innerException) { }

        public NetWeaverStreamWriteException(string message)
			:base(message)	{ }
		
		public NetWeaverStreamWriteException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		public NetWeaverStreamWriteException()
			:base()	 { }
	}
}
