using DallaRia.Common.Globalization;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace DallaRia.Common.Errors
{
    /// <summary>Application exception.</summary>
    [Serializable]
    public class AppException : ApplicationException
    {
        #region · Fields ·

        /// <summary>
        /// When built from another exception, Caption holds that exception's type name, for example
        /// "IOException". Its message becomes Message, and the exception itself becomes
        /// InnerException.
        /// </summary>
        private string caption;
        private Severity severity;

        #endregion

        #region · Constructors ·

        /// <summary>Initializes a new application exception from existing exception.</summary>
        /// <param name="severity">Severity of the exception behavior.</param>
        /// <param name="ex">Existing exception.</param>
        /// <param name="hResult">Result code of the exception behavior.</param>
        public AppException(Severity severity, Exception ex, int hResult = 0)
            : this(severity, ex.GetType().Name, ex.Message, ex, hResult) { }

        /// <summary>Initializes a new application exception.</summary>
        /// <param name="severity">Severity of the exception behavior.</param>
        /// <param name="caption">Caption of the exception.</param>
        /// <param name="message">Message of the exception displayed.</param>
        /// <param name="innerException">Inner exception.</param>
        /// <param name="hResult">Result code of the exception behavior.</param>
        public AppException(Severity severity, string caption, string message, Exception innerException = null, int hResult = 0)
            : base(message, innerException)
        {
            // Caption and Severity have private setters, so they are fixed once the constructor
            // runs.
            this.Caption = caption;
            this.Severity = severity;
            // This replaces the HResult set by ApplicationException. A wrapped exception's HResult
            // is never copied, so the code is 0 unless one is passed.
            this.HResult = hResult;
        }

        /// <summary>Restores a serialized application exception, such as a clone, with its caption and severity.</summary>
        /// <param name="info">Serialized data.</param>
        /// <param name="context">Serialization context.</param>
        protected AppException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.Caption = info.GetString(nameof(Caption));
            this.Severity = (Severity)info.GetInt32(nameof(Severity));
        }

        #endregion

        #region · Methods ·

        /// <summary>Adds the caption and severity to the serialized exception data.</summary>
        /// <param name="info">Serialized data.</param>
        /// <param name="context">Serialization context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Caption), this.Caption);
            info.AddValue(nameof(Severity), (int)this.Severity);
        }

        #endregion

        #region · Properties ·

        /// <summary>Exception caption.</summary>
        public string Caption
        {
            get { return this.caption; }
            private set { this.caption = value; }
        }

        /// <summary>Exception severity.</summary>
        public Severity Severity
        {
            get { return this.severity; }
            private set { this.severity = value; }
        }

        #endregion
    }
}
