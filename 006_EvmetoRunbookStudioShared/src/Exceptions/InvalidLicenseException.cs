/*
 * Serializable exception that derives straight from Exception, not RunbookStudioException, so a
 * catch for RunbookStudioException does not catch it; it is not sealed.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    [Serializable]
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException()
        {
        }

        public InvalidLicenseException(string message)
            : base(message)
        {
        }

        public InvalidLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
