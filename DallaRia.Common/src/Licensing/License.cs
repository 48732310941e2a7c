using Babel.Licensing;
using DallaRia.Common.Errors;
using Newtonsoft.Json;
using System;
using System.Linq;
using DallaRia.Common.Properties;

namespace DallaRia.Common.Licensing
{
	/// <summary>
	/// Provides the features for a given license.
	/// </summary>
	public sealed class License:BaseObject
	{
		/// <summary>
		/// Wraps a license already validated by the licensing library. Every property reads through
		/// to it.
		/// </summary>
		internal License(ILicense license)
		{
			this.license=license;
		}

		/// <summary>
		/// Gets the id, which is the serial number, of the license.
		/// </summary>
		public string Id{ get{ return this.license.Id; }}

		/// <summary>
		/// Gets the license type.
		/// </summary>
		public string Type{ get{ return this.license.Type; }}

		/// <summary>
		/// Gets the issue date, if any.
		/// </summary>
		public DateTime? IssueDate{ get{ return this.license.IssueDate; }}

		/// <summary>
		/// Gets the expire date, if any.
		/// </summary>
		public DateTime? ExpireDate{ get{ return this.license.ExpireDate; }}

		/// <summary>
		/// Gets the licensee name.
		/// </summary>
		public string LicenseeName{ get{ return this.license.Licensee==null?null:this.license.Licensee.Name; }}

		/// <summary>
		/// Gets the licensee company.
		/// </summary>
		public string LicenseeCompany{ get{ return this.license.Licensee==null?null:this.license.Licensee.Company; }}

		/// <summary>
		/// Gets the licensee email.
		/// </summary>
		public string LicenseeEmail{ get{ return this.license.Licensee==null?null:this.license.Licensee.ContactInfo; }}

		/// <summary>
		/// Gets the licensee id.
		/// </summary>
		public string LicenseeId{ get{ return this.license.Licensee==null?null:this.license.Licensee.Id; }}

		/// <summary>
		/// Gets the licensee URL.
		/// </summary>
		public string LicenseeUrl{ get{ return this.license.Licensee==null?null:this.license.Licensee.Url; }}

		/// <summary>
		/// Gets the product name.
		/// </summary>
		public string ProductName{ get{ return this.license.Product==null?null:this.license.Product.Name; }}

		/// <summary>
		/// Gets a <see cref="Version"/> identifying the component (product) this license is for.
		/// </summary>
		[JsonIgnore]
		public Version ProductVersion{ get{ return this.license.Product==null?null:new Version(this.license.Product.Version); }}

		/// <summary>
		/// Gets the <see cref="ProductVersion"/> as a string.
		/// </summary>
		[JsonProperty("ProductVersion")]
		public string ProductVersionString
		{
			get
			{
				// ProductVersion is excluded from JSON and this string is written under its name
				// instead. Reading it throws if the product's version text does not parse as a
				// Version.
				Version productVersion=this.ProductVersion;
				return productVersion==null?null:productVersion.ToString();
			}
		}

		/// <summary>
		/// Determines whether this instance is a trial license.
		/// </summary>
		[JsonProperty("Trial")]
		public bool IsTrial{ get{ return this.TrialRestriction!=null; }}

		/// <summary>
		/// Gets the expire date, if any, for a trial license.
		/// </summary>
		public DateTime? TrialExpireDate{ get{ TrialRestriction restriction=this.TrialRestriction; return restriction==null?null:restriction.ExpireDate; }}

		/// <summary>
		/// The first TrialRestriction decides trial status. Null means not a trial, so IsTrial is
		/// false and TrialExpireDate is null.
		/// </summary>
		private TrialRestriction TrialRestriction{ get{ return this.license.Restrictions.OfType<TrialRestriction>().FirstOrDefault(); }}

		/// <summary>
		/// Gets an array of all license feature names.
		/// </summary>
		public string[] Features{ get{ return this.license.Features.Select(x => x.Name).ToArray(); }}

		/// <summary>
		/// Determines whether this license has a feature with the specified <paramref name="name"/>.
		/// </summary>
		internal bool IsFeatureEnabled(string name)
		{
			// Empty or whitespace names are rejected with ArgumentNullException as well, not just
			// null.
			if(string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException("name");
			// Exact, case-sensitive name match. If names repeat, only the first feature is
			// checked.
			Feature feature=this.license.Features.Where(x => x.Name==name).FirstOrDefault();
			if(feature==null) return false;
			// A null expiry never expires. Otherwise the feature counts as expired once local time
			// reaches the expire date, inclusive.
			if(feature.ExpireDate!=null) if(feature.ExpireDate.Value<=DateTime.Now) return false;
			return true;
		}

		/// <summary>
		/// Throws instead of returning false, with the feature name in the message.
		/// </summary>
		internal void EnsureFeature(string name)
		{
			if(!this.IsFeatureEnabled(name))
				throw new LicenseException(String.Format(Resources.LICENSE_FEATURE_NOT_FOUND, name));
		}

		readonly ILicense license;
	}
}
