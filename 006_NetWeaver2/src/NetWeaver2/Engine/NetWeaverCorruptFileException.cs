/*
 * Declares a sealed exception type that carries only a message and, optionally, the exception that
 * caused it.
 */
using System;

namespace NetWeaver2.Engine
{
    public sealed class NetWeaverCorruptFileException : Exception
    {
        public NetWeaverCorruptFileException(string message) : base(message) { }
        /// <summary>
        /// Passing the cause to the base constructor keeps it as InnerException, so its own stack
        /// trace is preserved.
        /// </summary>
        public NetWeaverCorruptFileException(string message, Exception innerException) : base(message, innerException) { }
    }
}
