using System;

using DallaRia.Common;
using DallaRia.Nfc.Resources;
using DallaRia.IoT.Records;

namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// Implements a NDEF SMS record which encapsulates a recipient's phone number and a message.
    /// </summary>
    public class NdefSmsRecord : NdefUriRecord
    {
        /// <summary>
        /// The public constructor builds "sms:&lt;number&gt;?body=&lt;body&gt;" without escaping.
        /// Number "12345" with body "Hi" gives "sms:12345?body=Hi".
        /// </summary>
        internal const string SmsScheme = "sms";

        /// <summary>
        /// Initializes a new instance of the <see cref="NdefSmsRecord"/> class.
        /// </summary>
        /// <param name="number">Recipient phone number.</param>
        /// <param name="body">SMS message.</param>
        public NdefSmsRecord(string number, string body)
            : base(new Uri($"{SmsScheme}:{number}?body={body}"))
        {
        }

        internal NdefSmsRecord(Uri uri)
            : base(uri)
        {
            // Only sms URIs are accepted. Any other scheme throws.
            if (uri.Scheme != SmsScheme)
            {
                throw new ArgumentException(Strings.InvalidUri);
            }
        }

        /// <summary>
        /// Gets the recipient's phone number.
        /// </summary>
        public string Number
        {
            get
            {
                var uriString = Uri.ToString();
                // The number sits between the first ':' and the first '?'. In "sms:12345?body=Hi",
                // start is 3 and end is 9, so the length is 9 - 3 - 1 = 5 and the result is
                // "12345".
                var start = uriString.IndexOf(':');

                if (start < 0)
                {
                    return null;
                }

                var end = uriString.IndexOf('?');

                if (end > 0)
                {
                    return uriString.Substring(start + 1, end - start - 1);
                }

                // Without a '?', the number runs to the end of the string.
                return uriString.Substring(start + 1);
            }
        }

        /// <summary>
        /// Gets the SMS message.
        /// </summary>
        public string Body
        {
            get
            {
                var uriString = Uri.ToString();
                // The body is everything after "body=", including any later '&' parameters. The 5
                // below is the length of "body=".
                var start = uriString.IndexOf("body=");

                // A match at index 0 counts as absent. Here the string always starts with the
                // scheme, so a real match is never at index 0.
                if (start > 0)
                {
                    return uriString.Substring(start + 5);
                }

                return null;
            }
        }

        /// <summary>
        /// Creates an <see cref="SmsRecord"/> from an <see cref="NdefSmsRecord"/>.
        /// </summary>
        /// <returns>Returns an <see cref="SmsRecord"/>.</returns>
        public SmsRecord ToSmsRecord()
        {
            return new SmsRecord(Number, Body);
        }

        /// <summary>
        /// Creates a <see cref="NdefSmsRecord"/> from an <see cref="SmsRecord"/>.
        /// </summary>
        /// <param name="record">SmsRecord to construct from.</param>
        /// <returns>Returns an <see cref="NdefSmsRecord"/>.</returns>
        public static NdefSmsRecord FromSmsRecord(SmsRecord record)
        {
            return new NdefSmsRecord(record.Number, record.Body);
        }

        /// <summary>
        /// A string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // The body part is left out when it is blank.
            if (string.IsNullOrWhiteSpace(Body))
            {
                return $"To: {Number}";
            }

            return $"To: {Number}, Body: {Body}";
        }
    }
}
