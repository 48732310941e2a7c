/*
 * Wraps licensing failures as an application error of Error severity, with a caption taken from
 * resources, given by the caller, or built from a Babel licensing status.
 */
using Babel.Licensing;
using DallaRia.Common.Errors;
using System;
using DallaRia.Common.Properties;

namespace DallaRia.Common.Licensing
{
	/// <summary>
	/// Represents an error that occurs during the validation of a license.
	/// </summary>
	public sealed class LicenseException:AppException
	{
		/// <summary>
		/// Uses the resource title as the caption.
		/// </summary>
		public LicenseException(string message, Exception innerException=null):
			base(Severity.Error, Resources.LICENSEEXCEPTION_TITLE, message, innerException)
		{
		}

		public LicenseException(string caption, string message, Exception innerException=null):
			base(Severity.Error, caption, message, innerException)
		{
		}

		/// <summary>
		/// The caption is the resource prefix followed by the Babel exception's status, and its
		/// message is passed on, with no inner exception kept.
		/// </summary>
		internal LicenseException(BabelLicenseException baex):
			this(Resources.LICENSEEXCEPTION_MESSAGE_PREFIX+baex.Status, baex.Message)
		{
		}
	}
}
