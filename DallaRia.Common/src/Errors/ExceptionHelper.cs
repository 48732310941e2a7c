using System;

namespace DallaRia.Common.Errors
{
    /// <summary>Exception helper.</summary>
    public static class ExceptionHelper
    {
        /// <summary>Converts simple exception to application exception.</summary>
        /// <param name="exception">Exception object.</param>
        /// <returns>Application exception.</returns>
        public static AppException ToAppException(Exception exception)
        {
            if (exception == null)
                return null;

            // An existing AppException is returned unchanged, keeping its severity and caption, so
            // it is never wrapped twice.
            if (exception is AppException)
                return exception as AppException;

            // Other exceptions are wrapped with Ignore severity.
            return new AppException(Severity.Ignore, exception);
        }

        /// <summary>Handles exception.</summary>
        /// <param name="ex">Exception to be handled.</param>
        /// <returns>Reference to error information if the handling was succesful, otherwise null reference.</returns>
        public static Error HandleException(Exception ex)
        {
            Error error = null;

            try
            {
                error = new Error(ToAppException(ex));
                return error;
            }
            catch (Exception)
            {
                // Reached only if building the Error throws, so null is returned.
                return error;
            }
        }
    }
}
