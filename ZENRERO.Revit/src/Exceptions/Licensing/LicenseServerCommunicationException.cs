/*
 * Exception built from an HTTP status code and a message, passing the message to the base
 * Exception.
 */
using System;
using System.Net;

namespace ZENRERO.Revit.Exceptions.Licensing
{
    public class LicenseServerCommunicationException : Exception
    {
        public LicenseServerCommunicationException(HttpStatusCode code, string message) : base(message)
        {
        }
    }
}
