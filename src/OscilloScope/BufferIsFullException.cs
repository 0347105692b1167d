/*
 * Exception type reporting a full buffer, with the usual constructor set, including the protected
 * one that rebuilds it from serialized data under the Serializable attribute.
 */
using System;
using System.Runtime.Serialization;

namespace CyleMex.OscilloScope
{
    [Serializable]
    public class BufferIsFullException : Exception
    {
        public BufferIsFullException() { }
        public BufferIsFullException(string message) : base(message) { }

        public BufferIsFullException(string message, Exception inner) : base(message, inner) { }

        protected BufferIsFullException(SerializationInfo info, StreamingContext context) :
                base(info, context)
        { }
    }


}
