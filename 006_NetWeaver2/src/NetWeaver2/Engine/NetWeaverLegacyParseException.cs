/*
 * Exception type for legacy-file parsing errors, raised by DProxyNode.Reconcile when a boss or
 * argument name cannot be resolved.
 */
using System;
using System.Runtime.Serialization;

namespace NetWeaver2.Engine
{
  class NetWeaverLegacyParseException : Exception
  {
    public NetWeaverLegacyParseException()
    {
    }

    public NetWeaverLegacyParseException(String message)
      : base(message)
    {
    }

    public NetWeaverLegacyParseException(String message, Exception innerException)
      : base(message, innerException)
    {
    }

    public NetWeaverLegacyParseException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
