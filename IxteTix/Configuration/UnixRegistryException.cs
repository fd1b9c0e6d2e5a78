/*
 * Declares an exception that carries a message and a wrapped inner exception.
 */
using System;

namespace IxteTix.Configuration
{
    public class UnixRegistryException : Exception
    {
        public UnixRegistryException(string message, Exception e) : base(message, e) { }
    }
}
