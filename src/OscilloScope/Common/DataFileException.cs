using System;
using System.Runtime.Serialization;

namespace CyleMex.OscilloScope.Common
{
    /// <summary>
    /// data file exception
    /// </summary>
    [Serializable]
    public class DataFileException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataFileException"/> class.
        /// </summary>
        public DataFileException()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFileException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public DataFileException(string message)
            : base(message)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFileException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public DataFileException(string message, Exception inner) 
            : base(message, inner)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFileException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected DataFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { 
        }
    }
}
