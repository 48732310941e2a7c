/*
 * Wraps an exception in a read-only view that exposes its message, runtime type, stack trace,
 * HResult code and inner error. Caption and severity come from the wrapped exception only when it
 * is an AppException; otherwise they read as null and Severity.Ignore.
 */
using System;

namespace DallaRia.Common.Errors
{
    /// <summary>Error with stack trace.</summary>
    [Serializable]
    public class Error : BaseObject
    {
        #region · Fields ·

        private AppException appException;
        private Exception exception;

        #endregion

        #region · Constructors ·

        /// <summary>Initializes a new error instance with exception data.</summary>
        /// <param name="ex">Exception.</param>
        public Error(Exception ex)
        {
            // The as cast yields null for any other exception type, which IsAppException checks
            // before reading Caption or Severity.
            this.AppException = ex as AppException;
            this.Exception = ex;
        }

        #endregion

        #region · Properties ·

        private AppException AppException
        {
            get { return this.appException; }
            set { this.appException = value; }
        }

        private Exception Exception
        {
            get { return this.exception; }
            set { this.exception = value; }
        }

        private bool IsAppException()
        {
            return AppException != null;
        }

        /// <summary>Error caption.</summary>
        public string Caption
        {
            get { return this.IsAppException() ? this.AppException.Caption : null; }
        }
        /// <summary>Error severity.</summary>
        public Severity Severity
        {
            get { return this.IsAppException() ? this.AppException.Severity : Severity.Ignore; }
        }

        /// <summary>Error message.</summary>
        public string Message
        {
            // This and the following members read the wrapped exception directly, so the error
            // must be built from a non-null exception.
            get { return this.Exception.Message; }
        }
        /// <summary>Error type.</summary>
        public Type Type
        {
            get { return this.Exception.GetType(); }
        }
        /// <summary>Error stack trace message.</summary>
        public string StackTrace
        {
            get { return this.Exception.StackTrace; }
        }

        /// <summary>Error hresult code.</summary>
        public int Code
        {
            get { return this.Exception.HResult; }
        }

        /// <summary>Inner error.</summary>
        public Error InnerError
        {
            // A new Error is created on each read, so reading InnerError repeatedly walks the
            // inner-exception chain until it returns null.
            get { return this.Exception.InnerException != null ? new Error(this.Exception.InnerException) : null; }
        }
        #endregion
    }
}
