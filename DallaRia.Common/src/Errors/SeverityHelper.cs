using DallaRia.Common.Globalization;

namespace DallaRia.Common.Errors
{
    /// <summary>Severity helper.</summary>
    public static class SeverityHelper
    {
        /// <summary>Gets the name of the severity.</summary>
        /// <param name="severity">Severity.</param>
        /// <returns>Name of the severity.</returns>
        public static string GetName(this Severity severity)
        {
            // Extension method, so callers can write severity.GetName().
            return EnumHelper.GetDescription(severity, false);
        }
    }
}
