using DallaRia.Common.Errors;
using DallaRia.Common.Properties;

namespace DallaRia.Common
{
	/// <summary>
	/// Description of Helper.
	/// </summary>
	public static class Helper
	{
		
		public const string NULL_STRING = "NULL";

		private static object SyncRoot = new object();

		/// <summary>
		/// Validates the license first, then checks for the CONSOLIDATED_FEATURES_1 feature.
		/// </summary>
		internal static void ValidateLicense()
		{
			DallaRia.Common.Licensing.LicenseManager.Instance.Validate();

			DallaRia.Common.Licensing.LicenseManager.Instance.CheckHasFeature("CONSOLIDATED_FEATURES_1");
		}

		private static bool? _processExits;

		/// <summary>
		/// True while the code runs inside a designer rather than in the running program.
		/// </summary>
		public static bool IsDesigner()
		{
			return System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;
		}
	}
}
