using System;

namespace Evmeto.Management.Common.Exception
{
    /// <summary>
    /// Thrown when a licence cannot be validated; ErrorCode names the reason.
    /// </summary>
    [Serializable]
    public class LicensingException : System.Exception
    {
        public LicensingException(string message)
            : base(message) { }

        public LicensingException(string message, string errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}
