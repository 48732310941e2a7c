using DallaRia.IoT.Records;
using System.Text;

namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// http://developer.android.com/guide/topics/connectivity/nfc/advanced-nfc.html#aar
    /// </summary>
    public class NdefAndroidApplicationRecord : NdefExternalRecord
    {
        /// <summary>
        /// Returned as ExternalType for every instance.
        /// </summary>
        internal const string AndroidPackageType = "android.com:pkg";

        private string m_package;

        public override string ExternalType 
        {
            get
            {
                return AndroidPackageType;
            }
        }

        public string Package
        {
            get 
            { 
                return m_package; 
            }
            private set 
            { 
                m_package = value;
            }
        }

        public NdefAndroidApplicationRecord(string package)
        {
            Package = package;
        }

        /// <summary>
        /// Decodes the payload as UTF-8, the same encoding EncodeBytes writes, so a package
        /// name round-trips unchanged.
        /// </summary>
        internal NdefAndroidApplicationRecord(byte[] payload)
        {
            Package = Encoding.UTF8.GetString(payload);
        }

        public AndroidApplicationRecord ToAndroidApplicationRecord()
        {
            return new AndroidApplicationRecord(Package);
        }

        public static NdefAndroidApplicationRecord FromAndroidApplicationRecord(AndroidApplicationRecord record)
        {
            return new NdefAndroidApplicationRecord(record.Package);
        }

        public override string ToString()
        {
            return Package;
        }

        internal override byte[] EncodeBytes()
        {
            // Payload is rebuilt from Package on every encoding before the base call, so it
            // always matches the current package.
            Payload = Encoding.UTF8.GetBytes(Package);
            return base.EncodeBytes();
        }

    }
}
