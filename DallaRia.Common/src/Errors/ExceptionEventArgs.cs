using System;
using System.Linq;

namespace DallaRia.Common.Errors
{
    /// <summary>Arguments for exception events.</summary>
    public class ExceptionEventArgs : EventArgs
    {
        #region · Fields ·

        private Exception exception;

        #endregion

        #region · Constructors ·

        /// <summary>Initializes a new exception event arguments from existing exception.</summary>
        /// <param name="ex">Exception.</param>
        public ExceptionEventArgs(Exception ex)
        {
            // Stored exactly as passed, including null, and read-only afterwards.
            this.Exception = ex;
        }

        #endregion

        #region · Properties ·

        /// <summary>Exception.</summary>
        public Exception Exception
        {
            get { return this.exception; }
            private set { this.exception = value; }
        }

        #endregion
    }
}
