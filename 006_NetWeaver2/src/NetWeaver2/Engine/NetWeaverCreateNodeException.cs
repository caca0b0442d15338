/*
 * Exception type named for failures while creating nodes; its four constructors pass a message, an
 * inner exception or serialization data on to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// Thrown by the NetWeaver2.CreateNode method.
    /// </summary>
    internal class NetWeaverCreateNodeException : Exception
    {
        public NetWeaverCreateNodeException(string message, Exception innerException)
            : base(message, innerException) { }

        public NetWeaverCreateNodeException(string message)
			:base(message)	{ }
		
		/// <summary>
		/// Used when the exception is rebuilt from serialized data.
		/// </summary>
		public NetWeaverCreateNodeException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		public NetWeaverCreateNodeException()
			:base()	 { }
	}
}
