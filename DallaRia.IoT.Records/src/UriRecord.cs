/*
 * Record wrapping a Uri, with IsValid deciding which strings the public constructor accepts.
 */
namespace DallaRia.IoT.Records
{
    using System;

    using System.Xml.Serialization;

    public class UriRecord : Record, IUriRecord
    {
        #region Properties
        [XmlIgnore]
        public Uri Uri { get; set; }

        /// <summary>
        /// XML serialization goes through this string form because Uri itself is ignored; setting
        /// it parses with new Uri, so relative or malformed text throws.
        /// </summary>
        [XmlElement("Uri")]
        public string UriString
        {
            get { return (Uri != null) ? Uri.AbsoluteUri : null; }
            set { Uri = (value != null) ? new Uri(value) : null; }
        }
        #endregion

        #region Constructors
        internal UriRecord()
        {
        }

        public UriRecord(string uri)
        {
            if (!IsValid(uri))
                throw new ArgumentException("Input is not a valid number format");

            Uri = new Uri(uri);
        }
        #endregion

        #region Static Methods
        public static bool IsValid(string text)
        {
            try
            {
                // Any exception from parsing, including one for null input, counts as invalid.
                return !string.IsNullOrEmpty(new Uri(text).Scheme);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
