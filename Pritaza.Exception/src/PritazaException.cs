/*
 * Declares a serializable exception type whose constructors pass the message and inner exception
 * to Exception.
 */
using System;

namespace Pritaza
{
    [Serializable]
    public class PritazaException : Exception
    {
        /// <summary>
        /// Being protected, only derived types can create one without a message.
        /// </summary>
        protected PritazaException() : base() { }
        public PritazaException(string message) : base(message) { }
        public PritazaException(string message, Exception innerException) : base(message, innerException) { }
    }
}
