using Babel.Licensing;
using System;
using System.ComponentModel;
using DallaRia.Common.Properties;

namespace DallaRia.Common.Licensing
{
	/// <summary>
	/// Validates licenses and provides ways to determine what features are available.
	/// </summary>
	public sealed class LicenseManager:BaseObject
	{
		/// <summary>
		/// Private, so the static Instance is the only instance.
		/// </summary>
		LicenseManager()
		{
		}

		/// <summary>
		/// Gets the singleton license manager instance.
		/// </summary>
		public static LicenseManager Instance{ get{ return instance; }}

		/// <summary>
		/// Gets the license key used to validate this instance.
		/// </summary>
		public string LicenseKey
		{
			get{ return this.licenseKey; }
			private set{ this.licenseKey=value; }
		}

		/// <summary>
		/// Gets an instance with details on the license, e.g. the licensee.
		/// </summary>
		public License License
		{
			get{ return this.license; }
			private set{ this.license=value; }
		}

		/// <summary>
		/// Unlocks and validates the <paramref name="licenseKey"/> using the current public key.
		/// </summary>
		public void Unlock(string licenseKey)
		{
			if(String.IsNullOrWhiteSpace(licenseKey))
				throw new ArgumentNullException("licenseKey");
			// The key is stored before validation. If validation throws, LicenseKey holds the
			// rejected key while License keeps its earlier value.
			this.LicenseKey=licenseKey;
			this.Validate();
		}

		/// <summary>
		/// Validates the current <see cref="LicenseKey"/>.
		/// </summary>
		public void Validate()
		{
			StringLicenseManager slm=new StringLicenseManager();
			// License is replaced only on success. It stays null until the first key validates.
			try{ this.License=new License(slm.Validate(this.LicenseKey, typeof(LicenseManager), null)); }
			catch(BabelLicenseException blex)
			{
				// Both library exception types are rewrapped as this namespace's LicenseException,
				// so callers catch a single type.
				throw new LicenseException(blex);
			}
			catch(System.ComponentModel.LicenseException x)
			{
				throw new LicenseException(x.Message, x);
			}
		}

		/// <summary>
		/// Checks whether this instance has a license.
		/// </summary>
		public void CheckHasLicense()
		{
			if(this.License==null)
				throw new LicenseException(Resources.CANNOT_CHECK_FEATURE_LICENSE_IS_NULL_CAPTION, Resources.CANNOT_CHECK_FEATURE_LICENSE_IS_NULL);
		}

		/// <summary>
		/// Gets a value indicating whether this license has the specific <paramref name="name"/>
		/// </summary>
		public bool HasFeature(string name)
		{
			// Throws when no key has validated yet, instead of reporting the feature as missing.
			CheckHasLicense();
			return this.License.IsFeatureEnabled(name);
		}

		/// <summary>
		/// Validates whether this license has the specific <paramref name="name"/>.
		/// </summary>
		public void CheckHasFeature(string name)
		{
			CheckHasLicense();
			this.License.EnsureFeature(name);
		}

		string licenseKey;
		License license;
		static readonly LicenseManager instance=new LicenseManager();
	}
}
