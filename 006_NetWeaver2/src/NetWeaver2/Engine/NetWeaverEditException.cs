/*
 * Exception type named for editing errors; its four constructors pass a message, an inner
 * exception or serialization data on to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace NetWeaver2.Engine
{
	/// <summary>
	/// Thrown when an error is encountered while editing.
	/// </summary>
	internal class NetWeaverEditException : Exception
	{
        public NetWeaverEditException(string message, Exception innerException)
            : base(message, innerException) { }

        public NetWeaverEditException(string message)
			:base(message)	{ }
		
		public NetWeaverEditException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		public NetWeaverEditException()
			:base()	 { }
	}
}
