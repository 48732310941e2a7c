namespace DallaRia.Common.Google.Analytics
{
	/// <summary>
	/// Parameter names that MeasurementProtocol reports when a required argument is missing.
	/// </summary>
	internal static class Strings
	{
		internal const string ExceptionTrackingId = "trackingId";
		internal const string ExceptionContentDescription = "contentDescription";
		internal const string ExceptionEventCategory = "eventCategory";
		internal const string ExceptionEventAction = "eventAction";
		internal const string ExceptionAppException = "appException";
		internal const string ExceptionEventException = "exception";
	}
}
