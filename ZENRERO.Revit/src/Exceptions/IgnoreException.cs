/*
 * Exception type that carries only a message, passed to the base Exception.
 */
using System;

namespace ZENRERO.Revit.Exceptions
{
    public class IgnoreException : Exception
    {
        public IgnoreException(string message) : base(message) { }
    }
}
