namespace DallaRia.Common.Errors
{
    /// <summary>Severity of an application exception, from least to most severe.</summary>
    public enum Severity
    {
        Ignore = 0,

        Error = 1,

        Severe = 2,

        Crash = 3
    }
}
