// Stand-in for Babel.Licensing, the outside licence library, which no registry serves.
// It holds only the members that DallaRia.Common calls. Its StringLicenseManager refuses every key:
// no key is made here and nothing passes the licence check.
using System;
using System.Collections.Generic;

namespace Babel.Licensing
{
    public class BabelLicenseException : Exception
    {
        public BabelLicenseException(string message, string status) : base(message)
        {
            Status = status;
        }

        public string Status { get; }
    }

    public interface ILicense
    {
        string Id { get; }
        string Type { get; }
        DateTime? IssueDate { get; }
        DateTime? ExpireDate { get; }
        Licensee Licensee { get; }
        Product Product { get; }
        IEnumerable<object> Restrictions { get; }
        IEnumerable<Feature> Features { get; }
    }

    public class Licensee
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public string ContactInfo { get; set; }
        public string Id { get; set; }
        public string Url { get; set; }
    }

    public class Product
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }

    public class TrialRestriction
    {
        public DateTime? ExpireDate { get; set; }
    }

    public class Feature
    {
        public string Name { get; set; }
        public DateTime? ExpireDate { get; set; }
    }

    public class StringLicenseManager
    {
        /// <summary>Refuses every key, null included.</summary>
        public ILicense Validate(string key, Type type, object instance)
        {
            throw new BabelLicenseException(
                string.Format("No licence for {0} can be validated here.", type == null ? null : type.FullName),
                "Refused");
        }
    }
}
