using System;

namespace Telbeno.Lmo.ExceptionHandler
{
    /// <summary>
    /// A service the add-in depends on failed or could not be reached.
    /// </summary>
    [Serializable]
    public class TelbenoServiceException : Exception
    {
        public TelbenoServiceException(Exception innerException)
            : base(innerException == null ? null : innerException.Message, innerException)
        {
        }

        public TelbenoServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// An operation of the add-in failed.
    /// </summary>
    [Serializable]
    public class TelbenoBusinessException : Exception
    {
        public TelbenoBusinessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
