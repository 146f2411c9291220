/*
 * An exception that carries an ICalriraError. One constructor takes a custom message and an
 * optional inner exception; the other uses the error's ToString text as the message.
 */
using System;

namespace Calrira
{
    public class ICalriraException : Exception
    {
        public ICalriraError Error { get; private set; }

        public ICalriraException(string message, ICalriraError error, Exception innerException = null)
            : base(message, innerException)
        {
            Error = error;
        }

        public ICalriraException(ICalriraError error)
            : base(error.ToString())
        {
            Error = error;
        }
    }
}
