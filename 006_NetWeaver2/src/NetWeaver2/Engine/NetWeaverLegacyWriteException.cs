/*
 * Exception type for legacy-file writing errors, raised by DProxyNode.WriteHeader when a proxy has
 * no boss.
 */
using System;
using System.Runtime.Serialization;

namespace NetWeaver2.Engine
{
  class NetWeaverLegacyWriteException : Exception
  {
    public NetWeaverLegacyWriteException()
    {
    }

    public NetWeaverLegacyWriteException(String message)
      : base(message)
    {
    }

    public NetWeaverLegacyWriteException(String message, Exception innerException)
      : base(message, innerException)
    {
    }

    public NetWeaverLegacyWriteException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
