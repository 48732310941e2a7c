/*
 * Record holding a URL string, with the pattern FromText uses to spot web links.
 */
namespace DallaRia.IoT.Records
{
    using System.Text.RegularExpressions;

    public class WebsiteRecord : Record, IUrlRecord
    {
        #region Properties
        public string Url { get; set; }
        #endregion

        #region Constructors
        internal WebsiteRecord()
        {
        }

        public WebsiteRecord(string url)
        {
            Url = url;
        }
        #endregion

        #region Static Methods
        public static bool IsValid(string text)
        {
            return Regex.IsMatch(text, @"^(ht|f)tps?:\/\/[-\w+&@#/%?=~_|!:,.;]*[-\w+&@#/%=~_|]$");
        }
        #endregion
    }
}
